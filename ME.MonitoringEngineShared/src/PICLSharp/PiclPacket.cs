namespace PICLSharp
{
    /// <summary>
    /// Layout of a framed PICL packet as PiclObjectHelper.ToByteArray writes it: a 16-byte
    /// identifier GUID, an Int32 payload size, then the JSON payload.
    /// </summary>
    public static class PiclPacket
    {
        public enum Offset
        {
            Size = 16,
            PiclResponsePayload = 20
        }
    }
}
