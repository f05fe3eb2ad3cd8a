/*
 * Models the onboarding window's page flow: which page is shown and what its footer buttons do.
 * FtueState picks its starting page from the window source. It fills Pages with one FtuePageDetail
 * per page, each holding up to two FtueAction objects that wrap a callback as a command with a
 * label and image name. The view calls OnPrimaryAction or OnSecondaryAction, which run the current
 * page's action. That action either moves Page to the folder page, or records a metric and hands a
 * completed flag to the owner's callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI.Commands;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    [ExcludeFromCodeCoverage]
    public sealed class FtueAction
    {
        [CanBeNull]
        public ICommand Action { get; private set; }

        [CanBeNull]
        public string ActionString { get; private set; }

        [CanBeNull]
        public string ActionImageName { get; private set; }

        /// <summary>
        /// Builds an action whose command is null when no delegate is given. The label is set to
        /// null when it is empty or when there is no delegate, so an action without a command
        /// carries no text. The image name is kept as passed.
        /// </summary>
        [NotNull]
        public static FtueAction Create(Action<object> action = null, string actionString = null, string actionImagename = null)
        {
            return new FtueAction
            {
                Action = action == null ? null : new DelegateCommand(action),
                ActionString = string.IsNullOrEmpty(actionString) || action == null ? null : actionString,
                ActionImageName = actionImagename,
            };
        }

        public void Execute()
        {
            // Runs the command with a null parameter, which the callbacks below ignore; does
            // nothing for an action created without a delegate.
            Action?.Execute(null);
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class FtuePageDetail
    {
        public FtuePageDetail(FtueAction primaryAction = null, FtueAction secondaryAction = null)
        {
            PrimaryAction = primaryAction;
            SecondaryAction = secondaryAction;
        }

        [CanBeNull]
        public FtueAction PrimaryAction { get; }

        [CanBeNull]
        public FtueAction SecondaryAction { get; }
    }

    public sealed class FtueState : ReactiveLiteObject
    {
        private FtuePage _page;
        private readonly Action<bool> _onCompleted;

        public FtueState([NotNull] Action<bool> onCompleted, bool defaultFoldersAvailable, FtueWindowSource source)
        {
            Guard.ArgNotNull(onCompleted, nameof(onCompleted));
            Pages = new Dictionary<FtuePage, FtuePageDetail>();
            _onCompleted = onCompleted;
            // Welcome is the first page on first launch; a window opened from the get-started path
            // goes straight to folder configuration.
            switch (source)
            {
                case FtueWindowSource.FirstTimeOpened:
                    _page = FtuePage.Welcome;
                    break;
                case FtueWindowSource.GetStarted:
                    _page = FtuePage.ConfigureDefaultFolders;
                    break;
            }
            SetupPages(defaultFoldersAvailable);
        }

        public FtuePage Page
        {
            get => _page;
            set
            {
                // PageDetail is derived from Page, so bindings to it are notified here on each set
                // as well.
                RaiseAndSetIfChanged(ref _page, value);
                RaisePropertyChanged(nameof(PageDetail));
            }
        }

        [CanBeNull]
        public FtuePageDetail PageDetail => Pages[Page];

        [NotNull]
        public IDictionary<FtuePage, FtuePageDetail> Pages { get; }

        public void OnPrimaryAction()
        {
            PageDetail?.PrimaryAction?.Execute();
        }

        public void OnSecondaryAction()
        {
            PageDetail?.SecondaryAction?.Execute();
        }

        /// <summary>
        /// The Welcome page's primary action depends on whether a default folder exists: with one
        /// it advances to folder configuration, and without one it ends the flow through the
        /// completion callback with false. The folder page has only a primary action, which ends
        /// the flow with true; its secondary is null, so the view hides that button.
        /// </summary>
        private void SetupPages(bool defaultFoldersAvailable)
        {
            if (defaultFoldersAvailable)
            {
                Pages[FtuePage.Welcome] = new FtuePageDetail(
                    FtueAction.Create(ConfigureFoldersAction, Resources.Strings.clouddrive_desktop_ftuewindow_welcomepage_next),
                    FtueAction.Create(SkipAction, Resources.Strings.clouddrive_desktop_ftuewindow_welcomepage_skipsetup));
            }
            else
            {
                Pages[FtuePage.Welcome] = new FtuePageDetail(
                    FtueAction.Create(WelcomeDoneAction, Resources.Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done),
                    FtueAction.Create(SkipAction, Resources.Strings.clouddrive_desktop_ftuewindow_welcomepage_skipsetup));
            }

            Pages[FtuePage.ConfigureDefaultFolders] = new FtuePageDetail(
                FtueAction.Create(ConfigureFoldersDoneAction, Resources.Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done),
                null);
        }

        private void ConfigureFoldersDoneAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Done, 1, FtueWindowViewModel.EventTag, FtueWindowViewModel.FolderSelectPage);
            // The only place that passes true; the owner's callback uses it to start backups of
            // the chosen folders.
            _onCompleted.Invoke(true);
        }

        private void SkipAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Skip, 1, FtueWindowViewModel.EventTag, FtueWindowViewModel.WelcomePage);
            _onCompleted.Invoke(false);
        }

        private void WelcomeDoneAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Done, 1, FtueWindowViewModel.EventTag, FtueWindowViewModel.WelcomePage);
            _onCompleted.Invoke(false);
        }

        private void ConfigureFoldersAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Next, 1, FtueWindowViewModel.EventTag, FtueWindowViewModel.WelcomePage);
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, FtueWindowViewModel.EventTag, FtueWindowViewModel.FolderSelectPage);
            // Setting Page raises the change notification the controller listens to, which
            // rebuilds the view for the folder page.
            Page = FtuePage.ConfigureDefaultFolders;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Pages?.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
