using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace ProjectBase.Threading
{
	/// <summary>
	/// Locks code based on an arbitrary key.
	/// </summary>
	public class Locker
	{
		private readonly LockProvider _lockProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="Locker" /> class.
		/// </summary>
		public Locker()
		{
			_lockProvider = new LockProvider();
		}

		#region Synchronized code

		/// <summary>
		/// Runs the action synchronously.
		/// </summary>
		/// <param name="key">An arbitrary key used to ensure synchronized execution.</param>
		/// <param name="action">The action to run.</param>
		public void SynchronizeAction(object key, Action action)
		{
			using (var keyLock = _lockProvider.GetOrCreate(key))
			{
				var lockWasTaken = false;
				try
				{
					Monitor.Enter(keyLock, ref lockWasTaken);
					action();
				}
				finally
				{
					if (lockWasTaken)
						Monitor.Exit(keyLock);
				}
			}
		}

		#endregion
	}
}
