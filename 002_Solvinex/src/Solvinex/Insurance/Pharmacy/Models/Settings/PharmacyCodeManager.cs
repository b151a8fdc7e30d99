using Solvinex.Insurance.Pharmacy.Models.Csm;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

using System;
using System.IO;

namespace Solvinex.Insurance.Pharmacy.Models.Settings
{
    /// <summary>
    /// Represents a manager for issuing, managing, and storing pharmacy codes.
    /// </summary>
    public class PharmacyCodeManager
    {
        // Fields
        private readonly CsmWebClient _csmWebClient = new CsmWebClient();
        private string _pharmacyName;
        private string _pharmacyBusinessNumber;
        private string _pharmacyAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="PharmacyCodeManager"/> class.
        /// </summary>
        public PharmacyCodeManager()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PharmacyCodeManager"/> class with the specified parameters.
        /// </summary>
        /// <param name="pharmacyName">The name of the pharmacy.</param>
        /// <param name="pharmacyBusinessNumber">The business number of the pharmacy.</param>
        /// <param name="pharmacyAddress">The address of the pharmacy.</param>
        public PharmacyCodeManager(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress) : this()
        {
            SetFields(pharmacyName, pharmacyBusinessNumber, pharmacyAddress);
        }

        /// <summary>
        /// Sets the pharmacy fields for issuing, managing, and storing pharmacy codes.
        /// </summary>
        /// <param name="pharmacyName">The name of the pharmacy.</param>
        /// <param name="pharmacyBusinessNumber">The business number of the pharmacy.</param>
        /// <param name="pharmacyAddress">The address of the pharmacy.</param>
        public void SetFields(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress)
        {
            _pharmacyName = pharmacyName;
            _pharmacyBusinessNumber = pharmacyBusinessNumber;
            _pharmacyAddress = pharmacyAddress;
        }

        /// <summary>
        /// Checks if the necessary fields are set.
        /// </summary>
        private void CheckFields()
        {
            if (CommonUtility.IsNullOrWhitespace(_pharmacyName))
            {
                throw new Exception($"pharmacy name is incorrect.\r\n_pharmacyName: '{_pharmacyName}'");
            }

            if (CommonUtility.IsNullOrWhitespace(_pharmacyBusinessNumber))
            {
                throw new Exception($"pharmacy business number is incorrect.\r\n_pharmacyBusinessNumber: '{_pharmacyBusinessNumber}'");
            }

            if (CommonUtility.IsNullOrWhitespace(_pharmacyAddress))
            {
                throw new Exception($"pharmacy address is incorrect.\r\n_pharmacyAddress: '{_pharmacyAddress}'");
            }
        }

        /// <summary>
        /// Method for hospital to inquiry a pharmacy code.
        /// </summary>
        /// <returns>Pharmacy code</returns>
        public string InquiryPharmacyCode()
        {
            try
            {
                var localSetting = GetSettingFromLocal();
                Log.Write($"localSetting: '{localSetting}'", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                Log.Write($"_pharmacyName: '{_pharmacyName}'", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                Log.Write($"_pharmacyBusinessNumber: '{_pharmacyBusinessNumber}'", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                Log.Write($"_pharmacyAddress: '{_pharmacyAddress}'", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));

                // A new code is requested when nothing is stored or when the business number has
                // changed, so moving the setting file to a different pharmacy triggers a new
                // request.
                if (localSetting == null || localSetting?.BusinessNumber != _pharmacyBusinessNumber)
                {
                    Log.Write("issue a new pharmay code.", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                    var newPharmacyCode = GetPharmacyCodeFromServer();
                    var setting = new Setting
                    {
                        PharmacyCode = newPharmacyCode,
                        BusinessNumber = _pharmacyBusinessNumber
                    };
                    // The code is saved locally only after the server returns it, so a failed
                    // request leaves the old file unchanged.
                    SetSettingAtLocal(setting);

                    Log.Write($"new pharmacy code has been issued. pharmay code is '{newPharmacyCode}'.", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                    return newPharmacyCode;
                }

                Log.Write("return pharmacy code stored on the device.", nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                return localSetting.PharmacyCode;
            }
            catch (Exception ex)
            {
                Log.Write(ex, nameof(PharmacyCodeManager), nameof(InquiryPharmacyCode));
                // Rethrowing with "throw ex" resets the stack trace, but the full trace has
                // already been written to the log above.
                throw ex;
            }
        }

        /// <summary>
        /// Retrieves the setting information from the local system.
        /// </summary>
        /// <returns>The setting information from the local system. Returns null if there was an error or if the setting file does not exist.</returns>
        public Setting GetSettingFromLocal()
        {
            try
            {
                // A missing file returns null, which makes the next inquiry request a new code.
                if (!File.Exists(Constants.SETTING_FILE_NAME))
                {
                    return null;
                }

                var read = File.ReadAllText(Constants.SETTING_FILE_NAME);
                return CommonUtility.DeserializeJson<Setting>(read);
            }
            catch (Exception ex)
            {
                // An unreadable or corrupt file is also treated as missing, which leads to a new
                // request and an overwrite.
                Log.Write(ex, nameof(PharmacyCodeManager), nameof(GetSettingFromLocal));
                return null;
            }
        }

        /// <summary>
        /// Retrieves the pharmacy code from the local system.
        /// </summary>
        /// <returns>The pharmacy code from the local system. Returns null if it doesn't exist.</returns>
        public string GetPharmacyCodeFromLocal()
        {
            var setting = GetSettingFromLocal();
            return setting?.PharmacyCode;
        }

        /// <summary>
        /// Retrieves the pharmacy code from the server.
        /// </summary>
        /// <returns>The issued pharmacy code result.</returns>
        private string GetPharmacyCodeFromServer()
        {
            // Name, business number and address must all be set before contacting the server;
            // otherwise this throws.
            CheckFields();
            return _csmWebClient.ExecEvnotecCode(
                _pharmacyName,
                _pharmacyBusinessNumber,
                _pharmacyAddress);
        }

        /// <summary>
        /// Sets the given setting in the local system.
        /// </summary>
        /// <param name="setting">The setting to be saved.</param>
        private void SetSettingAtLocal(Setting setting)
        {
            var serializedJsonString = CommonUtility.SerializeJson(setting);
            // The directory is created before writing, because WriteAllText does not create
            // missing folders.
            if (!Directory.Exists(Constants.APP_DATA_PATH))
            {
                Directory.CreateDirectory(Constants.APP_DATA_PATH);
            }
            File.WriteAllText(Constants.SETTING_FILE_NAME, serializedJsonString);
        }
    }
}
