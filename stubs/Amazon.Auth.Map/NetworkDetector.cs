// Stand-in for the sign-in library (Amazon.Auth.Map): network reachability, probed against the token service host.
using System;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// The network counts as available when GET {IPandaSettings.BaseUrl}/ gets any HTTP answer (any status) within
    /// 10 s. A check publishes its result when the availability changed (the first check always does); a new
    /// subscriber is told the last known availability at once.
    /// </summary>
    public class NetworkDetector : INetworkDetector
    {
        private readonly IPandaSettings _settings;
        private readonly ILogger _logger;
        private readonly ReplaySubject<NetworkAvailabilityEventArgs> _availability = new ReplaySubject<NetworkAvailabilityEventArgs>(1);
        private readonly HttpClient _httpClient = new HttpClient(new AmazonHttpMessageHandler()) { Timeout = TimeSpan.FromSeconds(10) };
        private readonly object _lock = new object();
        private Task<bool> _check;
        private bool _isAvailable;
        private bool _checked;

        public NetworkDetector(IPandaSettings settings, ILogger logger)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool IsAvailable => _isAvailable;

        /// <summary>Concurrent checks share one probe unless force is set; isBackground is accepted for the callers and changes nothing.</summary>
        public Task<bool> CheckAvailabilityAsync(bool force = false, bool isBackground = false)
        {
            lock (_lock)
            {
                if (force || _check == null || _check.IsCompleted)
                {
                    _check = ProbeAsync();
                }

                return _check;
            }
        }

        public IObservable<NetworkAvailabilityEventArgs> WaitUntilNetworkIsAvailable()
        {
            if (IsAvailable)
            {
                return Observable.Return(new NetworkAvailabilityEventArgs(true));
            }

            return Observable.Create<NetworkAvailabilityEventArgs>(observer =>
            {
                var subscription = _availability.Where(e => e.IsAvailable).Take(1).Subscribe(observer);
                CheckAvailabilityAsync();
                return subscription;
            });
        }

        /// <summary>On timeout, gives the current availability instead of an error.</summary>
        public IObservable<NetworkAvailabilityEventArgs> WaitUntilNetworkIsAvailable(TimeSpan timeout) =>
            WaitUntilNetworkIsAvailable().Timeout(timeout,
                Observable.Defer(() => Observable.Return(new NetworkAvailabilityEventArgs(IsAvailable))));

        public IDisposable Subscribe(IObserver<NetworkAvailabilityEventArgs> observer) => _availability.Subscribe(observer);

        private async Task<bool> ProbeAsync()
        {
            bool available;
            try
            {
                using (var response = await _httpClient.GetAsync(PandaHttp.Url(_settings, ""), HttpCompletionOption.ResponseHeadersRead)
                           .ConfigureAwait(false))
                {
                    available = true;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                available = false;
            }

            lock (_lock)
            {
                if (_checked && available == _isAvailable)
                {
                    return available;
                }

                _logger.WriteLog($"Network available: {available}");
                _checked = true;
                _isAvailable = available;
                _availability.OnNext(new NetworkAvailabilityEventArgs(available));
            }

            return available;
        }
    }
}
