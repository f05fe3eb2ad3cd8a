/*
 * Builds a picker screen's frame: a root view with a title strip pinned to the top, a strip with
 * Cancel and primary-action buttons pinned to the bottom, and a middle content area that each
 * subclass supplies through AddContentView. The constructor stores the view model, then creates
 * the two click subjects, then the header, footer and content views in that order, and finally
 * wires the buttons. Button clicks are re-emitted on the main-thread scheduler through
 * CancelClicked and PrimaryButtonClicked. Dispose tears down the subscriptions, the subjects and
 * the views.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using UI;
    using UI.Controls;
    using Amazon.CloudDrive.Helpers;
    using AppKit;

    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public abstract class BasePickerViewController<TViewModel> : NSViewController
        where TViewModel : ReactiveLiteObject
    {
        // ReSharper disable MemberCanBePrivate.Global
        protected NSView HeaderViewContainer = null;
        protected NSView FooterViewContainer = null;

        private NSTextField _pickerTitleView = null;
        // ReSharper disable once MemberCanBePrivate.Global
        public string PickerTitle
        {
            // Write-only; null or empty text is ignored, and nothing happens while
            // _pickerTitleView is null, for example when an override of CreateHeaderView skips the
            // base call.
            set
            {
                if (_pickerTitleView != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _pickerTitleView.StringValue = value;
                        View.NeedsDisplay = true;
                    }
                }
            }
        }

        public string PrimaryActionButtonText
        {
            // The primary button is created with an empty title, so this setter is what gives it a
            // label; null or empty values are ignored and leave the current title.
            set
            {
                if (PrimaryActionButton != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        PrimaryActionButton.Title = value;
                        View.NeedsDisplay = true;
                    }
                }
            }
        }

        private DriveButton _cancelButton = null;
        protected DriveButton PrimaryActionButton = null;

        /// <summary>
        /// Both subjects are created in Initialize before any view exists and are exposed only
        /// through the IObservable&lt;Unit&gt; properties, so consumers subscribe rather than emit.
        /// </summary>
        private Subject<Unit> _cancelClicked;
        public IObservable<Unit> CancelClicked => _cancelClicked;

        private Subject<Unit> _primaryButtonClicked;
        public IObservable<Unit> PrimaryButtonClicked => _primaryButtonClicked;

        /// <summary>
        /// Created in WireEvents, so it stays null if an override skips the base call; Dispose
        /// copes with that through the null-conditional call.
        /// </summary>
        protected CompositeDisposable Scope { get; private set; }
        protected TViewModel ViewModel { get; private set; }

        /// <summary>
        /// Initialize calls the virtual view-building and wiring methods from this base
        /// constructor, so overrides run before any derived constructor body: they can use
        /// ViewModel but not state set in that body.
        /// </summary>
        protected BasePickerViewController(TViewModel viewModel)
        {
            ViewModel = viewModel;
            Initialize();
        }

        private void Initialize()
        {
            _cancelClicked = new Subject<Unit>();
            _primaryButtonClicked = new Subject<Unit>();
            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "PickerView",
            };

            CreateHeaderView();
            CreateFooterView();
            AddContentView();
        }

        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
        protected virtual void CreateHeaderView()
        {
            HeaderViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "HeaderViewContainer",
            };

            HeaderViewContainer.SetBackgroundColor(UIExtensions.LightGrayTabBackground);

            _pickerTitleView = new NSTextField
            {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_pickerTitleView),
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.NormalFontColor,
            };

            HeaderViewContainer.AddSubview(_pickerTitleView);

            View.AddSubview(HeaderViewContainer);

            // Header is 58 points high and pinned to the top, leading and trailing edges of View;
            // the title sits vertically centred, 25 points in from the leading edge.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(HeaderViewContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 58),
                NSLayoutConstraint.Create(HeaderViewContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(HeaderViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(HeaderViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_pickerTitleView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, HeaderViewContainer, NSLayoutAttribute.CenterY,1, 0),
                NSLayoutConstraint.Create(_pickerTitleView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, HeaderViewContainer, NSLayoutAttribute.Leading,1, 25)
            });
        }

        protected virtual void CreateFooterView()
        {
            FooterViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FooterViewContainer",
            };

            FooterViewContainer.SetBackgroundColor(UIExtensions.LightGrayTabBackground);

            _cancelButton = DriveButton.SecondaryButton(Resources.Strings.clouddrive_desktop_clouddrivepicker_cancelbutton);
            _cancelButton.Identifier = nameof(_cancelButton);
            // Escape activates Cancel from the keyboard.
            _cancelButton.KeyEquivalent = "\u001B";

            PrimaryActionButton = DriveButton.PrimaryButton(String.Empty);
            PrimaryActionButton.Identifier = $"{nameof(PrimaryActionButton)}";
            // Return activates the primary button from the keyboard.
            PrimaryActionButton.KeyEquivalent = "\r";


            FooterViewContainer.AddSubview(_cancelButton);
            FooterViewContainer.AddSubview(PrimaryActionButton);

            View.AddSubview(FooterViewContainer);

            // Footer is 50 points high and pinned to the bottom and sides; the primary button sits
            // 25 points in from the trailing edge and Cancel 11 points to its left, both
            // vertically centred.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(FooterViewContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
                NSLayoutConstraint.Create(FooterViewContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(FooterViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(FooterViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(PrimaryActionButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, FooterViewContainer, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(PrimaryActionButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, FooterViewContainer, NSLayoutAttribute.Trailing, 1, -25),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, FooterViewContainer, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, PrimaryActionButton, NSLayoutAttribute.Leading, 1, -11),
            });
        }

        protected virtual void WireEvents()
        {
            // The base WireEvents reads _cancelButton and PrimaryActionButton, so it depends on
            // the base CreateFooterView having run first.
            Scope = new CompositeDisposable();
            
            // Clicks are moved onto the main-thread scheduler before being forwarded, so
            // subscribers to CancelClicked run there; each subscription is passed to WithScope
            // with Scope, which Dispose disposes first.
            _cancelButton.AsObservable()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => _cancelClicked.OnNext(Unit.Default))
                .WithScope(Scope);

            PrimaryActionButton.AsObservable()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => _primaryButtonClicked.OnNext(Unit.Default))
                .WithScope(Scope);
        }

        /// <summary>
        /// Called last in CreateAndAddViews, after the header and footer containers have been added
        /// to View.
        /// </summary>
        protected abstract void AddContentView();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions go first so no click is forwarded into a disposed subject; the
                // subjects follow, then the views. The fields are cleared even when disposing is
                // false, and the base call comes last.
                Scope?.Dispose();
                _cancelClicked?.Dispose();
                _primaryButtonClicked?.Dispose();

                HeaderViewContainer?.Dispose();
                _pickerTitleView?.Dispose();
                FooterViewContainer?.Dispose();
                _cancelButton?.Dispose();
                PrimaryActionButton?.Dispose();
            }

            Scope = null;
            _cancelClicked = null;
            _primaryButtonClicked = null;
            HeaderViewContainer = null;
            _pickerTitleView = null;
            FooterViewContainer = null;
            _cancelButton = null;
            PrimaryActionButton = null;

            base.Dispose(disposing);
        }
    }
}
