/*
 * Drives an over-current detector through sequences of three-phase current samples taken one
 * second apart. It checks when the detector reports Active, how many times each phase tripped, and
 * how long each phase spent over current. Every test builds the detector with GetExecOCurrent,
 * which sets the trip level to 12. Each test then calls Process once per sample and checks Active
 * after each call. At the end the per-phase counters and times are printed by WriteResults and
 * compared with expected values. The expectations encode the rules under test: a run that stays
 * above the level for 15 seconds turns Active on, and one sample at the level ends the run and
 * turns it off. The reported time covers the whole run, in minutes.
 */
using System;
using System.Globalization;
using NUnit.Framework;


namespace Nexus.Tests
{
	/// <summary>
	/// Unit tests for the over current detection of the three phases.
	/// </summary>
	[TestFixture]
	public class TestExecOCurrent
	{
		/// <summary>
		/// Allowed absolute difference when comparing the accumulated over-current times, which the
		/// tests give in minutes, such as 25f/60.
		/// </summary>
		float _maxTimeDifference = 0.0000001f;

		public TestExecOCurrent()
		{
		}


		/// <summary>
		/// Builds a fresh detector for each test, so no counter or time carries over from another
		/// test.
		/// </summary>
		private ExecOCurrent GetExecOCurrent()
		{
			ExecOCurrent oc = new ExecOCurrent(15, false, 0, 0);
			oc.Reset();
			float ocTriptmaxTime = 20;
			float ocTripcurrent = 10;
			// Trip level worked out: 10 * (1 + 20 / 100) = 12, so samples of 12 sit at the level
			// and samples of 12.1 are above it.
			oc.SetOverCurrent(ocTripcurrent * (1.0f + ocTriptmaxTime / 100.0f));
			return oc;
		}

		/// <summary>
		/// A steady 12 on every phase never exceeds the level, so Active must stay false for all 26
		/// samples and no counter or time may accumulate.
		/// </summary>
		[Test]
		public void TestNormalOperation_NeverAboveOverCurrent()
		{
			// Normal non changing data
			ExecOCurrent oc = GetExecOCurrent();

			System.Console.WriteLine("TestNormalOperation_NeverAboveOverCurrent");
			float[][] valuesMA = new float[][]
			{
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
			};

			// The start time only anchors the sequence; the detector sees samples exactly one
			// second apart, so every expected time in these tests is a whole number of seconds
			// divided by 60.
			DateTime dt = DateTime.Now;
			for (int i = 0; i < valuesMA.GetLength(0); i++)
			{
				// The three phase currents come from the row's columns A, B and C; the other
				// arguments are held at the same constant values in every test.
				oc.Process(0.0f, valuesMA[i][0], valuesMA[i][1], valuesMA[i][2], dt, false, 0.0f, 0);
				Assert.IsFalse(oc.Active, string.Format(CultureInfo.InvariantCulture, "Iteration {0}",i)); // Must not be active (OverCurrent)
				dt = dt.AddSeconds(1);
			}

			WriteResults(oc);

			// Test the Results
			Assert.IsTrue(oc.OCCounterA == 0);
			Assert.IsTrue(oc.OCCounterB == 0);
			Assert.IsTrue(oc.OCCounterC == 0);
			Assert.IsTrue(oc.OCTimeA == 0.0f);
			Assert.IsTrue(oc.OCTimeB == 0.0f);
			Assert.IsTrue(oc.OCTimeC == 0.0f);

		}
		/// <summary>
		/// Samples of 12.1 run from second 1 to second 14, and the 12 at second 15 ends the run
		/// after 14 seconds, one short of what turns Active on. The zero counters and times
		/// expected below show that a run which never became Active adds nothing.
		/// </summary>
		[Test]
		public void TestNormalOperation_ShortZoneInOverCurrent()
		{
			// Normal non changing data
			ExecOCurrent oc = GetExecOCurrent();

			System.Console.WriteLine("TestNormalOperation_ShortZoneInOverCurrent");
			float[][] valuesMA = new float[][]
			{
				new float[]{12,12,12},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
				new float[]{12,12,12},
			};

			DateTime dt = DateTime.Now;
			for (int i = 0; i < valuesMA.GetLength(0); i++)
			{
				oc.Process(0.0f, valuesMA[i][0], valuesMA[i][1], valuesMA[i][2], dt, false, 0.0f, 0);
				Assert.IsFalse(oc.Active, string.Format(CultureInfo.InvariantCulture, "Iteration {0}", i)); // Not over current
				dt = dt.AddSeconds(1);
			}

			WriteResults(oc);

			// Test the Results
			Assert.IsTrue(oc.OCCounterA == 0);
			Assert.IsTrue(oc.OCCounterB == 0);
			Assert.IsTrue(oc.OCCounterC == 0);
			Assert.IsTrue(oc.OCTimeA == 0.0f);
			Assert.IsTrue(oc.OCTimeB == 0.0f);
			Assert.IsTrue(oc.OCTimeC == 0.0f);
		}


