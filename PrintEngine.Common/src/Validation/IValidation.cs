namespace PrintEngine.Common.Validation
{
    /// <summary>
    /// Interface that defines the validation methods
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IValidation<T>
    {
        /// <summary>
        /// Validation of the target object
        /// </summary>
        /// <param name="targetObject"></param>
        /// <returns></returns>
        string Validate(T targetObject);

        /// <summary>
        /// Validation for a property of a target object
        /// </summary>
        /// <param name="targetObject"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        string ValidateByProperty(T targetObject, string propertyName);
    }
}
