/*
 * Open-panel delegate that limits folder choices to a parent folder's tree, minus restricted
 * folders. ShouldEnableUrl enables or disables each entry using Validate. ValidateUrl runs when
 * the user confirms a choice. It also rejects the parent itself and anything not a child of it,
 * and reports the caller's message as an NSError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Helpers;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.Services
{
    class OpenPanelValidationDelegate : NSOpenSavePanelDelegate
    {
        private readonly IReadOnlyCollection<string> _restrictedPaths;
        private readonly string _parentPath;
        private readonly string _validationMessage;

        public OpenPanelValidationDelegate(string parentPath, IReadOnlyCollection<string> restrictedPaths, string validationMessage)
        {
            _parentPath = parentPath;
            _restrictedPaths = restrictedPaths;
            _validationMessage = validationMessage;
        }

        /// <summary>
        /// Called for each entry the panel lists. Entries returning false appear disabled and can't
        /// be picked.
        /// </summary>
        public override bool ShouldEnableUrl(NSSavePanel panel, NSUrl url)
        {
            if (panel == null)
            {
                throw new ArgumentNullException(nameof(panel), $"[NullGuard] {nameof(panel)} is null.");
            }

            if (url == null)
            {
                throw new ArgumentNullException(nameof(url), $"[NullGuard] {nameof(url)} is null.");
            }

            // Only the path is used, so the panel argument is needed just for the null check.
            return Validate(url.Path);
        }

        public override bool ValidateUrl(NSSavePanel panel, NSUrl url, out NSError outError)
        {
            if (panel == null)
            {
                throw new ArgumentNullException(nameof(panel), $"[NullGuard] {nameof(panel)} is null.");
            }

            if (url == null)
            {
                throw new ArgumentNullException(nameof(url), $"[NullGuard] {nameof(url)} is null.");
            }

            // The parent and its ancestors can be shown and navigated but not confirmed; the error carries
            // the caller's message with code 1.
            if (!Validate(url.Path) || PathEx.IsSamePath(url.Path, _parentPath) || !PathEx.IsPathChildOf(url.Path, _parentPath))
            {
                outError = new NSError(new NSString(_validationMessage), 1);
                return false;
            }

            // The error must be cleared on success, because the panel treats a non-null error as a
            // failure message.
            outError = null;
            return true;
        }

        private bool Validate(string selectedPath)
        {
            // Paths are tested in both directions against the parent. Paths leading to the parent
            // and paths under it stay enabled, and anything unrelated is disabled.
            var isSameOrParent = PathEx.IsPathChildOf(selectedPath, _parentPath);
            var isChild = PathEx.IsPathChildOf(_parentPath, selectedPath);

            if (!isSameOrParent && !isChild)
            {
                return false;
            }

            // A path is rejected when IsSamePath or IsPathChildOf matches it against any
            // restricted entry. An empty restricted list rejects nothing here.
            return !_restrictedPaths.Any(restrictedPath =>
                PathEx.IsSamePath(selectedPath, restrictedPath) || PathEx.IsPathChildOf(selectedPath, restrictedPath));
        }
    }
}
