/*
 * COM-visible pharmacy client contract with a fixed GUID: set the pharmacy fields, then query
 * insurers, banks, membership and customer info, or submit JSON claims.
 */
using System.Runtime.InteropServices;

namespace Solvinex.Insurance.Pharmacy.Models
{

	[Guid("81C87BED-A36D-42B7-B9B7-064E1DA28FB2")]
	public interface IPharmacyClient
	{
		void SetFields(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress);
		string GetInsurers();
		bool IsInsurerMember(string rrn, string insurerCode);
		string Claim(string json);
		string Claim2(string json);
		void Dispose();
		string GetCustomerInfo(string rrn);
		string GetBanks();

	}
}
