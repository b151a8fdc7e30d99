/*
 * Empty public class placeholder in the Bit models namespace, without members.
 */
namespace Solvinex.Insurance.Pharmacy.Models.Bit
{
	public class BitClient
	{
	}
}
