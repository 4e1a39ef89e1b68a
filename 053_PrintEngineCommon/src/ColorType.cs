namespace PrintEngine.Common
{
    /// <summary>Defines the color type that may be found within a design.</summary>
    public enum ColorType
    {
        /// <summary>Monochrome</summary>
        Monochrome,

        /// <summary>Spot color</summary>
        SpotColor,

        /// <summary>4as color</summary>
        FullColor,

        /// <summary>Color type not yet set</summary>
        NotSet,

        /// <summary>Alternate color</summary>
        AlternateColor,

        /// <summary>Regulatory (ISO safety sign) colours, kept as they are like full colour</summary>
        RegulatoryISO,

        /// <summary>Other name the callers use for <see cref="NotSet"/> (no colour type chosen)</summary>
        None = NotSet,

        /// <summary>Other names the callers use for <see cref="FullColor"/> (four-colour, colour parts)</summary>
        CMYK = FullColor,
        Color = FullColor,

        /// <summary>Other name the callers use for <see cref="SpotColor"/> (black and one spot colour)</summary>
        TwoColor = SpotColor,

        /// <summary>Other names the print processors use for <see cref="Monochrome"/> (one black or ribbon-colour panel)</summary>
        Mono = Monochrome,
        MonoBlack = Monochrome,

        /// <summary>Other name the print processors use for <see cref="FullColor"/> (four colour panels on the front, none on the back)</summary>
        Colour4Plus0 = FullColor,
    }
}
