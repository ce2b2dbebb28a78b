using System;
using System.Data;
using System.Data.OleDb;


namespace Nexus
{
	/// <summary>
    /// Energy Monitoring
	/// </summary>
	public class EnergyMonitoring : IDisposable
	{
        /// <summary>
        /// Only the "EnergyMeters_Addresses" table is looked up here; nothing from it is kept on
        /// the instance.
        /// </summary>
        public EnergyMonitoring(EnergyMeters database)
        {
            DataTable table = database.Tables["EnergyMeters_Addresses"];
        }

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Only the disposing path is ever taken; there is no finalizer that would call
			// Dispose(false).
			this.Dispose(true);
		}


		/// <summary>
		/// Dispose(bool disposing executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the 
		/// runtime from inside the finalizer and you should not reference 
		/// other objects. Only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
		{
		}
	}	
}
