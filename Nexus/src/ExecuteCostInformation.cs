/*
 * Forwards a heat's delayed electricity, gas and O2 costs as a HeatCost event whenever the frame's
 * update counter changes. Execute keeps the last counter seen across frames and calls
 * SendDelayedMaterialUpdate only for a parsable heat number with a new counter. The sender builds
 * a one-row table and passes it to MessageManager.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Nexus
{
	/// <summary>
	/// Sends delayed cost information updates found in a frame.
	/// </summary>
	public class ExecuteCostInformation : IExecute
	{
		/// <summary>
		/// Counter of the last update sent. It starts at 0, so a first counter of 0 is not sent.
		/// </summary>
		private int lastUpdateMade;
		private bool _systemIsAlert;
		ArrayList tempODBCHeatMaterials = new ArrayList();
		int currentUpdateMade = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecuteCostInformation"/> object.
		/// </summary>
		/// <param name="systemIsAlert">A system is in alert.</param>
		public ExecuteCostInformation(bool systemIsAlert)
		{
			_systemIsAlert = systemIsAlert;
		}

		/// <summary>
		/// Executes the cost information.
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

			if ((frame["CostInfoHeatNumber"] != null))
			{
				int heatNumber = -1;

				try
				{
					heatNumber = Convert.ToInt32(frame["CostInfoHeatNumber"], CultureInfo.InvariantCulture);
				}
				catch
				{
				}

				try
				{
					// A failed conversion keeps the previous counter, because currentUpdateMade is
					// a field rather than a local.
					currentUpdateMade = Convert.ToInt32(frame["CostInfoUpdateMade"], CultureInfo.InvariantCulture);
				}
				catch
				{
				}

				// For example, counters 5, 5, 6 on a valid heat send on the first and third frame
				// only.
				if (heatNumber != -1 && currentUpdateMade != lastUpdateMade)
				{
					SendDelayedMaterialUpdate(frame);
					lastUpdateMade = currentUpdateMade;
				}
				else if (heatNumber == -1)
				{
					// An unparsable heat number clears the memory, so the next valid heat sends
					// even if its counter matches the last one sent, unless that counter is 0.
					lastUpdateMade = 0;
				}
			}
		}

		private void SendDelayedMaterialUpdate(Frame frame)
		{
			DataTable dt = new DataTable();
			Boolean valid = true;
			dt.Locale = CultureInfo.InvariantCulture;

			dt.Columns.Add("CostInfoHeatNumber", typeof(int));
			dt.Columns.Add("CostElectricity", typeof(string));
			dt.Columns.Add("CostGas", typeof(float));
			dt.Columns.Add("CostO2", typeof(float));


			// The heat number is checked again here; if it does not parse, nothing is sent.
			try
			{
				Convert.ToInt32(frame["CostInfoHeatNumber"].ToString());
			}
			catch
			{
				valid = false;
			}

			if (valid)
			{
				Boolean validCostElectricity = true;
				Boolean validCostGas = true;
				Boolean validCostO2 = true;

				try
				{
					Convert.ToDouble(frame["CostElectricity"].ToString());
				}
				catch
				{
					validCostElectricity = false;
				}
				try
				{
					Convert.ToDouble(frame["CostGas"].ToString());
				}
				catch
				{
					validCostGas = false;
				}
				try
				{
					Convert.ToDouble(frame["CostO2"].ToString());
				}
				catch
				{
					validCostO2 = false;
				}

				DataRow row = dt.NewRow();
				row["CostInfoHeatNumber"] = Convert.ToInt32(frame["CostInfoHeatNumber"].ToString());
				// A cost that fails to parse leaves its column as DBNull rather than dropping the
				// row.
				if (validCostElectricity)
				{
					row["CostElectricity"] = Convert.ToDouble(frame["CostElectricity"].ToString());
				}
				if (validCostGas)
				{
					row["CostGas"] = Convert.ToDouble(frame["CostGas"].ToString());
				}
				if (validCostO2)
				{
					row["CostO2"] = Convert.ToDouble(frame["CostO2"].ToString());
				}
				dt.Rows.Add(row);
                dt.AcceptChanges();

                 // The table converts to a MessageCore.Table and is tagged so it goes out as a
                 // modified DelayedCostInformation event.
                 MessageCore.Table msg = dt;
                 msg.Class = "Event";
                 msg.Name = "HeatCost";
                 msg.Type = "DelayedCostInformation";
                 msg.Operation = "Modified";

                 MessageManager.Send(msg);
			}
		}
	}
}
