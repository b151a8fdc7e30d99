/*
 * Two-value sex enum, where Male is 0 and Female is 1.
 */
namespace Solvinex.Insurance.Pharmacy.Models.Primitives
{
    public enum Sex
    {
        Male,
        Female
    }
}
