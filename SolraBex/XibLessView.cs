/*
 * A base NSView for views built in code. Each constructor (native handle, coder, frame, or
 * parameterless with an empty frame) calls the virtual Initialize, so subclasses do their setup
 * there, however the view is created.
 */
namespace Amazon.CloudDrive
{
    using System;

    using AppKit;

    using CoreGraphics;

    using Foundation;

    [Register("XibLessView")]
    public class XibLessView : NSView
    {
        #region Constructors

        public XibLessView(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public XibLessView(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        public XibLessView(CGRect frame)
            : base(frame)
        {
            this.Initialize();
        }

        public XibLessView()
            : base(CGRect.Empty)
        {
            this.Initialize();
        }

        /// <summary>
        /// Called from the base constructor body, before any subclass constructor body runs, so
        /// fields assigned only there are still unset.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        #endregion
    }
}
