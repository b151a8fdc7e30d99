/*
 * Serves the pharmacy program's requests to the claim server. Each call first checks the disposed
 * flag, makes one call through the CSM web client and returns the answer as JSON or a plain value.
 * Calls that need the pharmacy code get it from the code manager, which SetFields feeds. Claim
 * takes the common claim format as it is, while Claim2 first validates the pharmacy program's own
 * bundle and copies it field by field into a ClaimBundle.
 */
using Solvinex.Insurance.Pharmacy.Models.Csm;
using Solvinex.Insurance.Pharmacy.Models.Evnotec;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Settings;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Solvinex.Insurance.Pharmacy.Models.Xml;
using Solvinex.Insurance.Pharmacy.Models.Zendazo;
using PharmacyAPI;
using PharmacyTerm;
using System;
using System.Runtime.InteropServices;

namespace Solvinex.Insurance.Pharmacy.Models
{
    /// <summary>
    /// The pharmacy program's calls to the claim server (web port), each answered as JSON or a plain value.
    /// </summary>
    [Guid("65588D4B-4B1D-4F8A-8A67-D95B1BC9F305")]
    public class PharmacyClient : IPharmacyClient, IDisposable
    {
        private readonly CsmWebClient _csmWebClient = new CsmWebClient();

        private readonly PharmacyCodeManager _pharmacyCodeManager = new PharmacyCodeManager();

        private bool _isDisposed;

        /// <summary>
        /// The code manager keeps these fields. GetInsurers, IsInsurerMember, Claim and Claim2 then
        /// ask it for the pharmacy code.
        /// </summary>
        public void SetFields(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress)
        {
            ThrowExceptionIfDisposed();
            _pharmacyCodeManager.SetFields(pharmacyName, pharmacyBusinessNumber, pharmacyAddress);
        }

        /// <summary>
        /// 약국의 보험사 목록(JSON 배열). The server answers the list as XML.
        /// </summary>
        public string GetInsurers()
        {
            ThrowExceptionIfDisposed();
            string xml = _csmWebClient.ExecEvnotecInsurerList(_pharmacyCodeManager.InquiryPharmacyCode());
            // Only the Items list of the XML answer is re-serialized, so the JSON returned is a
            // bare array.
            return CommonUtility.DeserializeXml<Insurers>(xml).Items.SerializeJson();
        }

        /// <summary>
        /// 환자의 보험 가입 여부. The server answers a FHIR Bundle whose total counts the matching memberships.
        /// </summary>
        public bool IsInsurerMember(string rrn, string insurerCode)
        {
            ThrowExceptionIfDisposed();
            string xml = _csmWebClient.ExecCheckInsurer(new Rrn(rrn), new Insurer(insurerCode), _pharmacyCodeManager.InquiryPharmacyCode());
            // Total.Value is text, so "2" gives true and "0" gives false. Text that is not a whole
            // number makes int.Parse throw.
            return int.Parse(CommonUtility.DeserializeXml<FhirBundle>(xml).Total.Value) > 0;
        }

        /// <summary>
        /// 청구: json is a <see cref="ClaimData"/> (patient and prescriptions); returns <see cref="ResultOfSendPharmReceipt"/> as JSON.
        /// </summary>
        public string Claim(string json)
        {
            ThrowExceptionIfDisposed();
            ClaimBundle bundle = json.DeserializeJson<ClaimData>().ToClaimBundle();
            // The pharmacy code is set after deserialization, so any code in the incoming JSON is
            // replaced by the one from the code manager.
            bundle.Parameters.PharmacyCode = _pharmacyCodeManager.InquiryPharmacyCode();
            return _csmWebClient.ExecSendPharmReceipt(bundle).SerializeJson();
        }

