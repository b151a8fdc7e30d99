/*
 * Deserializes a prescription from JSON with Korean key names and keeps every field as text.
 * Validate checks the required fields in a fixed order and reports the first one that is blank.
 * Normalize converts the record into the common PrescriptionInfo: it parses the day count and the
 * four amounts to integers and copies each drug line. Normalize does no checks of its own, so
 * Validate should run first, or blank amounts make int.Parse throw. Age passes through
 * NumericalStringJsonConverter, so a fractional age arrives as whole-number text.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.JsonConverters;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

using PharmacyTerm;

namespace Solvinex.Insurance.Pharmacy.Models.Zendazo
{
    /// <summary>
    /// With OptIn, only members marked with JsonProperty are read or written, so a property added
    /// without that attribute is ignored by serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ZendazoPrescriptionInfo : IValidatable
    {
        /// <summary>
        /// Interconverts ZENDAZO prescription format to common format.
        /// </summary>
        /// <returns>The prescription information in the common format.</returns>
        public PrescriptionInfo Normalize()
        {
            // int.Parse throws on an empty or non-numeric amount or day count; Validate rejects the
            // empty ones first.
            var result = new PrescriptionInfo
            {
                ReceiptNumber = ReceiptNumber,
                PrescriptionNumber = GrantNumber,
                ChargeDate = PreparationDate,
                PDate = PreparationDate,
                MDate = int.Parse(DosingDays),
                IndividualCharge = int.Parse(TotalSelfAmount),
                OrganizationCharge = int.Parse(TotalIndustrialAmount),
                UninsuredCharge = int.Parse(TotalNonReimbursementAmount),
                PaidCharge = int.Parse(PaidAmount),
                DCode = KcdCode,
                HospitalName = HospitalName,
                HospitalInstCode = HospitalInstCode,
            };
            // Pharmacy name and business number go into the nested PharmacyInfo as Name and BNum,
            // and the branch code goes into Area. Validate does not check the branch code, so it
            // may arrive as the default empty string.
            result.PharmacyInfo.Name = PharmacyName;
            result.PharmacyInfo.BNum = PharmacyBusinessNumber;

            // 20240816_added
            result.PharmacyInfo.Area = PharmacyBranchCode;

            // One MedicineInfo is added per entry, in list order. Dose, NumberOfDoses and
            // TotalDose stay as text in Qty, Cnt and Tqty, and an empty list adds no drug lines.
            foreach (var mi in MedicineInfos)
            {
                result.MedicineInfos.Add(new MedicineInfo
                {
                    Name = mi.Name,
                    Code = mi.Code,
                    Qty = mi.Dose,
                    Cnt = mi.NumberOfDoses,
                    Tqty = mi.TotalDose,
                });
            }
            // PatientName, Birthdate, Age and Sex are not copied into the result, so the returned
            // object carries no patient fields.
            return result;
        }

        /// <summary>
        /// 약품 리스트
        /// </summary>
        [JsonProperty("약품리스트")]
        public List<ZendazoMedicineInfo> MedicineInfos { get; set; } = new List<ZendazoMedicineInfo>();

        #region interface methods

        /// <summary>
        /// Checks the validation of data.
        /// </summary>
        /// <returns><see cref="ValidationResult"/></returns>
        public ValidationResult Validate()
        {
            // The result starts valid with no message. Each check below overwrites both fields and
            // returns at the first failure, so only the earliest missing field in this order is
            // reported. For example, a record missing both the receipt number and the patient name
            // gets "영수증번호 누락".
            var result = new ValidationResult(true, null);

            //교부번호
            if (CommonUtility.IsNullOrWhitespace(GrantNumber))
            {
                result.IsValid = false;
                result.Message = "교부번호 누락";
                return result;
            }

            //영수증번호
            if (CommonUtility.IsNullOrWhitespace(ReceiptNumber))
            {
                result.IsValid = false;
                result.Message = "영수증번호 누락";
                return result;
            }

            //환자성명
            if (CommonUtility.IsNullOrWhitespace(PatientName))
            {
                result.IsValid = false;
                result.Message = "환자성명 누락";
                return result;
            }

            //조제일
            if (CommonUtility.IsNullOrWhitespace(PreparationDate))
            {
                // The preparation date is only tested for blankness, not format. Normalize copies
                // it unchanged into both ChargeDate and PDate.
                result.IsValid = false;
                result.Message = "조제일 누락";
                return result;
            }

            //투약일수
            if (CommonUtility.IsNullOrWhitespace(DosingDays))
            {
                // DosingDays becomes MDate through int.Parse in Normalize, so a non-blank but
                // non-numeric value passes here and fails there.
                result.IsValid = false;
                result.Message = "투약일수 누락";
                return result;
            }

            //처방전요양기관기호
            if (CommonUtility.IsNullOrWhitespace(HospitalInstCode))
            {
                // The prescribing institution code is required, but HospitalName is not, even
                // though Normalize copies both.
                result.IsValid = false;
                result.Message = "처방전요양기관기호 누락";
                return result;
            }

            //약국사업자번호
            if (CommonUtility.IsNullOrWhitespace(PharmacyBusinessNumber))
            {
                // Business number and pharmacy name feed PharmacyInfo.BNum and Name in Normalize.
                // The branch code that feeds Area has no check.
                result.IsValid = false;
                result.Message = "약국사업자번호 누락";
                return result;
            }

            //약국명
            if (CommonUtility.IsNullOrWhitespace(PharmacyName))
            {
                result.IsValid = false;
                result.Message = "약국명 누락";
                return result;
            }

            //본인부담금
            if (CommonUtility.IsNullOrWhitespace(TotalSelfAmount))
            {
                // Only blankness is checked for the four amounts. Text such as "1,000" passes here
                // but makes int.Parse throw in Normalize, and surrounding spaces as in " 500 " are
                // accepted by both.
                result.IsValid = false;
                result.Message = "본인부담금 누락";
                return result;
            }

            //공단부담금
            if (CommonUtility.IsNullOrWhitespace(TotalIndustrialAmount))
            {
                result.IsValid = false;
                result.Message = "공단부담금 누락";
                return result;
            }

            //비급여총액
            if (CommonUtility.IsNullOrWhitespace(TotalNonReimbursementAmount))
            {
                result.IsValid = false;
                result.Message = "비급여총액 누락";
                return result;
            }

            //납부한금액
            if (CommonUtility.IsNullOrWhitespace(PaidAmount))
            {
                result.IsValid = false;
                result.Message = "납부한금액 누락";
                return result;
            }

            // Reaching here means all twelve checked fields are non-blank. KcdCode, HospitalName,
            // Birthdate, Age, Sex, PharmacyBranchCode and the drug list are never checked, so an
            // empty drug list still validates.
            return result;
        }

        #endregion

        /// <summary>
        /// 교부번호
        /// </summary>
        [JsonProperty("교부번호")]
        public string GrantNumber { get; set; } = "";

        /// <summary>
        /// 영수증번호
        /// </summary>
        [JsonProperty("영수증번호")]
        public string ReceiptNumber { get; set; } = "";

        /// <summary>
        /// 환자성명
        /// </summary>
        [JsonProperty("환자성명")]
        public string PatientName { get; set; } = "";

        /// <summary>
        /// 생년월일
        /// </summary>
        [JsonProperty("생년월일")]
        public string Birthdate { get; set; } = "";

        /// <summary>
        /// 나이
        /// </summary>
        [JsonProperty("나이")]
        [JsonConverter(typeof(NumericalStringJsonConverter))]
        public string Age { get; set; } = "";

        /// <summary>
        /// 성별
        /// </summary>
        [JsonProperty("성별")]
        public string Sex { get; set; } = "";

        /// <summary>
        /// 질병분류기호
        /// </summary>
        [JsonProperty("질병분류기호")]
        public string KcdCode { get; set; } = "";

        /// <summary>
        /// 조제일
        /// </summary>
        [JsonProperty("조제일")]
        public string PreparationDate { get; set; } = "";

        /// <summary>
        /// 투약일수
        /// </summary>
        [JsonProperty("투약일수")]
        public string DosingDays { get; set; } = "";

        /// <summary>
        /// 처방전요양기관기호
        /// </summary>
        [JsonProperty("처방전요양기관기호")]
        public string HospitalInstCode { get; set; } = "";
        
        /// <summary>
        /// 병원명
        /// </summary>
        [JsonProperty("병원명")]
        public string HospitalName { get; set; } = "";

        /// <summary>
        /// 약국사업자번호
        /// </summary>
        [JsonProperty("약국사업자번호")]
        public string PharmacyBusinessNumber { get; set; } = "";

        /// <summary>
        /// 약국명
        /// </summary>
        [JsonProperty("약국명")]
        public string PharmacyName { get; set; } = "";

        /// <summary>
        /// 약국 지부코드
        /// </summary>
        /// <remarks>2024. 8. 16.</remarks>
        [JsonProperty("약국지부코드")]
        public string PharmacyBranchCode { get; set; } = "";
        
        /// <summary>
        /// 본인부담금
        /// </summary>
        [JsonProperty("본인부담금")]
        public string TotalSelfAmount { get; set; } = "";

        /// <summary>
        /// 공단부담금
        /// </summary>
        [JsonProperty("공단부담금")]
        public string TotalIndustrialAmount { get; set; } = "";

        /// <summary>
        /// 비급여총액
        /// </summary>
        [JsonProperty("비급여총액")]
        public string TotalNonReimbursementAmount { get; set; } = "";

        /// <summary>
        /// 납부한금액
        /// </summary>
        [JsonProperty("납부한금액")]
        public string PaidAmount { get; set; } = "";
    }
}
