/*
 * Shows one line of non-editable text centered in a container that fills the table row. The text
 * starts as a default empty-message string until StringValue replaces it; the constructor builds
 * and constrains the views, and Dispose releases them.
 */
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
	public class TextLabelRowView : TableRowView
	{
		private NSView _container;
		private NSTextField _textView;

		public TextLabelRowView()
		{
			TranslatesAutoresizingMaskIntoConstraints = false;
			WantsLayer = true;
			DrawsDivider = false;
			InitializeViews();
		}

		public string StringValue
		{
			get => _textView.StringValue;
			set
			{
				_textView.StringValue = value;
				// Marks the row for redraw after the text changes.
				NeedsDisplay = true;
			}
		}

		private void InitializeViews()
		{
			_container = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_container"
			};

			_textView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Bordered = false,
				Editable = false,
				Selectable = false,
				Alignment = NSTextAlignment.Left,
				StringValue = Resources.Strings.clouddrive_desktop_displayitememptymessage_default,
				Identifier = "_textView"
			};

			// Long text is shortened in the middle, keeping its start and end.
			_textView.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

			_container.AddSubview(_textView);
			AddSubview(_container);

			// The text is centered on both axes inside the container, and each of the container's
			// four edges equals the row's, with multiplier 1 and constant 0.
			AddConstraints(
				NSLayoutConstraint.Create(_textView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _container, NSLayoutAttribute.CenterX, 1, 0),
				NSLayoutConstraint.Create(_textView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _container, NSLayoutAttribute.CenterY, 1, 0),
				NSLayoutConstraint.Create(_container, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_container, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
				NSLayoutConstraint.Create(_container, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_container, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0)
			);
		}

		protected override void Dispose(bool disposing)
		{
			// Child views are disposed only when disposing, but the fields are always cleared
			// before the base call.
			if(disposing)
			{
				_textView?.Dispose();
				_container?.Dispose();
			}
			_textView = null;
			_container = null;
			base.Dispose(disposing);
		}
	}
}
