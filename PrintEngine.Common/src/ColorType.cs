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

        /// <summary>Colour ribbon printed panel by panel (the direct print processor's multi-panel path, apart from full colour)</summary>
        Color,

        /// <summary>Ink types of the jet printers, on which the cutter does not cut at the end of the job (the print page of TORVOVO.Common.Components)</summary>
        JetX2,
        JetM4,

        /// <summary>Other name the callers use for <see cref="NotSet"/> (no colour type chosen)</summary>
        None = NotSet,
        Empty = NotSet,

        /// <summary>Other name the callers use for <see cref="FullColor"/> (four-colour, colour parts)</summary>
        CMYK = FullColor,

        /// <summary>Other name the callers use for <see cref="SpotColor"/> (black and one spot colour)</summary>
        TwoColor = SpotColor,

        /// <summary>Other names the print processors use for <see cref="Monochrome"/> (one black or ribbon-colour panel)</summary>
        Mono = Monochrome,
        MonoBlack = Monochrome,
        MonochromeBlack = Monochrome,

        /// <summary>Other name the print processors use for <see cref="FullColor"/> (four colour panels on the front, none on the back)</summary>
        Colour4Plus0 = FullColor,

        /// <summary>Other names the profiles code (TORVOVO.Common.Components) uses: one colour, the ribbon's colours, an alternate colour set, full colour</summary>
        SingleColor = Monochrome,
        Ribbon = Color,
        MultiColor = AlternateColor,
        FULL_COLOR = FullColor,

        /// <summary>Design colour modes of the print page (TORVOVO.Common.Components): a graphic or a hybrid (graphic and text) label, on which a stored cut option is not applied</summary>
        Graphic = 9,
        Hybrid = 10,

        /// <summary>Other names the print page (TORVOVO.Common.Components) uses: spot and full colour, an alternate colour set, and the standard (full) colours that an alternate set falls back to</summary>
        Spot = SpotColor,
        Full = FullColor,
        Alternate = AlternateColor,
        Standard = FullColor,

        /// <summary>Part colour types that choose the label lengths (the custom editors of TORVOVO.Common.Components): a colour
        /// border, a colour tag, colour objects on a white or on a colour ribbon; tri mode is the
        /// alternate colour set</summary>
        ColorBorder = 11,
        ColorTag = 12,
        ColorObjectWhiteRibbon = 13,
        ColorObjectColorRibbon = 14,
        /// <summary>Colour parts printed mirror image (read through the liner) on a white calibration
        /// background, right reading or plain (the template preview of TORVOVO.DataPipeline.App shows the first as the second)</summary>
        RightReadingMirrorImageColorCalibrationWhite = 15,
        MirrorImageColorCalibrationWhite = 16,
        SyranexTriMode = AlternateColor,
    }
}
