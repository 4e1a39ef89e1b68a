namespace PrintEngine.Common
{
    /// <summary>DieCut, Reflective or Continuous</summary>
    public enum EMediaType
    {
        /// <summary>Die Cut</summary>
        DieCut,

        /// <summary>Reflective fan-fold</summary>
        Reflective,

        /// <summary>Continuous media</summary>
        Continuous
    }
}
