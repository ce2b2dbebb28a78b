/*
 * Sends delayed heat values from an incoming frame as up to two single-row "DelayedHeatUpdate"
 * tables through MessageManager. Execute checks an alert flag and then reads DelayedHeatNumber. A
 * nonzero heat number that differs from the last one runs both builders, unless it is -1. Each
 * builder copies the frame's tags into typed columns, stores DBNull for missing ones, and sends
 * only if some value other than the heat number was present. The heat-data table also takes extra
 * columns from DelayUpdateHelper, whose values come from tags ending in "_Delayed".
 */
using System;
using System.Collections.Generic;
using System.Data;
using MessageCore;
using ModuleRelay;
using System.Globalization;


namespace Nexus
{
    public class ExecuteDelayedUpdates : IExecute
    {
        /// <summary>
        /// Starts at 0, which Execute never processes, so the first nonzero heat number always
        /// counts as new.
        /// </summary>
        private int lastHeatNumber;
        /// <summary>
        /// Set once in the constructor; while true, Execute ignores every frame.
        /// </summary>
        private bool _systemIsAlert;

        public ExecuteDelayedUpdates(bool systemIsAlert)
        {
            _systemIsAlert = systemIsAlert;
        }

        #region IExecute Members

        public void Execute(Frame frame)
        {
            
            // This check comes before the null check, so a null frame returns quietly instead of
            // throwing when the flag is set.
            if (_systemIsAlert)
            {
                return;
            }

            if (frame != null)
            {
                if (frame["DelayedHeatNumber"] != null)
                {
                    // A value that Convert.ToInt32 cannot turn into an int throws here, before any
                    // message is built.
                    int heatNumber = Convert.ToInt32(frame["DelayedHeatNumber"], CultureInfo.InvariantCulture);
                    if (heatNumber != 0)
                    {
                        // Trace for heat numbers 5, 5, -1, 5: the first 5 sends, the second is
                        // skipped, -1 is stored without sending, and the last 5 differs from -1 so
                        // it sends again.
                        if (heatNumber != lastHeatNumber)
                        {
                            if (heatNumber != -1)
                            {
                                // Heat data goes first and AWV data second, and each method
                                // decides on its own whether to send, so either, both or neither
                                // may go out.
                                SendDelayedUpdate(frame);
                                SendAWVDelayedUpdate(frame);
                            }
                            lastHeatNumber = heatNumber;                            // save this in case we get another
                        }                                                           // phase frame with the same heat
                    }                                                               // number we don't want to reprocess it
                }                                                                   // because that will send MEM messages
            }                                                                       // to the BOF
            else
            {
                throw new ArgumentNullException("frame");
            }
        }
        #endregion

