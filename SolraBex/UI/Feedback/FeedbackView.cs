/*
 * Builds a rounded, shadowed feedback bar with a title on the left, five star buttons, a send
 * button on the right and a small close button in the top-right corner, and exposes the user's
 * clicks as observables. A star click pushes its 1-based star number through a subject. The stars
 * only change colour when the owner calls UpdateViewOnRatingChange, which also enables the send
 * button. Initialize must create the submit button before the star row, because the star row's
 * constraints reference both the title field and the submit button. Dispose clears every control
 * field, after which the click properties return null.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using JetBrains.Annotations;
using System.Reactive;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.Feedback
{ 
    public class FeedbackView : RoundedNSView
    {
        private readonly string _title;

        private NSTextField _titleTextView;
        private NSStackView _starRatingStackView;
        private NSButton _closeButton;
        private NSButton _submitButton;

        /// <summary>
        /// Receives the 1-based star number on each star click; created in CreateStarRatingView and
        /// exposed as RatingChanged.
        /// </summary>
        private Subject<int> _ratingChanged;

        /// <summary>
        /// UpdateViewOnRatingChange ignores updates unless the star row holds exactly this many
        /// subviews.
        /// </summary>
        private const int StarCount = 5;

        /// <summary>
        /// Loaded once and shared by every instance; yellow marks selected stars, white unselected
        /// ones.
        /// </summary>
        private static readonly NSImage YellowStarIcon = NSImage.ImageNamed("star_icn_yellow");
        private static readonly NSImage WhiteStarIcon = NSImage.ImageNamed("star_icn_white");
        private static readonly NSImage CloseWindowIcon = NSImage.ImageNamed("close_window_icon");

        public FeedbackView([NotNull] string title)
        {
            // The title is required because it becomes the text field's StringValue during
            // Initialize.
            if (title == null) throw new ArgumentNullException(nameof(title));

            _title = title;
            Initialize();
        }

        private void Initialize()
        {
            // The view is sized and placed by Auto Layout, so whoever adds it must also constrain
            // its position.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = nameof(FeedbackView);
            BackgroundColor = UIExtensions.WindowChromeLightColor;
            CornerRadius = LayoutParams.FromLTRB(5);
            Shadow = new NSShadow();
            // Layer-backing is turned on before the layer's shadow values are written, since Layer
            // can be null on a view that is not layer-backed; the zero offset with radius 6
            // spreads the 40% opacity shadow evenly around all four edges.
            WantsLayer = true;
            Layer.ShadowOpacity = 0.4f;
            Layer.ShadowColor = UIExtensions.DefaultShadowColor.CGColor;
            Layer.ShadowOffset = CGSize.Empty;
            Layer.ShadowRadius = 6;

            // Order matters: the star row pins its left edge to the title field and its right edge
            // to the submit button, so if the stars were built first _submitButton would still be
            // null when that constraint is created.
            CreateTitleTextView();
            CreateSubmitButtonView();
            CreateStarRatingView();
            CreateCloseButtonView();
        }

        private void CreateTitleTextView()
        {
            // Selectable but not editable, so the title text can be copied but not changed.
            _titleTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = true,
                StringValue = _title,
                Alignment = NSTextAlignment.Left,
                Bordered = false,
                DrawsBackground = false,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(13)
            };

            // The title is capped at 260 points wide and centred vertically with at least 10
            // points above and below it, so the bar is at least the title height plus 20 tall.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(
                    _titleTextView,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.LessThanOrEqual,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    260),

                NSLayoutConstraint.Create(
                    _titleTextView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.GreaterThanOrEqual,
                    this,
                    NSLayoutAttribute.Top,
                    1,
                    10),

                NSLayoutConstraint.Create(
                    _titleTextView,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1,
                    0),

                NSLayoutConstraint.Create(
                    _titleTextView,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.LessThanOrEqual,
                    this,
                    NSLayoutAttribute.Bottom,
                    1,
                    -10),

                NSLayoutConstraint.Create(
                    _titleTextView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1,
                    20)
            });

            AddSubview(_titleTextView);

        }

        private void CreateStarRatingView()
        {
            _ratingChanged = new Subject<int>();

            var starButtons = new NSButton[StarCount];

            for (var i = 0; i < StarCount; i++)
            {
                // Copied into a fresh local on each pass so each handler reports its own star;
                // capturing i instead would make every button report 6, because i is 5 when the
                // loop ends.
                var rating = i + 1;
                starButtons[i] = DriveButton.ImageButton(WhiteStarIcon, new CGSize(30, 30));
                // Tag holds the star number so UpdateViewOnRatingChange can compare it with the
                // rating without relying on button order.
                starButtons[i].Tag = rating;
                starButtons[i].Activated += (sender, e) =>
                {
                    // Only reports the click; the star images change later, when the rating comes
                    // back through UpdateViewOnRatingChange.
                    _ratingChanged.OnNext(rating);
                };
            }

            _starRatingStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 5
            };

            _starRatingStackView.SetViews(starButtons, NSStackViewGravity.Center);

            // The star row fills the space between the title and the submit button, with a 10
            // point gap on each side, and is vertically centred.
            AddConstraints(
                NSLayoutConstraint.Create(
                    _starRatingStackView,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1,
                    0),

                NSLayoutConstraint.Create(
                    _starRatingStackView,
                    NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal,
                    _titleTextView,
                    NSLayoutAttribute.Right,
                    1,
                    10),

                NSLayoutConstraint.Create(
                    _starRatingStackView,
                    NSLayoutAttribute.Right,
                    NSLayoutRelation.Equal,
                    _submitButton,
                    NSLayoutAttribute.Left,
                    1,
                    -10));

            AddSubview(_starRatingStackView);
        }

        private void CreateCloseButtonView()
        {
            _closeButton = DriveButton.ImageButton(CloseWindowIcon, new CGSize(10, 10));

            // The close button's centre sits 10 points below the top edge and its trailing edge 5
            // points inside, so it stays in the top-right corner regardless of the vertical
            // centring used by the other controls.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(
                    _closeButton,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Top,
                    1,
                    10),

                NSLayoutConstraint.Create(
                    _closeButton,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    -5)
            });

            AddSubview(_closeButton);
        }

        private void CreateSubmitButtonView()
        {
            _submitButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_contextmenu_support_sendfeedback);
            // Stays disabled until UpdateViewOnRatingChange receives a nonzero rating; nothing in
            // this class disables it again.
            _submitButton.Enabled = false;

            // Fixed 122 by 29 point size, 20 points in from the trailing edge and vertically
            // centred.
            AddConstraints(
                NSLayoutConstraint.Create(
                    _submitButton,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1,
                    0),

                NSLayoutConstraint.Create(
                    _submitButton,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    -20),

                NSLayoutConstraint.Create(
                    _submitButton,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    122),

                NSLayoutConstraint.Create(
                    _submitButton,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    29));

            AddSubview(_submitButton);
        }

        /// <summary>
        /// Colours the stars and enables submit. For rating 3, tags 1 to 3 get the yellow icon and
        /// tags 4 and 5 the white one. A rating of 0, a null star row after Dispose, or a star row
        /// without exactly StarCount subviews leaves everything unchanged.
        /// </summary>
        public void UpdateViewOnRatingChange(int rating)
        {
            var ratingStarButtons = _starRatingStackView?.Subviews;

            if (ratingStarButtons == null || ratingStarButtons.Length != StarCount || rating == 0) return;

            _submitButton.Enabled = true;

            foreach (var view in ratingStarButtons)
            {
                // The cast holds because the star row's subviews are the buttons built in
                // CreateStarRatingView.
                var starButton = (NSButton)view;
                starButton.Image = starButton.Tag <= rating ? YellowStarIcon : WhiteStarIcon;
            }
        }

        /// <summary>
        /// Returns null after Dispose because the buttons are cleared there, which is why callers
        /// use null-conditional access.
        /// </summary>
        public IObservable<Unit> CloseButtonClick => _closeButton?.AsObservable();

        public IObservable<Unit> SubmitButtonClick => _submitButton?.AsObservable();

        /// <summary>
        /// A plain subject does not replay, so only clicks made after subscribing are delivered.
        /// </summary>
        public IObservable<int> RatingChanged => _ratingChanged;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.RemoveAllSubviews();
                _titleTextView?.Dispose();
                _starRatingStackView?.Dispose();
                _submitButton?.Dispose();
                _closeButton?.Dispose();
                _ratingChanged?.Dispose();
            }

            // Fields are cleared whether or not disposing is true, so afterwards the click
            // properties return null and UpdateViewOnRatingChange returns early.
            _titleTextView = null;
            _starRatingStackView = null;
            _submitButton = null;
            _closeButton = null;
            _ratingChanged = null;

            base.Dispose(disposing);
        }
    }
}
