/*
 * Validation rule: null fails with a request to enter an address, any other value is checked as
 * text by RegexValidators.IsValidEmail, and a rejected value fails with an incorrect-address
 * message.
 */
using Ixroro.Tools;
using System.Windows.Controls;

namespace Ixroro.WPF.ValidationRules
{
    public class EmailRule : ValidationRule
    {
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false,
                    "Veuillez renseigner une adresse email.");

            if (RegexValidators.IsValidEmail(value.ToString()))
                return ValidationResult.ValidResult;

            return new ValidationResult(false,
                "L'adresse email renseignée est incorrecte.");
        }

    }
}
