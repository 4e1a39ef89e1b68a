/*
 * Validation attribute that passes only when another property, named by OtherProperty and read
 * through reflection, holds a non-null value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace TORVOVO.DataPipeline.App.Validations
{
    public class CustomDAValidation : ValidationAttribute
    {
        public string OtherProperty { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var otherPropertyValue = validationContext.ObjectType
                                        .GetProperty(OtherProperty)
                                        .GetValue(validationContext.ObjectInstance, null);

            // The value is cast to Enum, so the named property must hold an enum or null; a null
            // value fails validation.
            if ((Enum)otherPropertyValue != null)
            {
                return ValidationResult.Success;
            }
            else
            {
                return new ValidationResult($"Invalid property message.");
            }
        }
    }
}
