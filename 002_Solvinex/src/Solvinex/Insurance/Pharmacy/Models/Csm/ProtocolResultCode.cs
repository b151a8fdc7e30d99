/*
 * Status codes whose value ResponseTelegram places first in its pipe-separated reply.
 */
namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
	public enum ProtocolResultCode
	{
		Success = 0,
		Timeout = 1,
		CatchedException = 2,
		NoClinicConnectionExists = 3,
		CommunicationErrorWithClinicServer = 4,
		MalformedTelegramError = 5
	}
}