		/// <summary>
		/// All phases are above the level from second 0 to 24 and drop back to 12 at second 25.
		/// </summary>
		[Test]
		public void TestOverCurrent_10seconds_AllPhases()
		{
			// Normal non changing data
			ExecOCurrent oc = GetExecOCurrent();

			System.Console.WriteLine("TestOverCurrent_10seconds_AllPhases");
			float[][] valuesMA = new float[][]
			{
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12,12,12},
			};

			DateTime dt = DateTime.Now;
			for (int i = 0; i < valuesMA.GetLength(0); i++)
			{
				oc.Process(0.0f, valuesMA[i][0], valuesMA[i][1], valuesMA[i][2], dt, false, 0.0f, 0);

				// Active from second 15, when the run has lasted 15 seconds, through second 24;
				// the sample at 12 at index 25 turns it off again.
				if (i >= 15 && i < 25)
				{
					Assert.IsTrue(oc.Active, string.Format(CultureInfo.InvariantCulture, "Iteration {0}", i));
				}
				else
				{
					Assert.IsFalse(oc.Active, string.Format(CultureInfo.InvariantCulture, "Iteration {0}", i));
				}
				dt = dt.AddSeconds(1);
			}

			WriteResults(oc);

			// Test the Results
			Assert.IsTrue(oc.OCCounterA == 1); // for phase A => Active on second 15
			Assert.IsTrue(oc.OCCounterB == 1); // for phase B => Active on second 15
			Assert.IsTrue(oc.OCCounterC == 1); // for phase C => Active on second 15

			// The time counts the full 25 seconds from the first sample above the level to the
			// sample that ends the run, including the 15 seconds before Active turned on, given in
			// minutes: 25 / 60 ≈ 0.4167.
			Assert.IsTrue(Math.Abs(oc.OCTimeA - (25f/60)) <= _maxTimeDifference); // for phase A => OYcure Current Time 25 seconds - but it has to shown as 25/60
			Assert.IsTrue(Math.Abs(oc.OCTimeB - (25f / 60)) <= _maxTimeDifference); // for phase B => OYcure Current Time 25 seconds - but it has to shown as 25/60
			Assert.IsTrue(Math.Abs(oc.OCTimeC - (25F/60)) <= _maxTimeDifference); // for phase C => OYcure Current Time 25 seconds - but it has to shown as 25/60
		}


