/*
 * Tests DBWriter with RecordingSaver, an IFrameSaver that appends "name action" to a shared log
 * under a lock on that list and wakes any waiter. WaitForCount waits on the same monitor until the
 * log reaches a count or 10 s pass. Frames go in through writer.Handler with a FrameType, and Stop
 * is called once the expected saves are logged. The tests then check the order of calls across
 * savers, that savers receive the same frame objects that were handed in, that a throwing saver
 * does not keep the others from saving, and that the writer can be started again after Stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// DBWriter hands every queued container to each saver in order and stops its thread.
    /// </summary>
    [TestFixture]
    public class TestDBWriter
    {
        private class RecordingSaver : IFrameSaver
        {
            private readonly string _name;
            private readonly List<string> _log;
            /// <summary>
            /// When set, Save throws after recording, so a failed save is still counted in Saved
            /// and in the log.
            /// </summary>
            private readonly bool _fail;

            public RecordingSaver(string name, List<string> log, bool fail = false)
            {
                _name = name;
                _log = log;
                _fail = fail;
            }

            public List<FrameContainer> Saved { get; } = new List<FrameContainer>();

            public void Initialize() { Record("Initialize"); }

            public void Save(FrameContainer frameContainer)
            {
                Saved.Add(frameContainer);
                Record("Save " + frameContainer.FrameType);
                if (_fail)
                {
                    throw new NexusException("save failed");
                }
            }

            public void Start() { Record("Start"); }

            public void Stop() { Record("Stop"); }

            private void Record(string what)
            {
                lock (_log)
                {
                    _log.Add(_name + " " + what);
                    // Wakes WaitForCount, which waits on the same list.
                    Monitor.PulseAll(_log);
                }
            }
        }

        /// <summary>
        /// Returns silently at the time limit; the test's assertions then report what is missing.
        /// </summary>
        private static void WaitForCount(List<string> log, int count)
        {
            lock (log)
            {
                DateTime limit = DateTime.UtcNow.AddSeconds(10);
                while (log.Count < count && DateTime.UtcNow < limit)
                {
                    // Wait releases the lock, so the savers can record, and the 100 ms limit lets
                    // the loop check the deadline again.
                    Monitor.Wait(log, 100);
                }
            }
        }

        [Test]
        public void EachContainerGoesToEverySaverInOrder()
        {
            var log = new List<string>();
            var first = new RecordingSaver("A", log);
            var second = new RecordingSaver("B", log);
            var writer = new DBWriter();
            writer.AddSaver(first);
            writer.AddSaver(second);
            // Initialize comes before Start, so both Initialize entries head the log.
            writer.Initialize();
            writer.Start();

            var summary = new Frame();
            var heatEvent = new Frame();
            var stage = new Frame();
            writer.Handler(summary, new DBEventArgs(FrameType.HeatSummary));
            writer.Handler(heatEvent, new DBEventArgs(FrameType.HeatEvent));
            writer.Handler(stage, new DBEventArgs(FrameType.HeatStage));
            // 10 entries: 2 Initialize, 2 Start and 6 Save. The Stop entries come only after
            // writer.Stop.
            WaitForCount(log, 10);
            writer.Stop();

            CollectionAssert.AreEqual(new[]
            {
                "A Initialize", "B Initialize", "A Start", "B Start",
                "A Save HeatSummary", "B Save HeatSummary",
                "A Save HeatEvent", "B Save HeatEvent",
                "A Save HeatStage", "B Save HeatStage",
                "A Stop", "B Stop"
            }, log);
            // The saver receives the same Frame instance that was handed to Handler.
            Assert.AreSame(summary, first.Saved[0].Frame);
            Assert.AreSame(heatEvent, second.Saved[1].Frame);
            Assert.AreSame(stage, second.Saved[2].Frame);
        }

        [Test]
        public void FailingSaverDoesNotStopTheOthers()
        {
            var log = new List<string>();
            var failing = new RecordingSaver("A", log, true);
            var second = new RecordingSaver("B", log);
            var writer = new DBWriter();
            writer.AddSaver(failing);
            writer.AddSaver(second);
            // Initialize is not called here, so the log starts with the Start entries.
            writer.Start();

            writer.Handler(new Frame(), new DBEventArgs(FrameType.Sample));
            writer.Handler(new Frame(), new DBEventArgs(FrameType.Sample));
            // 6 entries: 2 Start and 2 Save for each saver.
            WaitForCount(log, 6);
            writer.Stop();

            // The failing saver threw on the first container and still received the second.
            Assert.AreEqual(2, failing.Saved.Count);
            Assert.AreEqual(2, second.Saved.Count);
            // B's Stop comes last, so the exceptions did not keep the writer from stopping every
            // saver.
            Assert.AreEqual("B Stop", log[log.Count - 1]);
        }

        [Test]
        public void StopEndsTheThreadAndAllowsARestart()
        {
            var log = new List<string>();
            var saver = new RecordingSaver("A", log);
            var writer = new DBWriter();
            writer.AddSaver(saver);
            writer.Start();
            // Stop directly after Start, with nothing queued, must still let the writer start
            // again.
            writer.Stop();
            writer.Start();
            writer.Handler(new Frame(), new DBEventArgs(FrameType.HeatEvent));
            // 4 entries: Start, Stop, Start and the one Save.
            WaitForCount(log, 4);
            writer.Stop();

            CollectionAssert.AreEqual(new[] { "A Start", "A Stop", "A Start", "A Save HeatEvent", "A Stop" }, log);
        }
    }
}
