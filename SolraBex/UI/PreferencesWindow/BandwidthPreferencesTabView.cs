/*
 * Builds the bandwidth tab of a preferences window as a tab view item with two matching groups of
 * controls, one for uploads and one for downloads. Each group has a heading, a captioned slider, a
 * two-choice radio matrix, a right-aligned rate field and a unit label. Both constructors run
 * Initialize, which first creates every control and adds it to View, then pins them with Auto
 * Layout constraints that refer to those subviews. Callers get the sliders, rate fields,
 * radio-cell observables and check properties, and call SetSliderAndLabels to give a slider its
 * range and numbered labels. Dispose releases the matrices, rate fields and sliders before the
 * base item.
 */
namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    using AppKit;
    using CoreGraphics;
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Resources;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Upload and Download Bandwidth Preferences Tab View.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is a UI screen and requires that many imports be here.")]
    public class BandwidthPreferencesTabView : NSTabViewItem
    {
        /// <summary>
        /// Upload Rate Title Text.
        /// </summary>
        private NSTextField _uploadTitleLabel;

        /// <summary>
        /// Upload Slider Title Text.
        /// </summary>
        private NSTextField _uploadSliderTitleLabel;

        /// <summary>
        /// Upload Rate Text.
        /// </summary>
        private NSTextField _uploadRateLabel;

        /// <summary>
        /// Upload Radio Toggle Button Matrix.
        /// </summary>
        private NSMatrix _uploadToggleButtonMatrix;

        /// <summary>
        /// Upload Rate Input Field.
        /// </summary>
        private NSTextField _uploadRateInputField;

        /// <summary>
        /// Upload Rate Slider.
        /// </summary>
        private NSSlider _uploadSlider;

        /// <summary>
        /// Upload Rate KBS title label.
        /// </summary>
        private NSTextField _uploadRateKbsLabel;

        /// <summary>
        /// Download Rate Title Text.
        /// </summary>
        private NSTextField _downloadTitleLabel;

        /// <summary>
        /// Download Slider Title Text.
        /// </summary>
        private NSTextField _downloadSliderTitleLabel;

        /// <summary>
        /// Download Rate Text.
        /// </summary>
        private NSTextField _downloadRateLabel;

        /// <summary>
        /// Download Radio Toggle Button Matrix.
        /// </summary>
        private NSMatrix _downloadToggleButtonMatrix;

        /// <summary>
        /// Download Rate Input Field.
        /// </summary>
        private NSTextField _downloadRateInputField;

        /// <summary>
        /// Download Rate Slider.
        /// </summary>
        private NSSlider _downloadSlider;

        /// <summary>
        /// Download Rate KBS title label.
        /// </summary>
        private NSTextField _downloadRateKbsLabel;

        /// <summary>
        /// Gets the Upload Rate Input Field.
        /// </summary>
        public NSTextField UploadRateInputField
        {
            get
            {
                // Returns the field built in CreateAndAddViews; both constructors call Initialize,
                // so after construction this is set.
                return this._uploadRateInputField;
            }
        }

        /// <summary>
        /// Gets the Download Rate Input Field.
        /// </summary>
        public NSTextField DownloadRateInputField
        {
            get
            {
                // Same as the upload getter, for the download group's field.
                return this._downloadRateInputField;
            }
        }

        /// <summary>
        /// Gets the Upload Slider.
        /// </summary>
        public NSSlider UploadSlider
        {
            get
            {
                // Exposes the slider so callers can pass it to SetSliderAndLabels and read or
                // watch its value.
                return this._uploadSlider;
            }
        }

        /// <summary>
        /// Gets the Download Slider.
        /// </summary>
        public NSSlider DownloadSlider
        {
            get
            {
                // The download slider, configured the same way as the upload slider and positioned
                // under the download caption.
                return this._downloadSlider;
            }
        }

        /// <summary>
        /// Gets an Observable for the Upload Rate Don't Limit Radio Button.
        /// </summary>
        public IObservable<Unit> UploadRateDontLimitRadioButton
        {
            get
            {
                // Cell at row 0, column 0 of the two-row, one-column matrix is the first radio
                // choice, titled with the don't-limit string; the indexer yields an NSCell, so the
                // cast gives the NSButtonCell that the helpers' AsObservable extension is called
                // on.
                return ((NSButtonCell)this._uploadToggleButtonMatrix[0, 0]).AsObservable();
            }
        }

        /// <summary>
        /// Gets an Observable for the Upload Rate Limit To Radio Button.
        /// </summary>
        public IObservable<Unit> UploadRateLimitToRadioButton
        {
            get
            {
                // Row 1, column 0 is the second radio choice, titled with the limit-to string in
                // CreateAndAddViews.
                return ((NSButtonCell)this._uploadToggleButtonMatrix[1, 0]).AsObservable();
            }
        }

        /// <summary>
        /// Gets an Observable for the Download Rate Don't Limit Radio Button.
        /// </summary>
        public IObservable<Unit> DownloadRateDontLimitRadioButton
        {
            get
            {
                // Mirror of the upload don't-limit observable, taken from row 0 of the download
                // matrix.
                return ((NSButtonCell)this._downloadToggleButtonMatrix[0, 0]).AsObservable();
            }
        }

        /// <summary>
        /// Gets an Observable for the Download Rate Limit To Radio Button.
        /// </summary>
        public IObservable<Unit> DownloadRateLimitToRadioButton
        {
            get
            {
                // Mirror of the upload limit-to observable, taken from row 1 of the download
                // matrix.
                return ((NSButtonCell)this._downloadToggleButtonMatrix[1, 0]).AsObservable();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Amazon.CloudDrive.UI.PreferencesWindow.BandwidthPreferencesTabView" /> class.
        /// </summary>
        /// <param name="handle">Pointer to returned object.</param>
        public BandwidthPreferencesTabView(IntPtr handle) : base(handle)
        {
            // Used when the runtime wraps an existing native object by its handle; it still calls
            // Initialize, so the controls exist on either creation path.
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Amazon.CloudDrive.UI.PreferencesWindow.BandwidthPreferencesTabView" /> class.
        /// </summary>
        public BandwidthPreferencesTabView()
        {
            // Programmatic creation path, with the same setup as the handle constructor.
            this.Initialize();
        }

        /// <summary>
        /// Initialize Function.
        /// </summary>
        private void Initialize()
        {
            // Must come first: the constraints added next refer to these subviews, and Auto Layout
            // needs both items of a constraint inside View's hierarchy.
            this.CreateAndAddViews();
            // Pins the upload group 50 pt from View's top and leading edges. The slider caption
            // sits 10 below the heading and is indented 10 (x 60, 180×60). The slider starts 20 to
            // its right (x 260, 260×40). The rate label is 20 below the caption, with the radio
            // matrix 20 to its right. The rate field (70 wide) and unit label follow at 5 pt gaps,
            // bottom-aligned. The download heading sits 45 below the upload unit label, and the
            // same layout repeats.
            this.CreateConstraints();
        }

        /// <summary>
        /// Create and Add Views to the UI.
        /// </summary>
        private void CreateAndAddViews()
        {
            // Headings use 16 pt text in NormalFontColor, while the other labels use 13 pt in
            // NormalNonTitleTextColor. Non-editable, non-selectable, unbezeled and without a
            // background, the text field acts as a static label.
            this._uploadTitleLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_bandwidth_uploads_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(16),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Left
            };

            // Caption placed to the left of the upload slider, with its top level with the
            // slider's top.
            this._uploadSliderTitleLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_bandwidth_uploads_slider_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // Sizes the caption to its text, but the constraints later fix it at 180×60, and those
            // win once layout runs.
            this._uploadSliderTitleLabel.SizeToFit();

            // AllowsTickMarkValuesOnly makes the slider snap to tick marks; the tick count and
            // range are set only by SetSliderAndLabels.
            this._uploadSlider = new NSSlider()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                TickMarkPosition = NSTickMarkPosition.Below,
                AllowsTickMarkValuesOnly = true
            };

            // Label placed 20 pt below the slider caption; the radio matrix is top-aligned with it
            // on its right.
            this._uploadRateLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_upload_rate_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left,
            };

            // Mark - NSMatrix simulates mutually exclusive radio buttons in matrix with only one column
            var theButtonPrototype = new NSButtonCell() { Title = string.Empty };
            // Prototype cell that the matrix copies for each of its cells, so both choices draw as
            // radio buttons. Its empty title is replaced per cell below.
            theButtonPrototype.SetButtonType(NSButtonType.Radio);

            // Zero frame, because Auto Layout places the matrix. Radio mode keeps one cell
            // selected at a time. With 2 rows and 1 column the cells are [0,0] and [1,0], the
            // indices used by the properties above. AutoRecalculatesCellSize lets the cells grow
            // to fit their titles.
            this._uploadToggleButtonMatrix = new NSMatrix(
                new CGRect(),
                NSMatrixMode.Radio,
                theButtonPrototype,
                2,
                1)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = NSFont.SystemFontOfSize(13),
                AutoRecalculatesCellSize = true
            };

            // With a single column, Cells lists the cells in row order, so index 0 is row 0 (don't
            // limit) and index 1 is row 1 (limit to).
            var cells = this._uploadToggleButtonMatrix.Cells;
            cells[0].Title = Strings.clouddrive_desktop_preferences_bandwidth_dont_limit_title;
            cells[1].Title = Strings.clouddrive_desktop_preferences_bandwidth_limit_to_title;

            // Rate field with a white background and right-aligned text, created non-editable. It
            // is bottom-aligned with the matrix, so it sits level with the second radio choice.
            this._uploadRateInputField = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = true,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NonSelectableTextColor,
                BackgroundColor = NSColor.White,
                Alignment = NSTextAlignment.Right
            };

            // Unit label drawn 5 pt after the rate field and bottom-aligned with it.
            this._uploadRateKbsLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_bandwidth_rate,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // The download group repeats the upload group control for control, with the same
            // fonts, colors and flags.
            this._downloadTitleLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_bandwidth_downloads_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(16),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Left
            };

            // Caption for the download slider, laid out like the upload caption, 10 pt below the
            // download heading.
            this._downloadSliderTitleLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_bandwidth_downloads_slider_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // As with the upload caption, the fixed 180×60 constraints take over from this fitted
            // size.
            this._downloadSliderTitleLabel.SizeToFit();

            // Snaps to ticks like the upload slider; its range and ticks come from
            // SetSliderAndLabels.
            this._downloadSlider = new NSSlider()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                TickMarkPosition = NSTickMarkPosition.Below,
                AllowsTickMarkValuesOnly = true
            };

            // Left-hand label of the download radio row.
            this._downloadRateLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_download_rate_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left,
            };

            // Mark - NSMatrix simulates mutually exclusive radio buttons in matrix with only one column
            var theButtonPrototype2 = new NSButtonCell() { Title = string.Empty };
            // A separate prototype for the download matrix, configured exactly like the upload
            // one.
            theButtonPrototype2.SetButtonType(NSButtonType.Radio);

            // Same 2×1 radio layout as the upload matrix, so the download properties use the same
            // [0,0] and [1,0] indices.
            this._downloadToggleButtonMatrix = new NSMatrix(
                new CGRect(),
                NSMatrixMode.Radio,
                theButtonPrototype2,
                2,
                1)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = NSFont.SystemFontOfSize(13),
                AutoRecalculatesCellSize = true
            };

            // Row 0 gets the don't-limit title and row 1 gets the limit-to title, matching the
            // upload matrix.
            var cells2 = this._downloadToggleButtonMatrix.Cells;
            cells2[0].Title = Strings.clouddrive_desktop_preferences_bandwidth_dont_limit_title;
            cells2[1].Title = Strings.clouddrive_desktop_preferences_bandwidth_limit_to_title;

            // Download rate field with the same styling and placement rules as the upload field.
            this._downloadRateInputField = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = true,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NonSelectableTextColor,
                BackgroundColor = NSColor.White,
                Alignment = NSTextAlignment.Right
            };

            // Download unit label, 5 pt after the download rate field.
            this._downloadRateKbsLabel = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_bandwidth_rate,
                Font = NSFont.SystemFontOfSize(13),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // Label is the title shown on this item's tab.
            this.Label = Strings.clouddrive_desktop_preferences_bandwidth_title;

            // All upload controls are added to View before CreateConstraints runs, because the
            // constraints refer to them.
            this.View.AddSubview(_uploadTitleLabel);
            this.View.AddSubview(_uploadSliderTitleLabel);
            this.View.AddSubview(_uploadSlider);
            this.View.AddSubview(_uploadRateLabel);
            this.View.AddSubview(_uploadToggleButtonMatrix);
            this.View.AddSubview(_uploadRateInputField);
            this.View.AddSubview(_uploadRateKbsLabel);

            // Download controls are added to the same View, since their constraints chain off the
            // upload unit label and heading.
            this.View.AddSubview(_downloadTitleLabel);
            this.View.AddSubview(_downloadSliderTitleLabel);
            this.View.AddSubview(_downloadSlider);
            this.View.AddSubview(_downloadRateLabel);
            this.View.AddSubview(_downloadToggleButtonMatrix);
            this.View.AddSubview(_downloadRateInputField);
            this.View.AddSubview(_downloadRateKbsLabel);
        }

        /// <summary>
        /// Create Constraints.
        /// </summary>
        private void CreateConstraints()
        {
            // Mark - Autolayout Appendinx https://developer.apple.com/library/mac/documentation/Cocoa/Conceptual/AutolayoutPG/AutolayoutPG.pdf
            this.View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(
                    this._uploadTitleLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this.View, NSLayoutAttribute.Top, 1, 50),
                NSLayoutConstraint.Create(
                    this._uploadTitleLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this.View, NSLayoutAttribute.Leading, 1, 50),
                NSLayoutConstraint.Create(
                    this._uploadSliderTitleLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._uploadTitleLabel, NSLayoutAttribute.Bottom, 1, 10),
                NSLayoutConstraint.Create(
                    this._uploadSliderTitleLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadTitleLabel, NSLayoutAttribute.Leading, 1, 10),
                NSLayoutConstraint.Create(
                    this._uploadSliderTitleLabel,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 60),
                NSLayoutConstraint.Create(
                    this._uploadSliderTitleLabel,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 180),
                NSLayoutConstraint.Create(
                    this._uploadSlider,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadSliderTitleLabel, NSLayoutAttribute.Trailing, 1, 20),
                NSLayoutConstraint.Create(
                    this._uploadSlider,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._uploadSliderTitleLabel, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(
                    this._uploadSlider,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 260),
                NSLayoutConstraint.Create(
                    this._uploadSlider,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 40),

                NSLayoutConstraint.Create(
                    this._uploadRateLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._uploadSliderTitleLabel, NSLayoutAttribute.Bottom, 1, 20),
                NSLayoutConstraint.Create(
                    this._uploadRateLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadSliderTitleLabel, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(
                    this._uploadRateLabel,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 60),
                NSLayoutConstraint.Create(
                    this._uploadRateLabel,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 180),

                NSLayoutConstraint.Create(
                    this._uploadToggleButtonMatrix,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._uploadRateLabel, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(
                    this._uploadToggleButtonMatrix,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadRateLabel, NSLayoutAttribute.Trailing, 1, 20),

                NSLayoutConstraint.Create(
                    this._uploadRateInputField,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this._uploadToggleButtonMatrix, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(
                    this._uploadRateInputField,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadToggleButtonMatrix, NSLayoutAttribute.Trailing, 1, 5),
                NSLayoutConstraint.Create(
                    this._uploadRateInputField,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 70),

                NSLayoutConstraint.Create(
                    this._uploadRateKbsLabel,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this._uploadRateInputField, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(
                    this._uploadRateKbsLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadRateInputField, NSLayoutAttribute.Trailing, 1, 5),

                NSLayoutConstraint.Create(
                    this._downloadTitleLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._uploadRateKbsLabel, NSLayoutAttribute.Bottom, 1, 45),
                NSLayoutConstraint.Create(
                    this._downloadTitleLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._uploadTitleLabel, NSLayoutAttribute.Leading, 1, 0),

                // Gap between Title and Slider Title Label
                NSLayoutConstraint.Create(
                    this._downloadSliderTitleLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._downloadTitleLabel, NSLayoutAttribute.Bottom, 1, 10),
                NSLayoutConstraint.Create(
                    this._downloadSliderTitleLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._downloadTitleLabel, NSLayoutAttribute.Leading, 1, 10),
                NSLayoutConstraint.Create(
                    this._downloadSliderTitleLabel,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 60),
                NSLayoutConstraint.Create(
                    this._downloadSliderTitleLabel,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 180),

                // Gap betwen Slider Title and Slider
                NSLayoutConstraint.Create(
                    this._downloadSlider,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._downloadSliderTitleLabel, NSLayoutAttribute.Trailing, 1, 20),
                NSLayoutConstraint.Create(
                    this._downloadSlider,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._downloadSliderTitleLabel, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(
                    this._downloadSlider,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 260),
                NSLayoutConstraint.Create(
                    this._downloadSlider,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 40),

                // Gap between Slider and Rate Label
                NSLayoutConstraint.Create(
                    this._downloadRateLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._downloadSliderTitleLabel, NSLayoutAttribute.Bottom, 1, 20),
                NSLayoutConstraint.Create(
                    this._downloadRateLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._downloadSliderTitleLabel, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(
                    this._downloadRateLabel,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 60),
                NSLayoutConstraint.Create(
                    this._downloadRateLabel,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 180),

                // Gap between Rate Label and Toggle Button
                NSLayoutConstraint.Create(
                    this._downloadToggleButtonMatrix,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this._downloadRateLabel, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(
                    this._downloadToggleButtonMatrix,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._downloadRateLabel, NSLayoutAttribute.Trailing, 1, 20),

                NSLayoutConstraint.Create(
                    this._downloadRateInputField,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this._downloadToggleButtonMatrix, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(
                    this._downloadRateInputField,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._downloadToggleButtonMatrix, NSLayoutAttribute.Trailing, 1, 5),
                NSLayoutConstraint.Create(
                    this._downloadRateInputField,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 70),

                NSLayoutConstraint.Create(
                    this._downloadRateKbsLabel,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this._downloadRateInputField, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(
                    this._downloadRateKbsLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this._downloadRateInputField, NSLayoutAttribute.Trailing, 1, 5)
            });
        }

        /// <summary>
        /// Sets the Slider Title Labels.
        /// </summary>
        /// <param name="slider">Slider to set labesl.</param>
        /// <param name="min">Minimum Value.</param>
        /// <param name="max">Maximum Value.</param>
        /// <param name="value">Current Value.</param>
        public void SetSliderAndLabels(NSSlider slider, int min, int max, int value)
        {
            // A null slider would fail on the first property write, so it is rejected up front
            // with the parameter name.
            if (slider == null)
            {
                throw new ArgumentNullException("slider", "[NullGuard] slider is null.");
            }

            // An inverted range collapses to a single value. For example, min 3 and max 1 become
            // 3..3, giving one tick and one label.
            if (max < min)
            {
                max = min;
            }

            // Range first, then value. The value itself is not clamped by this method.
            slider.MinValue = min;
            slider.MaxValue = max;
            slider.IntValue = value;
            // One tick per integer in the range. For min 0 and max 10 that is 11 ticks one unit
            // apart, so with tick-only values the slider stops on whole numbers.
            slider.TickMarksCount = max - min + 1;

            // One label per tick, text i from min to max. The list is never empty, because max is
            // at least min after the clamp.
            var sliderTitleLabels = new List<NSTextField>();

            // Inclusive loop over the same integers as the ticks, so labels and ticks match one to
            // one.
            for (var i = min; i <= max; i++)
            {
                sliderTitleLabels.Add(
                    new NSTextField()
                    {
                        TranslatesAutoresizingMaskIntoConstraints = false,
                        Editable = false,
                        Selectable = false,
                        DrawsBackground = false,
                        Bezeled = false,
                        StringValue = i.ToString(),
                        Font = NSFont.SystemFontOfSize(12),
                        TextColor = UIExtensions.NormalFontColor,
                        Alignment = NSTextAlignment.Left
                    });
            }

            // Labels are added to View before any constraint refers to them.
            for (var i = 0; i < sliderTitleLabels.Count; i++)
            {
                this.View.AddSubview(sliderTitleLabels[i]);
            }

             // The first label starts 5 pt right of the slider's leading edge, directly under the
             // slider.
             this.View.AddConstraint(
                        NSLayoutConstraint.Create(
                            sliderTitleLabels[0],
                            NSLayoutAttribute.Leading,
                            NSLayoutRelation.Equal,
                            slider, NSLayoutAttribute.Leading, 1, 5));
            // Every label's top sits at the slider's bottom, so the numbers form one row beneath
            // the ticks.
            this.View.AddConstraint(
                        NSLayoutConstraint.Create(
                            sliderTitleLabels[0],
                            NSLayoutAttribute.Top,
                            NSLayoutRelation.Equal,
                            slider, NSLayoutAttribute.Bottom, 1, 0));

            // Each further label is placed relative to the previous one. With only one label this
            // loop does not run, so the 245/(Count-1) division never divides by zero.
            for (var i = 1; i < sliderTitleLabels.Count; i++)
            {
                // Spreads the labels over a 245 pt span from the first label. For min 1 and max 5
                // there are 5 labels, each 245/4 = 61.25 pt after the last, so the fifth is 245 pt
                // from the first.
                this.View.AddConstraint(
                        NSLayoutConstraint.Create(
                            sliderTitleLabels[i],
                            NSLayoutAttribute.Leading,
                            NSLayoutRelation.Equal,
                            sliderTitleLabels[i - 1], NSLayoutAttribute.Leading, 1, 245f / (sliderTitleLabels.Count - 1)));
                // Same top anchor as the first label, keeping the row level.
                this.View.AddConstraint(
                        NSLayoutConstraint.Create(
                            sliderTitleLabels[i],
                            NSLayoutAttribute.Top,
                            NSLayoutRelation.Equal,
                            slider, NSLayoutAttribute.Bottom, 1, 0));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Upload Toggle Don't Limit Check is checked.
        /// </summary>
        public bool UploadRateDontLimitCheck
        {
            get
            {
                // True only when the row 0 cell is On. Off or mixed both read as false.
                return this._uploadToggleButtonMatrix[0, 0].State == NSCellStateValue.On;
            }

            set
            {
                // Writes only this cell's state. The row 1 cell is left as it is by this setter.
                this._uploadToggleButtonMatrix[0, 0].State = value ? NSCellStateValue.On : NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Upload Toggle Limit To Check is checked.
        /// </summary>
        public bool UploadRateLimitToCheck
        {
            get
            {
                // Reads the row 1 (limit-to) cell of the upload matrix, with On as the only true
                // state.
                return this._uploadToggleButtonMatrix[1, 0].State == NSCellStateValue.On;
            }

            set
            {
                // Sets just the limit-to cell. A caller wanting one choice on and the other off
                // sets both properties.
                this._uploadToggleButtonMatrix[1, 0].State = value ? NSCellStateValue.On : NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Download Toggle Don't Limit Check is checked.
        /// </summary>
        public bool DownloadRateDontLimitCheck
        {
            get
            {
                // Row 0 of the download matrix, read the same way as the upload don't-limit check.
                return this._downloadToggleButtonMatrix[0, 0].State == NSCellStateValue.On;
            }

            set
            {
                // Writes the download don't-limit cell only.
                this._downloadToggleButtonMatrix[0, 0].State = value ? NSCellStateValue.On : NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Download Toggle Limit To Check is checked.
        /// </summary>
        public bool DownloadRateLimitToCheck
        {
            get
            {
                // Row 1 of the download matrix, with On as the only true state.
                return this._downloadToggleButtonMatrix[1, 0].State == NSCellStateValue.On;
            }

            set
            {
                // Writes the download limit-to cell only.
                this._downloadToggleButtonMatrix[1, 0].State = value ? NSCellStateValue.On : NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Releases Resources used by the View Controller.
        /// </summary>
        public void Dispose()
        {
            // Releases the two matrices, the two rate fields and the two sliders. These fields are
            // set by Initialize during construction, so none is null here.
            this._uploadToggleButtonMatrix.Dispose();
            this._downloadToggleButtonMatrix.Dispose();
            this._uploadRateInputField.Dispose();
            this._downloadRateInputField.Dispose();
            this._uploadSlider.Dispose();
            this._downloadSlider.Dispose();

            // Base disposal runs last, after this item's own controls have been released.
            base.Dispose();
        }
    }
}
