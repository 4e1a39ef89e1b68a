/*
 * Wraps the Syranex GS1 library behind static methods for loading, searching, validating, parsing
 * and building GS1 element strings, and adds a WPF validation rule that uses them. The static
 * constructor takes the current culture and calls Initialize, which creates the builder, loader,
 * utility and search services and loads the application identifier list that search, lookup and
 * validation read. Most public methods check for a missing service and return an empty or default
 * result instead of throwing; parse, validity and check-digit exceptions are logged at debug
 * level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using TORVOVO.Core;
using PrintEngine.UDF;
using Syranex.GS1.Services;
using Syranex.GS1.Models;
using System.Windows.Controls;
using System.Linq;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    public static class SyranexGS1Service
    {
        private static Gs1BuilderService _gs1BuilderService;
        private static Gs1DataLoader _gs1DataLoader;
        private static Gs1DataModelUtils _gs1DataModelUtils;
        private static Gs1Search _gs1Search;
        private static IList<ElementString> _allElementStrings;
        
        static SyranexGS1Service()
        {
            _configuredCulture = CultureInfo.CurrentCulture;
            Initialize();
        }

        /// <summary>
        /// A null culture is ignored and keeps the current services and list; otherwise every
        /// service is recreated and the identifiers are reloaded in the new culture, which also
        /// becomes the culture passed to element-string validation.
        /// </summary>
        public static void SetCulture(CultureInfo culture)
        {
            if (culture == null)
            {
                return;
            }

            _configuredCulture = culture;
            Initialize();
        }

        /// <summary>
        /// If a step throws, the error is logged, services created before it are already replaced,
        /// and later ones keep their earlier instances or stay null, which the callers' null checks
        /// absorb. The list is set to empty only when none was loaded yet, so a failed reload keeps
        /// the previous list.
        /// </summary>
        private static void Initialize()
        {
            try
            {
                _gs1BuilderService = new Gs1BuilderService();
                _gs1DataLoader = new Gs1DataLoader();
                _gs1DataModelUtils = new Gs1DataModelUtils();
                _gs1Search = new Gs1Search();

                _allElementStrings = _gs1DataLoader.LoadApplicationIdentifiers(culture: _configuredCulture);
            }
            catch (Exception ex)
            {
                var logService = ServiceLocatorExtension.GetLogger(BWServiceLocator.Current, typeof(SyranexGS1Service));
                logService.Error($"Error initializing SyranexGS1Service: {ex.Message}");

                if (_allElementStrings == null)
                {
                    _allElementStrings = new List<ElementString>();
                }
            }
        }

        /// <summary>
        /// Returns a new collection over the shared list on each call, so adding or removing items
        /// in it leaves the shared list unchanged.
        /// </summary>
        public static ObservableCollection<ElementString> GetAllElementStrings()
        {
            return new ObservableCollection<ElementString>(_allElementStrings);
        }


        public static Gs1FileMetadata GetGs1FileMetadata()
        {
            return _gs1DataLoader?.Metadata ?? new Gs1FileMetadata();
        }

        public static List<ElementString> SearchAppIdentifiers(string searchTerm)
        {
            return _gs1Search?.Search(searchTerm, _allElementStrings) ?? new List<ElementString>();
        }

        /// <summary>
        /// Identifiers are matched by comparing their string form with the argument exactly; when
        /// nothing matches, a new default ElementString is returned instead of null.
        /// </summary>
        public static ElementString GetElementStringFromAI(string applicationIdentifier)
        {
            return _allElementStrings.FirstOrDefault(ai => ai.applicationIdentifier.ToString() == applicationIdentifier) ?? new ElementString();
        }

        private static CultureInfo _configuredCulture;

        /// <summary>
        /// Without a builder service the result is null and the value counts as valid. Otherwise
        /// each error message goes on its own line and the trailing line break is trimmed, so
        /// errors "A" and "B" give "A", a line break, then "B".
        /// </summary>
        public static ValidationResult ValidateSingleElementString(ElementString elementString, string value)
        {
            var elementStringValidationResult = _gs1BuilderService?.ValidateElementString(elementString, value, _configuredCulture);
            if (elementStringValidationResult == null)
            {
                return ValidationResult.ValidResult;
            }

            if (elementStringValidationResult.IsValid)
            {
                return ValidationResult.ValidResult;
            }

            var validationResult = new StringBuilder();
            foreach (var error in elementStringValidationResult.ErrorMessages)
            {
                validationResult.AppendLine(error);
            }

            var message = validationResult.ToString().TrimEnd();
            return new ValidationResult(false, message);
        }

        public static bool ShowRequiresOrExcludesWarning(string aiIndex, List<string> inputNumbers, string logicString, bool isRequires)
        {
            return _gs1DataModelUtils?.ShowRequiresOrExcludesWarning(aiIndex, inputNumbers, logicString, isRequires) ?? false;
        }

        public static string GetCharacterRange(ElementString elementStringToAdd)
        {
            return _gs1BuilderService?.GetValueRangeAndFormat(elementStringToAdd, Resources.GS1BarcodeValueValidation_NumericFormatText, Resources.GS1BarcodeValueValidation_AlphaNumericFormatText, Resources.GS1BarcodeValueValidation_CharactersText) ?? string.Empty;
        }

        /// <summary>
        /// Format names are matched ignoring case, so "YYMMDD" and "yymmdd" both count.
        /// </summary>
        private static readonly HashSet<string> _allDateAndTimeFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "yymmd0",
            "yymmdd",
            "yyyymmdd",
            "hhmm",
            "mmss",
            "mmoptss",
            "yymmddhh",
            "yymmddhhmm",
            "yyyymmddhhmm",
            "yymmddhhmmss"
        };

        public static bool IsDateOrTimeFormat(string format)
        {
            return !string.IsNullOrEmpty(format) && _allDateAndTimeFormats.Contains(format);
        }

        /// <summary>
        /// The barcode type is first converted to the library's own type; a null parse result, a
        /// null element list or any exception all give an empty list.
        /// </summary>
        public static List<Gs1ElementStringData> ParseGs1String(string barcodeValue, BarcodeType barcodeType)
        {
            if (string.IsNullOrEmpty(barcodeValue) || _gs1BuilderService == null)
            {
                return new List<Gs1ElementStringData>();
            }

            try
            {
                var gs1BarcodeType = barcodeType.ToGs1BarcodeType();
                var parseResult = _gs1BuilderService.ParseString(barcodeValue, gs1BarcodeType);
                return parseResult?.Elements != null ? parseResult.Elements.ToList() : new List<Gs1ElementStringData>();
            }
            catch (Exception ex)
            {
                var logService = ServiceLocatorExtension.GetLogger(BWServiceLocator.Current, typeof(SyranexGS1Service));

                logService.Debug("Error parsing GS1 barcode string: " + ex.Message);
                return new List<Gs1ElementStringData>();
            }
        }

        /// <summary>
        /// Empty input is invalid, but a missing builder service reports true so the check does not
        /// block input. A null parse result compares unequal to true and counts as invalid, as does
        /// any exception.
        /// </summary>
        public static bool IsValidGs1String(string gs1String, BarcodeType barcodeType)
        {
            if (string.IsNullOrEmpty(gs1String))
            {
                return false;
            }

            if (_gs1BuilderService == null)
            {
                return true; // Assume valid if we can't validate
            }

            try
            {
                var gs1BarcodeType = barcodeType.ToGs1BarcodeType();
                var parseResult = _gs1BuilderService.ParseString(gs1String, gs1BarcodeType);
                return parseResult?.IsValid == true;
            }
            catch (Exception ex)
            {
                var logService = ServiceLocatorExtension.GetLogger(BWServiceLocator.Current, typeof(SyranexGS1Service));
                logService.Debug($"Error validating GS1 barcode string: {ex.Message}");
                return false;
            }
        }

        public static string BuildGs1BarcodeString(BarcodeEntity barcodeEntity, List<Gs1ElementStringData> elementStrings)
        {
            const Gs1StringBuildMode buildMode = Gs1StringBuildMode.BarcodeData;
            return Gs1BuildString(barcodeEntity, elementStrings, buildMode);
        }

        public static string BuildGs1HriString(BarcodeEntity barcodeEntity, List<Gs1ElementStringData> elementStrings)
        {
            const Gs1StringBuildMode buildMode = Gs1StringBuildMode.HumanReadable;
            return Gs1BuildString(barcodeEntity, elementStrings, buildMode);
        }


        /// <summary>
        /// The builder is given the element itself and the returned text is read back from that
        /// same element afterwards; any exception yields an empty string.
        /// </summary>
        public static string NormalizeCheckDigitValue(Gs1ElementStringData elementStringData)
        {
            if (elementStringData == null || _gs1BuilderService == null)
            {
                return string.Empty;
            }
            try
            {
                _gs1BuilderService.NormalizeCheckDigitValue(elementStringData);

                return elementStringData.Value ?? string.Empty;
            }
            catch (Exception ex)
            {
                var logService = ServiceLocatorExtension.GetLogger(BWServiceLocator.Current, typeof(SyranexGS1Service));
                logService.Debug($"Error calculating GS1 check digit: {ex.Message}");

                return string.Empty;
            }
        }

        private static string Gs1BuildString(BarcodeEntity barcodeEntity, List<Gs1ElementStringData> elementStrings, Gs1StringBuildMode buildMode)
        {
            if (elementStrings == null || elementStrings.Count == 0)
            {
                return string.Empty;
            }

            // Multiline HRI comes from the entity's IsGs1HriMultiline property when present and
            // defaults to on when the key is absent; the 0 or 1 is turned back into a bool for the
            // build call.
            int hriSpacesSwitch = 0;
            if (barcodeEntity.ContainsBooleanPropertyKey(LabelTemplateConstants.IsGs1HriMultiline))
            {
                hriSpacesSwitch = barcodeEntity.GetBoolProperty(LabelTemplateConstants.IsGs1HriMultiline) ? 1 : 0;
            }
            else
            {
                hriSpacesSwitch = 1; // Default to true
            }

            // Only Gs1DatamatrixCode selects the Data Matrix type; every other barcode type is
            // built as GS1-128.
            var gs1BarcodeType = barcodeEntity.BarcodeType == BarcodeType.Gs1DatamatrixCode
                ? Gs1BarcodeType.Gs1DataMatrix
                : Gs1BarcodeType.Gs1_128;

            // Determine if HRI should include spaces
            bool hriIncludeSpaces = true; // Default to true
            if (barcodeEntity.ContainsBooleanPropertyKey(LabelTemplateConstants.IsGs1HriIncludeSpaces))
            {
                hriIncludeSpaces = barcodeEntity.GetBoolProperty(LabelTemplateConstants.IsGs1HriIncludeSpaces);
            }

            // Including spaces selects the Healthcare spacing mode and leaving them out the
            // Standard mode; like multiline, this defaults to on when the entity lacks the key.
            var hriSpacingMode = hriIncludeSpaces ? Gs1HriSpacingMode.Healthcare : Gs1HriSpacingMode.Standard;
            var buildResult = _gs1BuilderService?.BuildString(elementStrings, gs1BarcodeType, buildMode, false, null, hriSpacingMode, hriSpacesSwitch == 1);
            return buildResult?.Data ?? string.Empty;
        }
    }

    /// <summary>
    /// WPF validation rule for an element string value typed into a TextBox; UIElement must be set
    /// to that TextBox, whose DataContext supplies the application identifier through
    /// ElementStringViewModel.Index.
    /// </summary>
    public class ElementStringValueValidation : System.Windows.Controls.ValidationRule
    {
        public System.Windows.UIElement UIElement { get; set; }

        /// <summary>
        /// Besides returning the result, validation writes its validity onto the view model's
        /// IsElementStringValueValid. A non-string value, a UIElement that is not a TextBox or a
        /// DataContext of another type all yield an invalid result with a fixed message. An unknown
        /// identifier is still validated, against the default ElementString the lookup returns.
        /// </summary>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string elementStringValue)
            {
                if (UIElement is System.Windows.Controls.TextBox textBox && textBox.DataContext is ElementStringViewModel elementStringViewModel)
                {
                    var result = SyranexGS1Service.ValidateSingleElementString(SyranexGS1Service.GetElementStringFromAI(elementStringViewModel.Index), elementStringValue);
                    elementStringViewModel.IsElementStringValueValid = result.IsValid;
                    return result;
                }
            }

            return new System.Windows.Controls.ValidationResult(false, "Invalid element string value");
        }
    }
}
