/*
 * Collects per-tag running statistics from a stream of frames and turns them into one summary
 * frame per period. The constructor sizes one buffer slot and one counter per operation tag and
 * reads the foamy-slag range from an XML file. Calculate is called once per incoming frame and
 * folds each tag's input into its slot. GetSummary then turns each slot into an output value and
 * calls Reset, so each summary closes a period and the next Calculate starts empty. Slot i always
 * belongs to the tag at position i of the list passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Nexus
{
	public class FrameStatistics
	{
		/// <summary>
		/// One slot per tag, in tag-list order; its contents depend on the operation: a double, a
		/// Pair, a Queue, a two-element ArrayList, a raw input value or a DateTime.
		/// </summary>
		private readonly ArrayList _buffer = new ArrayList();
		/// <summary>
		/// Together with InitialValue, sets how much of each CustomFoamySlagPercent queue is kept
		/// and averaged.
		/// </summary>
		private double EndValue;
		private double InitialValue;
		/// <summary>
		/// Per-tag sample counts, indexed like _buffer; some operations use them as thresholds or
		/// reset points rather than plain counts.
		/// </summary>
		private int[] _counters;
		private ArrayList _tag;

		/// <summary>
		/// Fills every slot with null so the index-based access in Calculate and GetSummary is
		/// valid before any sample arrives; throws ArgumentNullException for a null tag list.
		/// </summary>
		public FrameStatistics(ArrayList tags, bool lmfEnabled)
		{
			if (tags == null)
			{
				throw new ArgumentNullException("tags");
			}

			_counters = new int[tags.Count];

			_buffer.Capacity = tags.Count;
			for (int i = 0; i < tags.Count; i++)
			{
				_buffer.Add(null);
			}
			_tag = tags;
			//load input data from operation model
			try
			{
				XmlDocument doc = new XmlDocument();
				// Three possible files; the PX1 check comes last, so it wins even when the
				// DigitArc file was chosen first.
				string xmlVariablesFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\NexusVariables.xml";
				if (DigitArcValidator.Instance.IsDigitArc)
				{
					xmlVariablesFilePath = xmlVariablesFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\DigitArc_NexusVariables.xml";
				}
				if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
				{
					xmlVariablesFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\VM1Map.xml";
				}
				doc.Load(string.Format(xmlVariablesFilePath));
				// Only the first OperationModel element is read; its children are scanned for the
				// one whose Name attribute is FoamySlag.
				XmlNodeList elemList = doc.GetElementsByTagName("OperationModel")[0].ChildNodes;
				// Defaults to the first child, so if no FoamySlag node exists its FSFrom/FSTo are
				// used instead; if several match, the last one wins.
				XmlNode foamySlagNode = elemList[0];
				foreach (XmlNode node in elemList)
				{
					XmlAttributeCollection p = node.Attributes;
					for (int j = p.Count, k = 0; k < j; k++)
					{
						XmlAttribute attr = p[k];
						if (attr.Name == "Name" && attr.InnerText == "FoamySlag")
						{
							foamySlagNode = node;
						}
					}
				}

                // This choice happens after the file load, so when loading fails the catch below
                // sets 80/95 even if lmfEnabled is true.
                if (lmfEnabled)
                {
					InitialValue = 0;
					EndValue = 100;
				}
				else
				{
					InitialValue = Convert.ToDouble(foamySlagNode.Attributes["FSFrom"].InnerText);
					EndValue = Convert.ToDouble(foamySlagNode.Attributes["FSTo"].InnerText);
				}
			}
			catch
			{
				// Any failure in loading or parsing (missing file, missing attribute, bad number)
				// falls back to these values.
				InitialValue = 80;
				EndValue = 95;
			}
		}

		/// <summary>
		/// Returns the position of the first tag whose Output matches, which is the index into
		/// _buffer and _counters; throws NexusException when none matches.
		/// </summary>
		public int GetIndexForOperationTag(string outputTagName)
		{
			int i = 0;
			foreach (OperationTag s in _tag)
			{
				if (s.Output == outputTagName)
				{
					return i;
				}
				i++;
			}
			throw new NexusException(string.Format(CultureInfo.InvariantCulture,
				"ExecuteCalc: Tag {0} not found in Operation tag (_tag).",
				outputTagName));
		}
		/// <summary>
		/// Summary without the DC foamy-slag step; it still resets all slots.
		/// </summary>
		public Frame GetSummary()
		{
			return GetSummary(false, null);
		}

		/// <summary>
		/// Maps each tag slot to its output value, then optionally overwrites FoamySlag from the
		/// given current values, and finally clears all state.
		/// </summary>
		public Frame GetSummary(bool specialFoamySlagCalculationForDC, float[] avgPrimaryCurrentValues)
		{
			int i = 0;
			Frame frame = new Frame();
			frame.Add(_tag);
			foreach (OperationTag t in _tag)
			{
				try
				{
					// Preset to null so every early exit through goto case OType.Nothing leaves
					// the output empty.
					frame[t.Output] = null;
					switch (t.Operation)
					{
						case OType.Average:
						case OType.AvgOn:
						case OType.AvgOff:
							// AvgOff needs 60 samples and the other two averages need 2; below
							// that the output stays null.
							int count = _counters[i];
							int countNeededToCalculateOutput;
							if (t.Operation == OType.AvgOff)
							{
								countNeededToCalculateOutput = 60;
							}
							else
							{
								countNeededToCalculateOutput = 2;
							}

							if (count < countNeededToCalculateOutput)
							{
								goto case OType.Nothing;
							}

							// The slot holds the running sum built in Calculate, so sum / count is
							// the mean; the result is converted to the type named by the tag's
							// Type string.
							var sum = Convert.ToDouble(_buffer[i], CultureInfo.InvariantCulture);
							frame[t.Output] = Convert.ChangeType(sum / count, Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.ElapsedMinutes:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}

							var data = (ArrayList)_buffer[i];
							// Calculate stores [start, null] on the first frame, so a period with
							// a single frame has no end time and yields null.
							if (data.Count != 2 || data[0] == null || data[1] == null)
							{
								goto case OType.Nothing;
							}

							var start = (DateTime)data[0];
							var end = (DateTime)data[1];
							var diff = end.Subtract(start);
							frame[t.Output] = Convert.ChangeType(diff.TotalMinutes, Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.Delta:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}

							// First holds the first sample and Second the latest; Second stays at
							// its default 0 until a second sample arrives.
							var result = (Pair)_buffer[i];
							frame[t.Output] = Convert.ChangeType(result.Second - result.First, Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.StandardDeviationOn:
							count = _counters[i];
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}

							var sumAndSqrSum = (Pair)_buffer[i];
							double sum1 = sumAndSqrSum.First;
							double sqrSum = sumAndSqrSum.Second;
							if (count <= 1)
							{
								goto case OType.Nothing;
							}

							// Sample standard deviation from sum and sum of squares: values 1, 2,
							// 3 give sum 6, sqrSum 14, so (3*14 - 36) / (3*2) = 1 and the result
							// is 1.
							frame[t.Output] = Convert.ChangeType(Math.Sqrt((count * sqrSum - sum1 * sum1) / (count * (count - 1))), Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.Last20PercentAvgOn:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}

							var queue = (Queue)_buffer[i];
							double sump = 0;
							if (queue.Count <= 4)
							{
								goto case OType.Nothing;
							}

							// Averages the oldest three quarters of the retained tail, e.g. 10
							// queued values give 10*3/4 = 7 dequeued and averaged; the queue is
							// emptied by Reset anyway.
							int numElementsOfQueueToConsider = queue.Count * 3 / 4;
							for (int index = 0; index < numElementsOfQueueToConsider; index++)
							{
								double elem = (double)queue.Dequeue();
								sump += elem;
							}

							// Cannot be 0 here because the queue has at least 5 items, so the
							// guard only protects the division.
							numElementsOfQueueToConsider = (numElementsOfQueueToConsider == 0) ? 1 : numElementsOfQueueToConsider;
							frame[t.Output] = Convert.ChangeType(sump / numElementsOfQueueToConsider, Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.CustomFoamySlagPercent:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}
							var queue2 = (Queue)_buffer[i];
							double custom = 0;
							if (queue2.Count <= 0)
							{
								goto case OType.Nothing;
							}
							// With the fallback range 80..95: formulaVal1 = 15 and formulaVal2 =
							// 20, so a queue of 20 values averages its oldest 20*15/20 = 15.
							int formulaVal1 = (int)(EndValue - InitialValue);
							int formulaVal2 = (int)(100 - InitialValue);
							int custNumElementsQueueConsider = queue2.Count * formulaVal1 / formulaVal2;
							for (int index = 0; index < custNumElementsQueueConsider; index++)
							{
								double elem = (double)queue2.Dequeue();
								custom += elem;
							}
							// Keeps the division defined when integer truncation gives 0, e.g. a
							// queue of 1 with 15/20 gives 0 and the sum stays 0.
							custNumElementsQueueConsider = (custNumElementsQueueConsider == 0) ? 1 : custNumElementsQueueConsider;
							frame[t.Output] = Convert.ChangeType(custom / custNumElementsQueueConsider, Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.LastNotZeroBeforeReset:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}
							var data2 = (ArrayList)_buffer[i];
							double fma;
							// A counter below 300 means the last large drop happened recently, so
							// the value held before that drop is reported; otherwise the latest
							// value is reported.
							if (_counters[i] < 300)
							{
								fma = (double)data2[0];
							}
							else
							{
								fma = (double)data2[1];
							}
							frame[t.Output] = Convert.ChangeType(fma, Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						case OType.IntegratorOn:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}
							frame[t.Output] = Convert.ChangeType((Double)_buffer[i], Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;
						case OType.MinOn:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}
							frame[t.Output] = Convert.ChangeType((Double)(_buffer[i]), Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;
						case OType.MaxOn:
							if (_buffer[i] == null)
							{
								goto case OType.Nothing;
							}
							frame[t.Output] = Convert.ChangeType((Double)(_buffer[i]), Type.GetType(t.Type), CultureInfo.InvariantCulture);
							goto case OType.Nothing;

						// These operations store a value that is ready as is, so it is passed
						// through without type conversion.
						case OType.First:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;

						case OType.Last:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;

						case OType.LastNotNull:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;

						case OType.LastNotZero:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;

						case OType.LastNotNegative:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;

						case OType.TimeFirst:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;

						case OType.TimeLast:
							frame[t.Output] = _buffer[i];
							goto case OType.Nothing;
						case OType.ReserveOnly:
							frame[t.Output] = null;
							goto case OType.Nothing;

						// Reached for operations that have no summary rule here; the exception is
						// not caught by the NullReferenceException handler and ends the whole
						// summary.
						default:
							throw new NexusException(string.Format(CultureInfo.InvariantCulture,
								"FrameStatistics.GetSummary: Unknown tag operation type ({0}) processing {1}.",
								t.Operation, t.Output));

						// Common exit for every case above; each case jumps here instead of
						// breaking directly.
						case OType.Nothing:
							break;
					}
				}
				catch (NullReferenceException ex)
				{
					// A null slot or cast problem on one tag is logged and that output is left
					// null, and the loop continues with the next tag.
					Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "SummaryFrame: Null reference " + t.Output, ex));
					frame[t.Output] = null;
				}
				i++;
			}

			//DC foamy calculation
			if (specialFoamySlagCalculationForDC && avgPrimaryCurrentValues != null)
			{
				// Takes the 80%..95% window of the series: 100 values give start 80, end 95 and a
				// 15-element copy starting at index 79.
				int start90Percent = Convert.ToInt32(avgPrimaryCurrentValues.Length * 0.80);
				int end90Percent = Convert.ToInt32(avgPrimaryCurrentValues.Length * 0.95);
				float[] avgPrimaryCurrentLastValues = new float[end90Percent - start90Percent];
				Array.Copy(avgPrimaryCurrentValues, Math.Max(start90Percent - 1, 0), avgPrimaryCurrentLastValues, 0, avgPrimaryCurrentLastValues.Length);
				CalculationsHelper.GetStandardDeviation(avgPrimaryCurrentLastValues);
				// Fewer than about 7 values can round to an empty window, which is reported as 0
				// rather than divided by zero.
				if (avgPrimaryCurrentLastValues.Length == 0)
				{
					frame["FoamySlag"] = 0;
				}
				else
				{
					double Avg = 0;
					for (int index = 0; index < avgPrimaryCurrentLastValues.Length; index++)
					{
						Avg += avgPrimaryCurrentLastValues[index];
					}
					Avg /= avgPrimaryCurrentLastValues.Length;
					frame["FoamySlag"] = Convert.ToSingle(Avg, CultureInfo.InvariantCulture);
				}
			}

			//clear the mess
			Reset();
			// Returned after Reset, so the caller gets this period's values and the instance is
			// ready for the next period.
			return frame;
		}

		/// <summary>
		/// A value type: after unboxing from _buffer, the modified copy must be stored back into
		/// the slot or the change is lost.
		/// </summary>
		private struct Pair
		{
			public double First;
			public double Second;
		}

		/// <summary>
		/// Folds one frame into every tag slot; isOn gates the *On operations and AvgOff runs only
		/// when isOn is false. Inputs absent from the frame or null are skipped without touching
		/// the counter.
		/// </summary>
		public void Calculate(Frame source, bool isOn)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			int i = 0;
			List<string> unmatchedTag = new List<string>();
			foreach (OperationTag t in _tag)
			{
				switch (t.Operation)
				{
					case OType.ReserveOnly:
						break;

					case OType.Nothing:
						break;

					// The first sample seeds the sum and sets the counter to 1; later samples add
					// to both, giving the sum/count pair that GetSummary divides.
					case OType.Average:
						if (!source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						if (_buffer[i] != null)
						{
							_buffer[i] = (Double)(_buffer[i]) + Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_counters[i]++;
						}
						else
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_counters[i] = 1;
						}
						break;

					case OType.AvgOn:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						if (_buffer[i] != null)
						{
							_buffer[i] = (Double)(_buffer[i]) + Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_counters[i]++;
						}
						else
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_counters[i] = 1;
						}
						break;

					case OType.AvgOff:
						if (isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}
						if (_buffer[i] != null)
						{
							_buffer[i] = (Double)(_buffer[i]) + Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_counters[i]++;
						}
						else
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_counters[i] = 1;
						}
						break;

					// Only the first sample goes into First; every later one overwrites Second, so
					// GetSummary reports latest minus first.
					case OType.Delta:
						if (!source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						if (_buffer[i] != null)
						{
							// Unboxed copy of the Pair, written back on the next lines.
							var pa1 = (Pair)_buffer[i];
							pa1.Second = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_buffer[i] = pa1;
						}
						else
						{
							Pair pa2 = default(Pair);
							pa2.First = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							_buffer[i] = pa2;
						}
						break;

					// Keeps sum in First and sum of squares in Second, the two inputs of the
					// standard deviation formula in GetSummary.
					case OType.StandardDeviationOn:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						double num = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						if (_buffer[i] != null)
						{
							var arr = (Pair)_buffer[i];
							arr.First = arr.First + num;
							arr.Second += num * num;
							_buffer[i] = arr;
							_counters[i]++;
						}
						else
						{
							Pair arr;
							arr.First = num;
							arr.Second = num * num;
							_buffer[i] = arr;
							_counters[i] = 1;
						}
						break;

					case OType.Last20PercentAvgOn:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						Queue queue;
						if (_buffer[i] != null)
						{
							queue = (Queue)_buffer[i];
							// Trims the queue to below 20% of the samples seen so far before
							// adding the new one; with a counter of 50 it keeps at most 9, then
							// holds 10 after the enqueue.
							while (queue.Count >= 0.2f * _counters[i])
							{
								queue.Dequeue();
							}
							queue.Enqueue(Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture));
							_counters[i]++;
						}
						else
						{
							queue = new Queue();
							queue.Enqueue(Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture));
							_buffer[i] = queue;
							_counters[i] = 1;
						}
						break;

					case OType.CustomFoamySlagPercent:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						Queue myQueue;
						// Share of samples to keep, from InitialValue: 80 gives 0.2, so the queue
						// tracks roughly the last 20% of samples seen.
						float INTERVALFROMTOBEACONSIDERED = (float)(100 - Convert.ToDouble(InitialValue)) / 100f;
						if (_buffer[i] != null)
						{
							myQueue = (Queue)_buffer[i];
							while (myQueue.Count >= INTERVALFROMTOBEACONSIDERED * _counters[i])
							{
								myQueue.Dequeue();
							}
							myQueue.Enqueue(Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture));
							_counters[i]++;
						}
						else
						{
							myQueue = new Queue();
							myQueue.Enqueue(Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture));
							_buffer[i] = myQueue;
							_counters[i] = 1;
						}
						break;

					// Accumulates a plain sum without touching the counter, so GetSummary reports
					// the total rather than a mean.
					case OType.IntegratorOn:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}

						if (_buffer[i] != null)
						{
							_buffer[i] = (Double)(_buffer[i]) + Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						}
						else
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						}
						break;

					// Keeps the smallest input seen while on; MaxOn below mirrors this with the
					// largest.
					case OType.MinOn:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}
						if (_buffer[i] == null)
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						}
						else if ((Double)_buffer[i] > Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture))
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						}
						break;

					case OType.LastNotZeroBeforeReset:
						{
                            if (!source.NameArray.Contains(t.Input))
                            {
                                break;
                            }
                            if (source[t.Input] == null)
							{
								break;
							}
							// Values within 0.01 of zero are ignored entirely and do not advance
							// the counter.
							if (!(Math.Abs(Convert.ToSingle(source[t.Input], CultureInfo.InvariantCulture)) > 0.01f))
							{
								break;
							}
							double currentValue = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
							ArrayList storeValue;
							if (_buffer[i] == null)
							{
								// Slot layout is [value before the last big drop, latest value];
								// both start as the first non-zero sample.
								storeValue = new ArrayList(2);
								storeValue.Add(currentValue);
								storeValue.Add(currentValue);
								_counters[i] = 1;
								_buffer[i] = storeValue;
							}
							else
							{
								ArrayList tempBuffer = (ArrayList)_buffer[i];
								double to = (double)tempBuffer[0];
								double from = (double)tempBuffer[1];
								// A drop of at least 49% of the previous value (e.g. 100 to 50,
								// since 50 >= 49) saves the previous value and restarts the
								// counter, which the increment below turns into 1.
								if (from - currentValue >= 0.49 * from)
								{
									to = from;
									_counters[i] = 0;
								}
								tempBuffer[0] = to;
								tempBuffer[1] = currentValue;
								_counters[i]++;
								_buffer[i] = tempBuffer;
							}
						}
						break;

					case OType.MaxOn:
						if (!isOn || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						if (source[t.Input] == null)
						{
							break;
						}
						if (_buffer[i] == null)
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						}
						else if ((Double)_buffer[i] < Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture))
						{
							_buffer[i] = Convert.ToDouble(source[t.Input], CultureInfo.InvariantCulture);
						}
						break;

					// Stores the first frame that contains the input, even if its value is null; a
					// null stored this way is replaced by a later frame.
					case OType.First:
						if (_buffer[i] != null || !source.NameArray.Contains(t.Input))
						{
							break;
						}
						_buffer[i] = source[t.Input];
						break;

					// Unlike LastNotNull, a null input value overwrites the slot.
					case OType.Last:
						if (!source.NameArray.Contains(t.Input))
						{
							break;
						}
						_buffer[i] = source[t.Input];
						break;

					case OType.LastNotNull:
						if (!source.NameArray.Contains(t.Input) || source[t.Input] == null)
						{
							break;
						}
						_buffer[i] = source[t.Input];
						break;

					case OType.LastNotZero:
						if (!source.NameArray.Contains(t.Input) || source[t.Input] == null)
						{
							break;
						}
						if (Math.Abs(Convert.ToSingle(source[t.Input], CultureInfo.InvariantCulture)) > 0.01f)
						{
							_buffer[i] = source[t.Input];
						}
						break;

					case OType.LastNotNegative:
						if (!source.NameArray.Contains(t.Input) || source[t.Input] == null)
						{
							break;
						}
						// Only values above 0.01 are stored, so zero and small positive values are
						// skipped as well as negative ones.
						if (Convert.ToSingle(source[t.Input], CultureInfo.InvariantCulture) > 0.01f)
						{
							_buffer[i] = source[t.Input];
						}
						break;

					// Uses the frame time and runs whether or not the tag's input is present;
					// index 0 is the first frame time and index 1 the latest.
					case OType.ElapsedMinutes:
						if (_buffer[i] == null)
						{
							var data = new System.Collections.ArrayList(2);
							_buffer[i] = data;
							data.Add(source.DateTime);
							data.Add(null);
						}
						else
						{
							var data = (System.Collections.ArrayList)_buffer[i];
							data[1] = source.DateTime;
						}
						break;

					case OType.TimeFirst:
						if (_buffer[i] != null)
						{
							break;
						}
						_buffer[i] = source.DateTime;
						break;

					case OType.TimeLast:
						_buffer[i] = source.DateTime;
						break;

					// Tags with other operations are not processed; their input names are
					// collected and reported once after the loop.
					default:
						unmatchedTag.Add(t.Input);
						break;
				}
				i++;
			}

			if (unmatchedTag.Any())
				Helper.SendDebugMessage("FrameStatistics.Calculate", "Unknown tags: " +
																	 string.Join(", ", unmatchedTag), MsgType.Informative);
		}

		/// <summary>
		/// Clears every slot and counter but keeps the list size, so tag indices remain valid for
		/// the next period.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < _buffer.Count; i++)
			{
				_buffer[i] = null;
				_counters[i] = 0;
			}
		}
	}
}
