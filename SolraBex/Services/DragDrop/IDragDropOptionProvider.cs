/*
 * Supplies an observable collection of drop options that raises change notifications; disposable.
 */
using System;
using System.Collections.ObjectModel;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public interface IDragDropOptionProvider : IDisposable
    {
        ObservableCollection<IDragDropOption> Options { get; }
    }
}
