/*
 * Validation attribute that accepts a value only if its text form equals one of the strings given
 * to the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace AndroidCtrl.Internal.Annotations
{
    /// <summary>
    /// This validation attribute should be placed before your [Required] attribute.<br/>
    /// All your arguments in the constructor should be valid to use.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field |
                           System.AttributeTargets.Property |
                           System.AttributeTargets.Parameter,
                           AllowMultiple = false,
                           Inherited = true)]
    public class ValidateSetAttribute : ValidationAttribute
    {
        /// <summary>
        /// The allowed values are kept in the given order, which is also the order shown in the
        /// default error message.
        /// </summary>
        public ValidateSetAttribute(params string[] allowableValues)
        {
            ValidValues = allowableValues;
        }

        protected IList<string> ValidValues { get; }

        /// <summary>
        /// Defaults to true, so "ON" matches an allowed "on" unless this is turned off.
        /// </summary>
        public bool IgnoreCase { get; set; } = true;

        /// <summary>
        /// Null or empty values throw instead of returning a failed result. Otherwise each allowed
        /// string is compared with the value's ToString() text under invariant-culture rules, and
        /// the first match returns Success.
        /// </summary>
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            string? stringValue = value?.ToString();
            if (string.IsNullOrEmpty(stringValue))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(value), typeof(string));
            }

            foreach (var str in ValidValues)
            {
                if (CultureInfo.InvariantCulture.CompareInfo.Compare(str, stringValue,
                    IgnoreCase ? CompareOptions.IgnoreCase : CompareOptions.None) == 0)
                {
                    return ValidationResult.Success;
                }
            }

            // A set ErrorMessage replaces the default text, which lists the allowed values. For
            // "on" and "off" the default reads "Please enter one of the allowable values: on,
            // off."
            return new ValidationResult(ErrorMessage ?? "Please enter one of the allowable values: " + string.Join(", ", ValidValues ?? new[] { "No allowable values found" }) + ".");
        }
    }
}
