/*
 * Builds a status-table cell that shows a 22-point icon, a bold title with a second bold label
 * beside it, a sub-text of up to two lines, and a pair of buttons whose stack stays hidden until
 * the pointer enters the cell. InitializeViews creates the view tree and CreateConstraints
 * positions it. The constraint steps refer to the icon, text stacks and button stack, so those
 * views must already exist. UpdateTrackingAreas keeps one tracking area sized to the cell, and the
 * mouse handlers use it to show and hide the buttons. RefreshButtonClickActions rebinds both
 * button clicks to actions the caller supplies.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using CoreGraphics;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
	public class ErrorWindowIconLabelTableCell : TableCell
	{
		/// <summary>
		/// Passed to FillingView for the container and also used as the 12-point size of both bold
		/// title fonts.
		/// </summary>
		private const float Margin = 12;
		/// <summary>
		/// Holds the area installed by the latest UpdateTrackingAreas call; MouseExited compares
		/// events against it.
		/// </summary>
		private NSTrackingArea _trackingArea;

		private NSView _container;

		private NSStackView _textContainer;
		private NSImageView _iconView;
		private NSStackView _titleStackView;
		private NSTextField _titleTextView;
		private NSTextField _subTextView;
		private NSTextField _additionalInfoTextView;
		private NSStackView _buttonsContainer;
		private DriveButton _ctaButton;
		private DriveButton _dismissButton;

		private IDisposable _ctaClickedSubscription;
		private IDisposable _dismissClickedSubscription;

		public ErrorWindowIconLabelTableCell() : base(null)
		{
		}

		protected override void InitializeViews()
		{
			_container = new NSView
			{
				Identifier = "_container",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false
			};

			_iconView = new NSImageView
			{
				TranslatesAutoresizingMaskIntoConstraints = false
			};

			_container.AddSubview(_iconView);
			AddTextViews();
			// AddTextViews places its stack inside _container, while AddCtaButtons adds its stack
			// directly to the cell.
			AddCtaButtons();
			AddSubview(_container);
		}

		/// <summary>
		/// The icon is pinned to the container's leading edge, sized 22 by 22 and centered
		/// vertically; the text constraints that follow position text relative to this icon and to
		/// the button stack.
		/// </summary>
		protected override void CreateConstraints()
		{
			AddConstraints(
				_iconView.SameLeadingAs(_container),
				_iconView.WithHeight((nfloat)22),
				_iconView.WithWidth((nfloat)22),
				_iconView.CenteredVertically(_container)
			);

			AddTextConstraints();
			AddCtaButtonsConstraints();

			AddConstraints(_container.FillingView(this, Margin));
		}

		public NSImage Icon
		{
			set
			{
				// Assignments are ignored while _iconView is null, which is the case before
				// InitializeViews runs and after Dispose.
				if(_iconView != null)
				{
					_iconView.Image = value;
				}
			}
		}

		public NSTextField TextView => _titleTextView;

		public NSTextField SubTextView => _subTextView;

		public string TextValue
		{
			get => _titleTextView.StringValue;
			set => _titleTextView.StringValue = value;
		}

		public string SubTextValue
		{
			get => _subTextView.StringValue;
			set => _subTextView.StringValue = value;
		}

		public string AdditionalTextValue
		{
			get => _additionalInfoTextView.StringValue;
			set => _additionalInfoTextView.StringValue = value;
		}

		public string CtaButtonText
		{
			get => _ctaButton.Title;
			set => _ctaButton.Title = value;
		}

		public IObservable<Unit> CtaClicked => _ctaButton.AsObservable();

		public IObservable<Unit> DismissedClicked => _dismissButton.AsObservable();

		/// <summary>
		/// Throws ArgumentNullException for either null action before existing subscriptions are
		/// touched.
		/// </summary>
		public void RefreshButtonClickActions(Action ctaClicked, Action dismissClicked)
		{
			if (ctaClicked == null) { throw new ArgumentNullException(nameof(ctaClicked), "[NullGuard] ctaClicked is null."); }
			if (dismissClicked == null) { throw new ArgumentNullException(nameof(dismissClicked), "[NullGuard] dismissClicked is null."); }

			// Disposing the old subscriptions first means a click runs only the latest pair of
			// actions; without it, each call would add another handler to each button.
			_ctaClickedSubscription?.Dispose();
			_dismissClickedSubscription?.Dispose();

			// ObserveOn passes each click to RxApp.MainThreadScheduler, so the action runs there
			// rather than on the thread that raised the click.
			_ctaClickedSubscription = _ctaButton
				.AsObservable()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
					{
						ctaClicked();
					}
				);

			_dismissClickedSubscription = _dismissButton
				.AsObservable()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
					{
						dismissClicked();
					}
				);
		}

		private void AddTextViews()
		{
			_textContainer = new NSStackView
			{
				Identifier = "_textContainer",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Vertical,
				Alignment = NSLayoutAttribute.Leading
			};

			_titleStackView = new NSStackView
			{
				Identifier = "_titleStackView",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
				Spacing = 2
			};

			_titleTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				BackgroundColor = NSColor.Clear,
				TextColor = UIExtensions.PrimaryTextColor,
				Bordered = false,
				Editable = false,
				Selectable = false,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				Font = NSFont.BoldSystemFontOfSize(Margin),
				Alignment = NSTextAlignment.Left
			};

			_additionalInfoTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				BackgroundColor = NSColor.Clear,
				TextColor = UIExtensions.PrimaryTextColor,
				Bordered = false,
				Editable = false,
				Selectable = false,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				Font = NSFont.BoldSystemFontOfSize(Margin),
				Alignment = NSTextAlignment.Left
			};

			_subTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				BackgroundColor = NSColor.Clear,
				TextColor = UIExtensions.PrimaryTextColor,
				Bordered = false,
				Editable = false,
				Selectable = false,
				MaximumNumberOfLines = 2,
				Font = NSFont.SystemFontOfSize(10),
				Alignment = NSTextAlignment.Left
			};

			// With MaximumNumberOfLines at 2, longer sub-text is cut after the second line, and
			// the truncation is shown on that line.
			_subTextView.Cell.TruncatesLastVisibleLine = true;
			_titleStackView.SetViews(new NSView[] { _titleTextView, _additionalInfoTextView }, NSStackViewGravity.Leading);

			_textContainer.SetViews(new NSView[] { _titleStackView, _subTextView }, NSStackViewGravity.Center);
			_container.AddSubview(_textContainer);
		}

		private void AddTextConstraints()
		{
			// Compression resistance 500 is below the button stack's 900, so in a narrow row the
			// text views shrink and truncate before the buttons do; hugging 1000 keeps them from
			// stretching past their content.
			void SetCompressionAndHugging(NSView view)
			{
				view.SetContentCompressionResistancePriority(500, NSLayoutConstraintOrientation.Horizontal);
				view.SetContentHuggingPriorityForOrientation(1000, NSLayoutConstraintOrientation.Horizontal);
			}

			// The text stack fills the container's height and sits between the icon and the button
			// stack, offset by 8 and −20 through Plus.
			AddConstraints(
				_textContainer.SameHeightAs(_container),
				_textContainer.ToTheRightOf(_iconView).Plus((nfloat)8),
				_textContainer.CenteredVertically(_container),
				_textContainer.ToTheLeftOf(_buttonsContainer).Plus((nfloat)(-20))
			);

			SetCompressionAndHugging(_titleTextView);
			SetCompressionAndHugging(_additionalInfoTextView);
			SetCompressionAndHugging(_subTextView);
			SetCompressionAndHugging(_textContainer);
		}

		private void AddCtaButtons()
		{
			// Starts hidden; MouseEntered reveals it.
			_buttonsContainer = new NSStackView
			{
				Identifier = "_buttonsContainer",
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
				Hidden = true
			};

			// The retry string is only the initial title; CtaButtonText can replace it.
			_ctaButton = DriveButton.WhiteButton(Resources.Strings.clouddrive_desktop_retry);
			_ctaButton.HorizontalPadding = 8;
			_ctaButton.StrokeColor = UIExtensions.CloudDriveBlue;
			_ctaButton.StrokeWidth = 1;

			_dismissButton = DriveButton.TextButton(Resources.Strings.clouddrive_desktop_errorwindow_dismiss);

			_buttonsContainer.SetViews(new NSView[] { _ctaButton, _dismissButton }, NSStackViewGravity.Trailing);

			// Added to the cell rather than to _container, yet AddCtaButtonsConstraints aligns it
			// to _container's trailing, top and bottom edges.
			AddSubview(_buttonsContainer);
		}

		private void AddCtaButtonsConstraints()
		{
			_buttonsContainer.SetContentCompressionResistancePriority(900, NSLayoutConstraintOrientation.Horizontal);

			AddConstraints(
				_buttonsContainer.SameTrailingAs(_container),
				_buttonsContainer.SameBottomAs(_container),
				_buttonsContainer.SameTopAs(_container)
			);
		}

		protected override NSView TableCellView => _container;

		public override void MouseEntered(NSEvent theEvent)
		{
			// Throws on a null event; any other entered event shows the buttons, whatever tracking
			// area it came from.
			if(theEvent == null) { throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null."); }

			_buttonsContainer.Hidden = false;
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			if (theEvent == null) { throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null."); }

			// Only an exit from this cell's own tracking area hides the buttons; exits reported
			// for other areas leave them as they are.
			if (theEvent.TrackingArea == _trackingArea) {
				_buttonsContainer.Hidden = true;
			}
			base.MouseExited(theEvent);
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();

			// Removing the previous area before adding a new one keeps a single area that matches
			// the current Bounds; ActiveAlways tracks the pointer even when the window is not key.
			if (_trackingArea != null) {
				RemoveTrackingArea(_trackingArea);
			}

			_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
			AddTrackingArea(_trackingArea);
		}

		protected override void Dispose(bool disposing)
		{
			// Child views and the tracking area are disposed only when disposing, but the fields
			// are cleared in either case, so later access finds null.
			if (disposing)
			{
				_iconView?.Dispose();
				_titleTextView?.Dispose();
				_subTextView?.Dispose();
				_additionalInfoTextView?.Dispose();
				_titleStackView?.Dispose();
				_textContainer?.Dispose();
				_ctaButton?.Dispose();
				_dismissButton?.Dispose();
				_buttonsContainer?.Dispose();
				_trackingArea?.Dispose();
				_container?.Dispose();
			}

			_iconView = null;
			_titleTextView = null;
			_subTextView = null;
			_additionalInfoTextView = null;
			_titleStackView = null;
			_textContainer = null;
			_ctaButton = null;
			_dismissButton = null;
			_buttonsContainer = null;
			_trackingArea = null;
			_container = null;

			base.Dispose(disposing);
		}
	}
}
