/*
 * Contract for models that check themselves and report a ValidationResult.
 */
namespace Solvinex.Insurance.Pharmacy.Models
{
    public interface IValidatable
    {
        ValidationResult Validate();
    }
}
