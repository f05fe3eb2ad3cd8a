/*
 * Declares the dialogs the interface can show: synchronous file and folder pickers that return the
 * chosen paths, and asynchronous warnings, prompts, crash reports and trace reports. SetOwner
 * passes a native window handle for the dialogs to attach to.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public interface IDialogService
    {
        void SetOwner(IntPtr hwnd);
        
        IReadOnlyCollection<string> ShowFileSelectionDialog(string title, bool multiselect = true);

        /// <summary>
        /// Every parameter after title is optional: restrictedFolders and its error message default
        /// to null, and multiselect defaults to true.
        /// </summary>
        IReadOnlyCollection<string> ShowFolderSelectionDialog(string title, string initialPath = null,
            IReadOnlyCollection<string> restrictedFolders = null,
            string restrictedFoldersErrorMessage = null,
            bool multiselect = true);

        IReadOnlyCollection<string> ShowFileAndFolderSelectionDialog(string title, bool multiselect = true);

        Task<bool> ShowWarning(string warningText, string extraInformation);

        Task<DialogResult> ShowModalDialog(string warningText, string extraInformation,
            string positiveButtonTitle = null, string negativeButtonTitle = null, bool closeable = false);

        /// <summary>
        /// Unlike ShowModalDialog, this prompt takes only a positive button title, plus an icon
        /// that defaults to Information rather than DialogIcon.None.
        /// </summary>
        Task<DialogResult> ShowModalPrompt(string warningText, string extraInformation,
            string positiveButtonTitle = null, bool closeable = false, DialogIcon icon = DialogIcon.Information);

        Task ShowModalDialogWithSuppressionCheckbox(string warningText, string extraInformation,
            Action suppressionCheckboxAction = null,
            Action positiveButtonClicked = null, Action negativeButtonClicked = null,
            string positiveButtonTitle = null, string negativeButtonTitle = null);

        Task ShowCrash(string crashDescriptor, string crashType, string crashArtifact,
            [CanBeNull] string contentType);

        Task ShowTraceFail(string message, string detailMessage, string stackTrace);
    }

    public enum DialogIcon
    {
        None,
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// CancelClicked is 0, so default(DialogResult) reads as a cancel.
    /// </summary>
    public enum DialogResult
    {
        CancelClicked,
        PositiveActionClicked,
        NegativeActionClicked
    }
}
