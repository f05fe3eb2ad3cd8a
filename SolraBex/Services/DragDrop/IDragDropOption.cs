/*
 * One action a drop can trigger, run asynchronously on the dropped paths.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public interface IDragDropOption
    {
        Task OnDrop(IEnumerable<string> paths);
    }
}
