/*
 * Defines the in-memory claim inputs (pharmacy, medicine, prescription, and a patient paired with
 * prescriptions) and converts them into the ClaimBundle model. ClaimData.ToClaimBundle fills the
 * bundle's Parameters from the patient and copies patient fields into Body.Patient. It then
 * appends one PrescriptionInfo per prescription, each carrying its pharmacy and its medicines in
 * list order. Prescription keeps its amounts and dosing days as strings, which ToClaimBundle
 * parses back to int.
 */
using PharmacyAPI.ImageControl;
using System.Collections.Generic;
using Solvinex.Insurance.Pharmacy.Models;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using PharmacyTerm;

namespace PharmacyAPI
{
    /// <summary>
    /// ToClaimBundle copies only name, bnum, code and address from this class, so phoneNumber and
    /// representative never reach the bundle.
    /// </summary>
    public class Pharmacy
    {
        public string name { get; set; }
        public string bnum { get; set; }
        public string code { get; set; }
        public string address { get; set; }
        public string phoneNumber { get; set; }
        public string representative { get; set; }

        public Pharmacy(string name, string bnum, string code, string address, string phoneNumber, string representative)
        {
            this.name = name;
            this.bnum = bnum;
            this.code = code;
            this.address = address;
            this.phoneNumber = phoneNumber;
            this.representative = representative;
        }
    }

    public class Medicine
    {
        public string name { get; set; }
        public string code { get; set; }
        /// <summary>
        /// Dose values are kept as text and start as "0", so the parameterless and two-argument
        /// constructors leave all three as "0".
        /// </summary>
        public string Dose { get; set; } = "0";
        public string NumberOfDoses { get; set; } = "0";
        public string TotalDose { get; set; } = "0";

        public Medicine()
        {
        }

        public Medicine(string name, string code)
        {
            this.name = name;
            this.code = code;
        }

        public Medicine(string name, string code, string dose, string numberOfDoses, string totalDose) : this(name, code)
        {
            // Null arguments fall back to "0", so this constructor never leaves Qty, Tqty or Cnt
            // null in the bundle.
            Dose = dose ?? "0";
            NumberOfDoses = numberOfDoses ?? "0";
            TotalDose = totalDose ?? "0";
        }
    }

    public class Prescription
    {
        public string receiptNum { get; set; }
        public string prescriptionNum { get; set; }
        public string prepareDate { get; set; }
        public string chargeDate { get; set; }
        public string dosingDays { get; set; }
        public string individualCharge { get; set; }
        public string organizationCharge { get; set; }
        public string uninsuredCharge { get; set; }
        public string paidCharge { get; set; }
        public string dcode { get; set; }

        public Pharmacy pharmacy;
        public List<Medicine> medicines;

        /// <summary>
        /// Integer arguments are stored through ToString, so an mdate of 7 becomes dosingDays "7".
        /// The parameters pdate and mdate map to prepareDate and dosingDays.
        /// </summary>
        public Prescription(string receiptNum, string prescriptionNum, string pdate, string chargeDate, int mdate, int indivisualCharge, int organizationCharge,
            int uninsuredCharge, int paidCharge, string dcode, Pharmacy pharmacy, List<Medicine> medicines)
        {
            this.receiptNum = receiptNum;
            this.prescriptionNum = prescriptionNum;
            this.prepareDate = pdate;
            this.chargeDate = chargeDate;
            this.individualCharge = indivisualCharge.ToString();
            this.dosingDays = mdate.ToString();
            this.organizationCharge = organizationCharge.ToString();
            this.uninsuredCharge = uninsuredCharge.ToString();
            this.paidCharge = paidCharge.ToString();
            this.dcode = dcode;
            this.pharmacy = pharmacy;
            this.medicines = medicines;
        }
    }

    public class ClaimData
    {
        public Patient patient { get; set; }
        public List<Prescription> prescriptions { get; set; }

        public ClaimData(Patient patient , List<Prescription> prescriptions)
        {
            this.patient = patient;
            this.prescriptions = prescriptions;
        }
        
        /// <summary>
        /// ClaimBundle creates Parameters and Body up front, and Body creates its Patient and
        /// Prescriptions, so this method fills them in place.
        /// </summary>
        public ClaimBundle ToClaimBundle()
        {
            ClaimBundle bundle = new ClaimBundle();
            var parameters = bundle.Parameters;

            parameters.PatientName = patient.Name;
            parameters.PatientContact = new Contact(patient.PhoneNumber);
            parameters.Rrn = new Rrn(patient.ID);
            // The same Insurer object is shared with the bundle, not copied.
            parameters.Insurer = patient.JoindInsurer;
            parameters.VirtualFaxNumber = patient.VirtualFaxNumber;
            parameters.BankName = patient.BankName;
            parameters.BankAccountNumber = patient.AccountNumber;
            parameters.BeneficiaryName = patient.Beneficiary;

            var bundleBody = bundle.Body;
            bundleBody.Patient.Name = patient.Name;
            bundleBody.Patient.Sex = patient.Sex;
            bundleBody.Patient.Age = patient.Age.ToString();
            bundleBody.Patient.Birth = patient.Birth;
            bundleBody.Patient.Id = patient.ID;
            bundleBody.Patient.Phone = patient.PhoneNumber;
            bundleBody.Patient.Bank = patient.BankName;
            bundleBody.Patient.Account = patient.AccountNumber;

            // A null prescriptions list throws NullReferenceException here. So does a prescription
            // whose pharmacy or medicines list is null.
            foreach (var item in prescriptions)
            {
                // The string amounts go back through int.Parse, so "1500" becomes 1500. Text that
                // is not a number throws FormatException, null throws ArgumentNullException, and
                // no bundle is returned in either case.
                var prescriptionInfo = new PrescriptionInfo()
                {
                    ReceiptNumber = item.receiptNum,
                    PrescriptionNumber = item.prescriptionNum,
                    ChargeDate = item.chargeDate,
                    PDate = item.prepareDate,
                    MDate = int.Parse(item.dosingDays),
                    IndividualCharge = int.Parse(item.individualCharge),
                    OrganizationCharge = int.Parse(item.organizationCharge),
                    UninsuredCharge = int.Parse(item.uninsuredCharge),
                    PaidCharge = int.Parse(item.paidCharge),
                    DCode = item.dcode,
                    PharmacyInfo = new PharmacyInfo()
                    {
                        Name = item.pharmacy.name,
                        BNum = item.pharmacy.bnum,
                        Code = item.pharmacy.code,
                        Area = item.pharmacy.address
                    }
                };
                
                foreach (var itemMedi in item.medicines)
                {
                    // The field names change on the way: Dose goes to Qty, TotalDose to Tqty and
                    // NumberOfDoses to Cnt.
                    prescriptionInfo.MedicineInfos.Add(new MedicineInfo()
                    {
                        Code = itemMedi.code,
                        Name = itemMedi.name,
                        Qty = itemMedi.Dose,
                        Tqty = itemMedi.TotalDose,
                        Cnt = itemMedi.NumberOfDoses
                    });
                }
                // Prescriptions are appended in input order, so Body.Prescriptions mirrors the
                // list.
                bundleBody.Prescriptions.Add(prescriptionInfo);
            }
            
            return bundle;
        }
    }
}