        /// <summary>
        /// 청구: json is the pharmacy program's <see cref="EvnotecClaimBundle"/>; returns <see cref="EvnotecClaimResult"/> as JSON.
        /// </summary>
        public string Claim2(string json)
        {
            ThrowExceptionIfDisposed();
            EvnotecClaimBundle evnotecClaimBundle = json.DeserializeJson<EvnotecClaimBundle>();
            ValidationResult validationResult = evnotecClaimBundle.Validate();
            // An invalid bundle is answered with IsSuccess false and the validation message, and
            // the server is never called.
            if (!validationResult.IsValid)
            {
                return new EvnotecClaimResult { IsSuccess = false, Message = validationResult.Message }.SerializeJson();
            }

            EvnotecClaimInfo evnotecClaimInfo = evnotecClaimBundle.ClaimInfo;
            // Patient name, sex, age and birth come from this first prescription only, even when
            // the bundle holds several.
            ZendazoPrescriptionInfo firstPrescription = evnotecClaimBundle.PrescriptionInfos[0];
            ClaimBundle bundle = new ClaimBundle();
            bundle.Parameters.PharmacyCode = _pharmacyCodeManager.InquiryPharmacyCode();
            bundle.Parameters.PatientName = evnotecClaimInfo.InsurantName;
            bundle.Parameters.PatientContact = evnotecClaimInfo.Contact;
            bundle.Parameters.Rrn = evnotecClaimInfo.InsurantRrn;
            bundle.Parameters.Insurer = new Insurer(evnotecClaimInfo.InsurerCode);
            bundle.Parameters.VirtualFaxNumber = evnotecClaimInfo.VirtualFaxNumber;
            bundle.Parameters.BankName = evnotecClaimInfo.BankName;
            bundle.Parameters.BankAccountNumber = evnotecClaimInfo.AccountNumber;
            bundle.Parameters.BeneficiaryName = evnotecClaimInfo.BeneficiaryName;

            bundle.Body.Patient.Name = firstPrescription.PatientName;
            bundle.Body.Patient.Sex = firstPrescription.Sex;
            bundle.Body.Patient.Age = firstPrescription.Age;
            bundle.Body.Patient.Birth = firstPrescription.Birthdate;
            bundle.Body.Patient.Phone = evnotecClaimInfo.Contact.GetOrigin();
            bundle.Body.Patient.Bank = evnotecClaimInfo.BankName;
            bundle.Body.Patient.Account = evnotecClaimInfo.AccountNumber;
            // The parameters and the body share the same Insurer object.
            bundle.Body.Patient.Insurer = bundle.Parameters.Insurer;
            bundle.Body.Patient.DiagnosisName = evnotecClaimInfo.DiagnosisName;
            bundle.Body.Patient.BeneficiaryName = evnotecClaimInfo.BeneficiaryName;
            foreach (var prescription in evnotecClaimBundle.PrescriptionInfos)
            {
                // Every prescription, including the first, is added after Normalize turns it into
                // the common format.
                bundle.Body.Prescriptions.Add(prescription.Normalize());
            }

            ResultOfSendPharmReceipt result = _csmWebClient.ExecSendPharmReceipt(bundle);
            // On failure the server's own answer is replaced by a fixed message. The key is passed
            // through whether or not the claim succeeded.
            return new EvnotecClaimResult
            {
                IsSuccess = result.IsSuccess,
                Message = result.IsSuccess ? null : "청구가 접수되지 않았습니다.",
                Key = result.Key
            }.SerializeJson();
        }

        /// <summary>
        /// 자동청구 (CsmClient, HA2): returns the claim's key.
        /// </summary>
        public string ClaimAuto(Rrn rrn, ClaimInfo claimInfo, string pharmacyCode, string comp, string messageId)
        {
            ThrowExceptionIfDisposed();
            // Unlike Claim and Claim2, this call takes the pharmacy code from the caller, not from
            // the code manager.
            return _csmWebClient.ExecSendPharmReceiptAuto(rrn, claimInfo, pharmacyCode, comp, messageId);
        }

        public string GetCustomerInfo(string rrn)
        {
            ThrowExceptionIfDisposed();
            return _csmWebClient.ExecEvnotecCustomerInfo(rrn);
        }

        /// <summary>
        /// 은행 목록(JSON 배열).
        /// </summary>
        public string GetBanks()
        {
            ThrowExceptionIfDisposed();
            // Built from a constant list, with no server call.
            return BANK_NAME.BANK_NAME_LIST.SerializeJson();
        }

        private void ThrowExceptionIfDisposed()
        {
            // Every public method except Dispose calls this first.
            if (_isDisposed) throw new ObjectDisposedException(nameof(PharmacyClient));
        }

        public void Dispose()
        {
            // Only sets the flag, so calling it twice does no harm. After that, every other public
            // method throws ObjectDisposedException.
            _isDisposed = true;
        }
    }
}
