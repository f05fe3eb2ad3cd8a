/*
 * Tracks startup progress and the customer's name for the startup window. One subscription turns
 * each customer settings event into a fresh read of customer info and updates CustomerName.
 * Another copies StartupTaskManager progress into Progress while a flag allows it. FinishStartup
 * clears the flag and pushes Progress to its largest value, and Dispose ends both subscriptions.
 */
using System;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.StartupTasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class StartupWindowViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Checked on each progress event; once FinishStartup clears it, late events can no longer
        /// overwrite the final value.
        /// </summary>
        private bool _observeForProgressChanged;
        private double _progress;
        private string _customerName;
        private readonly CompositeDisposable _scope;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public StartupWindowViewModel([NotNull] IObservable<ICloudDriveEvent> events, [NotNull] Mutable<ICustomerInfo> customerInfo)
        {
            if (events == null)
            {
                throw new ArgumentNullException("events", "[NullGuard] events is null.");
            }

            if (customerInfo == null)
            {
                throw new ArgumentNullException("customerInfo", "[NullGuard] customerInfo is null.");
            }

            _observeForProgressChanged = true;

            _scope = new CompositeDisposable();

            _customerInfo = customerInfo;

            _events = events;

            WireEvents();
        }

        private void WireEvents()
        {
            _events
                .OfType<CustomerSettingsAvailableEvent>()
                .Select((_) => _customerInfo.TryInvoke())
                .Subscribe(UpdateCustomerInfo)
                .WithScope(_scope);

            StartupTaskManager.ProgressChanged
                .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                .Where((_) => _observeForProgressChanged)
                .Subscribe((progress) =>
                {
                    Progress = progress;
                })
                .WithScope(_scope);
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            private set
            {
                this.RaiseAndSetIfChanged(ref _progress, value);
            }
        }

        public string CustomerName
        {
            get
            {
                // The stored name is HTML-decoded on read. For example, "O&#39;Brien" is returned
                // as "O'Brien".
                return WebUtility.HtmlDecode(_customerName);
            }
            private set
            {
                // The raw value is stored; decoding happens only in the getter.
                this.RaiseAndSetIfChanged(ref _customerName, value);
            }
        }

        public void FinishStartup()
        {
            // The flag is cleared before the final value is set, so a progress event still waiting
            // to be handled does not replace it.
            _observeForProgressChanged = false;
            Progress = double.MaxValue;
        }

        private void UpdateCustomerInfo(ICustomerInfo customerInfo)
        {
            if (customerInfo == null)
            {
                // When there is no customer info, CustomerName stays unchanged.
                return;
            }

            CustomerName = customerInfo.Name;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
