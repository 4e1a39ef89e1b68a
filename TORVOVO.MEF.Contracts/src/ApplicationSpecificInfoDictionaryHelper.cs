using System.Collections.Generic;
using System.IO;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A collection of extension methods targeting our ApplicationSpecificInfo dictionary
    /// </summary>
    public static class ApplicationSpecificInfoDictionaryHelper
    {
        /// <summary>
        /// An extension method for allowing easy access to queerying the common constants we pass in the ApplicationSpecificInfo dictionary
        /// </summary>
        /// <param name="dictionary">dictionary to query</param>
        /// <returns></returns>
        public static bool IsApplicationPromptAtPrint(this Dictionary<string, object> dictionary)
        {
            // A null dictionary is treated the same as a missing key, so callers need not check
            // for null first.
            if (dictionary == null)
                return false;

            // A missing key means the prompt is off; only a present entry is checked for its type.
            if (dictionary.ContainsKey(Constants.IsFilePromptAtPrint))
            {
                object promptAtPrint = dictionary[Constants.IsFilePromptAtPrint];
                // Only a boxed bool counts; a string such as "true" or a null value falls through
                // to the exception.
                if (promptAtPrint is bool)
                {
                    return (bool)promptAtPrint;
                }
                // A present entry that is not a bool is treated as bad data rather than silently
                // read as false.
                throw new InvalidDataException("Dictionary entry was not a bool for Constants.IsFilePromptAtPrint");
            }
            return false;
        }
    }
}
