using System.Web.UI.WebControls;

namespace PharmacyTerm
{
    /// <summary>
    /// Korean sex labels used in outgoing data.
    /// </summary>
    public static class SEX_CODE
    {
        public const string MALE = "남";
        public const string FEMALE = "여";
    }

    /// <summary>
    /// 보험사 코드 (서면, 온라인, 비대면 공용)
    /// </summary>
    internal static class InsurerCode
    {
        /***비대면 전용 보험(totalOil에서 서버 생성)***/
        /// <summary>메리츠화재</summary>
        public const string MERITZ_FIRE = "1.2.410.200071.1.1.1.1.2.1";
        /// <summary>KB</summary>
        public const string KB_NON_LIFE = "1.2.410.200071.1.1.1.1.2.2";
        /// <summary>삼성</summary>
        public const string SAMSUNG_FIRE = "1.2.410.200071.1.1.1.1.2.4";
        /// <summary>1.19부터 사용중지</summary>
        public const string HANHWA_NON_LIFE = "1.2.410.200071.1.1.1.1.2.6";
        /// <summary>
        /// The same code as HK_FIRE_CODE, so the two names cannot be told apart by value.
        /// </summary>
        public const string HG_NON_LIFE = "1.2.410.200071.1.1.1.1.2.9";
        public const string MG_NON_LIFE = "1.2.410.200071.1.1.1.1.2.17";
        public const string AXA_NON_LIFE = "1.2.410.200071.1.1.1.1.2.18";
        public const string ACE_NON_LIFE = "1.2.410.200071.1.1.1.1.2.19";

        /***공통 사용***/
        /// <summary>우본</summary>
        public const string POST = "1.2.410.200071.1.1.1.1.2.11";
        /// <summary>KB생명</summary>
        public const string KB_LIFE = "1.2.410.200071.1.1.1.1.2.21";
        /// <summary>DB생명</summary>
        public const string DB_LIFE = "1.2.410.200071.1.1.1.1.2.22";
        /// <summary>AIA생명</summary>
        public const string AIA_LIFE = "1.2.410.200071.1.1.1.1.2.23";

        /***서면(손해) 전용 보험사***/
        /// <summary>AIG손해</summary>
        public const string AIG_NON_LIFE = "1.2.410.200071.1.1.1.1.2.26";
        /// <summary>현대하이카</summary>
        public const string HK_FIRE_CODE = "1.2.410.200071.1.1.1.1.2.9";
        /// <summary>DB손해</summary>
        public const string DB_NON_LIFE = "1.2.410.200071.1.1.1.1.2.5";
        /// <summary>롯데손해</summary>
        public const string LOTTE_NON_LIFE = "1.2.410.200071.1.1.1.1.2.8";    // 롯데(신규)



        /***서면(생명) 전용 보험사***/
        /// <summary>라이나생명</summary>
        public const string LINA_LIFE = "1.2.410.200071.1.1.1.1.2.12";
        /// <summary>농협생명</summary>
        public const string NH_LIFE = "1.2.410.200071.1.1.1.1.2.13";
        /// <summary>교보생명</summary>
        public const string KYOBO_LIFE = "1.2.410.200071.1.1.1.1.2.14";
        /// <summary>삼성생명</summary>
        public const string SAMSUNG_LIFE = "1.2.410.200071.1.1.1.1.2.7";
        /// <summary>**하나손보(구 하나손보 신명과 구 천안 IC)</summary>
        public const string HANA_NON_LIFE = "1.2.410.200071.1.1.1.1.2.20";
        /// <summary>**한화생명</summary>
        public const string HANHWA_LIFE = "1.2.410.200071.1.1.1.1.2.15";// 한화손해 + 한화생명1(종신보험,보장성보험,저축성보험),한화생명2(변액보험)
        /// <summary>현대해상</summary>
        public const string HD_MARINE_FIRE = "1.2.410.200071.1.1.1.1.2.3";//현대해상화재보험/무배당
        /// <summary>**현대해상생명</summary>
        public const string HG_LIFE = "1.2.410.200071.1.1.1.1.2.16";//현대해상생명보험 notes 사용 안됨.
        /// <summary>신한생명</summary>
        public const string SHINHAN_LIFE = "1.2.410.200071.1.1.1.1.2.24";
        /// <summary>MG새마을금고</summary>
        public const string MG_KFCC = "1.2.410.200071.1.1.1.1.2.25";

        /***추가 18.01.25 현대해상에서 신규입력 *****/
        /// <summary>ABL생명</summary>
        public const string ABL_LIFE_CODE = "1.2.410.200071.1.1.1.1.2.28";
        /// <summary>DY생명</summary>
        public const string DY_LIFE_CODE = "1.2.410.200071.1.1.1.1.2.29";
        /// <summary>MA생명</summary>
        public const string MA_LIFE_CODE = "1.2.410.200071.1.1.1.1.2.27";

