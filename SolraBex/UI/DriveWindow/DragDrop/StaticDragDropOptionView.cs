/*
 * A drop target that shows an icon, a description and optional help text, and highlights itself
 * while a drag passes over it. The constructor registers the view for filename drags, builds the
 * subviews and their layout, and subscribes to the view model's Active flag. It then strips drag
 * registration from every descendant. The AppKit dragging callbacks write Active, and the
 * subscription reads it back on the main thread to swap the border color, icon and text colors. On
 * drop, file paths are read from the pasteboard and handed to the view model's drop option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DragDrop;

namespace Amazon.CloudDrive.UI.DriveWindow.DragDrop
{
    public class StaticDragDropOptionView : NSView
    {
        /// <summary>
        /// Uniform type identifier for a file URL. Paths are extracted in PerformDragOperation only
        /// when this type is on the pasteboard.
        /// </summary>
        private const string PasteboardUrlProperty = "public.file-url";

        /// <summary>
        /// Shared state between the two halves of the class: the dragging callbacks set its Active
        /// flag, and the subscription made in WireEvents reacts to it by restyling the view.
        /// </summary>
        private readonly StaticDragDropOptionViewModel _viewModel;
        private readonly NSImage _image;
        /// <summary>
        /// Shown in place of _image for as long as Active is true.
        /// </summary>
        private readonly NSImage _activeImage;
        private readonly string _description;
        private readonly string _helpText;

        /// <summary>
        /// Subscription to Active changes, created in WireEvents and released in Dispose.
        /// </summary>
        private IDisposable _activeSub;
        private NSImageView _iconView;
        private NSTextField _descriptionLabel;
        private NSTextField _helpTextLabel;

        /// <summary>
        /// Every argument is required. helpText defaults to an empty string, but passing null
        /// explicitly still throws.
        /// </summary>
        public StaticDragDropOptionView(StaticDragDropOptionViewModel viewModel, NSImage image, NSImage activeImage,
            string description, string helpText = "")
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _image = image ?? throw new ArgumentNullException(nameof(image));
            _activeImage = activeImage ?? throw new ArgumentNullException(nameof(activeImage));
            _description = description ?? throw new ArgumentNullException(nameof(description));
            _helpText = helpText ?? throw new ArgumentNullException(nameof(helpText));

            RegisterForDraggedTypes(new[] { NSPasteboard.NSFilenamesType });
            // This must run before the descendant walk below, because the subviews it creates must
            // exist before their drag registration can be removed.
            Initialize();

            // Only this view accepts drops, not its subviews
            this.PostOrderVisitDescendants(view => { view.UnregisterDraggedTypes(); });
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            // Giving the view a backing layer makes Layer available both for the border width set
            // here and for the border color that UpdateActive changes later.
            WantsLayer = true;
            // The 8-point border is always present. UpdateActive changes only its color, using
            // clear when inactive, so highlighting never changes the layout.
            Layer.BorderWidth = 8.0f;
            CreateViews();
            WireEvents();
        }

        private void CreateViews()
        {
            // ProportionallyDown shrinks a large image to fit but never enlarges a small one.
            _iconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = _image,
                ImageScaling = NSImageScale.ProportionallyDown
            };
            _descriptionLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                StringValue = _description,
                Editable = false,
                TextColor = UIExtensions.OverlayTextColor,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Font = NSFont.SystemFontOfSize(25.0f),
                LineBreakMode = NSLineBreakMode.ByWordWrapping
            };
            _helpTextLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                StringValue = _helpText,
                Editable = false,
                TextColor = UIExtensions.OverlayTextColor,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Font = NSFont.SystemFontOfSize(16.0f),
                LineBreakMode = NSLineBreakMode.ByWordWrapping
            };

            // Each subview gets only a horizontal center and one vertical anchor. Widths and
            // heights come from intrinsic content size, so the stack grows with the text length.
            var constraints = new[]
            {
                // Center icon above the center
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterX, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterY, 1.0f, -20.0f),

                // 10px below icon
                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterX, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _iconView,
                    NSLayoutAttribute.Bottom, 1.0f, 10.0f),

                // 10px below description
                NSLayoutConstraint.Create(_helpTextLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterX, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_helpTextLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _descriptionLabel, NSLayoutAttribute.Bottom, 1.0f, 10.0f)
            };

            // Subviews must be added before AddConstraints, because constraints between views
            // require the views to share a hierarchy.
            AddSubview(_iconView);
            AddSubview(_descriptionLabel);
            AddSubview(_helpTextLabel);
            AddConstraints(constraints);
        }

        private void WireEvents()
        {
            // ObservableForProperty emits only later changes, not the current value, so nothing is
            // restyled until Active first changes. ObserveOn moves the handler to the main thread
            // because it touches layers and views.
            _activeSub = _viewModel
                .ObservableForProperty(vm => vm.Active)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(active => { UpdateActive(active.Value); });
        }

        private void UpdateActive(bool active)
        {
            // Example: when Active is true, the border, the icon and both labels take the active
            // color and image; when it is false, the border is cleared and the normal image and
            // text color return.
            Layer.BorderColor = active ? UIExtensions.OverlayActiveColor.CGColor : NSColor.Clear.CGColor;

            _iconView.Image = active ? _activeImage : _image;

            var color = active ? UIExtensions.OverlayActiveColor : UIExtensions.OverlayTextColor;
            // A chained assignment, so both labels always share one color.
            _descriptionLabel.TextColor = _helpTextLabel.TextColor = color;
        }

        /// <summary>
        /// DraggingEnded, DraggingExited and PerformDragOperation all reset Active. This clears the
        /// highlight whether the drag leaves the view, is cancelled or drops.
        /// </summary>
        public override void DraggingEnded(NSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));

            _viewModel.Active = false;
        }

        public override void DraggingExited(NSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));

            _viewModel.Active = false;
        }

        /// <summary>
        /// Active is set before the drag is checked, so the highlight appears even when AcceptsDrag
        /// returns None.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));

            _viewModel.Active = true;
            return AcceptsDrag(sender);
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));

            var pasteboard = sender.DraggingPasteboard;

            // The item count is only a starting capacity; the real number of paths comes from the
            // property list below.
            var paths = new List<string>(pasteboard.PasteboardItems.Length);
            if (pasteboard.Types.Contains(PasteboardUrlProperty))
            {
                // The paths are read from the filenames property list, not from the URL type
                // checked above, and each element is converted from its NSString handle.
                var nsArray = pasteboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) as NSArray;
                for (uint i = 0; i < nsArray.Count; i++)
                {
                    paths.Add(NSString.FromHandle(nsArray.ValueAt(i)));
                }
            }

            // Drop paths into ViewModel
            if (paths.Count > 0)
            {
                // The drop is not awaited. Its task is passed to ObserveFaults and the method
                // continues straight away, so the drag session does not wait for the drop
                // handling.
                _viewModel.DragDropOption.OnDrop(paths).ObserveFaults();
            }

            _viewModel.Active = false;

            // Reports the drop as accepted even when no paths were found.
            return true;
        }

        private NSDragOperation AcceptsDrag(NSDraggingInfo sender)
        {
            var pasteboard = sender.DraggingPasteboard;
            // Offers Copy only when filenames are on the pasteboard; any other drag gets None.
            return pasteboard.Types.Contains(NSPasteboard.NSFilenamesType) ? NSDragOperation.Copy : NSDragOperation.None;
        }

        /// <summary>
        /// Managed cleanup happens only when disposing is true. Drag registration is removed first,
        /// then subviews are detached, the Active subscription is released and the labels and icon
        /// are disposed. base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnregisterDraggedTypes();
                this.RemoveAllSubviews();
                _activeSub.Dispose();
                _iconView?.Dispose();
                _descriptionLabel?.Dispose();
                _helpTextLabel?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
