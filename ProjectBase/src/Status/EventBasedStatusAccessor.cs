/*
 * Reads the status from two named manual-reset events, "<root>.Enable" and "<root>.Disable", that
 * a controller sets and resets. The status is Disabled only while the disable event is set and the
 * enable event is not; with no controller (neither set) the status is Enabled, so a service started
 * on its own runs.
 */
using System;
using System.Threading;

namespace ProjectBase.Status
{
	public class EventBasedStatusAccessor : IDisposable
	{
		public EventBasedStatusAccessor(string rootEventName)
		{
			if (rootEventName == null) throw new ArgumentNullException("rootEventName");
			EnableEvent = new EventWaitHandle(false, EventResetMode.ManualReset, rootEventName + ".Enable");
			DisableEvent = new EventWaitHandle(false, EventResetMode.ManualReset, rootEventName + ".Disable");
		}

		public EventWaitHandle EnableEvent { get; private set; }

		public EventWaitHandle DisableEvent { get; private set; }

		public virtual Status GetStatus()
		{
			return DisableEvent.WaitOne(0) && !EnableEvent.WaitOne(0) ? Status.Disabled : Status.Enabled;
		}

		public void Dispose()
		{
			EnableEvent.Dispose();
			DisableEvent.Dispose();
		}
	}
}
