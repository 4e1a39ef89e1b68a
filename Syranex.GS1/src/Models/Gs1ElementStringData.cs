/*
 * Observable per-element state for one AI entry: the entered value, metadata copied from an
 * ElementString definition, and flags that drive validation icons. Setting Definition pushes its
 * identifier, title, description, separator flag and regex through the matching property setters,
 * so each raises its own change notification, and then announces the flags derived from the
 * definition. Changing Value or HasError re-raises the computed icon properties, because those
 * have no setters that could notify on their own. The constructors, WithValue and Clone write
 * backing fields directly and so raise no events and do not run ApplyDefinition.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Syranex.GS1.Models
{
    [Serializable]
    public class Gs1ElementStringData : ObjectObservable, ICloneable
    {
        /// <summary>
        /// Backing fields; writing them directly skips change notification, which is why the
        /// constructors and copy helpers can fill them silently.
        /// </summary>
        private string _index = string.Empty;
        private string _title = string.Empty;
        private string _description = string.Empty;
        private string _value = string.Empty;
        private string _regex = string.Empty;
        private bool _isVariableLength;
        private bool _hasError;
        private string _errorMessage;
        private string _maskText;
        private bool _shouldAddCheckDigit;
        private ElementString _definition;

        public string Index
        {
            get => _index;
            set => SetValue(ref _index, value);
        }

        public string Title
        {
            get => _title;
            set => SetValue(ref _title, value);
        }

        public string Description
        {
            get => _description;
            set => SetValue(ref _description, value);
        }

        public string Value
        {
            get => _value;
            set
            {
                // SetValue returns true only when the value actually differs, so the dependent
                // validation flags are re-announced only on a real change.
                if (SetValue(ref _value, value))
                {
                    NotifyValidationPropertiesChanged();
                }
            }
        }

        public bool IsVariableLength
        {
            get => _isVariableLength;
            set => SetValue(ref _isVariableLength, value);
        }

        public string Regex
        {
            get => _regex;
            set => SetValue(ref _regex, value);
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                // Both icon flags are computed from HasError, so their notifications must be
                // raised here by hand; ShowDefaultValidationIcon does not read HasError and is
                // left out.
                if (SetValue(ref _hasError, value))
                {
                    OnPropertyChanged(nameof(ShowErrorValidationIcon));
                    OnPropertyChanged(nameof(ShowValidValidationIcon));
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetValue(ref _errorMessage, value);
        }

        public string MaskText
        {
            get => _maskText;
            set
            {
                if (SetValue(ref _maskText, value))
                {
                    OnPropertyChanged(nameof(HasMask));
                }
            }
        }

        /// <summary>
        /// Only null counts as no mask, so an empty MaskText still gives true.
        /// </summary>
        public bool HasMask => _maskText != null;

        public bool ShouldAddCheckDigit
        {
            get => _shouldAddCheckDigit;
            set => SetValue(ref _shouldAddCheckDigit, value);
        }

        public ElementString Definition
        {
            get => _definition;
            set
            {
                // Reference comparison: assigning the same instance does nothing, while an equal
                // but distinct definition object reapplies all metadata.
                if (!ReferenceEquals(_definition, value))
                {
                    _definition = value;
                    OnPropertyChanged(nameof(Definition));
                    // ApplyDefinition overwrites Index, Title, Description, IsVariableLength and
                    // Regex, replacing any values set on them earlier; a null definition resets
                    // them to empty strings and false.
                    ApplyDefinition(value);
                }
            }
        }

        public bool HasCheckDigit => Definition?.checkDigit ?? false;

        public bool IsNumericInput
        {
            get
            {
                // True only when there is at least one component and every component type is
                // exactly "N"; for example types N,N give true, N,X give false, and no components
                // give false.
                var components = Definition?.components;
                if (components == null || components.Length == 0)
                    return false;

                foreach (var component in components)
                {
                    if (component.type != "N")
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Requires both an attached definition and a non-empty value; the error state is tracked
        /// separately through HasError.
        /// </summary>
        public bool IsValidated => Definition != null && !string.IsNullOrEmpty(Value);

        public bool ShowDefaultValidationIcon => !IsValidated;

        public bool ShowValidValidationIcon => IsValidated && !HasError;

        public bool ShowErrorValidationIcon => HasError;

        public Gs1ElementStringData()
        {
        }

        public Gs1ElementStringData(string value)
        {
            // A null value is stored as an empty string.
            _value = value ?? string.Empty;
        }

        public Gs1ElementStringData(ElementString definition, string value)
        {
            // Copies the definition's metadata into backing fields without raising events; a null
            // separatorRequired maps to false. The value is stored as given, including null.
            _definition = definition ?? throw new ArgumentNullException(nameof(definition));
            _index = definition.applicationIdentifier ?? string.Empty;
            _title = definition.title ?? string.Empty;
            _description = definition.description ?? string.Empty;
            _value = value;
            _isVariableLength = definition.separatorRequired ?? false;
            _regex = definition.regex ?? string.Empty;
        }

        /// <summary>
        /// Builds a new instance that shares the same definition reference and carries over
        /// metadata and the check-digit flag, while error state, error message and mask start at
        /// their defaults. Index, title and the rest are copied after construction so values
        /// changed since the definition was applied are kept.
        /// </summary>
        public Gs1ElementStringData WithValue(string value)
        {
            var newData = _definition != null
                ? new Gs1ElementStringData(_definition, value)
                : new Gs1ElementStringData(value);

            newData._index = _index;
            newData._title = _title;
            newData._description = _description;
            newData._isVariableLength = _isVariableLength;
            newData._regex = _regex;
            newData._shouldAddCheckDigit = _shouldAddCheckDigit;
            return newData;
        }

        /// <summary>
        /// Copies every backing field, including error and mask state, and deep-copies the
        /// definition so the clone can be edited independently; the clone is a new object, so it
        /// starts with no PropertyChanged subscribers.
        /// </summary>
        public object Clone()
        {
            var clone = new Gs1ElementStringData
            {
                _index = _index,
                _title = _title,
                _description = _description,
                _value = _value,
                _isVariableLength = _isVariableLength,
                _regex = _regex,
                _hasError = _hasError,
                _errorMessage = _errorMessage,
                _maskText = _maskText,
                _shouldAddCheckDigit = _shouldAddCheckDigit,
                _definition = CloneDefinition(_definition)
            };

            return clone;
        }

        private void ApplyDefinition(ElementString definition)
        {
            Index = definition?.applicationIdentifier ?? string.Empty;
            Title = definition?.title ?? string.Empty;
            Description = definition?.description ?? string.Empty;
            IsVariableLength = definition?.separatorRequired ?? false;
            Regex = definition?.regex ?? string.Empty;
            // IsNumericInput and HasCheckDigit are computed from Definition, so their changes are
            // announced here.
            OnPropertyChanged(nameof(IsNumericInput));
            OnPropertyChanged(nameof(HasCheckDigit));
            NotifyValidationPropertiesChanged();
        }

        private ElementString CloneDefinition(ElementString def)
        {
            // Components are copied field by field and JSON rule tokens with DeepClone, so edits
            // to the copy do not reach the source; a null components array becomes an empty one,
            // while null requires or excludes stay null.
            if (def == null) return null;

            var clone = new ElementString
            {
                applicationIdentifier = def.applicationIdentifier,
                formatString = def.formatString,
                description = def.description,
                regex = def.regex,
                note = def.note,
                title = def.title,
                separatorRequired = def.separatorRequired,
                checkDigit = def.checkDigit,
                components = (def.components ?? Array.Empty<ElementStringComponents>()).Select(c => new ElementStringComponents
                {
                    optional = c.optional,
                    type = c.type,
                    fixedLength = c.fixedLength,
                    length = c.length,
                    format = c.format,
                    checkDigit = c.checkDigit,
                    key = c.key
                }).ToArray(),
                requires = def.requires?.Select(j => j.DeepClone()).ToList(),
                excludes = def.excludes?.Select(j => j.DeepClone()).ToList(),
                requiredIdentifiers = def.requiredIdentifiers,
                excludedIdentifiers = def.excludedIdentifiers
            };

            return clone;
        }

        /// <summary>
        /// Called from both Value and Definition changes, the two inputs of IsValidated.
        /// </summary>
        private void NotifyValidationPropertiesChanged()
        {
            OnPropertyChanged(nameof(IsValidated));
            OnPropertyChanged(nameof(ShowDefaultValidationIcon));
            OnPropertyChanged(nameof(ShowValidValidationIcon));
        }
    }
}
