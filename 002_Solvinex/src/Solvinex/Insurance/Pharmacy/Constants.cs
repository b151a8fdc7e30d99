/*
 * Collects fixed settings for the application: names and paths derived from the running assembly,
 * development and production server endpoints, CSM socket settings and code values for claim
 * kinds. The expression-bodied properties are recomputed on every read. Environment-variable
 * overrides and assembly data are therefore read at each use rather than once.
 */
using System;
using System.IO;
using System.Reflection;

namespace Solvinex.Insurance.Pharmacy
{
    public static class Constants
    {
        public static string APP_NAME => Assembly.GetExecutingAssembly().GetName().Name;
        public static string APP_VERSION => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// The data folder is a subfolder named after the assembly inside the machine-wide common
        /// application data folder. LOG_PATH and SETTING_FILE_NAME sit below it.
        /// </summary>
        public static string APP_DATA_PATH => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APP_NAME);
        public static string LOG_PATH => Path.Combine(APP_DATA_PATH, "Logs");
        /// <summary>
        /// Holds the full path of Setting.json inside APP_DATA_PATH.
        /// </summary>
        public static string SETTING_FILE_NAME => Path.Combine(APP_DATA_PATH, "Setting.json");

        public const string DEFAULT_VALUE = "N";

        // REST
        public const string DEV_SERVER_URL = "https://dev.claimservice.example";
        public const string PRODUCTION_SERVER_URL = "https://claimservice.example";
        public const int RESTFUL_TIMEOUT_SHORT = 15000;
        public const int RESTFUL_TIMEOUT_LONG = 30000;


        // CSM
        public const string CSM_DEV_SERVER_ADDRESS = "203.0.113.154";
        public const string CSM_PRODUCTION_SERVER_ADDRESS = "203.0.113.144";
        public const int WEB_CSM_SERVER_PORT = 9100;
        public const int AUTO_CSM_SERVER_PORT = 9102;
        // The environment variables CSM_SERVER_ADDRESS, CSM_WEB_PORT and CSM_AUTO_PORT may point the CSM server elsewhere (e.g. at 127.0.0.1).
        public static string CSM_SERVER_ADDRESS => Environment.GetEnvironmentVariable("CSM_SERVER_ADDRESS") ?? CSM_PRODUCTION_SERVER_ADDRESS;
        /// <summary>
        /// An unset variable falls back to the default port, e.g. 9100 for the web port. A value
        /// that is set but is not a number makes int.Parse throw FormatException on every read.
        /// </summary>
        public static int CSM_WEB_PORT => int.Parse(Environment.GetEnvironmentVariable("CSM_WEB_PORT") ?? WEB_CSM_SERVER_PORT.ToString());
        public static int CSM_AUTO_PORT => int.Parse(Environment.GetEnvironmentVariable("CSM_AUTO_PORT") ?? AUTO_CSM_SERVER_PORT.ToString());

        public const char END_CHAR = '껶';
        public const char SEPARATOR = '|';
        public const string IS_ALIVE = "ISALIVE";
        public const int ValidItemCount = 3;       // [0]: gw index/[1]: xml.Length/[2]: xml(encrypted)
        public const int BUFFER_SIZE = 4096;
        public const int RECONNECTION_INTERVAL = 10000;



        // API Server URL
        public const string DEV_PHARMACY_CODE_URL = "https://dev.claimservice.example:9443/api/bradera_code";
        /// <summary>
        /// Each endpoint comes as a development and a production pair; nothing in these constants
        /// chooses between them.
        /// </summary>
        public const string PRO_PHARMACY_CODE_URL = "https://api.claimservice.example:9443/api/bradera_code";

        public const string DEV_CUSTOMER_INFO_URL = "https://dev.claimservice.example:9443/api/customerInfo";
        public const string PRO_CUSTOMER_INFO_URL = "https://api.claimservice.example:9443/api/customerInfo";

        public const string DEV_INSURER_LIST_URL = "https://dev.claimservice.example/api/pharm_insu_list";
        public const string PRO_INSURER_LIST_URL = "https://claimservice.example/api/pharm_insu_list";

        public const string DEV_SEARCH_PATIENT_URL = "https://dev.claimservice.example/api/pharm_insu_check";
        public const string PRO_SEARCH_PATIENT_URL = "https://claimservice.example/api/pharm_insu_check";

        /// <summary>
        /// Three-character claim identifiers, all five distinct.
        /// </summary>
        public const string AUTO_CLAIM_ID = "HA2";
        public const string WEB_CLAIM_ID = "PA1";
        public const string KIOSK_CLAIM_ID = "HP1";

        public const string INQUIRY_PHARMACY_EMR_ID = "AA1";
        public const string KPIC_WEB_CLAIM_ID = "AA2";

        /// <summary>
        /// The two strings differ only by a trailing 'a', so a prefix test against MANUAL_COMP also
        /// matches AUTO_COMP.
        /// </summary>
        public const string MANUAL_COMP = "cre";
        public const string AUTO_COMP = "crea";

        public const string EVNOTEC_RESULT_DEFAULT_VALUE = "empty-value";
        public const string EVNOTEC_NOT_FOUND_VALUE = "not-found";

        /// <summary>
        /// The codes are distinct multiples of 1000.
        /// </summary>
        public const int DWDATA_AUTO_CLAIM_REQUEST = 1000;
        public const int DWDATA_AUTO_CLAIM_RESPONSE = 2000;
        public const int DWDATA_KIOSK_CLAIM = 3000;
        public const int DWDATA_INQUIRY_PHARMACY_EMR_ID = 5000;
    }
}