		/// <summary>
		/// Meter timeouts while over-current is active are taken off its time; one before it is
		/// not.
		/// </summary>
		[Test]
		public void TestOverCurrent_TimeoutsWhileActiveAreNotCounted()
		{
			ExecOCurrent oc = GetExecOCurrent();
			// GetValue(null) reads the static non-public field holding the scheduler's timeout
			// delegate, so the test can raise that event directly and reach whatever handlers are
			// subscribed to it without running a scheduler.
			var timeOut = (NexusTimeoutEventHandler)typeof(Scheduler).GetField("OnNexusModbusTimeOut",
				System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

			DateTime dt = DateTime.Now;
			// Same shape as the 25-second run above: indices 0 to 24 are above the level and index
			// 25 at 12 ends the run.
			for (int i = 0; i < 26; i++)
			{
				float current = i < 25 ? 12.1f : 12f;
				oc.Process(0.0f, current, current, current, dt, false, 0.0f, 0);
				// This timeout arrives at second 5, before Active turns on at second 15, and the
				// expected time shows none of its 5 is subtracted.
				if (i == 5)
					timeOut(new NexusTimeOutEventArgs(5));
				// This one arrives at second 17 while Active is on, and its 3 is taken off the
				// 25-second run.
				if (i == 17)
					timeOut(new NexusTimeOutEventArgs(3));
				dt = dt.AddSeconds(1);
			}

			// 25 - 3 = 22 seconds, as minutes 22 / 60 ≈ 0.3667; had the first timeout counted too
			// the value would be 17 / 60. Phase B is not asserted here.
			Assert.AreEqual(22f / 60, oc.OCTimeA, 1e-6);
			Assert.AreEqual(22f / 60, oc.OCTimeC, 1e-6);
		}

		
		/// <summary>
		/// Three 25-second runs above the level, each ended by a single sample at 12 at indices 25,
		/// 51 and 77. One sample at the level is enough to end a run, so each new run waits another
		/// 15 seconds before Active.
		/// </summary>
		[Test]
		public void TestOverCurrent_10seconds_AllPhases_3times()
		{
			// Normal non changing data
			ExecOCurrent oc = GetExecOCurrent();

			System.Console.WriteLine("TestOverCurrent_10seconds_AllPhases_3times");
			float[][] valuesMA = new float[][]
			{
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12,12,12}, // HERE
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12,12,12}, // HERE
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12.1f,12.1f,12.1f},
				new float[]{12,12,12},
			};

			DateTime dt = DateTime.Now;
			for (int i = 0; i < valuesMA.GetLength(0); i++)
			{
				oc.Process(0.0f, valuesMA[i][0], valuesMA[i][1], valuesMA[i][2], dt, false, 0.0f, 0);

				// Runs start at indices 0, 26 and 52; adding 15 gives Active from 15, 41 and 67
				// through the last above-level samples 24, 50 and 76, which the strict bounds
				// express as 14 < i < 25 and so on.
				if ((i > 14 &&  i < 25 ) || (i > 40 && i < 51) || (i >66 && i < 77))
				{
					Assert.IsTrue(oc.Active, string.Format(CultureInfo.InvariantCulture, "Iteration {0}", i)); // It should be active
				}
				else 
				{
					Assert.IsFalse(oc.Active, String.Format(CultureInfo.InvariantCulture, "Iteration {0}", i)); // Not long enough current over current
				}
				dt = dt.AddSeconds(1);
			}

			WriteResults(oc);

			// Test the Results
			Assert.IsTrue(oc.OCCounterA == 3); // for phase A => Has been active 3 times
			Assert.IsTrue(oc.OCCounterB == 3); // for phase B => Has been active 3 times
			Assert.IsTrue(oc.OCCounterC == 3); // for phase C => Has been active 3 times

			// Times add across runs: 3 × 25 = 75 seconds, that is 75 / 60 = 1.25 minutes, while
			// each counter counts one activation per run, giving 3.
			Assert.IsTrue(Math.Abs(oc.OCTimeA - (75f / 60f)) <= _maxTimeDifference); // for phase A => OYcure Current Time 25 seconds * 3,  but it has to shown as 75/60
			Assert.IsTrue(Math.Abs(oc.OCTimeB - (75f / 60f)) <= _maxTimeDifference); // for phase B => OYcure Current Time 25 seconds * 3,  but it has to shown as 75/60
			Assert.IsTrue(Math.Abs(oc.OCTimeC - (75f / 60f)) <= _maxTimeDifference); // for phase C => OYcure Current Time 25 seconds * 3,  but it has to shown as 75/60
		}

		
		/// <summary>
		/// One phase at a time goes above the level for 25 seconds while the other two stay at 12,
		/// and the detector is reset before each phase's block.
		/// </summary>
		[Test]
		public void TestOverCurrent_10seconds_EachPhaseIndependently()
		{
			// Normal non changing data
			ExecOCurrent oc = GetExecOCurrent();

			System.Console.WriteLine("TestOverCurrent_10seconds_EachPhaseIndependently");
			float[][] valuesMA = new float[][]
			{
				// Phase A 25 seconds
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12.1f,12,12},
				new float[]{12,12,12},
				
				// Phase B 25 seconds
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12.1f,12},
				new float[]{12,12,12},

				// Phase C 25 seconds
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12.1f},
				new float[]{12,12,12},
			};

			DateTime dt = DateTime.Now;
			// Each pass of rept covers one 26-row block: phase A in pass 0, B in pass 1, C in pass
			// 2. The timestamp keeps advancing across passes and is not restarted.
			for (int rept = 0; rept < 3; rept++)
			{
				// Resetting before each block means the pass's counter and time come only from
				// that block, which is why the exercised phase is expected to read exactly 1 and
				// 25/60.
				oc.Reset();

				// 78 rows / 3 = 26 rows per block; the row count must stay a multiple of three for
				// the blocks to line up.
				for (int i = 0; i < valuesMA.GetLength(0) / 3; i++)
				{
					// Row index is i + rept * 26; rept * 78 is evaluated before the division by 3,
					// so the offsets are exactly 0, 26 and 52.
					oc.Process(0.0f, valuesMA[i+ rept *valuesMA.GetLength(0)/3][0], valuesMA[i + rept * valuesMA.GetLength(0) / 3][1], valuesMA[i + rept * valuesMA.GetLength(0) / 3][2], dt, false, 0.0f, 0);
					// One phase over the level is enough to turn Active on, so the same 15 to 24
					// window applies in every block.
					if (i >= 15 && i < 25)
					{
						Assert.IsTrue(oc.Active, string.Format(CultureInfo.InvariantCulture, "Iteration {0}", i)); // It should be active
					}
					else
					{
						Assert.IsFalse(oc.Active, String.Format(CultureInfo.InvariantCulture, "Iteration {0}", i)); // Not long enough current over current
					}
					dt = dt.AddSeconds(1);
				}
				WriteResults(oc);

				// Test the Results
				Assert.IsTrue(oc.OCCounterA == 1 || rept != 0);// for phase A => Has been active once
				// Each check is forced true by "|| rept != n" except in the pass that exercises
				// that phase, so the counters and times of the other phases are never checked.
				Assert.IsTrue(oc.OCCounterB == 1 || rept != 1); // for phase B => Has been active once
				Assert.IsTrue(oc.OCCounterC == 1 || rept != 2); // for phase C => Has been active once

				Assert.IsTrue(Math.Abs(oc.OCTimeA - (25f / 60)) <= _maxTimeDifference || rept != 0); // for phase A => OYcure Current Time 25 seconds,  but it has to shown as 25/60
				Assert.IsTrue(Math.Abs(oc.OCTimeB - (25f / 60)) <= _maxTimeDifference || rept != 1); // for phase B => OYcure Current Time 25 seconds,  but it has to shown as 25/60
				Assert.IsTrue(Math.Abs(oc.OCTimeC - (25f / 60)) <= _maxTimeDifference || rept != 2); // for phase C => OYcure Current Time 25 seconds,  but it has to shown as 25/60
			}
		}
		/// <summary>
		/// Prints the three counters and then the three times, comma-separated in invariant
		/// culture, to the test output so a failing run can be compared with the expected numbers.
		/// </summary>
		private void WriteResults(ExecOCurrent o)
		{
			System.Console.WriteLine("OverCurrent Counters (A,B,C)");
			System.Console.Write(o.OCCounterA.ToString(CultureInfo.InvariantCulture));
			System.Console.Write(", ");
			System.Console.Write(o.OCCounterB.ToString(CultureInfo.InvariantCulture));
			System.Console.Write(", ");
			System.Console.Write(o.OCCounterC.ToString(CultureInfo.InvariantCulture));
			System.Console.WriteLine();
			System.Console.WriteLine("Time In OverCurrent (A,B,C)");
			System.Console.Write(o.OCTimeA.ToString(CultureInfo.InvariantCulture));
			System.Console.Write(", ");
			System.Console.Write(o.OCTimeB.ToString(CultureInfo.InvariantCulture));
			System.Console.Write(", ");
			System.Console.Write(o.OCTimeC.ToString(CultureInfo.InvariantCulture));
			System.Console.WriteLine();
			System.Console.WriteLine();
		}
	}
}
