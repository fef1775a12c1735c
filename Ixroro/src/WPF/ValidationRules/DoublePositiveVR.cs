/*
 * Validation rule that passes only text which double.TryParse reads as a number above zero, using
 * the thread's current culture rather than cultureInfo; "0" and "-2" fail.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Ixroro.WPF.ValidationRules
{
    class DoublePositiveVR : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double result;
            if (!double.TryParse(value.ToString(), out result))
                return new ValidationResult(false, "Conversion en Double impossible.");

            if (result <= 0)
                return new ValidationResult(false, "La valeur doit être positive.");

            return new ValidationResult(true, null);
        }
    }
}
