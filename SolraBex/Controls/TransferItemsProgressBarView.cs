/*
 * Shows transfer progress as an 8-point-high bar in the pending color, with a completed-color
 * subview pinned to its left, top and bottom edges. The subview's width is a multiple of the bar's
 * width. It starts at 0, and UpdateProgress swaps in a new width constraint that uses the given
 * fraction as its multiplier.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;

#pragma warning disable CS0618
namespace Amazon.CloudDrive.Controls
{
    public class TransferItemsProgressBarView : NSView
    {
        private NSView _transferItemsCompletedView;
        private NSLayoutConstraint _transferItemsCompletedViewWidthConstraint;

        public TransferItemsProgressBarView()
        {
            Initialize();
            CreateConstraints();
        }

        private void Initialize()
        {
            //create content views
            _transferItemsCompletedView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            //style views
            _transferItemsCompletedView.SetBackgroundColor(UIExtensions.ProgressBarCompletedItemsColor);
            this.SetBackgroundColor(UIExtensions.ProgressBarPendingItemsColor);
            TranslatesAutoresizingMaskIntoConstraints = false;

            //add views
            AddSubview(_transferItemsCompletedView);
        }

        /// <summary>
        /// The height constraint has no second item, so multiplier 0 leaves only the constant 8.
        /// The stored width constraint, starting at multiplier 0, is the one UpdateProgress later
        /// removes.
        /// </summary>
        private void CreateConstraints()
        {
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(this, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, multiplier: 0, constant: 8),

                NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, multiplier: 1, constant: 0),

                NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, multiplier: 1, constant: 0),

                NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, multiplier: 1, constant: 0),

                _transferItemsCompletedViewWidthConstraint = NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Width, multiplier: 0, constant: 0)
            });
        }

        /// <summary>
        /// The width constraint is replaced rather than edited because NSLayoutConstraint's
        /// multiplier is read-only. Progress is a fraction of the full width: 0.25 on a 200-point
        /// bar gives a 50-point completed part.
        /// </summary>
        public void UpdateProgress(float progress)
        {
            RemoveConstraint(_transferItemsCompletedViewWidthConstraint);
            _transferItemsCompletedViewWidthConstraint = NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Width,
                                                                                   NSLayoutRelation.Equal, this, NSLayoutAttribute.Width, multiplier: progress, constant: 0);
            AddConstraint(_transferItemsCompletedViewWidthConstraint);
        }
    }
}
