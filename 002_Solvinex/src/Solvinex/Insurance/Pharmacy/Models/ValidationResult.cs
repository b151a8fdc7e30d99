namespace Solvinex.Insurance.Pharmacy.Models
{
    /// <summary>
    /// The outcome of <see cref="IValidatable.Validate"/>: whether the data is valid and, if not, what is missing.
    /// </summary>
    public class ValidationResult
    {
        public bool IsValid { get; set; }

        public string Message { get; set; }

        public ValidationResult(bool isValid, string message)
        {
            IsValid = isValid;
            Message = message;
        }
    }
}
