/*
 * Calls the enable or disable action given to Start each time the status changes, one action at a
 * time and in order, on a worker task. A change cancels the token of the action still running, so
 * a long enable (waiting for a database, say) gives way to the disable that follows it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProjectBase.Status
{
	public enum Status
	{
		Disabled,
		Enabled
	}

	public interface IStatusMonitor : IDisposable
	{
		void Start(Action<CancellationToken> enable, Action<CancellationToken> disable);
	}

	public abstract class StatusMonitor : IStatusMonitor
	{
		private readonly object _lock = new object();
		private Action<CancellationToken> _enable;
		private Action<CancellationToken> _disable;
		private Status _status = Status.Disabled;
		private CancellationTokenSource _cancellation = new CancellationTokenSource();
		private System.Threading.Tasks.Task _last = System.Threading.Tasks.Task.FromResult(0);
		private bool _disposed;

		public void Start(Action<CancellationToken> enable, Action<CancellationToken> disable)
		{
			if (enable == null) throw new ArgumentNullException("enable");
			if (disable == null) throw new ArgumentNullException("disable");
			ThrowIfDisposed();
			_enable = enable;
			_disable = disable;
			OnStart();
		}

		protected abstract void OnStart();

		protected void SetStatus(Status status)
		{
			lock (_lock)
			{
				if (_disposed || status == _status) return;
				_status = status;
				_cancellation.Cancel();
				_cancellation = new CancellationTokenSource();
				var token = _cancellation.Token;
				var action = status == Status.Enabled ? _enable : _disable;
				_last = _last.ContinueWith(t => action(token), TaskScheduler.Default);
			}
		}

		protected void ThrowIfDisposed()
		{
			if (_disposed) throw new ObjectDisposedException(GetType().Name);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (_lock)
			{
				_disposed = true;
				_cancellation.Cancel();
			}
		}
	}
}
