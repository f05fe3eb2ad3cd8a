using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.DragDrop
{
    /// <summary>
    /// Routes dropped paths to upload handling.
    /// </summary>
    public interface IDragDropHandler
    {
        /// <summary>
        /// Dispatches the dragged file/folder paths to the providers.
        /// </summary>
        /// <param name="paths">Dragged file/folder paths.</param>
        /// <param name="destinationNodeId">The node to upload to.</param>
        /// <returns></returns>
        Task Dispatch(IEnumerable<string> paths, [CanBeNull] string destinationNodeId = null);
    }
}
