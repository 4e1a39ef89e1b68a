namespace PrintEngine.PrinterServices.Caltenor
{
    /// <summary>
    /// Has the value 2, which the J4000 CartridgeType does not have.
    /// </summary>
    public enum CartridgeType
    {
        Unknown = 0,
        StandardSyranex = 1,
        SkittlesRYK = 2,
    }
}
