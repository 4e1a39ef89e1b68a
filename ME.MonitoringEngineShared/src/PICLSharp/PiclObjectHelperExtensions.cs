namespace PICLSharp
{
    /// <summary>
    /// The PiclObjectHelper statics in the extension form the engine calls them in
    /// (e.g. packet.ToPiclObject&lt;PiclObject&gt;()).
    /// </summary>
    public static class PiclObjectHelperExtensions
    {
        /// <summary>
        /// Each member forwards to the PiclObjectHelper static of the same name, so what happens on
        /// a null buffer, a short buffer or an offset past the end is decided there.
        /// </summary>
        public static bool CompareByteArrays(this byte[] withEmbeddedValue, int embeddedValueOffset, byte[] valueComparedTo)
        {
            return PiclObjectHelper.CompareByteArrays(withEmbeddedValue, embeddedValueOffset, valueComparedTo);
        }

        public static T ToPiclObject<T>(this byte[] buffer)
        {
            return PiclObjectHelper.ToPiclObject<T>(buffer);
        }

        public static T CopyToPiclObject<T>(this byte[] buffer, int piclRequestByteSize)
        {
            return PiclObjectHelper.CopyToPiclObject<T>(buffer, piclRequestByteSize);
        }

        public static string SerializeObjectToJson<T>(this T toSerialize)
        {
            return PiclObjectHelper.SerializeObjectToJson(toSerialize);
        }
    }
}
