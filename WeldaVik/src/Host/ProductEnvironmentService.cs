/*
 * Copies selected ProductEnvironment settings into a fresh string-keyed dictionary on each call,
 * so callers receive plain strings rather than the environment object.
 */
using TORVOVO.Core.Services;
using TORVOVO.ShellAppCommunication;
using System.Collections.Generic;

namespace TORVOVO.Shell.Host
{
    internal class ProductEnvironmentService : IProductEnvironmentService
    {
        /// <summary>
        /// Non-string settings are turned into text with ToString, so booleans become "True" or
        /// "False", and the help culture is reduced to its name, such as "en-US".
        /// GoogleAnalyticsMeasurementID uses a null-conditional call, so its entry may hold null.
        /// The version entry is a fixed literal and is not read from the environment.
        /// </summary>
        public Dictionary<string, string> GetProductEnvironmentProperies()
        {
            var productEnvironment = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ProductEnvironment>();
            var returnDict = new Dictionary<string, string>();

            returnDict.Add("AddinsDataPath", productEnvironment.AddinsDataPath);
            returnDict.Add("DocumentsPath", productEnvironment.DocumentsPath);
            returnDict.Add("LogsPath", productEnvironment.LogsPath);
            returnDict.Add("SharedComponentsPath", productEnvironment.SharedComponentsPath);
            returnDict.Add("AddinsCommonDataPath", productEnvironment.AddinsCommonDataPath);
            returnDict.Add("UnitOfMeasure", productEnvironment.UnitOfMeasure);
            returnDict.Add("ShowAllPrinters", productEnvironment.ShowAllPrinters.ToString());
            returnDict.Add("Environment.FastApplicationPropertiesVersion", "1");
            returnDict.Add("GoogleAnalyticsTrackingID", productEnvironment.GoogleAnalyticsTrackingID.ToString());
            returnDict.Add("GoogleAnalyticsMeasurementID", productEnvironment.GoogleAnalyticsMeasurementID?.ToString());
            returnDict.Add("IsAnalyticsEnabled", productEnvironment.IsAnalyticsEnabled.ToString());
            returnDict.Add("CurrentCultureForHelp", productEnvironment.CurrentCultureForHelp.Name);

            return returnDict;
        }
    }
}
