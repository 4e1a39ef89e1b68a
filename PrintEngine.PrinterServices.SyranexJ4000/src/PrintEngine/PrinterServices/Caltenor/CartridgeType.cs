namespace PrintEngine.PrinterServices.Caltenor
{
    /// <summary>
    /// Has the value 2, which the J4000 CartridgeType does not have. The print page (TORVOVO.Common.Components) reads the
    /// installed and the expected cartridge of a colour printer as this type, with the values after 2.
    /// </summary>
    public enum CartridgeType
    {
        Unknown = 0,
        StandardSyranex = 1,
        SkittlesRYK = 2,
        None,
        Unsupported,
        CMYK,
        Skittles,
        FullColorOnly,
        AlternateColorOnly,
        FourPASS,
        AITextLabels,
        ThreeColor,
        SpotRed,

        // Other names the batch print job (TORVOVO.BatchPrint.App) uses: no cartridge reported, the full-colour (CMYK)
        // cartridge, the black cartridge of the alternate colour sets.
        Uknown = None,
        ColorCartridge = FullColorOnly,
        BlackCartridge = AlternateColorOnly,
    }
}
