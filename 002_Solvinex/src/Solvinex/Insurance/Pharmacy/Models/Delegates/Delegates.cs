/*
 * Parameterless void delegate that shares its name with System.Action.
 */
namespace Solvinex.Insurance.Pharmacy.Models.Delegates
{
	public delegate void Action();
}
