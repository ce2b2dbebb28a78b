using System;

namespace Nexus
{
    /// <summary>
    /// Raised when the temperature sensor connection changes status.
    /// </summary>
    public delegate void OnStatusChanged(object sender, EventArgs args);
}
