/*
 * Tests three background services and a lock helper. The notification sender keeps each post in
 * the in-memory notification service until it is handled. The event-based status monitor calls
 * enable and disable handlers as shared events change. The scheduler runs tasks from triggers, and
 * Locker serialises actions per key. Background work is awaited with Wait.For, and each test
 * stops, disposes or removes what it started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ProjectBase.Notification;
using ProjectBase.Status;
using ProjectBase.TaskManagement;
using ProjectBase.Threading;
using Xunit;

namespace Tests.ProjectBase
{
    public class NotificationSenderTests
    {
        private class Sender : NotificationSender<string, INotificationService>
        {
            public readonly List<string> Sent = new List<string>();
            public int FailuresLeft;

            /// <summary>
            /// The name passed to the base is the name that every saved notification carries.
            /// </summary>
            public Sender(INotificationService service) : base(service, "test.sender") { }

            protected override void SendNotification(string notification)
            {
                // Throws until FailuresLeft reaches zero, and nothing is recorded in Sent for a
                // failed attempt.
                if (FailuresLeft > 0) { FailuresLeft--; throw new TimeoutException("gateway down"); }
                lock (Sent) Sent.Add(notification);
            }
        }

        [Fact]
        public void Post_SavesThroughThePersisterSendsInOrderAndRemoves()
        {
            var service = new MemoryNotificationService();
            var sender = new Sender(service);
            sender.Start();
            sender.Post("one");
            sender.Post("two");

            // Each post ends up removed from the service once it is handled, so two removals mean
            // both posts were handled and nothing is left in Saved.
            Assert.True(Wait.For(() => service.Removed.Count == 2));
            sender.Stop();
            Assert.Equal(new[] { "one", "two" }, sender.Sent);
            Assert.Empty(service.Saved);
            Assert.All(service.Removed, n => Assert.Equal("test.sender", n.Name));
        }

        [Fact]
        public void FailingSend_RaisesExceptionRaisedAndRetriesWhenTheHandlerSaysFalse()
        {
            var service = new MemoryNotificationService();
            var sender = new Sender(service) { FailuresLeft = 1 };
            var raised = new List<Exception>();
            // Returning false asks for a retry: the one failure is reported once, and the second
            // attempt sends "one".
            sender.ExceptionRaised += ex => { raised.Add(ex); return false; };
            sender.Start();
            sender.Post("one");

            Assert.True(Wait.For(() => service.Removed.Count == 1));
            sender.Stop();
            Assert.IsType<TimeoutException>(Assert.Single(raised));
            Assert.Equal(new[] { "one" }, sender.Sent);
        }

        [Fact]
        public void FailingSend_IsDroppedWhenTheHandlerSaysTrue()
        {
            var service = new MemoryNotificationService();
            var sender = new Sender(service) { FailuresLeft = 1 };
            // Returning true drops the notification: "lost" is never sent but is still removed, so
            // the count reaches two.
            sender.ExceptionRaised += ex => true;
            sender.Start();
            sender.Post("lost");
            sender.Post("next");

            Assert.True(Wait.For(() => service.Removed.Count == 2));
            sender.Stop();
            Assert.Equal(new[] { "next" }, sender.Sent);
        }
    }

    public class StatusMonitorTests
    {
        private static EventBasedStatusAccessor NewAccessor()
        {
            // A fresh name for each test keeps accessors from sharing events with other tests.
            return new EventBasedStatusAccessor("tests.status." + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void EventBasedStatusMonitor_EnablesOnItsOwnThenFollowsTheEvents()
        {
            var accessor = NewAccessor();
            var calls = new List<string>();
            using (var monitor = new EventBasedStatusMonitor(accessor))
            {
                monitor.Start(t => { lock (calls) calls.Add("enable"); }, t => { lock (calls) calls.Add("disable"); });
                // With neither event set, the monitor calls enable once on its own.
                Assert.True(Wait.For(() => calls.Count == 1));

                accessor.DisableEvent.Set();
                Assert.True(Wait.For(() => calls.Count == 2));
                // Disable is cleared before Enable is set, so the monitor reads an enabled status
                // when Enable wakes it.
                accessor.DisableEvent.Reset();
                accessor.EnableEvent.Set();
                Assert.True(Wait.For(() => calls.Count == 3));
            }
            Assert.Equal(new[] { "enable", "disable", "enable" }, calls);
        }

        // Clearing Disable without setting Enable signals nothing: the monitor reads the status
        // again on its 30-second timeout.
        [Fact]
        public void EventBasedStatusMonitor_StartedDisabledWaitsAndCancelsAPendingEnable()
        {
            var accessor = NewAccessor();
            accessor.DisableEvent.Set();
            var enabled = new ManualResetEvent(false);
            var cancelled = new ManualResetEvent(false);
            var disabled = 0;
            using (var monitor = new EventBasedStatusMonitor(accessor))
            {
                // The enable handler signals that it started, then waits up to five seconds on its
                // token. Cancelled is set only if the token fires in that time.
                monitor.Start(t => { enabled.Set(); if (t.WaitHandle.WaitOne(5000)) cancelled.Set(); },
                              t => Interlocked.Increment(ref disabled));
                // Started while disabled, the monitor must not call enable.
                Assert.False(enabled.WaitOne(200));

                accessor.DisableEvent.Reset();
                Assert.True(enabled.WaitOne(35000));
                accessor.DisableEvent.Set();
                // Setting Disable again calls disable once and cancels the enable that is still
                // waiting on its token, which is checked through cancelled after Dispose.
                Assert.True(Wait.For(() => disabled == 1));
            }
            Assert.True(cancelled.WaitOne(0));
        }

        [Fact]
        public void Start_AfterDisposeThrows()
        {
            var monitor = new EventBasedStatusMonitor("tests.status." + Guid.NewGuid().ToString("N"));
            monitor.Dispose();
            Assert.Throws<ObjectDisposedException>(() => monitor.Start(t => { }, t => { }));
        }
    }

    public class SchedulerTests
    {
        private class CountingTask : Task
        {
            public readonly List<object> Arguments = new List<object>();
            public readonly List<DateTime> Times = new List<DateTime>();
            public CountingTask(string name) : base(name) { }
            public override void Run(object argument) { lock (Arguments) { Arguments.Add(argument); Times.Add(DateTime.Now); } }
        }

        [Fact]
        public void ScheduledTask_RunsAtItsTriggerAndRepeatsByPeriod()
        {
            var task = new CountingTask("tests.scheduler.repeat");
            // The first run is due 100 ms from now, then every 50 ms after that.
            var trigger = new Trigger(DateTime.Now.AddMilliseconds(100), TimeSpan.FromMilliseconds(50));
            Scheduler.ScheduleTask(task, trigger, "arg");
            try
            {
                Assert.True(Wait.For(() => task.Arguments.Count >= 3));
                // The first run must come no earlier than 20 ms before Begin.
                Assert.True(task.Times[0] >= trigger.Begin.AddMilliseconds(-20));
                Assert.All(task.Arguments.ToArray(), a => Assert.Equal("arg", a));
                // A second task with the same name on the same trigger is refused with a plain
                // Exception.
                Assert.Throws<Exception>(() => Scheduler.ScheduleTask(new CountingTask("tests.scheduler.repeat"), trigger, null));
            }
            finally { Scheduler.RemoveTask(task, trigger); }
        }

        [Fact]
        public void OneShotTriggers_AlreadyDueRunOnce()
        {
            // A thousand one-shot triggers, each already due when scheduled.
            var tasks = Enumerable.Range(0, 1000).Select(i => new CountingTask("tests.scheduler.once." + i)).ToList();
            tasks.ForEach(t => Scheduler.ScheduleTask(t, new Trigger(DateTime.Now), null));
            Assert.True(Wait.For(() => tasks.All(t => t.Arguments.Count > 0)));
            // The extra 100 ms gives any second run time to show up before each task is checked
            // for exactly one run.
            Thread.Sleep(100);
            Assert.All(tasks, t => Assert.Single(t.Arguments));
            tasks.ForEach(t => Scheduler.RemoveTask(t.Name));
        }
    }

    public class LockerTests
    {
        [Fact]
        public void SynchronizeAction_SerialisesOneKeyButNotOthers()
        {
            var locker = new Locker();
            int inside = 0, maxInside = 0;
            var threads = Enumerable.Range(0, 4).Select(i => new Thread(() => locker.SynchronizeAction("k", () =>
            {
                var now = Interlocked.Increment(ref inside);
                // The lock keeps concurrent updates to maxInside from losing a larger value.
                lock (locker) maxInside = Math.Max(maxInside, now);
                Thread.Sleep(20);
                Interlocked.Decrement(ref inside);
            }))).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            // The four threads on key "k" never overlapped, so one key allows one action at a
            // time.
            Assert.Equal(1, maxInside);

            var otherRan = new ManualResetEvent(false);
            locker.SynchronizeAction("a", () =>
            {
                // While "a" is held, another thread takes "b" and must finish within two seconds,
                // which it could not do if keys shared one lock.
                var other = new Thread(() => locker.SynchronizeAction("b", () => otherRan.Set()));
                other.Start();
                Assert.True(otherRan.WaitOne(2000));
            });
        }
    }
}
