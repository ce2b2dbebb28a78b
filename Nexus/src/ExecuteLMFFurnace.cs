/*
 * Follows LMF heats by heat number across frames and calls SendLMFSummary for them. Each frame
 * with a valid heat number either adds that heat to the list with its current end-of-heat value,
 * or finds it there and checks whether that value has changed. A change triggers a summary and
 * marks the heat for removal, so a later frame with the same number adds it again with the new
 * value. Removal is deferred until after the scan.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Nexus
{
    public class ExecuteLMFFurnace : IExecute
    {
        private bool _systemIsAlert = false;

        /// <summary>
        /// Heats currently followed; RemoveFromList holds entries to drop once the scan ends.
        /// </summary>
        private ArrayList LMFHeatsList = new ArrayList(20);
        private ArrayList RemoveFromList = new ArrayList();

        public ExecuteLMFFurnace(bool systemIsAlert)
        {
            this._systemIsAlert = systemIsAlert;
        }

        public void Execute(Frame frame)
        {
            if (this._systemIsAlert) return;
            if (frame == null) throw new ArgumentNullException("frame");

            // A frame with no heat number skips straight to the removal step.
            if (frame["LMF_HeatNumber"] != null)
            {
                Int32 LMF_HeatNumber = Convert.ToInt32(frame["LMF_HeatNumber"], CultureInfo.InvariantCulture);
                // Convert.ToInt32 returns 0 for a null value, so a missing end-of-heat reads as 0.
                Int32 LMF_EndOfHeat = Convert.ToInt32(frame["LMF_EndOfHeat"], CultureInfo.InvariantCulture);

                // -1 marks no heat and causes no lookup or summary.
                if (LMF_HeatNumber != -1)
                {
                    //Check if any end of heat for instances in the list
                    bool isHeatKnown = false;
                    foreach (LMFHeat existingLMFHeat in LMFHeatsList)
                    {
                        if (existingLMFHeat.HeatNumber == LMF_HeatNumber)
                        {
                            isHeatKnown = true;
                            // Any change in the end-of-heat value, in either direction, counts.
                            if (existingLMFHeat.EndOfHeat != LMF_EndOfHeat)
                            {
                                SendLMFSummary(frame);
                                //Mark for Instance Deletion
                                RemoveFromList.Add(existingLMFHeat);
                            }
                        }
                    }

                    // A heat seen for the first time is followed from its end-of-heat value now.
                    if (!isHeatKnown)
                    {
                        LMFHeatsList.Add(new LMFHeat { HeatNumber = LMF_HeatNumber, EndOfHeat = LMF_EndOfHeat });
                    }

                    //SEND RESULT
                    SendLMFSummary(frame);
                }
            }
            //Remove all Instances from the list.
            if (RemoveFromList.Count > 0)
            {
                // Removing during the foreach above would throw InvalidOperationException;
                // iterating over ToArray's copy lets RemoveFromList be emptied inside this loop.
                foreach (LMFHeat tr in RemoveFromList.ToArray())
                {
                    LMFHeatsList.Remove(tr);
                    RemoveFromList.Remove(tr);
                }
            }
        }
        private void SendLMFSummary(Frame frame)
        {
        }
    }
}
