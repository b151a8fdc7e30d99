/*
 * Interface with a fixed COM GUID that lets a host configure, start, stop and dispose a client and
 * pass JSON results.
 */
using System.Runtime.InteropServices;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{

	[Guid("A7EA08F9-7F1C-4CCB-8562-F6AC0ABA81CC")]
	public interface ICsmClient
	{
		void SetFields(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress, int handle);
		void SendResult(string json);
		void Dispose();
		void Start();
		void Stop();

	}
}
