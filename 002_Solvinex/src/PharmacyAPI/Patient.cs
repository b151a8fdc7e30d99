/*
 * Holds one patient's identity, contact, insurer and refund-account details, plus a string
 * dictionary of those details under short keys. Both constructors assign the properties, derive
 * Birth from ID and then call SetPatientInfo. SetPatientInfo rebuilds the dictionary from the
 * current property values and the current date. Later property changes do not reach the dictionary
 * until SetPatientInfo runs again.
 */
using Newtonsoft.Json;
using PharmacyTerm;
using System;
using System.Collections.Generic;

namespace PharmacyAPI
{
    public class Patient
    {
        public const string VIRTUAL_FAX_NUMBER_UNSET_VALUE = "N";
        private string bankName = BANK_NAME.UNSET_VALUE;
        public string VirtualFaxNumber { get; set; } = VIRTUAL_FAX_NUMBER_UNSET_VALUE;
        public string Name { get; set; }
        public string Sex { get; set; }
        public int Age { get; set; }
        public string Birth { get; set; }
        public string ID { get; set; }
        public string PhoneNumber { get; set; }
        public Insurer JoindInsurer { get; set; }
        public string BankName
        {
            get
            {
                return bankName;
            }
            set
            {
                // Null or empty input falls back to BANK_NAME.UNSET_VALUE, so BankName is never
                // null or empty.
                var IsValidValue = !string.IsNullOrEmpty(value);
                bankName = IsValidValue ? value : BANK_NAME.UNSET_VALUE;
            }
        }
        public string AccountNumber { get; set; }
        public string Beneficiary { get; set; }

        internal Dictionary<string, string> patientInfoDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing, matching JSON properties to
        /// parameters by name. The insurer arrives as a bare code, and the beneficiary is set to
        /// the patient's name.
        /// </summary>
        [JsonConstructor]
        public Patient(
            string name, 
            string sex,
            int age, 
            string id, 
            string phoneNum, 
            string insurerCode,
            string bank, 
            string account)
        {
            Name = name;
            Sex = sex;
            Age = age;
            ID = id;
            // Birth is the part of ID before the first '-', or the whole ID when there is no '-'.
            // A null ID throws NullReferenceException here.
            Birth = id.Split('-')[0];
            PhoneNumber = phoneNum;
            JoindInsurer = new Insurer(insurerCode);
            BankName = bank;
            AccountNumber = account;
            Beneficiary = name;
            SetPatientInfo();
        }
        public Patient(
            string name,
            string sex,
            int age,
            string id,
            string phoneNum,
            Insurer joinedInsurer,
            string bank,
            string account,
            string beneficiary)
        {
            Name = name;
            Sex = sex;
            Age = age;
            ID = id;
            Birth = id.Split('-')[0];
            PhoneNumber = phoneNum;
            JoindInsurer = joinedInsurer;
            BankName = bank;
            AccountNumber = account;
            Beneficiary = beneficiary;
            SetPatientInfo();
        }

        internal void SetPatientInfo()
        {
            // Clearing first lets the method run again without Add throwing on duplicate keys.
            patientInfoDictionary.Clear();
            patientInfoDictionary.Add("name", Name);
            patientInfoDictionary.Add("sex", Sex);
            patientInfoDictionary.Add("age", Age.ToString());
            patientInfoDictionary.Add("birth", Birth);
            patientInfoDictionary.Add("id", ID);
            patientInfoDictionary.Add("phoneNumber", PhoneNumber);
            patientInfoDictionary.Add("bank", BankName);
            patientInfoDictionary.Add("account", AccountNumber);
            // The date entries are taken at call time. The year has four digits, and month and day
            // carry no leading zero, so month 3 and day 5 give "3" and "5". The "date" entry is
            // zero-padded and ends in "-03-05".
            patientInfoDictionary.Add("year", DateTime.Now.Year.ToString());
            patientInfoDictionary.Add("month", DateTime.Now.Month.ToString());
            patientInfoDictionary.Add("day", DateTime.Now.Day.ToString());
            patientInfoDictionary.Add("date", DateTime.Now.ToString("yyyy-MM-dd"));
            patientInfoDictionary.Add("beneficiary", Beneficiary);
        }
    }
}
