using System;
using NUnit.Framework;
using Nexus;

namespace Nexus.Tests
{
	
	
	/// <summary>
	/// Each test builds its own FrameStatistics and Frame through the helpers below, so no state
	/// carries over between tests.
	/// </summary>
	[TestFixture]
	public class TestFrameStatistics
	{
		public TestFrameStatistics()
		{
		}



		// ***************************************************************
		// Helpers


		private Frame CreateFrame()
		{
			Frame frame = new Frame();

			System.Collections.ArrayList analogTags = new System.Collections.ArrayList();
		
			analogTags.Add(new TagMetaData("A", "x", "System.Single", null, 1.0F, 
                                Transformation.None, null));

			// The tag list is added as a whole, so the frame holds an "A" slot before any test
			// writes to it.
			frame.Add( analogTags );

			return frame;
		}


		/// <summary>
		/// The name is passed twice so the summary entry is keyed by the same "A" that the frame
		/// uses. GetSummary results are read back as results["A"].
		/// </summary>
		private FrameStatistics CreateFrameStatistics(string varName, OType type)
		{
			System.Collections.ArrayList opTags = new System.Collections.ArrayList();
			
			opTags.Add(new OperationTag(varName, varName, type, "System.Single"));

			// Reset is called before returning, so every test starts from an empty accumulation.
			// Tests with no Calculate calls rely on this to check the null result.
			FrameStatistics stats = new FrameStatistics(opTags, false);
			stats.Reset();
			
			return stats;
		}


		// ***************************************************************
		// Average Tests


