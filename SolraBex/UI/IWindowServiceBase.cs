/*
 * Holds members shared by window services: closing, an open flag, and running a dialog through an
 * IDialogService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI
{
    public interface IWindowServiceBase
    {
        void Close();

        bool IsOpen { get; }

        /// <summary>
        /// The three overloads differ only by the delegate's return type, which decides the
        /// overload a lambda binds to.
        /// </summary>
        Task<DialogResult> ShowModalDialog(Func<IDialogService, Task<DialogResult>> action);

        Task<bool> ShowModalDialog(Func<IDialogService, Task<bool>> action);

        IReadOnlyCollection<string> ShowModalDialog(Func<IDialogService, IReadOnlyCollection<string>> action);
    }
}
