/*
 * Holds an empty class registered under the Objective-C name and a generic NSViewController whose
 * parameterless constructor creates its view as a new T rather than loading it from a nib; each
 * constructor calls the virtual Initialize.
 */
namespace Amazon.CloudDrive
{
    using System;

    using AppKit;

    using Foundation;

    [Register("XibLessViewController")]
    public class XibLessViewController
    {
    }

    public class XibLessViewController<T> : NSViewController where T : NSView, new()
    {
        #region Constructors

        public XibLessViewController(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("InitWithCoder:")]
        public XibLessViewController(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        public XibLessViewController()
        {
            // The view is set before Initialize, so overrides can use it; the handle and coder
            // constructors create no T.
            this.View = new T();
            this.Initialize();
        }

        protected virtual void Initialize()
        {
        }

        #endregion
    }
}
