/*
 * Publishes delayed heat-material records and controller sequence changes taken from frames.
 * Execute treats MaterialUpdateMade as both a change counter and a checksum: a new counter is
 * acted on only when calculateCrc32 over the frame's material fields equals it.
 * SendDelayedMaterialUpdate then filters the record through a cache of up to 50 recent materials
 * before sending. Separately, a change of ActualSeqNumber sends an OPCDataHub synchronization
 * event. The last counter, the last sequence number and the cache all persist across frames.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using MessageCore;

namespace Nexus
{
	/// <summary>
	/// Sends delayed material updates and controller sequence information found in a frame.
	/// </summary>
	public class ExecuteDelayedMaterialsUpdate : IExecute
	{
		/// <summary>
		/// Last accepted counter; 0 means none is held, so the next non-zero counter is examined.
		/// </summary>
		private int lastUpdateMade;
		private int lastSeqNumber;
		private int currentUpdateMade;
		private int currentSeqNumber;
		private bool _systemIsAlert;
		/// <summary>
		/// Cache of recently sent materials, oldest first, capped at 50 by
		/// SendDelayedMaterialUpdate.
		/// </summary>
		ArrayList tempODBCHeatMaterials = new ArrayList();

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecuteDelayedMaterialsUpdate"/> object.
		/// </summary>
		/// <param name="systemIsAlert">A system is in alert.</param>
		public ExecuteDelayedMaterialsUpdate(bool systemIsAlert)
		{
			_systemIsAlert = systemIsAlert;
		}

		/// <summary>
		/// Executes the frame against the delayed material updates.
		/// </summary>
		/// <param name="frame">A frame object.</param>
		public void Execute(Frame frame)
		{
			if (_systemIsAlert)
			{
				return;
			}

			if (frame == null)
			{
				throw new ArgumentNullException("frame");
			}

			if ((frame["MaterialHeatNumber"] != null))
			{
				// These conversions have no try block, so a value that does not convert throws out
				// of Execute.
				int heatNumber = Convert.ToInt32(frame["MaterialHeatNumber"], CultureInfo.InvariantCulture);
				currentUpdateMade = Convert.ToInt32(frame["MaterialUpdateMade"], CultureInfo.InvariantCulture);
			
				if (heatNumber != -1 && currentUpdateMade != lastUpdateMade)
				{
					// The record is sent only when the frame's material fields hash to the counter
					// value.
					if(calculateCrc32(frame) == currentUpdateMade)
					{
						SendDelayedMaterialUpdate(frame);
						lastUpdateMade = currentUpdateMade;
					}
					else
					{
						// On a mismatch the memory is cleared, so the same counter is checked
						// again on the next frame.
						lastUpdateMade = 0;
					}
				}
				else
				{
					lastUpdateMade = 0;
				}

				if (frame["ActualSeqNumber"] != null && frame["MaxSeqNumber"] != null)
				{
					currentSeqNumber = Convert.ToInt32(frame["ActualSeqNumber"], CultureInfo.InvariantCulture);
					// lastSeqNumber starts at 0, so an initial sequence number of 0 sends nothing.
					if (lastSeqNumber != currentSeqNumber)
					{
						sendOPCSyncronizationInfo(frame);	
						lastSeqNumber = currentSeqNumber;
					}
				}
					

			}
		}

        /// <summary>
        /// Concatenates ten fields in a fixed order (code, weight, description, cost, location,
        /// type, group, heat, year, layer) and checksums the result. Changing the order or any
        /// formatting changes the value compared against MaterialUpdateMade.
        /// </summary>
        private int calculateCrc32(Frame frame)
        {
            String materialCode = "";
            String materialWeight = "";
            String materialDescr = "";
            String materialCost = "";
            String materialLocation = "";
            String materialType = "";
            String physicalGroup = "";
            String materialHeatNumber = "";
            String yearMade = "";
            String layer = "";
			// A missing field throws on ToString and contributes an empty string.
			try { layer = (frame["Layer"]).ToString(); } catch { }
			try { materialHeatNumber = (frame["MaterialHeatNumber"]).ToString(); } catch { }
            try { yearMade = (frame["YearMade"]).ToString(); } catch { }
			try { materialCode = (frame["MaterialCode"]).ToString(); } catch { }
            try {
                // Weight and cost enter the checksum as the value times 10000 with the fraction
                // cut off, so 12.34567 becomes "123456"; the literal nil is kept as it is.
                if((frame["MaterialWeight"]).ToString()!= "nil")             
                    materialWeight = Decimal.Truncate((Convert.ToDecimal((frame["MaterialWeight"]))*10000)).ToString();
                else
                    materialWeight = (frame["MaterialWeight"]).ToString();  
            }   
            catch { }
            try {
                if((frame["MaterialCost"]).ToString()!= "nil")             
                    materialCost = Decimal.Truncate((Convert.ToDecimal((frame["MaterialCost"]))*10000)).ToString();
                else
                    materialCost = (frame["MaterialCost"]).ToString();
            }  
			catch { }
			try { materialLocation = (frame["MaterialLocation"]).ToString(); } catch { }
			try { materialDescr = (frame["MaterialDescr"]).ToString(); } catch { }
			try { materialType = (frame["MaterialType"]).ToString(); } catch { }
            try { physicalGroup = (frame["PhysicalGroup"]).ToString(); } catch { }

            string stringToCalculate = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}", materialCode, materialWeight, materialDescr, materialCost, materialLocation, materialType, physicalGroup, materialHeatNumber, yearMade, layer);
            
            CRC32 calculator = new CRC32();
            return calculator.GetGammaCrc32(stringToCalculate);
        }

        private void sendOPCSyncronizationInfo(Frame frame)
        {
            DataTable table = new DataTable
            {
                Columns = 
                { 
                    {"FurnaceId", typeof(int)},
                    {"ActualSeqNumber", typeof(int)},
                    {"MaxSeqNumber", typeof(int)}
                }
            };

            // FurnaceId is left unset and goes out as DBNull.
            DataRow row = table.NewRow();
            row["ActualSeqNumber"] = Convert.ToInt32((frame["ActualSeqNumber"]), CultureInfo.InvariantCulture);
            row["MaxSeqNumber"] = Convert.ToInt32((frame["MaxSeqNumber"]), CultureInfo.InvariantCulture);

            table.Rows.Add(row);
            table.AcceptChanges();

            Table msg = table;
            msg.Class = "Event";
            msg.Name = "OPCDataHub"; 
            msg.Type = "OPCDataHubSyncronization";
            msg.Operation = "Modified";

            MessageManager.Send(msg);
        }

		private void SendDelayedMaterialUpdate(Frame frame)
		{
			DataTable dt = new DataTable();
			dt.Locale = CultureInfo.InvariantCulture;

			dt.Columns.Add("FurnaceId", typeof(int));
			dt.Columns.Add("MaterialHeatNumber", typeof(int));
			dt.Columns.Add("MaterialCode", typeof(string));
			dt.Columns.Add("MaterialWeight", typeof(float));
			dt.Columns.Add("MaterialCost", typeof(float));
			dt.Columns.Add("MaterialLocation", typeof(string));
			dt.Columns.Add("MaterialDescr", typeof(string));
			dt.Columns.Add("MaterialType", typeof(string));
            dt.Columns.Add("YearMade", typeof(int));
            dt.Columns.Add("PhysicalGroup", typeof(string));
            dt.Columns.Add("Layer", typeof(int));

			ODBCHeatMaterial m = new ODBCHeatMaterial();

			try
			{
				m.Layer = Convert.ToInt32(frame["Layer"], CultureInfo.InvariantCulture);
			}
			catch
			{
			}

			try
			{
                // An unparsable heat number marks the record as invalid, and every other field is
                // then skipped.
                m.HeatNumber = Convert.ToInt32(frame["MaterialHeatNumber"].ToString());
			}
			catch
			{
				m.HeatNumber = -1;
			}

			if (m.HeatNumber != -1)
			{
				try
				{
					// The literal nil means no value, so the property keeps its default.
					if ((frame["MaterialCode"]).ToString() != "nil")
					m.MaterialCode = (frame["MaterialCode"]).ToString();
				}
				catch
				{
				}

				try
				{
                    m.MaterialCost = (float)Convert.ToDouble(frame["MaterialCost"].ToString());
				}
				catch
				{
				}

				try
				{
                    m.MaterialWeight = (float)Convert.ToDouble(frame["MaterialWeight"].ToString());
				}
				catch
				{
				}

				try
				{
                    if ((frame["MaterialLocation"]).ToString() != "nil")
					m.MaterialLocation = (frame["MaterialLocation"]).ToString();
				}
				catch
				{
				}

				try
				{
                    if((frame["MaterialDescr"]).ToString()!= "nil")
					    m.MaterialDescr = (frame["MaterialDescr"]).ToString();
				}
				catch
				{
				}

				try
				{
                    if ((frame["MaterialType"]).ToString() != "nil")
					m.MaterialType = (frame["MaterialType"]).ToString();
				}
				catch
				{
				}

                try
                {
                    m.YearMade = Convert.ToInt32((frame["YearMade"]).ToString());
                }
                catch
                {
                }

                try
                {
                    if ((frame["PhysicalGroup"]).ToString() != "nil")
                        m.PhysicalGroup = (frame["PhysicalGroup"]).ToString();
                }
                catch
                {
                }
			}

			// A record with heat 0 and zero weight and cost is treated as empty and not sent.
			if (m.HeatNumber == 0 && m.MaterialWeight == 0.0f && m.MaterialCost == 0.0f)
			{
				  m.HeatNumber = -1;
			}

			if (m.HeatNumber != -1)
			{
				bool validInsertMaterial = true;
				bool insertMaterial = false;
				// Entries match on heat, code, location and layer. A match with unchanged cost and
				// weight sends nothing. A match with new values updates the cached entry and sends
				// that entry, so its other fields come from the cache rather than from this frame.
				foreach (ODBCHeatMaterial mat in tempODBCHeatMaterials)
				{
					validInsertMaterial = true;
					insertMaterial = true;
					if (mat.HeatNumber == m.HeatNumber
						&& mat.MaterialCode == m.MaterialCode
						&& mat.MaterialLocation == m.MaterialLocation
						&& mat.Layer == m.Layer)
					{
						validInsertMaterial = false;
						m.RowSent = true;
						insertMaterial = false;
						if (mat.MaterialCost != m.MaterialCost || mat.MaterialWeight != m.MaterialWeight)
						{
							mat.MaterialCost = m.MaterialCost;
							mat.MaterialWeight = m.MaterialWeight;
							mat.RowSent = false;
							insertMaterial = true;
							m = mat;
						}
						break;
					}
				}

				// When there is no match, including when the cache is empty, the record is added,
				// the oldest entry is dropped when 50 are held, and the record is sent.
				if (validInsertMaterial)
				{
					if (tempODBCHeatMaterials.Count == 50)
					{
						tempODBCHeatMaterials.RemoveAt(0);
					}
					tempODBCHeatMaterials.Add(m);
					insertMaterial = true;
				}

				if (insertMaterial)
				{
					// FurnaceId is not set on this row either.
					DataRow row = dt.NewRow();					
					row["MaterialHeatNumber"] = m.HeatNumber;
					row["MaterialCode"] = m.MaterialCode;
					row["MaterialCost"] = m.MaterialCost;
					row["MaterialWeight"] = m.MaterialWeight;
					row["MaterialLocation"] = m.MaterialLocation;
					row["MaterialDescr"] = m.MaterialDescr;
					row["MaterialType"] = m.MaterialType;
					row["PhysicalGroup"] = m.PhysicalGroup;
                    row["YearMade"] = m.YearMade;
					row["Layer"] = m.Layer;
					m.RowSent = true;
					dt.Rows.Add(row);
                    dt.AcceptChanges();

                    Table msg = dt;
                    msg.Class = "Event";
                    msg.Name = "HeatMaterial";
                    msg.Type = "DelayedHeatMaterialUpdate";
                    msg.Operation = "Modified";

                    MessageManager.Send(msg);
					insertMaterial = false;
				}
			}
		}
	}
}
