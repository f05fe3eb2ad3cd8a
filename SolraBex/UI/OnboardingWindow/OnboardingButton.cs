/*
 * A DriveButton subclass registered with the Objective-C runtime as OnboardingButton; it adds only
 * the two native constructors.
 */
using System;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    [Register("OnboardingButton")]
    public class OnboardingButton : Controls.DriveButton
    {
        public OnboardingButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public OnboardingButton([NotNull] NSCoder coder) : base(coder)
        {
            // The null check runs after the base constructor has already received coder.
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder));
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
