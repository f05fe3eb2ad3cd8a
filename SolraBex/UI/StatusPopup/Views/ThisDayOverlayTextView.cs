/*
 * Builds the text overlay for a "this day" notification: a vertical stack of four read-only,
 * centered, clear-backed labels. The labels show the day number, the abbreviated month in upper
 * case, a localized "memories from" caption, and either a single year or a localized start–end
 * year range. All text is computed once, in the constructor, from the ThisDayInfo passed in, and
 * nothing updates it afterwards. Dispose releases the four labels when disposing and always clears
 * their references.
 */
using System;
using System.Globalization;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos.Model;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class ThisDayOverlayTextView : NSStackView
    {
        /// <summary>
        /// Read only while the labels are built in the constructor.
        /// </summary>
        private readonly ThisDayInfo _thisDayInfo;
        private NSTextField _dayView;
        private NSTextField _monthView;
        private NSTextField _memoriesFromView;
        private NSTextField _startAndEndYearView;

        public ThisDayOverlayTextView(ThisDayInfo thisDayInfo)
        {
            if (thisDayInfo == null)
            {
                throw new ArgumentNullException(nameof(thisDayInfo), "[NullGuard] thisDayInfo is null.");
            }
            _thisDayInfo = thisDayInfo;
            AddViewsAndConstraints();
        }

        private void AddViewsAndConstraints()
        {
            // The stack is sized and positioned by constraints rather than by an autoresizing
            // mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            // Six points between each pair of labels.
            Spacing = 6;

            // The day number is the dominant element: 48-point salmon text, against 15 and 18
            // points for the other lines.
            _dayView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.SalmonColor,
                Font = NSFont.SystemFontOfSize(48),
                Identifier = nameof(_dayView),
                StringValue = $"{_thisDayInfo.Day}"
            };

            // GetAbbreviatedMonthName takes a 1-based month and throws ArgumentOutOfRangeException
            // outside 1–13. Example: Month 3 under an English culture gives "Mar", shown as "MAR".
            _monthView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.SecondaryButtonTextColor,
                Font = NSFont.SystemFontOfSize(15),
                Identifier = nameof(_monthView),
                StringValue = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(_thisDayInfo.Month).ToUpper() ?? ""
            };

            _memoriesFromView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.SecondaryButtonTextColor,
                Font = NSFont.SystemFontOfSize(18),
                Identifier = nameof(_memoriesFromView),
                StringValue = Strings.clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom
            };

            // A single year is shown on its own. Example: start 2015 and end 2019 are passed as
            // arguments 0 and 1 to the localized year-range format.
            var yearRangeString = _thisDayInfo.StartYear == _thisDayInfo.EndYear ?
                $"{_thisDayInfo.EndYear}" :
                string.Format(Strings.clouddrive_desktop_statuspopup_notification_thisdayyearformat, _thisDayInfo.StartYear, _thisDayInfo.EndYear);

            _startAndEndYearView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.SecondaryButtonTextColor,
                Font = NSFont.SystemFontOfSize(18),
                Identifier = nameof(_startAndEndYearView),
                StringValue = yearRangeString
            };

            // Top gravity stacks the labels from the top in array order: day, month, caption,
            // years.
            SetViews(new NSView[] { _dayView, _monthView, _memoriesFromView, _startAndEndYearView }, NSStackViewGravity.Top);
        }

        protected override void Dispose(bool disposing)
        {
            // Child labels are disposed only on an explicit dispose. Their references are cleared
            // in either case.
            if (disposing)
            {
                _dayView?.Dispose();
                _monthView?.Dispose();
                _memoriesFromView?.Dispose();
                _startAndEndYearView?.Dispose();
            }

            _dayView = null;
            _monthView = null;
            _memoriesFromView = null;
            _startAndEndYearView = null;
            base.Dispose(disposing);
        }
    }
}
