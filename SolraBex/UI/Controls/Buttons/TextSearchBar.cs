/*
 * Lays out a text field with a search icon button to its right, and merges both controls'
 * Activated events into one stream of the field's text. The constraints pin the field to the
 * view's leading, top and bottom edges. The button is 20 points wide, sits 4 points after the
 * field and is pinned to the trailing edge. Enabled switches both controls together. Dispose
 * releases both controls and clears the fields, so the text-field properties work only before
 * disposal.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    /// <summary>
    /// A search field with a search button. Clicked gives the field's text when the button is
    /// clicked or Return is pressed in the field.
    /// </summary>
    public class TextSearchBar : NSView
    {
        private NSTextField _textField;
        private NSButton _searchButton;

        public TextSearchBar()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            _textField = new NSTextField { TranslatesAutoresizingMaskIntoConstraints = false };
            _searchButton = new NSButton
            {
                Title = string.Empty,
                Bordered = false,
                Image = NSImage.ImageNamed("NSSearchTemplate"),
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            AddSubview(_textField);
            AddSubview(_searchButton);
            // The field takes all the width left of the button and spans the view's full height.
            // The button is centred vertically rather than stretched.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_textField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0),
                NSLayoutConstraint.Create(_textField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0),
                NSLayoutConstraint.Create(_textField, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1.0f, 0),
                NSLayoutConstraint.Create(_searchButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _textField, NSLayoutAttribute.Trailing, 1.0f, 4),
                NSLayoutConstraint.Create(_searchButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0),
                NSLayoutConstraint.Create(_searchButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1.0f, 0),
                NSLayoutConstraint.Create(_searchButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 20)
            });

            // The controls themselves, not the fields Dispose clears: a subscription ended after the
            // bar's disposal (its picker's) still takes its handlers off.
            var textField = _textField;
            var searchButton = _searchButton;
            // FromEventPattern attaches handlers to both controls for each subscriber. The text is
            // read when Activated fires, so each value is the field's text at that moment.
            Clicked = Observable.FromEventPattern(h => textField.Activated += h, h => textField.Activated -= h)
                .Merge(Observable.FromEventPattern(h => searchButton.Activated += h, h => searchButton.Activated -= h))
                .Select(_ => textField.StringValue);
        }

        public IObservable<string> Clicked { get; }

        public string PlaceholderText
        {
            // Reads and writes go straight through to the text field. This works only before
            // Dispose, which sets the field to null.
            get => _textField.PlaceholderString;
            set => _textField.PlaceholderString = value;
        }

        public bool Enabled
        {
            get => _textField.Enabled;
            // Both controls are switched, so a disabled bar takes neither typing nor clicks.
            set
            {
                _textField.Enabled = value;
                _searchButton.Enabled = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The controls are disposed only on the disposing path, and the ?. guards make a
            // repeated Dispose skip them.
            if (disposing)
            {
                _textField?.Dispose();
                _searchButton?.Dispose();
            }
            // The fields are cleared on both the disposing and the finalizing path.
            _textField = null;
            _searchButton = null;
            base.Dispose(disposing);
        }
    }
}
