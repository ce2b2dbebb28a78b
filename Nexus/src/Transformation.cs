namespace Nexus
{
    /// <summary>
    /// How a raw value read from the meter is decoded. The names are matched, ignoring case,
    /// against the DataTransformation attribute of the variable maps.
    /// </summary>
    public enum Transformation
    {
        None,
        /// <summary>Float whose byte order depends on the power meter model.</summary>
        F1,
        /// <summary>Two registers, low word first.</summary>
        F3,
        /// <summary>Fixed point with 16 fractional bits (integers), or byte-swapped float.</summary>
        F7,
        /// <summary>Folded 0-4000 value.</summary>
        F8,
        /// <summary>ASCII text over ReadCount registers.</summary>
        DecodeEI_P,
        /// <summary>ASCII text over ReadCount registers.</summary>
        DecodeEI_V,
        /// <summary>ReadCount registers that are skipped.</summary>
        Dummy
    }
}
