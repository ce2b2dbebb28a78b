namespace Nexus
{
    /// <summary>
    /// Data of one transformer tap.
    /// </summary>
    public struct TapPair
    {
        public float NominalCurrent;
        public float Ratio;
        public bool WyeDelta;
    }
}
