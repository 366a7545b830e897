/*
 * Checks that a GenericConfiguration and the project's Dictionary survive an XmlHelper round trip.
 * It then drives the persisted collections over the ListStore fake from Fakes.cs: the queue, the
 * background queue manager, the list that writes through to its store, and the list move and find
 * extensions. Tests that start a manager wait with Wait.For instead of a fixed sleep, and they
 * stop the manager before their last assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ProjectBase.Collections;
using ProjectBase.Configuration;
using ProjectBase.Utils;
using Xunit;

namespace Tests.ProjectBase
{
    public class ConfigurationTests
    {
        /// <summary>
        /// After is written after Params, so reading After back as "next" shows that reading the
        /// Dictionary stops at its own end and leaves the following element readable.
        /// </summary>
        public class Holder
        {
            public Dictionary Params;
            public string After;
        }

        [Fact]
        public void GenericConfigurationAndDictionary_RoundTripThroughXmlHelper()
        {
            var helper = new XmlHelper<GenericConfiguration>();
            var config = new GenericConfiguration("pack", new Dictionary<string, string> { { "Timeout", "30" }, { "Url", "http://x/" } });
            var path = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(path, helper.Serialize(config));
                var read = helper.DeserializeFromPath(path);

                Assert.Equal("pack", read.Description);
                // Pairs are sorted before comparing, so the test does not depend on the order
                // EnumerateParameters yields them.
                Assert.Equal(new[] { "Timeout=30", "Url=http://x/" }, read.EnumerateParameters().Select(p => p.Key + "=" + p.Value).OrderBy(s => s));
            }
            finally { System.IO.File.Delete(path); }

            var holders = new XmlHelper<Holder>();
            var holder = holders.Deserialize(holders.Serialize(new Holder { Params = new Dictionary { { "a", "1" } }, After = "next" }));

            Assert.Equal("next", holder.After);
            // Contains matches on key and value together: ("a","1") is found and ("a","x") is not.
            Assert.Equal(new[] { true, false }, new[] { "1", "x" }.Select(v => holder.Params.Contains(new KeyValuePair<string, string>("a", v))));
        }
    }

    public class CollectionsTests
    {
        [Fact]
        public void PersistedQueue_IsFirstInFirstOutOverItsStore()
        {
            var store = new ListStore<string>();
            var queue = new PersistedQueue<string>(store);
            queue.Enqueue("a");
            queue.Enqueue("b");

            Assert.Equal("a", queue.Dequeue());
            // Dequeue writes the removal through to the store: after taking "a", the store holds
            // only "b".
            Assert.Equal(new[] { "b" }, store.Items);
            Assert.Equal(1, queue.Count);
            queue.Dequeue();
            // Once the queue is empty, Dequeue throws InvalidOperationException instead of
            // returning a default.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }

        [Fact]
        public void PersistedQueueManager_RetriesTheHeadUntilProcessItemSaysTrue()
        {
            var seen = new List<string>();
            var store = new ListStore<string>();
            var manager = new PersistedQueueManager<string>(store, item =>
            {
                lock (seen) seen.Add(item);
                // Returns false for the first and second "a", true for the third, and true at once
                // for "b". The expected a, a, a, b shows that the head is retried in place and "b"
                // waits behind it.
                return !(item == "a" && seen.Count(s => s == "a") < 3);
            }, 10);
            manager.Start();
            manager.Enqueue("a");
            manager.Enqueue("b");

            Assert.True(Wait.For(() => store.Items.Count == 0));
            manager.Stop();
            Assert.Equal(new[] { "a", "a", "a", "b" }, seen);
        }

        [Fact]
        public void PersistedQueueManager_StopBeforeStartAndASecondStartKeepOneWorker()
        {
            var store = new ListStore<string>();
            var calls = 0;
            var gate = new ManualResetEvent(false);
            // The handler counts its call and then blocks on the gate, which holds the worker
            // inside the first item.
            var manager = new PersistedQueueManager<string>(store, item => { Interlocked.Increment(ref calls); return gate.WaitOne(); }, 10);
            // Stop before any Start must not throw or keep a later Start from working.
            manager.Stop();
            manager.Start();
            manager.Enqueue("a");
            Assert.True(Wait.For(() => calls == 1));

            manager.Start();
            // A second Start while the worker is busy must not start another worker that takes "a"
            // again, so this wait is expected to time out after 300 ms.
            Assert.False(Wait.For(() => calls > 1, 300));
            gate.Set();
            Assert.True(Wait.For(() => store.Items.Count == 0));
            manager.Stop();
            Assert.Equal(1, calls);
        }

        [Fact]
        public void InMemoryAndPersistedList_RetriesAFailedWriteWhileTheHandlerDoesNotSkip()
        {
            // The first write fails. The 1 added straight to Items is not a write, and the list
            // picks it up as its starting content.
            var store = new ListStore<int> { FailuresLeft = 1 };
            store.Items.Add(1);
            var list = new InMemoryAndPersistedList<int>(store);
            var failures = new List<CRUDOperationNotificationFailedArgs<int>>();
            list.CRUDOperationNotificationFailed += (s, e) => failures.Add(e);

            // The first write throws and the handler leaves Skip unset, so the add is retried and
            // the second write succeeds. One failure is raised, and store and list both end as 1,
            // 2.
            list.Add(2);

            Assert.Single(failures);
            Assert.Equal(2, failures[0].ItemToAdd);
            Assert.Equal(new[] { 1, 2 }, store.Items);
            Assert.Equal(new[] { 1, 2 }, list.ToArray());
        }

        [Fact]
        public void InMemoryAndPersistedList_SkipRethrowsAndLeavesTheMemoryCopyAsTheStore()
        {
            var store = new ListStore<int> { FailuresLeft = 5 };
            var list = new InMemoryAndPersistedList<int>(store);
            list.CRUDOperationNotificationFailed += (s, e) => e.Skip = true;

            Assert.Throws<InvalidOperationException>(() => list.Add(7));

            // Five failures were queued, but only one write was tried: Skip stops the retry and
            // the exception is rethrown, leaving store and list both empty.
            Assert.Equal(1, store.Writes);
            Assert.Empty(store.Items);
            Assert.Empty(list);
        }

        [Fact]
        public void Extensions_MoveAndFind()
        {
            var items = new List<string> { "a", "b", "c" };

            Assert.True(items.MoveToPosition("a", 2));
            Assert.Equal(new[] { "b", "c", "a" }, items);
            // MoveToPosition only moves items already in the list, while TryMoveOrInsertToPosition
            // inserts a missing one at the index.
            Assert.False(items.MoveToPosition("z", 0));
            Assert.True(items.TryMoveOrInsertToPosition("z", 0));
            Assert.Equal(new[] { "z", "b", "c", "a" }, items);
            // Index 4 is past the last slot of a four-item list, so both calls return false and
            // leave the order as it was.
            Assert.False(items.MoveToPosition("a", 4));
            Assert.False(items.TryMoveOrInsertToPosition("a", 4));
            Assert.Equal(new[] { "z", "b", "c", "a" }, items);
            Assert.Equal(2, items.FindIndex(s => s == "c"));
            Assert.Equal(-1, items.FindIndex(s => s == "q"));
            // The comparer treats "A" and "a" as equal, so only "b" is left.
            Assert.Equal(new[] { "b" }, new[] { "A", "b" }.Except(new[] { "a" }, (x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
