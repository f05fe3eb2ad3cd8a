using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow
{
#if DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public abstract class TabScreenViewModel : ReactiveLiteObject
    {
        private readonly CompositeDisposable _scope;

        private bool _isSelected;
        private DriveWindowTabState _tabState;

        protected ISchedulers Schedulers { get; private set; }

        protected TabScreenViewModel([NotNull] ISchedulers schedulers)
        {
            Schedulers = schedulers;
            _scope = new CompositeDisposable();
        }

        protected virtual void WireEvents()
        {
            this.ObservableForPropertyValue(t => t.IsSelected)
                .ObserveOn(Schedulers.TaskpoolScheduler)
                .Do(HandleSelectedScreen)
                .WithScope(_scope);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.RaiseAndSetIfChanged(ref _isSelected, value); }
        }

        public virtual DriveWindowTabState TabState
        {
            get { return _tabState; }
            set { this.RaiseAndSetIfChanged(ref _tabState, value); }
        }

        public abstract void SetFilter(TransferItemFilter filter);

        protected abstract void HandleSelectedScreen(bool isSelected);

        protected abstract void UpdateTabState();
    }
}
