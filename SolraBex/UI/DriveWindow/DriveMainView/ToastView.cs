/*
 * Abstract base for the translucent blue toast views. Its constructor sets the background and 0.85
 * opacity. It then calls InternalAddSubviews and InternalAddConstraints in that order, so
 * subclasses create ToastTextView and any icon before constraining them. These overrides run
 * inside the base constructor, before any subclass constructor body. After that, Refresh only
 * changes the text.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using ObjCRuntime;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public abstract class ToastView : NSView
    {
        public ToastView()
        {
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.CloudDriveBlue);
            this.AlphaValue = .85f;

            InternalAddSubviews();
            InternalAddConstraints();
        }
        
        protected abstract void InternalAddSubviews();

        protected abstract void InternalAddConstraints();

        public virtual void Refresh(string message, string prefix, bool withPrefix)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "[NullGuard] message is null.");
            }

            if (prefix == null)
            {
                throw new ArgumentNullException("prefix", "[NullGuard] prefix is null.");
            }

            // prefix is a format string: prefix "Backing up {0}" with message "Photos" gives
            // "Backing up Photos". prefix must be non-null even when withPrefix is false.
            ToastTextView.StringValue = withPrefix ? string.Format(prefix, message) : message;
        }

        public virtual void Refresh(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "[NullGuard] message is null.");
            }

            ToastTextView.StringValue = message;
        }

        /// <summary>
        /// Null for toasts that create no icon.
        /// </summary>
        [CanBeNull]
        public NSImageView IconView { get; protected set; }

        public NSTextField ToastTextView { get; protected set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IconView?.Dispose();
                ToastTextView?.Dispose();
            }

            IconView = null;
            ToastTextView = null;
            base.Dispose(disposing);
        }
    }
}
