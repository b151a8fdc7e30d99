/*
 * Holds one row of a batch payment: the receipt code, the cash, card, cash-receipt, discount and
 * copay amounts, and the card and cash-receipt approval details. AccSub_BatchSaveM.BatchSave reads
 * an array of these, skips rows whose code is empty, and copies each row's values into its own
 * fields before saving. The constructor leaves every string empty and every amount zero, so a new
 * instance that is never filled in is skipped by that check.
 */
namespace SylaRioSuNapWaitList.Accsub
{
    public class AccSub_BatchM
    {
        /// <summary>처방코드</summary>
        public string M_Acs_Code
        {
            get;
            set;
        }
        /// <summary>수납번호</summary>
        public string M_Acs_No
        {
            get;
            set;
        }
        /// <summary>수납현금</summary>
        public decimal M_Acs_Cash
        {
            get;
            set;
        }
        /// <summary>수납카드</summary>
        public decimal M_Acs_Card
        {
            get;
            set;
        }
        /// <summary>현금영수증</summary>
        public decimal M_Acs_Cash_Receipt
        {
            get;
            set;
        }
        /// <summary>수납DC</summary>
        public decimal M_Acs_Dc
        {
            get;
            set;
        }
        /// <summary>본인부담금</summary>
        public decimal M_Acs_CfhcDmdAmt
        {
            get;
            set;
        }
        /// <summary> 카드번호 </summary>
        public string M_Acs_CardNo
        {
            get;
            set;
        }
        /// <summary> 카드이름 </summary>
        public string M_Acs_CardName
        {
            get;
            set;
        }
        /// <summary> 카드승인번호 </summary>
        public string M_Acs_Card_AgreeNo
        {
            get;
            set;
        }
        /// <summary> 카드승인일자 </summary>
        public string M_Acs_Card_AgreeDate
        {
            get;
            set;
        }
        /// <summary>할부개월</summary>
        public string M_Acs_Card_Month
        {
            get;
            set;
        }
        /// <summary>사용IC코드</summary>
        public string M_Acs_Card_Term_Id
        {
            get;
            set;
        }
        /// <summary>입력타입</summary>
        public string M_Acs_Card_InType
        {
            get;
            set;
        }
        /// <summary>카드유효개월</summary>
        public string M_Acs_ExpMonth
        {
            get;
            set;
        }
        /// <summary>카드유효년도</summary>
        public string M_Acs_ExpYear
        {
            get;
            set;
        }
        /// <summary>현금영수증번호</summary>
        public string M_Acs_CashNo
        {
            get;
            set;
        }
        /// <summary> 현금영수증승인일자 </summary>
        public string M_Acs_Cash_AgreeDate
        {
            get;
            set;
        }
        /// <summary> 현금영수증승인번호 </summary>
        public string M_Acs_Cash_AgreeNo
        {
            get;
            set;
        }
        /// <summary> 현금영수증 구분(소득공제I,지출증빙P)</summary>
        public string M_Acs_Cash_ReceipType
        {
            get;
            set;
        }
        /// <summary>현금영수증 타입</summary>
        public string M_Acs_Cash_InType
        {
            get;
            set;
        }   

        /// <summary>
        /// 생성자
        /// </summary>
        public AccSub_BatchM()
        {
            // A fresh instance thus has an empty code, and BatchSave skips it until a code is
            // assigned.
            M_Acs_Code = string.Empty;
            M_Acs_No = string.Empty;
            M_Acs_Cash = 0;
            // BatchSave copies the card details from this row only when the card amount is
            // non-zero; a zero amount clears those details instead.
            M_Acs_Card = 0;
            M_Acs_Cash_Receipt = 0;
            M_Acs_Dc = 0;
            M_Acs_CfhcDmdAmt = 0;  
            M_Acs_CardNo = string.Empty;     
            M_Acs_CardName = string.Empty;
            M_Acs_Card_AgreeNo = string.Empty;    
            M_Acs_Card_AgreeDate = string.Empty;  
            // Card_Month and Card_Term_Id are copied into the saving model's M_Acs_Month and
            // M_Acs_Term_Id, under different names.
            M_Acs_Card_Month = string.Empty; 
            M_Acs_Card_Term_Id = string.Empty; 
            // When both the card and cash amounts are non-zero, BatchSave overwrites this card
            // input type with M_Acs_Cash_InType.
            M_Acs_Card_InType = string.Empty;       
            M_Acs_ExpMonth = string.Empty;       
            M_Acs_ExpYear = string.Empty;     
            M_Acs_CashNo = string.Empty;          
            M_Acs_Cash_AgreeDate = string.Empty;  
            M_Acs_Cash_AgreeNo = string.Empty;    
            // ReceipType is copied into M_Acs_CashReceipt_Type, and the cash-receipt details are
            // taken only when the cash amount is non-zero.
            M_Acs_Cash_ReceipType = string.Empty;  
            M_Acs_Cash_InType = string.Empty;      
        }
    }
}
