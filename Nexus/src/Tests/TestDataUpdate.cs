/*
 * Tests the DataUpdate singleton, which holds pushed heat summary frames. SetValues applies an XML
 * update to the held summary with a given heat number and sends it to the DB writer handler.
 * FlushSummaryFrames sends all held summaries. SetUp installs a handler that records each sent
 * frame and type in _sent, then flushes and clears, so every test starts with nothing held and
 * nothing recorded.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// A client's update of a held heat summary is sent again to the DB writer; the held
    /// summaries are sent when the engine stops.
    /// </summary>
    [TestFixture]
    public class TestDataUpdate
    {
        /// <summary>
        /// Each frame and frame type the DB writer handler received, in order.
        /// </summary>
        private List<FrameContainer> _sent;

        /// <summary>
        /// A summary with HeatNumber, Grade and MWH, where MWH is always 40.
        /// </summary>
        private static Frame Summary(int heatNumber, string grade)
        {
            var frame = new Frame();
            frame.Add(new[]
            {
                new TagMetaData("HeatNumber", "", "System.Int32", null, 1f),
                new TagMetaData("Grade", "", "System.String", null, 1f),
                new TagMetaData("MWH", "", "System.Single", null, 1f)
            });
            frame["HeatNumber"] = heatNumber;
            frame["Grade"] = grade;
            frame["MWH"] = 40f;
            return frame;
        }

        [SetUp]
        public void SetUp()
        {
            _sent = new List<FrameContainer>();
            // Replaces the writer handler, so what DataUpdate sends lands in _sent instead of a
            // database.
            DataUpdate.Instance.SetDBWriterHandler((frame, e) => _sent.Add(new FrameContainer(frame, e.FrameType)));
            // The singleton may still hold summaries of an earlier test.
            DataUpdate.Instance.FlushSummaryFrames();
            _sent.Clear();
        }

        [Test]
        public void SetValuesSendsTheSummaryAgainWithTheNewValues()
        {
            DataUpdate.Instance.PushSummaryFrame(Summary(1234, "A36"));
            DataUpdate.Instance.PushSummaryFrame(Summary(1235, "1020"));

            // Each child of Frame names a tag; its Type attribute gives the value's type.
            DataUpdate.Instance.SetValues(1234, "<?xml version=\"1.0\"?><HeatSummary><Frame>" +
                "<Grade Type=\"String\">S355</Grade><MWH Type=\"Single\">45.5</MWH></Frame></HeatSummary>");

            // Only the updated heat is sent; 1235 stays held.
            Assert.AreEqual(1, _sent.Count);
            Assert.AreEqual(FrameType.HeatSummary, _sent[0].FrameType);
            Assert.AreEqual(1234, _sent[0].Frame["HeatNumber"]);
            Assert.AreEqual("S355", _sent[0].Frame["Grade"]);
            Assert.AreEqual(45.5f, _sent[0].Frame["MWH"]);

            // The held summary keeps the update.
            DataUpdate.Instance.FlushSummaryFrames();
            // The flush sends both held heats in the order they were pushed: 1234 with its update,
            // then 1235 unchanged.
            Assert.AreEqual(3, _sent.Count);
            Assert.AreEqual("S355", _sent[1].Frame["Grade"]);
            Assert.AreEqual("1020", _sent[2].Frame["Grade"]);
        }

        [Test]
        public void SetValuesReadsANumberWithoutType()
        {
            DataUpdate.Instance.PushSummaryFrame(Summary(1234, "A36"));

            // MWH has no Type attribute and comes before Grade, unlike the tag order.
            DataUpdate.Instance.SetValues(1234, "<?xml version=\"1.0\"?><HeatSummary><Frame>" +
                "<MWH>45.5</MWH><Grade Type=\"String\">S355</Grade></Frame></HeatSummary>");

            Assert.AreEqual(45.5f, _sent[0].Frame["MWH"]);
            Assert.AreEqual("S355", _sent[0].Frame["Grade"]);
        }

        [Test]
        public void SetValuesRefusesAHeatThatIsNotHeld()
        {
            DataUpdate.Instance.PushSummaryFrame(Summary(1234, "A36"));

            // Heat 999 is not held, so SetValues throws and nothing is sent.
            Assert.Throws<ArgumentException>(() => DataUpdate.Instance.SetValues(999,
                "<?xml version=\"1.0\"?><HeatSummary><Frame><Grade Type=\"String\">S355</Grade></Frame></HeatSummary>"));
            Assert.AreEqual(0, _sent.Count);
        }

        [Test]
        public void FlushSendsTheHeldSummariesOnce()
        {
            for (int heat = 1; heat <= 12; heat++)
            {
                DataUpdate.Instance.PushSummaryFrame(Summary(heat, "A36"));
            }

            DataUpdate.Instance.FlushSummaryFrames();
            // The second flush sends nothing, so the first one empties the held summaries.
            DataUpdate.Instance.FlushSummaryFrames();

            // Only the last ten heats are held.
            Assert.AreEqual(10, _sent.Count);
            // With 12 pushed and 10 held, the first sent is heat 3 (12 - 10 + 1).
            Assert.AreEqual(3, _sent[0].Frame["HeatNumber"]);
            Assert.AreEqual(12, _sent[9].Frame["HeatNumber"]);
            Assert.IsTrue(_sent.TrueForAll(c => c.FrameType == FrameType.HeatSummary));
        }
    }
}
