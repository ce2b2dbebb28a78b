/*
 * Checks that a Heat table serialized by MessageHandler.Serialize comes back through Unserialize
 * with its name, row count and cell values intact. It also checks that overwriting the message's
 * first byte makes Unserialize throw InvalidMessageException. Both tests build their input with
 * BuildFrames.
 */
using System;
using System.Data;
using MessageCore;
using NUnit.Framework;

namespace Nexus.Tests
{
  /// <summary>
  /// Tables written by MessageHandler read back equal, and a damaged message is refused.
  /// </summary>
  [TestFixture]
  public class TestMessageCore
  {
    private static FrameSet BuildFrames()
    {
      DataTable dt = new DataTable("Heat");
      dt.Columns.Add("HeatNo", typeof(int));
      dt.Columns.Add("Grade", typeof(string));
      dt.Columns.Add("MWH", typeof(double));
      dt.Rows.Add(101, "A36", 45.5);
      // The DBNull cell is the one the round-trip test expects to read back as null.
      dt.Rows.Add(102, DBNull.Value, 47.25);
      dt.Rows.Add(103, "1020", -1.0);
      FrameSet frames = new FrameSet();
      frames.Add((Table)dt);
      return frames;
    }

    [Test]
    public void TableRoundTripsThroughCompressedMessage()
    {
      byte[] message = MessageHandler.Serialize(BuildFrames());
      FrameSet read = MessageHandler.Unserialize(message);

      Assert.AreEqual(1, read.Count);
      Table table = (Table)read[0];
      Assert.AreEqual("Heat", table.Name);
      Assert.AreEqual(3, table.Count);
      Assert.AreEqual(102, table[1]["HeatNo"]);
      Assert.IsNull(table[1]["Grade"]);
      Assert.AreEqual("1020", table[2]["Grade"]);
      Assert.AreEqual(47.25, table[1]["MWH"]);
    }

    [Test]
    public void DamagedTagsHeaderIsRefused()
    {
      byte[] message = MessageHandler.Serialize(BuildFrames());
      // Any change to byte 0 must make Unserialize throw rather than return frames.
      message[0] = (byte)'X';
      Assert.Throws<InvalidMessageException>(() => MessageHandler.Unserialize(message));
    }
  }
}