        /// <summary>
        /// Belongs to the 40-series numbering explained by the note below.
        /// </summary>
        public const string THEK_NON_LIFE = "1.2.410.200071.1.1.1.1.2.40";     //더케이손해보험

        //보험사 코드규칙 OID 알림(20191216)
        //아래 값은 전자서명을 위한 SEQ값으로, OID값을 임의로 체번하여 사용 중입니다.
        //기존 체번은 아래의 규칙을 따르지 않아, 보험사 코드의 경우에는 특정 용도에 맞춰 사용하였으며, ‘생보’는 1x , ‘손보’는 2x 로 설정하여 사용하고 있습니다.
        //전자서명 SEQ값은 보험사별로 고유한 값이여야 하고, OID의 경우 체번 임의로 체번이 가능하여, 30 및 40번대를 사용중이며, 현재 신규 체번인 경우 보험사 코드와 전자서명 SEQ 값을 동일하게 적용하여 사용하고 있습니다.
        //상기의 의미에서 61번,62번,71번에 해당하는 ‘생보’의 경우에는 해당되질 않아 사용중지를 합니다.
    }

    /// <summary>
    /// Http 요청시 Header에 사용하는 Key 값
    /// </summary>
    internal static class HTTP_HEADER_CODE
    {
        /// <summary>
        /// 필수, MAC 정보로 관리됨, 서비스 측에 문의 OID
        /// </summary>
        public const string PHARM_ID = "pharm-id";
        /// <summary>
        /// 필수
        /// </summary>
        public const string INSURER_CODE = "insurer-code";
        /// <summary>
        /// 필수
        /// </summary>
        public const string CONTENT_TYPE = "ContentType";
        /// <summary>
        /// The relay exchanges XML, so both the content type and accept headers carry this value.
        /// </summary>
        public const string CONTENT_TYPE_VALUE = "application/xml; charset=utf-8";
        /// <summary>
        /// 필수
        /// </summary>
        public const string ACCEPT = "Accept";
        public const string ACCEPT_VALUE = "application/xml; charset=utf-8";
        /// <summary>
        /// 약국명
        /// </summary>
        public const string SENDER = "sender";
        /// <summary>
        /// 약국 가상팩스 번호
        /// </summary>
        public const string VIRTUAL_FAX_NUMBER = "fax";
    }

    /// <summary>
    /// 서버 통신시에 사용할 Http Method 코드
    /// </summary>
    internal static class HTTP_METHOD_CODE
    {
        /// <summary>
        /// 청구서 전송시
        /// </summary>
        public const string POST = "POST";
        /// <summary>
        /// 청구 내역 조회시
        /// </summary>
        public const string GET = "GET";
    }

    /// <summary>
    /// Http url 자원 요청시 path 코드
    /// </summary>
    internal static class REQUEST_PATH_CODE
    {
        /// <summary>
        /// 청구서 전송시 (추가인증시 사용)
        /// </summary>
        public const string CLAIM_PATH = "/pharm/relay/claim2";

        /// <summary>
        /// 청구서 전송시 (추가인증 전 검증시 사용)
        /// </summary>
        public const string NON_FAX_CLAIM_PATH = "/pharm/relay/claimtemp";

        /// <summary>
        /// 로그인 전송
        /// </summary>
        public const string MY_PAGE_PATH = "/pharm/relay/mypagelog";

        /// <summary>
        /// 가입 여부 조회시
        /// </summary>
        public const string ISJOINED_PATH = "/pharm/relay/patient?id=";

        /// <summary>
        /// 보험사 리스트 요청시
        /// </summary>
        public const string GETINSURERLIST_PATH = "/pharm/relay/insurers?part=";

        /// <summary>
        /// 약보내역 조회시
        /// </summary>
        public const string MEDICINELOG_PATH = "/pharm/relay/dose_list";
    }

    /// <summary>
    /// Field names used as keys for patient data.
    /// </summary>
    internal static class CsvCode
    {
        public const string NAME = "name";
        public const string SEX = "sex";
        public const string AGE = "age";
        public const string BIRTH = "birth";
        public const string DCODE = "dcode";
        public const string ID = "id";
        public const string PHONENUMBER = "phoneNumber";
        public const string BANK = "bank";
        public const string ACCOUNT = "account";
        public const string RELATIONSHIP = "relationship";
        public const string DISEASE_TYPE = "diseaseType";
        public const string YEAR = "year";
        public const string MONTH = "month";
        public const string DAY = "day";
        public const string BENEFICIARY = "beneficiary";
        public const string DATE = "date";
    }

}
