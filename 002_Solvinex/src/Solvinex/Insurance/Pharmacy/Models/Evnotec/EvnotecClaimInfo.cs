/*
 * Holds insurance claim details read from Korean-keyed JSON, with resident registration numbers
 * and the contact turned into typed values by custom converters. The diagnosis and bank name treat
 * the literal N as no value. Validate checks the required fields and is called by the enclosing
 * claim bundle before its prescription records are checked.
 */
using Solvinex.Insurance.Pharmacy.Models.JsonConverters;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Newtonsoft.Json;
using System;

namespace Solvinex.Insurance.Pharmacy.Models.Evnotec
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EvnotecClaimInfo : IValidatable
    {
        [JsonProperty(PropertyName = "피보험자명")]
        public string InsurantName { get; set; } = "";

        [JsonProperty(PropertyName = "피보험자주민등록번호")]
        [JsonConverter(typeof(RrnJsonConverter))]
        public Rrn InsurantRrn { get; set; }
        [JsonProperty(PropertyName = "수익자명")]
        public string BeneficiaryName { get; set; } = "";

        [JsonProperty(PropertyName = "수익자주민등록번호")]
        [JsonConverter(typeof(RrnJsonConverter))]
        public Rrn BeneficiaryRrn { get; set; }

        /// <summary>
        /// 진단명 없을시에는 "N"이 들어옴
        /// </summary>
        [JsonProperty(PropertyName = "진단명")]
        public string DiagnosisName
        { 
            get => _diagnosisName;
            set
            {
                // The N check ignores case, so n also clears the name. A null value is not N, so
                // it is stored as null and replaces the empty default.
                if (value?.ToUpper() == "N")
                {
                    _diagnosisName = "";
                }
                else
                {
                    _diagnosisName = value;
                }
            }
        }
        private string _diagnosisName = "";

        [JsonProperty(PropertyName = "연락처")]
        [JsonConverter(typeof(ContactJsonConverter))]
        public Contact Contact { get; set; }

        [JsonProperty(PropertyName = "은행명")]
        public string BankName 
        {
            get => _bankName;
            set
            {
                // Same rule as the diagnosis name: N in any case becomes empty, so a bank name
                // sent as N reaches Validate as an empty string.
                if (value?.ToUpper() == "N")
                {
                    _bankName = "";
                }
                else
                {
                    _bankName = value;
                }
            }
        }
        private string _bankName = "";

        [JsonProperty(PropertyName = "계좌번호")]
        public string AccountNumber { get; set; } = "";

        [JsonProperty(PropertyName = "영수증유형")]
        public string TreatmentType { get; set; } = "";

        [JsonProperty(PropertyName = "사고유형")]
        public string AccidentType { get; set; } = "";

        [JsonProperty(PropertyName = "보험사코드")]
        public string InsurerCode { get; set; } = "";

        [JsonProperty(PropertyName = "가상팩스번호")]
        public string VirtualFaxNumber { get; set; } = "";  

        /// <summary>
        /// Every check runs, and each failure overwrites Message, so the last failing field wins.
        /// For example, with both the insured name and the account number missing, the message is
        /// the account number one. Beneficiary, diagnosis, receipt type, accident type and fax
        /// number are not checked.
        /// </summary>
        public ValidationResult Validate()
        {
            var validationResult = new ValidationResult(true, null);

            if (InsurantName.IsNullOrWhitespace())
            {
                validationResult.IsValid = false;
                validationResult.Message = "피보험자명 누락";
            }

            if (InsurantRrn.IsNullOrWhitespace())
            {
                validationResult.IsValid = false;
                validationResult.Message = "피보험자주민등록번호 누락";
            }

            if (Contact.IsNullOrWhitespace())
            {
                validationResult.IsValid = false;
                validationResult.Message = "연락처 누락";
            }

            if (BankName.IsNullOrWhitespace())
            {
                validationResult.IsValid = false;
                validationResult.Message = "은행명 누락";
            }

            if (AccountNumber.IsNullOrWhitespace())
            {
                validationResult.IsValid = false;
                validationResult.Message = "계좌번호 누락";
            }

            if (InsurerCode.IsNullOrWhitespace())
            {
                validationResult.IsValid = false;
                validationResult.Message = "보험사코드 누락";
            }

            return validationResult;
        }
    }
}