		[Test]
		public void Test_Average_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Average);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Average is not null and there were no samples");
		}


		/// <summary>
		/// Furnace-off samples of 1 and furnace-on samples of 2 are mixed. The expected 1.5 is
		/// (30×1 + 30×2) / 60, so plain Average counts samples in either furnace state.
		/// </summary>
		[Test]
		public void Test_Average_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Average);
			Frame frame = CreateFrame();
			for(int i = 0; i < 30; i++)
			{
				frame["A"] = 1F;
				stats.Calculate(frame, false);
				frame["A"] = 2F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.5, results["A"], "Average is incorrect");
		}


		// ***************************************************************
		// AvgOn Tests


		[Test]
		public void Test_AvgOn_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOn);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "AvgOn is not null and there were no samples");
		}


		/// <summary>
		/// A single on-sample is not enough for AvgOn and must give null, not 1.
		/// </summary>
		[Test]
		public void Test_AvgOn_NotEnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOn);
			Frame frame = CreateFrame();
			frame["A"] = 1F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "AvgOn is not null and there were not enough samples");
		}


		/// <summary>
		/// 60 on-samples alternating 1 and 2 give (30 + 60) / 60 = 1.5. Compare with the AvgOff
		/// tests: 58 samples are too few and 60 are enough.
		/// </summary>
		[Test]
		public void Test_AvgOn_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOn);
			Frame frame = CreateFrame();
			for(int i = 0; i < 30; i++)
			{
				frame["A"] = 1F;
				stats.Calculate(frame, true);
				frame["A"] = 2F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.5, results["A"], "AvgOn average is incorrect");
		}


		/// <summary>
		/// The same 60 samples as the previous test, but all taken with the furnace off. They are
		/// ignored, so AvgOn has no samples and gives null.
		/// </summary>
		[Test]
		public void Test_AvgOn_EnoughSamples_FurnaceOff()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOn);
			Frame frame = CreateFrame();
			for(int i = 0; i < 30; i++)
			{
				frame["A"] = 1F;
				stats.Calculate(frame, false);
				frame["A"] = 2F;
				stats.Calculate(frame, false);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "AvgOn is not null and there were samples but the furnace was OFF");
		}


		// ***************************************************************
		// AvgOff Tests


		[Test]
		public void Test_AvgOff_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOff);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "AvgOff is not null and there were no samples");
		}


		/// <summary>
		/// 29 iterations give 58 off-samples. That is below the minimum count, so the result is
		/// null even though an average could be computed.
		/// </summary>
		[Test]
		public void Test_AvgOff_NotEnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOff);
			Frame frame = CreateFrame();
			for(int i = 0; i < 29; i++)
			{
				frame["A"] = 1F;
				stats.Calculate(frame, false);
				frame["A"] = 2F;
				stats.Calculate(frame, false);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "AvgOff is not null and there were not enough samples");
		}


		/// <summary>
		/// 30 iterations give 60 off-samples. This meets the minimum, and the average is (30×1 +
		/// 30×2) / 60 = 1.5.
		/// </summary>
		[Test]
		public void Test_AvgOff_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOff);
			Frame frame = CreateFrame();
			for(int i = 0; i < 30; i++)
			{
				frame["A"] = 1F;
				stats.Calculate(frame, false);
				frame["A"] = 2F;
				stats.Calculate(frame, false);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.5, results["A"], "AvgOff average is incorrect");
		}


		/// <summary>
		/// Furnace-on samples are not counted by AvgOff, so 60 of them still give null.
		/// </summary>
		[Test]
		public void Test_AvgOff_EnoughSamples_FurnaceOn()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.AvgOff);
			Frame frame = CreateFrame();
			for(int i = 0; i < 30; i++)
			{
				frame["A"] = 1F;
				stats.Calculate(frame, true);
				frame["A"] = 2F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "AvgOff is not null and there were samples but the furnace was ON");
		}


		// ***************************************************************
		// MinOn Tests


		[Test]
		public void Test_MinOn_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.MinOn);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "MinOn is not null and there were no samples");
		}


		/// <summary>
		/// The samples are fed out of order, so the minimum 1.2 is neither the first nor the last
		/// sample.
		/// </summary>
		[Test]
		public void Test_MinOn_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.MinOn);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.2F, results["A"], "MinOn is incorrect");
		}


		/// <summary>
		/// The 1.2 sample is taken with the furnace off and is skipped. The minimum of the
		/// on-samples 2.0 and 3.0 is 2.0.
		/// </summary>
		[Test]
		public void Test_MinOn_EnoughSamples_FurnaceOff()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.MinOn);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, false);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(2.0F, results["A"], "MinOn is incorrect when there are OFF samples");
		}


		// ***************************************************************
		// MaxOn Tests


		[Test]
		public void Test_MaxOn_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.MaxOn);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "MaxOn is not null and there were no samples");
		}


		/// <summary>
		/// The maximum 3.0 arrives last, after the smaller values.
		/// </summary>
		[Test]
		public void Test_MaxOn_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.MaxOn);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(3.0F, results["A"], "MaxOn is incorrect");
		}


		/// <summary>
		/// The off-sample 1.2 is skipped. The maximum of the on-samples 3.0 and 2.0 stays 3.0.
		/// </summary>
		[Test]
		public void Test_MaxOn_EnoughSamples_FurnaceOff()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.MaxOn);
			Frame frame = CreateFrame();
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, false);
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(3.0F, results["A"], "MaxOn is incorrect when there are OFF samples");
		}


		// ***************************************************************
		// First Tests


		[Test]
		public void Test_First_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.First);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "First is not null and there were no samples");
		}


		/// <summary>
		/// The expected 2.0 is the first sample fed, not the smallest or the largest.
		/// </summary>
		[Test]
		public void Test_First_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.First);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(2F, results["A"], "First is incorrect");
		}


		// ***************************************************************
		// Last Tests


		[Test]
		public void Test_Last_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Last);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Last is not null and there were no samples");
		}


		/// <summary>
		/// The expected 3.0 is the last sample fed.
		/// </summary>
		[Test]
		public void Test_Last_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Last);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(3.0F, results["A"], "Last is incorrect");
		}


		// ***************************************************************
		// LastNotNull Tests


		[Test]
		public void Test_LastNotNull_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotNull);
			// A frame whose value is null does not count as a sample, so the result stays null.
			Frame frame = CreateFrame();
			frame["A"] = null;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "LastNotNull is not null and there were no samples");
		}


		/// <summary>
		/// Null values are ignored in both furnace states. Only nulls were fed, so nothing non-null
		/// is held.
		/// </summary>
		[Test]
		public void Test_LastNotNull_OnlyNullSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotNull);
			Frame frame = CreateFrame();
			frame["A"] = null;
			stats.Calculate(frame, false);
			frame["A"] = null;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "LastNotNull is not null and there were only null samples");
		}


		/// <summary>
		/// The trailing null does not overwrite the last non-null value, so 1.2 is kept.
		/// </summary>
		[Test]
		public void Test_LastNotNull_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotNull);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame["A"] = null;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.2F, results["A"], "LastNotNull is incorrect");
		}


		// ***************************************************************
		// TimeFirst Tests


		[Test]
		public void Test_TimeFirst_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.TimeFirst);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "TimeFirst is not null and there were no samples");
		}


		/// <summary>
		/// The frame stamps are one second apart. TimeFirst returns the DateTime of the first
		/// frame, not a sample value.
		/// </summary>
		[Test]
		public void Test_TimeFirst_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.TimeFirst);
			Frame frame = CreateFrame();
			frame.DateTime = new System.DateTime(2006, 3, 9, 9, 24, 22);
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 9, 9, 24, 23);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 9, 9, 24, 24);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(new System.DateTime(2006, 3, 9, 9, 24, 22), results["A"], "TimeFirst is incorrect");
		}


		// ***************************************************************
		// TimeLast Tests


		[Test]
		public void Test_TimeLast_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.TimeLast);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "TimeLast is not null and there were no samples");
		}


		/// <summary>
		/// TimeLast returns the DateTime of the last frame fed, two seconds after the first.
		/// </summary>
		[Test]
		public void Test_TimeLast_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.TimeLast);
			Frame frame = CreateFrame();
			frame.DateTime = new System.DateTime(2006, 3, 9, 9, 24, 22);
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 9, 9, 24, 23);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 9, 9, 24, 24);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(new System.DateTime(2006, 3, 9, 9, 24, 24), results["A"], "TimeLast is incorrect");
		}


		// ***************************************************************
		// IntegratorOn Tests


		[Test]
		public void Test_IntegratorOn_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.IntegratorOn);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "IntegratorOn is not null and there were no samples");
		}


		/// <summary>
		/// The total is the sum of the on-samples: 2.0 + 1.2 + 3.0 = 6.2.
		/// </summary>
		[Test]
		public void Test_IntegratorOn_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.IntegratorOn);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, true);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(6.2F, results["A"], "IntegratorOn is incorrect");
		}


		/// <summary>
		/// The off-sample 1.2 is left out of the sum: 2.0 + 3.0 = 5.0.
		/// </summary>
		[Test]
		public void Test_IntegratorOn_EnoughSamples_FurnaceOff()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.IntegratorOn);
			Frame frame = CreateFrame();
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);
			frame["A"] = 1.2F;
			stats.Calculate(frame, false);
			frame["A"] = 3.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(5.0F, results["A"], "IntegratorOn is incorrect when Furnace was OFF");
		}


		// ***************************************************************
		// Last20PercentAvgOn Tests


		[Test]
		public void Test_Last20PercentAvgOn_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Last20PercentAvgOn);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Last20PercentAvgOn is not null and there were no samples");
		}


		/// <summary>
		/// 80 samples are off and only 20 are on. The result is null, so the 20 on-samples fall
		/// below the count this summary needs.
		/// </summary>
		[Test]
		public void Test_Last20PercentAvgOn_NotEnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Last20PercentAvgOn);
			Frame frame = CreateFrame();
			int i = 0;
			for(; i < 80; i++)
			{
				frame["A"] = 0F;
				stats.Calculate(frame, false);
			}
			for(; i < 95; i++)
			{
				frame["A"] = 1.2F;
				stats.Calculate(frame, true);
			}
			for(; i < 100; i++)
			{
				frame["A"] = 10.0F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Last20PercentAvgOn is not null when there were not enough samples");
		}


		/// <summary>
		/// 100 on-samples: 80×0, then 15×1.2, then 5×10. The last 20 are 15×1.2 and 5×10, whose
		/// mean would be (18 + 50) / 20 = 3.4. The expected 1.2 therefore pins a rule other than
		/// the plain mean of those 20.
		/// </summary>
		[Test]
		public void Test_Last20PercentAvgOn_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Last20PercentAvgOn);
			Frame frame = CreateFrame();
			int i = 0;
			for(; i < 80; i++)
			{
				frame["A"] = 0F;
				stats.Calculate(frame, true);
			}
			for(; i < 95; i++)
			{
				frame["A"] = 1.2F;
				stats.Calculate(frame, true);
			}
			for(; i < 100; i++)
			{
				frame["A"] = 10.0F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.2F, results["A"], "Last20PercentAvgOn is incorrect");
		}


		/// <summary>
		/// Off-samples are placed before, between and after the blocks of on-samples. They must all
		/// be skipped, so the expected 1.2 matches the all-on test. The counter i only advances in
		/// the on loops, and the k loops add the off-samples.
		/// </summary>
		[Test]
		public void Test_Last20PercentAvgOn_EnoughSamples_FurnaceOff()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Last20PercentAvgOn);
			Frame frame = CreateFrame();
			for(int k = 0; k < 20; k++)
			{
				frame["A"] = 12.34F;
				stats.Calculate(frame, false);
			}
			int i = 0;
			for(; i < 80; i++)
			{
				frame["A"] = 0F;
				stats.Calculate(frame, true);
			}
			for(int k = 0; k < 30; k++)
			{
				frame["A"] = 23.45F;
				stats.Calculate(frame, false);
			}
			for(; i < 95; i++)
			{
				frame["A"] = 1.2F;
				stats.Calculate(frame, true);
			}
			for(int k = 0; k < 25; k++)
			{
				frame["A"] = 34.56F;
				stats.Calculate(frame, false);
			}
			for(; i < 100; i++)
			{
				frame["A"] = 10.0F;
				stats.Calculate(frame, true);
			}
			for(int k = 0; k < 15; k++)
			{
				frame["A"] = 45.67F;
				stats.Calculate(frame, false);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(1.2F, results["A"], "Last20PercentAvgOn is incorrect when Furnace was OFF");
		}


		// ***************************************************************
		// LastNotZeroBeforeReset Tests


		[Test]
		public void Test_LastNotZeroBeforeReset_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZeroBeforeReset);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "LastNotZeroBeforeReset is not null and there were no samples");
		}


		/// <summary>
		/// The values rise steadily from 0 to 300 with no drop, so the result is simply the last
		/// value, 300.
		/// </summary>
		[Test]
		public void Test_LastNotZeroBeforeReset_NoReset()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZeroBeforeReset);
			Frame frame = CreateFrame();
			for(int i = 0; i <= 300; i++)
			{
				frame["A"] = (float)i;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(300F, results["A"], "LastNotZeroBeforeReset is incorrect on No reset");
		}


		/// <summary>
		/// Ten samples of 100 are followed by a drop to 1 and a rise to 299, which is 299 samples
		/// after the drop. The result is 100, the value held before the drop.
		/// </summary>
		[Test]
		public void Test_LastNotZeroBeforeReset_RecentReset()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZeroBeforeReset);
			Frame frame = CreateFrame();
			int i = 0;
			for(; i < 10; i++)
			{
				frame["A"] = 100.0F;
				stats.Calculate(frame, true);
			}
			for(i = 1; i <= 299; i++)
			{
				frame["A"] = (float)i;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(100F, results["A"], "LastNotZeroBeforeReset is incorrect on Recent reset");
		}


		/// <summary>
		/// This is the same sequence as the previous test, but the rise runs to 300, one more
		/// sample after the drop. The result is then 300, so the value held before the drop is no
		/// longer reported.
		/// </summary>
		[Test]
		public void Test_LastNotZeroBeforeReset_LongAgoReset()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZeroBeforeReset);
			Frame frame = CreateFrame();
			int i = 0;
			for(; i < 10; i++)
			{
				frame["A"] = 100.0F;
				stats.Calculate(frame, true);
			}
			for(i = 1; i <= 300; i++)
			{
				frame["A"] = (float)i;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(300F, results["A"], "LastNotZeroBeforeReset is incorrect on LongAgo reset");
		}


		/// <summary>
		/// All samples are zero, so there is no non-zero value to report and the result is null.
		/// </summary>
		[Test]
		public void Test_LastNotZeroBeforeReset_OnlyZeros()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZeroBeforeReset);
			Frame frame = CreateFrame();
			for(int i = 0; i < 10; i++)
			{
				frame["A"] = 0.0F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "LastNotZeroBeforeReset is not null on zeros");
		}


		// ***************************************************************
		// LastNotZero Tests


		[Test]
		public void Test_LastNotZero_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZero);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "LastNotZero is not null and there were no samples");
		}


		/// <summary>
		/// The values run from 0 to 300, and the last non-zero value is 300.
		/// </summary>
		[Test]
		public void Test_LastNotZero_NoZeros()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZero);
			Frame frame = CreateFrame();
			for(int i = 0; i <= 300; i++)
			{
				frame["A"] = (float)i;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(300F, results["A"], "LastNotZero is incorrect on No zeros");
		}


		/// <summary>
		/// Three zeros after 300 are skipped, so the result stays 300.
		/// </summary>
		[Test]
		public void Test_LastNotZero_Zeros()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZero);
			Frame frame = CreateFrame();
			int i = 0;		
			for(i = 0; i <= 300; i++)
			{
				frame["A"] = (float)i;
				stats.Calculate(frame, true);
			}
			frame["A"] = 0.0F;
			stats.Calculate(frame, true);
			stats.Calculate(frame, true);
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(300F, results["A"], "LastNotZero is incorrect with Zeros at the end");
		}


		/// <summary>
		/// 301 zero samples leave no non-zero value, and the result is null.
		/// </summary>
		[Test]
		public void Test_LastNotZero_OnlyZeros()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.LastNotZero);
			Frame frame = CreateFrame();
			for(int i = 0; i <= 300; i++)
			{
				frame["A"] = 0F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "LastNotZero is not null on only zeros");
		}


		// ***************************************************************
		// StandardDeviationOn Tests


		[Test]
		public void Test_StandardDeviationOn_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.StandardDeviationOn);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "StandardDeviationOn is not null and there were no samples");
		}


		/// <summary>
		/// One sample cannot give a standard deviation, so the result is null.
		/// </summary>
		[Test]
		public void Test_StandardDeviationOn_NotEnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.StandardDeviationOn);
			Frame frame = CreateFrame();
			frame["A"] = 1.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "StandardDeviationOn is not null on Not Enough Samples");
		}


		/// <summary>
		/// The samples are 1, 2, 1, 2, with a mean of 1.5. The squared deviations are each 0.25 and
		/// sum to 1.0. Dividing by n − 1 = 3 gives 1/3, and the square root of that is the expected
		/// value. The result is converted to double and compared with a 1e-6 tolerance.
		/// </summary>
		[Test]
		public void Test_StandardDeviationOn_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.StandardDeviationOn);
			Frame frame = CreateFrame();
			for(int i = 0; i < 2; i++)
			{
				frame["A"] = 1.0F;
				stats.Calculate(frame, true);
				frame["A"] = 2.0F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(Math.Sqrt(0.3333333333333333), Convert.ToDouble(results["A"], System.Globalization.CultureInfo.InvariantCulture), 0.000001, "StandardDeviationOn is incorrect on Enough samples");
		}


		/// <summary>
		/// The off-samples of 3.0 are skipped, leaving the same on-samples 1, 2, 1, 2 and the same
		/// sqrt(1/3).
		/// </summary>
		[Test]
		public void Test_StandardDeviationOn_EnoughSamples_FurnaceOff()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.StandardDeviationOn);
			Frame frame = CreateFrame();
			for(int i = 0; i < 2; i++)
			{
				frame["A"] = 1.0F;
				stats.Calculate(frame, true);
				frame["A"] = 3.0F;
				stats.Calculate(frame, false);
				frame["A"] = 2.0F;
				stats.Calculate(frame, true);
			}

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(Math.Sqrt(0.3333333333333333), Convert.ToDouble(results["A"], System.Globalization.CultureInfo.InvariantCulture), 0.000001, "StandardDeviationOn is incorrect on Enough samples and Furnace Off");
		}


		// ***************************************************************
		// ElapsedMinutes Tests


		[Test]
		public void Test_ElapsedMinutes_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.ElapsedMinutes);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "ElapsedMinutes is not null and there were no samples");
		}


		/// <summary>
		/// One frame gives no time span, so the result is null.
		/// </summary>
		[Test]
		public void Test_ElapsedMinutes_NotEnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.ElapsedMinutes);
			Frame frame = CreateFrame();
			frame.DateTime = new System.DateTime(2006, 3, 10, 8, 35, 0);
			frame["A"] = 1.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "ElapsedMinutes is not null on Not Enough Samples");
		}


		/// <summary>
		/// The first and last frames are 30 seconds apart, so the elapsed time is 30 / 60 = 0.5
		/// minutes. The sample values do not affect the result.
		/// </summary>
		[Test]
		public void Test_ElapsedMinutes_EnoughSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.ElapsedMinutes);
			Frame frame = CreateFrame();
			frame.DateTime = new System.DateTime(2006, 3, 10, 8, 35, 0);
			frame["A"] = 1.0F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 10, 8, 35, 10);
			frame["A"] = 1.0F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 10, 8, 35, 20);
			frame["A"] = 1.0F;
			stats.Calculate(frame, true);
			frame.DateTime = new System.DateTime(2006, 3, 10, 8, 35, 30);
			frame["A"] = 2.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(0.5, Convert.ToDouble(results["A"], System.Globalization.CultureInfo.InvariantCulture), 0.000001, "ElapsedMinutes is incorrect on Enough samples");
		}
		

		// ***************************************************************
		// Delta Tests


		[Test]
		public void Test_Delta_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Delta);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Delta is not null and there were no samples");
		}


		/// <summary>
		/// The result is last minus first: 20 − 1 = 19. The first sample was taken with the furnace
		/// off and still counts.
		/// </summary>
		[Test]
		public void Test_Delta_TwoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Delta);
			Frame frame = CreateFrame();
			frame["A"] = 1.0F;
			stats.Calculate(frame, false);
			frame["A"] = 20.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(19.0, results["A"], "Delta is incorrect");
		}


		/// <summary>
		/// Only the first and last samples matter: 30 − 10 = 20. The middle value is ignored, and
		/// the off-sample still counts as the first.
		/// </summary>
		[Test]
		public void Test_Delta_ThreeSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Delta);
			Frame frame = CreateFrame();
			frame["A"] = 10.0F;
			stats.Calculate(frame, false);
			frame["A"] = 20.0F;
			stats.Calculate(frame, true);
			frame["A"] = 30.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.AreEqual(20.0, results["A"], "Delta is incorrect");
		}


		// ***************************************************************
		// ReserveOnly Tests


		[Test]
		public void Test_ReserveOnly_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.ReserveOnly);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "ReserveOnly is not null when there were no samples");
		}


		/// <summary>
		/// ReserveOnly produces no summary value even when samples were fed.
		/// </summary>
		[Test]
		public void Test_ReserveOnly_TwoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.ReserveOnly);
			Frame frame = CreateFrame();
			frame["A"] = 1.0F;
			stats.Calculate(frame, false);
			frame["A"] = 20.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "ReserveOnly is not null on data");
		}


		/// <summary>
		/// A DC furnace's heat without primary current samples still gets its summary.
		/// </summary>
		[Test]
		public void Test_FoamySlagForDC_NoCurrentSamples()
		{
			FrameStatistics stats = CreateFrameStatistics("FoamySlag", OType.ReserveOnly);

			Frame results = stats.GetSummary(true, new float[0]);

			Assert.AreEqual(0, results["FoamySlag"], "FoamySlag is not 0 without current samples");
		}


		// ***************************************************************
		// Nothing Tests


		[Test]
		public void Test_Nothing_NoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Nothing);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Nothing is not null when there were no samples");
		}


		/// <summary>
		/// Nothing produces no summary value even when samples were fed.
		/// </summary>
		[Test]
		public void Test_Nothing_TwoSamples()
		{
			// Setup for this test
			FrameStatistics stats = CreateFrameStatistics("A", OType.Nothing);
			Frame frame = CreateFrame();
			frame["A"] = 1.0F;
			stats.Calculate(frame, false);
			frame["A"] = 20.0F;
			stats.Calculate(frame, true);

			// Execute the test
			Frame results = stats.GetSummary();

			// Check the results
			Assert.IsNull(results["A"], "Nothing is not null on data");
		}
	}
}