        /// <summary>
        /// Builds the AWV event row from the frame's "Delayed"-prefixed tags and sends it as
        /// "AWVData".
        /// </summary>
        private void SendAWVDelayedUpdate(Frame frame)
        {
            bool sendNun = false;
            System.Data.DataTable dataTable = new System.Data.DataTable();
            dataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            dataTable.Columns.Add("HeatNumber", typeof(int));
            dataTable.Columns.Add("AWVEventID", typeof(int));
            dataTable.Columns.Add("AWVEventType", typeof(int));
            dataTable.Columns.Add("AWVLeakSeverity", typeof(int));
            dataTable.Columns.Add("AWVLeakLocation", typeof(int));
            dataTable.Columns.Add("AWVAbnormalCondition", typeof(int));
            
            DataRow row = dataTable.NewRow();
            string[] tags = new string[]{ "HeatNumber","AWVEventID","AWVEventType", "AWVLeakSeverity",
                                          "AWVLeakLocation","AWVAbnormalCondition"};
           
            foreach (string tag in tags)
            {
                // For example, column "AWVEventID" reads frame tag "DelayedAWVEventID".
                string delayedTag = string.Format(CultureInfo.InvariantCulture, "Delayed{0}", tag);
                if (frame[delayedTag] == null)
                {
                    row[tag] = DBNull.Value;
                }
                else
                {
                    // The DataRow converts the frame value to the column's int type, and a value
                    // it cannot convert throws.
                    row[tag] = frame[delayedTag];
                    // A frame whose only AWV value is DelayedHeatNumber leaves sendNun false, so
                    // nothing is sent for it.
                    if (String.Compare(tag, "HeatNumber", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        sendNun = true;
                    }
                }
            }
            dataTable.Rows.Add(row);
            // Commits the added row so its state is Unchanged; the change is signalled through the
            // Operation property set below.
            dataTable.AcceptChanges();

            MessageCore.Table table = (MessageCore.Table)dataTable;
            table.Name = "AWVData";
            table.Class = "Event";
            table.Type = "DelayedHeatUpdate";                 // Required to tell DB that this is a Heat update message
            table.Operation = "Modified";
            // The table is always built and labelled, but it only reaches MessageManager when a
            // non-heat value was copied.
            if (sendNun)
            {
                MessageManager.Send(table);
            }                   
        }

        /// <summary>
        /// Builds the heat-data row from the fixed tap and UDF tags plus any extra columns, then
        /// sends it as "HeatData".
        /// </summary>
        private void SendDelayedUpdate(Frame frame)
        {
            bool sendNun = false;
            System.Data.DataTable dataTable = new System.Data.DataTable();
            dataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            dataTable.Columns.Add("HeatNumber", typeof(int));
            dataTable.Columns.Add("TapWeight", typeof(float));
            dataTable.Columns.Add("CastWeight", typeof(float));
            dataTable.Columns.Add("TapTemp", typeof(float));
            dataTable.Columns.Add("TapO2ppm", typeof(float));
            dataTable.Columns.Add("TapCarbon", typeof(float));
            dataTable.Columns.Add("UDF1", typeof(float));
            dataTable.Columns.Add("UDF2", typeof(float));
            dataTable.Columns.Add("UDF3", typeof(float));
            dataTable.Columns.Add("UDF4", typeof(float));
            dataTable.Columns.Add("UDF5", typeof(float));
            dataTable.Columns.Add("UDF6", typeof(float));
            dataTable.Columns.Add("UDF7", typeof(float));
            dataTable.Columns.Add("UDF8", typeof(float));
            dataTable.Columns.Add("UDF9", typeof(float));
            // A null result means there are no extra columns, and only the fixed fifteen are used.
            DataColumn[] additionalDataPointColumns = DelayUpdateHelper.Instance.DataColumns; // get the additional columns out
            if (additionalDataPointColumns != null)
            {
                dataTable.Columns.AddRange(additionalDataPointColumns);
            }
            DataRow row = dataTable.NewRow();
            string[] tags = new string[]{ "HeatNumber","TapWeight", "CastWeight",
                                          "TapTemp",  "TapO2ppm",  "TapCarbon",
                                          "UDF1",     "UDF2",      "UDF3",
                                          "UDF4",     "UDF5",      "UDF6",
                                          "UDF7",     "UDF8",      "UDF9" };
            foreach (string tag in tags)
            {
                // Gives the same "Delayed" prefix form as the AWV builder, for example "TapTemp"
                // becomes "DelayedTapTemp".
                string delayedTag = "Delayed" + tag;
                if (frame[delayedTag] == null)
                {
                    row[tag] = DBNull.Value;
                }
                else
                {
                    // The row converts the value to float, because every fixed column except
                    // HeatNumber is typed float.
                    row[tag] = frame[delayedTag];
                    if (String.Compare(tag, "HeatNumber", StringComparison.InvariantCultureIgnoreCase) != 0)   // but we don't want to say there was a change if the
                    {                                                                                           // HeatNumber is all they are getting
                        sendNun = true;
                    }
                }
            }
            // Extra columns use a suffix rather than a prefix, so column "X" reads frame tag
            // "X_Delayed".
            if (additionalDataPointColumns != null)
            {
                foreach (DataColumn column in additionalDataPointColumns)               // then push the new columns into the row
                {                                                                       // and itterate through them mapping the
                    string delayedName = column.ColumnName + "_Delayed";                // delayed tags in the frame into the row
                    if (frame[delayedName] == null)                                     // we need to generate the delayed tag name
                    {                                                                   // back out of this column name
                        row[column.ColumnName] = DBNull.Value;
                    }
                    else
                    {
                        row[column.ColumnName] = frame[delayedName];
                        // Any extra value that is present is enough to send the table, even when
                        // every fixed tag apart from HeatNumber is missing.
                        sendNun = true;
                    }
                }
            }

            dataTable.Rows.Add(row);
            dataTable.AcceptChanges();
            
            MessageCore.Table table = (MessageCore.Table)dataTable;
            // The name "HeatData" is what separates this message from the "AWVData" one, since
            // both share the Class, Type and Operation values.
            table.Name = "HeatData";                 // Required to tell UDP/IPC that this is a Heat update message
            table.Class = "Event";
            table.Type = "DelayedHeatUpdate";        // Required to tell DB that this is a Heat update message
            table.Operation = "Modified";
            if (sendNun)
            {
                MessageManager.Send(table);
            }                   
        }
    }
}
