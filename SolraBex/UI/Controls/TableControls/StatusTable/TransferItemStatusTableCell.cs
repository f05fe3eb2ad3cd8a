/*
 * Status-column cell for a transfer item. It shows a rotating status icon followed by either a
 * hyperlink button, when the item can be viewed, or a status text label. Setting Item drops the
 * old progress subscription, resets stored progress when the item has changed, redraws the icon
 * and text, and, for a file in Processing, listens to the item's PropertyChanged. Progress is kept
 * as a whole percent in a long accessed through Interlocked, and it only ever increases. Clicking
 * the hyperlink calls HyperlinkClickAction with the current item.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using CoreGraphics;
using Splat;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TransferItemStatusTableCell : AnimatingIconWithViewTableCell
    {
        /// <summary>
        /// The getter is private. AnimateIcon and the hyperlink handler read it, so Item must be
        /// set before either of them runs.
        /// </summary>
        public IDisplayItem Item
        {
            private get => _item;
            set => OnTransferItemUpdated(value);
        }
        
        public NSColor TextColor
        {
            get => _statusLabel.TextColor;
            set
            {
                if (_statusLabel != null)
                {
                    _statusLabel.TextColor = value;
                }
            }
        }

        /// <summary>
        /// A null title is stored as an empty string.
        /// </summary>
        public string HyperLinkTitle
        {
            get => _hyperlinkButton?.Title;
            set
            {
                if (_hyperlinkButton != null)
                {
                    _hyperlinkButton.Title = value ?? "";
                }
            }
        }

        public Action<IDisplayItem> HyperlinkClickAction { private get; set; }

        /// <summary>
        /// Whole percent, as stored by TryUpdateCurrentProgress. Interlocked.Read lets any thread
        /// read the 64-bit field.
        /// </summary>
        public int CurrentProgress => (int) Interlocked.Read(ref _progress);

        /// <summary>
        /// Only ever raises the value. For example, with 40 stored, a newValue of 35 leaves 40 in
        /// place, while 41 stores 41.
        /// </summary>
        public void TryUpdateCurrentProgress(int newValue)
        {
            if (newValue > CurrentProgress)
                Interlocked.Exchange(ref _progress, newValue);
        }

        private void OnTransferItemUpdated(IDisplayItem item)
        {
            // The old subscription is always dropped; stored progress is reset only when the item
            // changes.
            _progressSubscription?.Dispose();
            // Setting the same item again keeps any higher percent already recorded.
            if (_item != item)
                Interlocked.Exchange(ref _progress, 0);

            _item = item;
            // Progress is scaled by 100 and rounded up. For example, 0.421 becomes 42.1 and then
            // 43.
            TryUpdateCurrentProgress((int) Math.Ceiling(_item.Progress * 100));
            UpdateView();
            SubscribeForProgress();
        }

        private void UpdateView()
        {
            // A status with no entry in the table falls back to the waiting icon.
            Icon = _statusImages.TryGetValue(_item.UserStatus, out NSImage icon)
                        ? icon
                        : _statusWaitingIcon;

            // The previous label or button is removed before the view for this item is added.
            _statusInfoView.RemoveAllSubviews();

            NSView displayView;
            if (_item.CanViewItem)
            {
                ToolTip = String.Empty;
                // The button title is set only for the photo library permission error. Otherwise
                // the button keeps its current title, such as one set through HyperLinkTitle. In
                // both cases the tooltip ends up as StatusToolTip.
                if (_item.Status == TransferStatus.Errored &&
                    _item.ErrorCode == TransferError.NeedsPhotoLibraryPermissions)
                {
                    ToolTip = _item?.StatusToolTip;
                    _hyperlinkButton.Title = _item.ErrorCode.GetShortString();
                }
                ToolTip = _item?.StatusToolTip;
                _statusInfoView.AddSubview(_hyperlinkButton);
                displayView = _hyperlinkButton;
            }
            else
            {
                // Shows DisplayStatusString once any progress exists, and StatusString before
                // that.
                _statusLabel.StringValue = (_item.Progress > 0)
                    ? _item.DisplayStatusString
                    : _item.StatusString;
                ToolTip = _item.StatusToolTip;
                // Other states get the label's original colour, so a reused cell that once showed a
                // failure does not keep the error colour.
                TextColor = _item.UserStatus == UserStatus.Failed ? UIExtensions.ErrorTextColor : _defaultTextColor;
                _statusInfoView.AddSubview(_statusLabel);
                displayView = _statusLabel;
            }

            // Pins the chosen view's leading edge, height and width to the status container. The
            // constraints are added to this cell, which is an ancestor of both views.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(displayView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _statusInfoView, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(displayView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    _statusInfoView, NSLayoutAttribute.Height, 1.0f, 0.0f),
                NSLayoutConstraint.Create(displayView, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                    _statusInfoView, NSLayoutAttribute.Width, 1.0f, 0.0f),
            });
        }

        private void SubscribeForProgress()
        {
            // Non-file items and items not in Processing get no subscription.
            // OnTransferItemUpdated has already disposed the earlier one.
            if (_item.TargetType != TargetType.File)
            {
                return;
            }
            
            if (_item.Status != TransferStatus.Processing)
            {
                _progressSubscription?.Dispose();
                return;
            }

            if (_item.Progress > 0)
            {
                UpdateProgress(_item, null);
            }

            // Every PropertyChanged event goes to UpdateProgress, whichever property changed.
            // There is no sampling or scheduler here, so UpdateProgress hops to the main thread
            // itself.
            _progressSubscription = (from update in Observable
                                                   .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                                                       h => _item.PropertyChanged += h,
                                                       h => _item.PropertyChanged -= h)
                select update).Subscribe(e =>
            {
                UpdateProgress(e.Sender, e.EventArgs);
            });
        }

        /// <summary>
        /// Returns early unless the item is still Processing and the rounded-up percent is above
        /// the stored one. For example, with 43 stored, a Progress of 0.43 gives 43 and is ignored,
        /// while 0.435 gives 44 and is applied. A sender that is not an IDisplayItem throws.
        /// </summary>
        private void UpdateProgress(object sender, PropertyChangedEventArgs e)
        {
            var displayItem = sender as IDisplayItem;
            if (displayItem == null)
            {
                throw new ArgumentException("sender object is not of type IDisplayItem");
            }
            int newProgress = (int) Math.Ceiling(displayItem.Progress * 100);
            if (_item.Status != TransferStatus.Processing || CurrentProgress >= newProgress)
            {
                return;
            }

            // The label write and the progress store run on the main thread.
            BeginInvokeOnMainThread(() =>
            {
                _statusLabel.StringValue = displayItem.DisplayStatusString;
                TryUpdateCurrentProgress(newProgress);
            });
        }

        /// <summary>
        /// Called from the delegate's DidAddRowView. The icon rotates only while UserStatus is
        /// Processing.
        /// </summary>
        public void AnimateIcon()
        {
            if (Item.UserStatus != UserStatus.Processing)
            {
                StopAnimating();
            }
            else
            {
                StartAnimating();
            }
        }

        protected override NSView SubView => _statusInfoView;

        /// <summary>
        /// Runs from the TableCell constructor after InitializeViews, so _hyperlinkButton already
        /// exists. The handler reads Item at click time and so reports the item currently shown.
        /// </summary>
        protected override void WireEvents()
        {
            _scope?.Dispose();
            _scope = new CompositeDisposable();
            _hyperlinkButton.AsObservable().Subscribe(_ =>
            {
                HyperlinkClickAction?.Invoke(Item);
            }).WithScope(_scope);
            
            base.WireEvents();
        }

        protected override void InitializeViews()
        {
            _statusLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
            };

            _statusLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // Captured before any error colour is applied, so UpdateView can restore the label's
            // original colour.
            _defaultTextColor = _statusLabel.TextColor;
            
            _hyperlinkButton = DriveButton.HyperlinkButton(string.Empty);

            _statusInfoView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
            };
            // _item is still null during construction, so the label is always the initial content.
            _statusInfoView.AddSubview(_item?.CanViewItem ?? false ? _hyperlinkButton : (NSView) _statusLabel);

            base.InitializeViews();
        }

        /// <summary>
        /// Disposes the click subscription, both views, the container and the progress
        /// subscription. The icon layer and the image views are left to the base classes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _statusLabel?.Dispose();
                _hyperlinkButton?.Dispose();
                _statusInfoView?.Dispose();
                _progressSubscription?.Dispose();
            }

            _scope = null;
            _statusLabel = null;
            _hyperlinkButton = null;
            _statusInfoView = null;
            _progressSubscription = null;
            base.Dispose(disposing);
        }

        /* ------------ Status Icons ----------------- */
        private static readonly NSImage _statusSuccessIcon = NSImage.ImageNamed("icon-statusWindow-success22");
        private static readonly NSImage _statusWaitingIcon = NSImage.ImageNamed("icon-statusWindow-waiting");
        private static readonly NSImage _statusErrorIcon = NSImage.ImageNamed("icon-statusWindow-error22");
        private static readonly NSImage _statusProcessingIcon = NSImage.ImageNamed("icon-statusWindow-loading");
        private static readonly NSImage _statusCancelIcon = NSImage.ImageNamed("icon-statusWindow-cancel");
        private static readonly NSImage _statusAttentionIcon = NSImage.ImageNamed("icon-statusWindow-attention");
        /// <summary>
        /// Maps each user status to its icon, with Canceled and Skipped sharing the cancel icon.
        /// Static fields initialise in textual order, so the icon fields above are already set when
        /// this dictionary is built.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<UserStatus, NSImage> _statusImages =
            new System.Collections.Generic.Dictionary<UserStatus, NSImage>()
            {
                {UserStatus.Completed, _statusSuccessIcon},
                {UserStatus.Failed, _statusErrorIcon },
                {UserStatus.Processing, _statusProcessingIcon},
                {UserStatus.Waiting, _statusWaitingIcon},
                {UserStatus.NeedsUserAttention, _statusAttentionIcon},
                {UserStatus.Canceled, _statusCancelIcon},
                {UserStatus.Skipped, _statusCancelIcon},
            };

        private IDisplayItem _item;
        private NSView _statusInfoView;
        private NSTextField _statusLabel;
        private NSColor _defaultTextColor;
        private DriveButton _hyperlinkButton;
        private CompositeDisposable _scope;
        private IDisposable _progressSubscription;
        /// <summary>
        /// Stored as a long so that Interlocked can read and exchange it. Holds a percent from 0
        /// upward.
        /// </summary>
        private long _progress;
    }
}
