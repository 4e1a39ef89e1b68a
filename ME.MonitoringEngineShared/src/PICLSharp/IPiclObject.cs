namespace PICLSharp
{
    /// <summary>
    /// Common type of the PICL message envelopes (PiclObject, PiclLiteObject); callers tell them
    /// apart by type test.
    /// </summary>
    public interface IPiclObject
    {
    }
}
