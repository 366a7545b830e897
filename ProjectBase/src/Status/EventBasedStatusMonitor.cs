using System;
using System.Threading;

namespace ProjectBase.Status
{
	/// <summary>
	/// A <see cref="StatusMonitor"/> that uses an event to signal the current <see cref="Status"/>.
	/// </summary>
	public class EventBasedStatusMonitor : StatusMonitor
	{
		private static readonly TimeSpan DisposeTimeout = TimeSpan.FromSeconds(10);
		private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(5);

		private readonly EventBasedStatusAccessor _statusAccessor;
		private Thread _monitorThread;
		private readonly ManualResetEvent _shouldStop;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventBasedStatusMonitor"/> class.
		/// </summary>
		/// <param name="rootEventName">The root event name. All platforms should use the same event name.</param>
		public EventBasedStatusMonitor(string rootEventName)
			: this(new EventBasedStatusAccessor(rootEventName))
		{
		}

		// For unit tests
		internal EventBasedStatusMonitor(EventBasedStatusAccessor statusAccessor)
		{
			if (statusAccessor == null)
			{
				throw new ArgumentNullException("statusAccessor");
			}

			_statusAccessor = statusAccessor;
			_shouldStop = new ManualResetEvent(false);
		}

		/// <summary>
		/// Called when the monitor is started.
		/// </summary>
		/// <exception cref="ObjectDisposedException">Thrown when attempting to perform an operation on a disposed object.</exception>
		protected override void OnStart()
		{
			ThrowIfDisposed();

			_monitorThread = new Thread(MonitorEvents);
			_monitorThread.IsBackground = true;
			_monitorThread.Start();
		}

		/// <summary>
		/// Releases resources used by this instance.
		/// </summary>
		/// <param name="disposing">Indicates whether or not disposing has already been called.</param>
		protected override void Dispose(bool disposing)
		{
			// Signal the monitor thread to stop
			_shouldStop.Set();

			// Give the thread a few seconds to stop
			if (_monitorThread != null)
			{
				_monitorThread.Join(DisposeTimeout);
			}

			_statusAccessor.Dispose();
			_shouldStop.Dispose();
			base.Dispose(disposing);
		}

		#region Monitoring

		private void MonitorEvents()
		{
			// Get the starting status
			var status = _statusAccessor.GetStatus();
			SetStatus(status);

			// Watch for events
			var handles = new WaitHandle[2];
			handles[0] = _shouldStop;

			while (true)
			{
				switch (status)
				{
					case Status.Disabled:
						handles[1] = _statusAccessor.EnableEvent;
						break;
					case Status.Enabled:
						handles[1] = _statusAccessor.DisableEvent;
						break;
					default:
						throw new Exception("Unexpected status value: " + status);
				}

				var handleIndex = WaitHandle.WaitAny(handles, TimeSpan.FromSeconds(30));
				switch (handleIndex)
				{
					case WaitHandle.WaitTimeout:
						 // Check again periodically in case events were missed
						goto case 1;
					case 0: // Stop event
						return;
					case 1: // Status event
						// Get the new status
						status = _statusAccessor.GetStatus();
						SetStatus(status);
						break;
				}
			}
		}

		#endregion
	}
}
