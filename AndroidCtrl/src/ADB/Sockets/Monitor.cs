/*
 * Polls the device list on a background loop and turns the difference between successive snapshots
 * into Added, Changed and Removed events. Start launches the loop. Each pass reads ADB.Devices(),
 * compares it by serial with the previous snapshot in _check, raises the events, then makes the
 * new list the snapshot and sleeps on _wait for Interval ms. ForceScan and Close set _wait to cut
 * that sleep short, and Close also sets _exit so the loop ends and raises Stopped. The loop and
 * ForceScan both touch _check under syncCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Sockets
{
	/// <inheritdoc />
	public sealed class Monitor : IMonitor
	{
		bool _disposed;
		/// <summary>
		/// Starts true so Start is allowed. The loop clears it once running, and Close sets it to
		/// end the loop.
		/// </summary>
		bool _exit = true;

		/// <summary>
		/// Auto-reset, so each ForceScan or Close wakes the loop for one pass only.
		/// </summary>
		readonly AutoResetEvent _wait = new(false);
		/// <summary>
		/// Previous snapshot keyed by serial. It is empty on the first pass, so every device is
		/// then reported as added.
		/// </summary>
		readonly Dictionary<string, IDeviceInfo> _check = new();

		Task? _monitorTask;

		private event MonitorAddedEventHandler? _added;
		private event MonitorChangedEventHandler? _changed;
		private event MonitorRemovedEventHandler? _removed;
		private event MonitorStartedEventHandler? _started;
		private event MonitorStoppedEventHandler? _stopped;

		readonly object syncCheck = new();
		readonly object syncForceScan = new();

		/// <inheritdoc />
		public int Interval { get; set; } = 2000;

		readonly MonitorMode _mode = MonitorMode.Socket;
		readonly DeviceMode _deviceMode = DeviceMode.ADBSocket;
		readonly Func<IEnumerable<IDeviceInfo>> _devices = ADB.Devices;
		readonly Action<IDeviceInfo> _update = ADB.Update;

		internal Monitor()
		{
		}

		/// <summary>
		/// A monitor that polls another device list (the fastboot one) in the same way.
		/// </summary>
		internal Monitor(MonitorMode mode, DeviceMode deviceMode, Func<IEnumerable<IDeviceInfo>> devices, Action<IDeviceInfo> update)
		{
			_mode = mode;
			_deviceMode = deviceMode;
			_devices = devices;
			_update = update;
		}

		~Monitor() => Dispose(false);

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				Close(true);
				_disposed = true;
			}

			if (disposing)
			{
				if (_monitorTask is null)
					_wait.Dispose();
				else
					_monitorTask.ContinueWith(_ => _wait.Dispose(), TaskScheduler.Default);
			}
		}

		/// <inheritdoc />
		public bool IsStarted => _monitorTask?.Status == TaskStatus.Running && !_exit;

		/// <inheritdoc />
		public MonitorMode Mode => _mode;

		/// <inheritdoc />
		public void ForceScan() => ForceScan(false);

		/// <inheritdoc />
		public void ForceScan(bool resetCache)
		{
			lock (syncForceScan)
			{
				if (!IsStarted)
					return;

				// Clearing the snapshot makes the next pass report every connected device as added
				// again.
				if (resetCache)
				{
					lock (syncCheck)
						_check.Clear();
				}

				_wait.Set();
			}
		}

		/// <inheritdoc />
		public bool Start()
		{
			if (_exit)
			{
				// Lets a loop that Close has ended finish before the new one clears _exit.
				if (_monitorTask is not null && Task.CurrentId != _monitorTask.Id)
					((IAsyncResult)_monitorTask).AsyncWaitHandle.WaitOne();

				_monitorTask = Task.Factory.StartNew(() =>
				{
					int x = 0;

					bool found;

					IDeviceInfo di;
					IDeviceInfo[]? tmp = null;

					List<IDeviceInfo> added = new();
					List<IDeviceInfo> changed = new();
					List<IDeviceInfo> removed = new();

					_exit = false;
					_started?.Invoke(this, EventArgs.Empty);

					while (!_exit)
					{
						// Discards a pending signal, since the scan about to run satisfies it.
						_wait.Reset();

						tmp = _devices().ToArray();

						lock (syncCheck)
						{
							for (x = 0; x < tmp.Length; x++)
							{
								// Example: previous {A: Device}, now {A: Offline, B: Device} gives
								// A as changed and B as added.
								if (!_check.ContainsKey(tmp[x].Serial))
								{
									added.Add(tmp[x]);
									_update(tmp[x]);
								}
								else if (_check[tmp[x].Serial].State != tmp[x].State)
								{
									changed.Add(tmp[x]);
									_update(tmp[x]);
								}
							}

							foreach (KeyValuePair<string, IDeviceInfo> kvp in _check)
							{
								found = false;

								for (x = 0; x < tmp.Length; x++)
								{
									if (kvp.Value.Serial == tmp[x].Serial)
									{
										found = true;
										break;
									}
								}

								if (!found)
								{
									// Devices missing from the new list are reported as a copy of
									// their last info with state Offline.
									di = new DeviceInfo(_deviceMode, kvp.Value.Serial, DeviceState.Offline,
										kvp.Value.Product, kvp.Value.Model, kvp.Value.Device, kvp.Value.TransportID,
										kvp.Value.IP, kvp.Value.Port);

									removed.Add(di);
									_update(di);
								}
							}

							// Events are raised in the order added, changed, removed, each with an
							// array copy of its list; each list is then cleared for the next pass.
							if (added.Count > 0)
							{
								_added?.Invoke(this, new MonitorAddedEventArgs(Mode, added.ToArray()));
								added.Clear();
							}

							if (changed.Count > 0)
							{
								_changed?.Invoke(this, new MonitorChangedEventArgs(Mode, changed.ToArray()));
								changed.Clear();
							}

							if (removed.Count > 0)
							{
								_removed?.Invoke(this, new MonitorRemovedEventArgs(Mode, removed.ToArray()));
								removed.Clear();
							}

							_check.Clear();

							for (x = 0; x < tmp.Length; x++)
								_check.Add(tmp[x].Serial, tmp[x]);
						}

						// Sleeps Interval ms, or less if ForceScan or Close sets _wait.
						_wait.WaitOne(Interval);
					}

					_stopped?.Invoke(this, EventArgs.Empty);
				}, CancellationToken.None, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, TaskScheduler.Default);

				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public bool Close(bool resetEvents = false)
		{
			if (IsStarted)
			{
				// Setting _exit and waking the loop lets it finish its current pass and raise
				// Stopped. Close doesn't wait for the task.
				_exit = true;

				lock (syncCheck)
					_check.Clear();
				_wait.Set();

				// With resetEvents, the handlers are dropped before the loop ends, so they don't
				// receive Stopped.
				if (resetEvents)
				{
					_added = null;
					_changed = null;
					_removed = null;
					_started = null;
					_stopped = null;
				}

				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public event MonitorAddedEventHandler? Added
		{
			add => _added += value;
			remove
			{
				if (_added is not null)
					_added -= value;
			}
		}

		/// <inheritdoc />
		public event MonitorChangedEventHandler? Changed
		{
			add => _changed += value;
			remove
			{
				if (_changed is not null)
					_changed -= value;
			}
		}

		/// <inheritdoc />
		public event MonitorRemovedEventHandler? Removed
		{
			add => _removed += value;
			remove
			{
				if (_removed is not null)
					_removed -= value;
			}
		}

		/// <inheritdoc />
		public event MonitorStartedEventHandler? Started
		{
			add => _started += value;
			remove
			{
				if (_started is not null)
					_started -= value;
			}
		}

		/// <inheritdoc />
		public event MonitorStoppedEventHandler? Stopped
		{
			add => _stopped += value;
			remove
			{
				if (_stopped is not null)
					_stopped -= value;
			}
		}
	}
}
