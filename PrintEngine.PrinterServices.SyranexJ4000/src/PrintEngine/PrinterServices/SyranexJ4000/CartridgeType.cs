namespace PrintEngine.PrinterServices
{
    /// <summary>
    /// Separate from the Caltenor CartridgeType; that enum adds the value 2.
    /// </summary>
    public enum CartridgeType
    {
        Unknown = 0,
        StandardSyranex = 1,
    }
}
