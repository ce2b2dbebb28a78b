/*
 * Exposes fixed setting key strings as static read-only properties; each getter returns the same
 * literal on every call, so callers cannot reassign a key.
 */
namespace Nexus
{
    #region SettingsName
    public static class SettingsName
    {
        /// <summary>
        /// Five numbered path keys that differ only in their trailing digit.
        /// </summary>
        public static string CamaraPath1 { get { return "camaraPath1"; } }
        public static string CamaraPath2 { get { return "camaraPath2"; } }
        public static string CamaraPath3 { get { return "camaraPath3"; } }
        public static string CamaraPath4 { get { return "camaraPath4"; } }
        public static string CamaraPath5 { get { return "camaraPath5"; } }


        public static string CamaraScanFolderIntervalSeconds { get { return "camaraScanFolderIntervalSeconds"; } }

        /// <summary>
        /// The key text contains "Temporal", unlike the property name, so stored values match only
        /// under that longer key.
        /// </summary>
        public static string CamaraMaxSpaceInFolderMB { get { return "camaraMaxSpaceInTemporalFolderMB"; } }

        public static string CamaraUploadEnabled { get { return "camaraUploadEnabled"; } }

    }

    #endregion SettingsName
}
