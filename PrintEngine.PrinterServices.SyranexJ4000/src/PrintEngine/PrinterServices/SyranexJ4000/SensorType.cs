/*
 * Label sensing types; Stripe and Unsupported share 0x80 and compare equal.
 */
namespace PrintEngine.PrinterServices.SyranexJ4000
{
    public enum SensorType
    {
        Continuous = 0,
        EdgeNotch = 1,
        CenterNotch = 2,
        Gap = 4,
        Stripe = 0x80,
        Unsupported = 0x80,
    }
}
