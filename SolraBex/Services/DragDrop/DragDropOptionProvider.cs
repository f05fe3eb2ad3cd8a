/*
 * Exposes one observable collection of drag-and-drop options, empty at construction, for callers
 * to fill and observe; Dispose does nothing.
 */
using System;
using System.Collections.ObjectModel;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public class DragDropOptionProvider : IDragDropOptionProvider, IDisposable
    {
        public DragDropOptionProvider()
        {
            Options = new ObservableCollection<IDragDropOption>();
        }

        public void Dispose()
        {

        }

        public ObservableCollection<IDragDropOption> Options { get; }
    }
}
