/*
 * Validation attribute that passes a value only when its string form is one of the constructor's
 * strings, otherwise returning an error formatted with the member's display name.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DataAccess.Class
{
    public class CustomRange : ValidationAttribute
    {
        public string[] Values { get; }
        public CustomRange(string[] values)
        {
            Values = values;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (Values.Contains(System.Convert.ToString(value)) == false) ?
                    new ValidationResult(FormatErrorMessage(validationContext.DisplayName)) : null;
        }
    }
}
