namespace PrintEngine.Common.Validation
{
    /// <summary>
    /// Interface that provides a method to manage validation in a object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IValidable<T>
    {
        /// <summary>
        /// Class used to manage validation.
        /// </summary>
        IValidation<T> Validation { get; set; }
    }
}
