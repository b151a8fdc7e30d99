/*
 * Holds the bank names as string constants, a list of them, and the value that stands for no bank
 * chosen. Patient.BankName falls back to UNSET_VALUE whenever it is set to null or empty.
 */
namespace PharmacyTerm
{
    public static class BANK_NAME
    {
        /// <summary>
        /// This value is kept out of BANK_NAME_LIST, which holds only the 21 bank constants.
        /// </summary>
        public const string UNSET_VALUE = "자동이체계좌요청";

        public const string IBK = "기업";
        public const string KB = "국민";
        public const string HANA = "하나";
        public const string SUHYUP = "수협";
        public const string NH = "농협";
        public const string WOORI = "우리";
        public const string SHINHAN = "신한";
        public const string SC = "SC제일";
        public const string CITI = "씨티";
        public const string DGB = "대구";
        public const string BNK = "부산";
        public const string KWANGJU = "광주";
        public const string JEJU = "제주";
        public const string JEONBUK = "전북";
        public const string KYONGNAM = "경남";
        public const string COMMUNITY = "새마을";

        public const string SHINHYUP = "신협";
        public const string HSBC = "HSBC";
        public const string POST = "우체국";
        public const string KBANK = "케이";
        public const string KAKAO = "카카오";

        
        /// <summary>
        /// Lists all 21 bank constants in declaration order, leaving out UNSET_VALUE. A new bank
        /// constant must also be added here to appear in the list.
        /// </summary>
        public static readonly string[] BANK_NAME_LIST = new string[] {
            BANK_NAME.IBK,
            BANK_NAME.KB,
            BANK_NAME.HANA,
            BANK_NAME.SUHYUP,
            BANK_NAME.NH,
            BANK_NAME.WOORI,
            BANK_NAME.SHINHAN,
            BANK_NAME.SC,
            BANK_NAME.CITI,
            BANK_NAME.DGB,
            BANK_NAME.BNK,
            BANK_NAME.KWANGJU,
            BANK_NAME.JEJU,
            BANK_NAME.JEONBUK,
            BANK_NAME.KYONGNAM,
            BANK_NAME.COMMUNITY,
            BANK_NAME.SHINHYUP,
            BANK_NAME.HSBC,
            BANK_NAME.POST,
            BANK_NAME.KBANK,
            BANK_NAME.KAKAO,
        };
    }
}
