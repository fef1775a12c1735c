using System.Windows.Controls;

namespace Ixroro.WPF.ValidationRules
{
    /// <see cref="http://stackoverflow.com/questions/5697599/wpf-validationrule-ensure-textbox-not-empty-or-null"/>
    /// <remarks>Les ValidationRules ne sont pas partagés, on les définit
    /// où on en a besoin</remarks>
    public class NotEmptyRule : ValidationRule
    {
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            // Whitespace-only text passes, since only null and the empty string are rejected.
            if (value == null)
                return new ValidationResult(false,
                    "Cette zone ne peut être vide.");

            if (string.IsNullOrEmpty(value.ToString()))
                return new ValidationResult(false,
                    "Cette zone ne peut être vide.");

            return ValidationResult.ValidResult;
        }
    }
}
