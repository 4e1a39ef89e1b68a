/*
 * Extension methods on IBWServiceLocator that fetch parts databases, factories and services from
 * the locator. Most of them simply forward to GetInstance and let any resolution failure reach the
 * caller. GetPartsDBFactory and GetPartsOverrideOffset instead catch ActivationException, log it
 * at debug level and return null. GetCustomPartsDatabase checks for a Ninject binding first and
 * returns null when there is none. The shared static logger is resolved from
 * BWServiceLocator.Current during type initialization, so that locator must be set up before any
 * of these methods run.
 */
using LayoutAdjustments;
using log4net;
using TORVOVO.Core;
using TORVOVO.Presentation;
using PrintEngine.Printing;
using PrintEngine.LabelPartsDB;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// A helper class that is going to return a part of the resolved instance, if it exists
    /// otherwise, return null
    /// </summary>
    public static class CustomLocatorExtension
    {
        private static readonly ILog _logger = ServiceLocatorExtension.GetLogger<ILog>(BWServiceLocator.Current);

        public static PartsDatabase GetPartsDatabase(this IBWServiceLocator locator)
        {
            // There is no exception handling here: whatever GetInstance does for an unregistered
            // type reaches the caller.
            return locator.GetInstance<PartsDatabase>();
        }

        public static CustomPartsDatabase GetCustomPartsDatabase(this IBWServiceLocator locator)
        {
            // The cast yields null for any locator that is not the Ninject adapter, and such
            // locators always get null back, even if they could resolve the type.
            var serviceLocator = locator as CommonServiceLocator.NinjectAdapter.NinjectServiceLocator;

            // Checking the kernel's bindings first means an unbound CustomPartsDatabase gives null
            // instead of asking GetInstance for a type with no binding.
            if (serviceLocator != null && serviceLocator.Kernel.GetBindings(typeof(CustomPartsDatabase)).Any())
            {
                return locator.GetInstance<CustomPartsDatabase>();
            }

            return null;
        }

        public static MetaPartsDatabase GetMetaPartsDatabase(this IBWServiceLocator locator)
        {
            return locator.GetInstance<MetaPartsDatabase>();
        }

        public static DefaultPrinterPartAdjustmentsDatabase GetDefaultPrinterPartAdjustmentDatabase(this IBWServiceLocator locator)
        {
            return locator.GetInstance<DefaultPrinterPartAdjustmentsDatabase>();
        }

        public static LabelLengthsDatabase GetLabelLengthsDatabase(this IBWServiceLocator locator)
        {
            return locator.GetInstance<LabelLengthsDatabase>();
        }

        public static InkjetPrintQualityModeDatabases GetInkjetPrintQualityModeDatabases(this IBWServiceLocator locator)
        {
            return locator.GetInstance<InkjetPrintQualityModeDatabases>();
        }

        public static PartsDBFactory GetPartsDBFactory(this IBWServiceLocator locator)
        {
            PartsDBFactory partsDBFactory = null;

            // A failed resolution is logged at debug level and becomes a null result, so callers
            // must check for null; exceptions other than ActivationException still propagate.
            try
            {
                partsDBFactory = locator.GetInstance<PartsDBFactory>();
            }
            catch (CommonServiceLocator.ActivationException e)
            {
                _logger.Debug("Could not Get an instance of PartsDBFactory", e);
            }

            return partsDBFactory;
        }

        public static PartsOverrideOffset GetPartsOverrideOffset(this IBWServiceLocator locator)
        {
            PartsOverrideOffset partsOverrideOffset = null;

            // Same pattern as GetPartsDBFactory: an ActivationException is logged and the method
            // returns null.
            try
            {
                partsOverrideOffset = locator.GetInstance<PartsOverrideOffset>();
            }
            catch (CommonServiceLocator.ActivationException e)
            {
                _logger.Debug("Could not Get an instance of PartsOverrideOffset", e);
            }

            return partsOverrideOffset;
        }

        /// <summary>
        /// This method returns the instance of MessageService type
        /// </summary>
        /// <param name="locator">The IBW service locator</param>
        /// <returns>instance of message service type</returns>
        [Obsolete("Obsolete! Please use UserInteractionService to show message boxes.", false)]
        public static MessageService GetMessageService(this IBWServiceLocator locator)
        {
            // Unlike the two guarded getters, failures here are not caught.
            return locator.GetInstance<MessageService>();
        }
    }
}
