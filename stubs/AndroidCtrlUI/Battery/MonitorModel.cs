/*
 * Stands in for the outside AndroidCtrlUI library. Watches a device's battery: after Start it reads
 * "dumpsys battery" through AndroidCtrl every few seconds on a worker thread and shows level, status,
 * health, power source, voltage, current, temperature and technology until disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Dumpsys;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Battery
{
    public sealed class MonitorModel : INotify, IDisposable
    {
        private IBattery _battery;
        private DateTime? _lastUpdate;
        private CancellationTokenSource _cts;

        private readonly IADBClient _client;
        private readonly SynchronizationContext _context;

        public MonitorModel(IDeviceInfo device)
        {
            Device = device;
            _client = Clients.Get(device);
            _context = SynchronizationContext.Current;
        }

        public IDeviceInfo Device { get; }

        /// <summary>Gets or sets the time between two reads in milliseconds.</summary>
        public int Interval { get; set; } = 3000;

        /// <summary>Gets the last battery reading, or null when none could be read.</summary>
        public IBattery Battery
        {
            get => _battery;
            private set
            {
                _battery = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Percent));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(HealthText));
                OnPropertyChanged(nameof(TemperatureCelsius));
            }
        }

        /// <summary>Gets the charge level in percent of the scale.</summary>
        public int Percent => _battery == null || _battery.Scale <= 0 ? 0 : _battery.Level * 100 / _battery.Scale;

        /// <summary>Gets the charging status as text (Android's BatteryManager status codes).</summary>
        public string StatusText => _battery == null ? null : Res.GetString($"battery_status_{_battery.Status}");

        /// <summary>Gets the health as text (Android's BatteryManager health codes).</summary>
        public string HealthText => _battery == null ? null : Res.GetString($"battery_health_{_battery.Health}");

        /// <summary>Gets the temperature in °C (dumpsys reports tenths of a degree).</summary>
        public double TemperatureCelsius => (_battery?.Temperature ?? 0) / 10.0;

        /// <summary>Gets the time of the last successful reading.</summary>
        public DateTime? LastUpdate
        {
            get => _lastUpdate;
            private set { _lastUpdate = value; OnPropertyChanged(); }
        }

        /// <summary>Starts reading the battery state; a second call does nothing.</summary>
        public void Start()
        {
            if (_cts != null)
                return;
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    IBattery battery = _client.Device.Dumpsys.Battery();
                    Clients.Post(_context, () =>
                    {
                        Battery = battery;
                        if (battery != null)
                            LastUpdate = DateTime.Now;
                    });

                    try { await Task.Delay(Interval, token).ConfigureAwait(false); }
                    catch (TaskCanceledException) { }
                }
            }, token);
        }

        public void Dispose()
        {
            _cts?.Cancel();
        }
    }
}
