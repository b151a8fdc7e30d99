/*
 * Maps one row of the EP_PHARM.DBO.ACCSUB table, keyed by ACS_CODE plus ACS_NO, onto private
 * fields with public properties, and prepares the SQL text and parameters that the XBasemodel base
 * class works with. The constructors build the insert, update, delete and select statements once
 * and store them in inherited fields. The Set*Param overrides then copy the current field values
 * into the shared xsql parameter list. Every Set*Param and select method here clears that list
 * before adding to it, so parameters have to be bound right before their statement runs.
 * SelectAccsubMaxNo works out the next ACS_NO for a code, a value that fits M_Acs_No for a new
 * row.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using SylaRioSuNapWaitList.XDataBase;
using SylaRioSuNapWaitList.XBaseModel;

namespace SylaRioSuNapWaitList.Accsub
{
    /// <summary>
    /// Holds one record's values. The first 38 fields map one-to-one onto the table's columns and
    /// onto the @-parameters of the statements. The fields declared after them take part in no
    /// statement in this class.
    /// </summary>
    public class AccSubM : XBasemodel
    {
        #region Variales

        /// <summary>
        /// First key part. Together with m_acs_No it is the only filter in the WHERE clause of the
        /// update, delete and select statements, so those statements act on every row that shares
        /// the pair.
        /// </summary>
        private string m_acs_Code = string.Empty;
        /// <summary>
        /// Second key part, kept as a string even though SelectAccsubMaxNo produces it by integer
        /// arithmetic; for example "41" in the table leads to "42".
        /// </summary>
        private string m_acs_No = string.Empty;
        private string m_acs_InDate = string.Empty;
        private string m_acs_InTime = string.Empty;
        /// <summary>
        /// The five amounts are decimal and start at 0, so an amount that was never set is bound as
        /// 0 rather than empty. All other column fields except m_acs_IsCancel are strings that
        /// start as string.Empty.
        /// </summary>
        private decimal m_acs_Cash = 0;
        private decimal m_acs_Card = 0;
        private decimal m_acs_Cash_Receipt = 0;
        private decimal m_acs_Dc = 0;
        private decimal m_acs_CfhcdmdAmt = 0;
        private string m_acs_CashReceipt_Type = string.Empty;
        private string m_acs_CashNo = string.Empty;
        private string m_acs_Cash_AgreeNo = string.Empty;
        private string m_acs_Cash_AgreeDate = string.Empty;
        private string m_acs_CardNo = string.Empty;
        private string m_acs_CardCorp = string.Empty;
        private string m_acs_CardName = string.Empty;
        private string m_acs_InType = string.Empty;
        private string m_acs_Term_Id = string.Empty;
        private string m_acs_Card_AgreeNo = string.Empty;
        private string m_acs_Card_AgreeDate = string.Empty;
        private string m_acs_Month = string.Empty;
        private string m_acs_ExpYear = string.Empty;
        private string m_acs_ExpMonth = string.Empty;
        private string m_acs_SendData = string.Empty;
        private string m_acs_RecvData = string.Empty;
        private string m_acs_SignFlag = string.Empty;
        private string m_acs_ReceiptPrint = string.Empty;
        private string m_acs_ProcUser = string.Empty;
        private string m_acs_ProcTime = string.Empty;
        private string m_acs_ProcIp = string.Empty;
        private string m_acs_Cancel_User = string.Empty;
        private string m_acs_Cancel_DateTime = string.Empty;
        private string m_acs_Cencel_Ip = string.Empty;
        private string m_acs_Close_Flag = string.Empty;
        private string m_acs_Close_Date = string.Empty;
        private string m_acs_PackgNo = string.Empty;
        private string m_acs_CustId = string.Empty;
        private bool m_acs_IsCancel = false;

        /// <summary>
        /// No statement in this class uses this field or any field below it. Among them, InitValue
        /// resets only the five m_acs_Total_* fields.
        /// </summary>
        private string m_acs_accpectGubun = string.Empty;

        /// <summary>
        /// These totals are exposed only through get-only properties, so no code outside the class
        /// can assign them. InitValue sets them back to string.Empty.
        /// </summary>
        private string m_acs_Total_Cash = string.Empty;
        private string m_acs_Total_Card = string.Empty;
        private string m_acs_Total_Dc = string.Empty;
        private string m_acs_Total_CfhcdmdAmt = string.Empty;
        private string m_acs_Total_Sum = string.Empty;

        /// <summary>
        /// These sums are also read through get-only properties, but unlike the totals above,
        /// InitValue does not clear them.
        /// </summary>
        private string m_sum_cash = string.Empty;
        private string m_sum_card = string.Empty;
        private string m_sum_cfhcdmdamt = string.Empty;
        private string m_sum_dc = string.Empty;

        private string m_acs_sumReceive = string.Empty;

        /// <summary>
        /// Starts as null. The m_acs_SubList property hands out and accepts this same DataTable
        /// reference without copying it.
        /// </summary>
        private DataTable m_dt_Acs_AccsubList = null;

        #endregion

        #region Constructors

        /// <summary>
        /// InitSQL runs after the base constructor, so every instance has its query text in place
        /// before any select or Set*Param call.
        /// </summary>
        public AccSubM() : base()
        {
            InitSQL();
        }

        /// <summary>
        /// Works like the parameterless constructor, except that it passes the given XSQL on to the
        /// base constructor.
        /// </summary>
        public AccSubM(XSQL _xsql)
            : base(_xsql)
        {
            InitSQL();
        }

        #endregion
        #region XBasemodel Abstract Methods

        protected override void InitSQL()
        {
            XCSQL sb = new XCSQL();

            // One builder serves all four statements. Init comes before each statement, and GetSql
            // is then read into the matching field.
            sb.Init();
            // The column list and the VALUES list pair up by position: 38 columns, then 38
            // parameters in the same order, with ACS_PACKGNO, ACS_CUSTID, ACS_CASHNO and
            // ACS_ISCANCEL last. A new column has to go into both lists at the same position, into
            // SetCreateParam and SetUpdateParam, and into the update and select text.
            sb.Add(" INSERT INTO EP_PHARM.DBO.ACCSUB ( ");
            sb.Add("		ACS_CODE,			ACS_NO,			ACS_INDATE,			ACS_INTIME,			ACS_CASH,	");
            sb.Add("		ACS_CARD,			ACS_CASH_RECEIPT,			ACS_DC,			ACS_CFHCDMDAMT,			ACS_CASHRECEIPT_TYPE,	");
            sb.Add("		ACS_CASH_AGREENO,			ACS_CASH_AGREEDATE,			ACS_CARDNO,			ACS_CARDCORP,			ACS_CARDNAME,	");
            sb.Add("		ACS_INTYPE,			ACS_TERM_ID,			ACS_CARD_AGREENO,			ACS_CARD_AGREEDATE,			ACS_MONTH,	");
            sb.Add("		ACS_EXPYEAR,			ACS_EXPMONTH,			ACS_SENDDATA,			ACS_RECVDATA,			ACS_SIGNFLAG,	");
            sb.Add("		ACS_RECEIPTPRINT,			ACS_PROCUSER,			ACS_PROCTIME,			ACS_PROCIP,			ACS_CANCEL_USER,	");
            sb.Add("		ACS_CANCEL_DATETIME,			ACS_CENCEL_IP,			ACS_CLOSE_FLAG,			ACS_CLOSE_DATE,     ACS_PACKGNO,	");
            sb.Add("      ACS_CUSTID,         ACS_CASHNO,         ACS_ISCANCEL  ");
            sb.Add(" ) VALUES (");
            sb.Add("		@ACS_CODE,			@ACS_NO,			@ACS_INDATE,			@ACS_INTIME,			@ACS_CASH,	");
            sb.Add("		@ACS_CARD,			@ACS_CASH_RECEIPT,			@ACS_DC,			@ACS_CFHCDMDAMT,			@ACS_CASHRECEIPT_TYPE,	");
            sb.Add("		@ACS_CASH_AGREENO,			@ACS_CASH_AGREEDATE,			@ACS_CARDNO,			@ACS_CARDCORP,			@ACS_CARDNAME,	");
            sb.Add("		@ACS_INTYPE,			@ACS_TERM_ID,			@ACS_CARD_AGREENO,			@ACS_CARD_AGREEDATE,			@ACS_MONTH,	");
            sb.Add("		@ACS_EXPYEAR,			@ACS_EXPMONTH,			@ACS_SENDDATA,			@ACS_RECVDATA,			@ACS_SIGNFLAG,	");
            sb.Add("		@ACS_RECEIPTPRINT,			@ACS_PROCUSER,			@ACS_PROCTIME,			@ACS_PROCIP,			@ACS_CANCEL_USER,	");
            sb.Add("		@ACS_CANCEL_DATETIME,			@ACS_CENCEL_IP,			@ACS_CLOSE_FLAG,			@ACS_CLOSE_DATE,    @ACS_PACKGNO, ");
            sb.Add("      @ACS_CUSTID,        @ACS_CASHNO,        @ACS_ISCANCEL  ");
            sb.Add(")");

            // These query fields hold plain SQL with named placeholders. Values reach the database
            // through xsql parameters rather than by joining them into the text.
            insertQuery = sb.GetSql;

            sb.Init();
            // The key columns also appear in the SET list, bound to the same @ACS_CODE and @ACS_NO
            // as the WHERE clause. An update therefore writes the key back unchanged and cannot
            // move a row to a new key; that takes a delete followed by an insert.
            sb.Add(" UPDATE EP_PHARM.DBO.ACCSUB ");
            sb.Add("    SET ");
            sb.Add("		ACS_CODE	= @ACS_CODE,			ACS_NO	= @ACS_NO,	");
            sb.Add("		ACS_INDATE	= @ACS_INDATE,			ACS_INTIME	= @ACS_INTIME,	");
            sb.Add("		ACS_CASH	= @ACS_CASH,			ACS_CARD	= @ACS_CARD,	");
            sb.Add("		ACS_CASH_RECEIPT	= @ACS_CASH_RECEIPT,			ACS_DC	= @ACS_DC,	");
            sb.Add("		ACS_CFHCDMDAMT	= @ACS_CFHCDMDAMT,			ACS_CASHRECEIPT_TYPE	= @ACS_CASHRECEIPT_TYPE,	");
            sb.Add("		ACS_CASH_AGREENO	= @ACS_CASH_AGREENO,			ACS_CASH_AGREEDATE	= @ACS_CASH_AGREEDATE,	");
            sb.Add("		ACS_CARDNO	= @ACS_CARDNO,			ACS_CARDCORP	= @ACS_CARDCORP,	");
            sb.Add("		ACS_CARDNAME	= @ACS_CARDNAME,			ACS_INTYPE	= @ACS_INTYPE,	");
            sb.Add("		ACS_TERM_ID	= @ACS_TERM_ID,			ACS_CARD_AGREENO	= @ACS_CARD_AGREENO,	");
            sb.Add("		ACS_CARD_AGREEDATE	= @ACS_CARD_AGREEDATE,			ACS_MONTH	= @ACS_MONTH,	");
            sb.Add("		ACS_EXPYEAR	= @ACS_EXPYEAR,			ACS_EXPMONTH	= @ACS_EXPMONTH,	");
            sb.Add("		ACS_SENDDATA	= @ACS_SENDDATA,			ACS_RECVDATA	= @ACS_RECVDATA,	");
            sb.Add("		ACS_SIGNFLAG	= @ACS_SIGNFLAG,			ACS_RECEIPTPRINT	= @ACS_RECEIPTPRINT,	");
            sb.Add("		ACS_PROCUSER	= @ACS_PROCUSER,			ACS_PROCTIME	= @ACS_PROCTIME,	");
            sb.Add("		ACS_PROCIP	= @ACS_PROCIP,			ACS_CANCEL_USER	= @ACS_CANCEL_USER,	");
            sb.Add("		ACS_CANCEL_DATETIME	= @ACS_CANCEL_DATETIME,			ACS_CENCEL_IP	= @ACS_CENCEL_IP,	");
            sb.Add("		ACS_CLOSE_FLAG	= @ACS_CLOSE_FLAG,			ACS_CLOSE_DATE	= @ACS_CLOSE_DATE,	");
            sb.Add("      ACS_PACKGNO     = @ACS_PACKGNO,             ACS_CUSTID      = @ACS_CUSTID, ");
            sb.Add("      ACS_CASHNO      = @ACS_CASHNO,          ACS_ISCANCEL    = @ACS_ISCANCEL  ");
            // Both conditions are needed; with only the code, every row sharing that code would be
            // overwritten with this record's values.
            sb.Add("  WHERE ACS_CODE	 = @ACS_CODE");
            sb.Add("    AND ACS_NO	 = @ACS_NO");

            updateQuery = sb.GetSql;

            sb.Init();
            // Needs only the two key parameters, which is all that SetDeleteParam binds.
            sb.Add(" DELETE FROM EP_PHARM.DBO.ACCSUB ");
            sb.Add("  WHERE ACS_CODE	 = @ACS_CODE");
            sb.Add("    AND ACS_NO	 = @ACS_NO");

            deleteQuery = sb.GetSql;

            sb.Init();
            // Lists the same 38 columns as the insert and filters by the same key pair as the
            // update and delete.
            sb.Add(" SELECT ");
            sb.Add("		ACS_CODE,			ACS_NO,			ACS_INDATE,			ACS_INTIME,			ACS_CASH,	");
            sb.Add("		ACS_CARD,			ACS_CASH_RECEIPT,			ACS_DC,			ACS_CFHCDMDAMT,			ACS_CASHRECEIPT_TYPE,	");
            sb.Add("		ACS_CASH_AGREENO,			ACS_CASH_AGREEDATE,			ACS_CARDNO,			ACS_CARDCORP,			ACS_CARDNAME,	");
            sb.Add("		ACS_INTYPE,			ACS_TERM_ID,			ACS_CARD_AGREENO,			ACS_CARD_AGREEDATE,			ACS_MONTH,	");
            sb.Add("		ACS_EXPYEAR,			ACS_EXPMONTH,			ACS_SENDDATA,			ACS_RECVDATA,			ACS_SIGNFLAG,	");
            sb.Add("		ACS_RECEIPTPRINT,			ACS_PROCUSER,			ACS_PROCTIME,			ACS_PROCIP,			ACS_CANCEL_USER,	");
            sb.Add("		ACS_CANCEL_DATETIME,			ACS_CENCEL_IP,			ACS_CLOSE_FLAG,			ACS_CLOSE_DATE, ACS_PACKGNO,	");
            sb.Add("      ACS_CUSTID,         ACS_CASHNO,     ACS_ISCANCEL  ");
            sb.Add("   FROM EP_PHARM.DBO.ACCSUB");
            sb.Add("  WHERE ACS_CODE	 = @ACS_CODE");
            sb.Add("    AND ACS_NO	 = @ACS_NO");

            selectQuery = sb.GetSql;

            sb = null;
        }
        #endregion

        #region Encapsulation ( Property )

        /// <summary>
        /// 수납 등록 리스트를 들고 있는다.
        /// </summary>
        public DataTable m_acs_SubList
        {
            // Returns and stores the reference itself, so changes a caller makes to the table show
            // up here as well.
            get { return m_dt_Acs_AccsubList; }
            set { m_dt_Acs_AccsubList = value; }
        }
        /// <summary>
        /// 수납구분
        /// </summary>
        public string M_AccpectGubun
        {
            get { return m_acs_accpectGubun; }
            set { m_acs_accpectGubun = value; }
        }

        /// <summary>
        /// ACS_CODE 
        /// </summary>
        public string M_Acs_Code
        {
            // Setting the key does not load anything. Call SelectAccSubMItem to read a row, or set
            // both key parts before SetUpdateParam or SetDeleteParam.
            get { return m_acs_Code; }
            set { m_acs_Code = value; }
        }


        /// <summary>
        /// ACS_NO 
        /// </summary>
        public string M_Acs_No
        {
            get { return m_acs_No; }
            set { m_acs_No = value; }
        }

        /// <summary>
        /// ACS_INDATE 
        /// </summary>
        public string M_Acs_InDate
        {
            get { return m_acs_InDate; }
            set { m_acs_InDate = value; }
        }

        /// <summary>
        /// ACS_INTIME 
        /// </summary>
        public string M_Acs_InTime
        {
            get { return m_acs_InTime; }
            set { m_acs_InTime = value; }
        }

        /// <summary>
        /// ACS_CASH 
        /// </summary>
        public decimal M_Acs_Cash
        {
            // The amount is stored exactly as given. Nothing here rounds it or checks its sign, so
            // negative or fractional values reach the insert and update unchanged.
            get { return m_acs_Cash; }
            set { m_acs_Cash = value; }
        }

        /// <summary>
        /// ACS_CARD 
        /// </summary>
        public decimal M_Acs_Card
        {
            get { return m_acs_Card; }
            set { m_acs_Card = value; }
        }

        /// <summary>
        /// ACS_CASH_RECEIPT 
        /// </summary>
        public decimal M_Acs_Cash_Receipt
        {
            get { return m_acs_Cash_Receipt; }
            set { m_acs_Cash_Receipt = value; }
        }

        /// <summary>
        /// ACS_DC 
        /// </summary>
        public decimal M_Acs_Dc
        {
            get { return m_acs_Dc; }
            set { m_acs_Dc = value; }
        }

        /// <summary>
        /// ACS_CFHCDMDAMT 
        /// </summary>
        public decimal M_Acs_CfhcdmdAmt
        {
            get { return m_acs_CfhcdmdAmt; }
            set { m_acs_CfhcdmdAmt = value; }
        }

        /// <summary>
        /// ACS_CASHRECEIPT_TYPE 
        /// </summary>
        public string M_Acs_CashReceipt_Type
        {
            get { return m_acs_CashReceipt_Type; }
            set { m_acs_CashReceipt_Type = value; }
        }

        /// <summary>
        /// ACS_CASHNO 
        /// </summary>
        public string M_Acs_CashNo
        {
            get { return m_acs_CashNo; }
            set { m_acs_CashNo = value; }
        }


        /// <summary>
        /// ACS_CASH_AGREENO 
        /// </summary>
        public string M_Acs_Cash_AgreeNo
        {
            get { return m_acs_Cash_AgreeNo; }
            set { m_acs_Cash_AgreeNo = value; }
        }

        /// <summary>
        /// ACS_CASH_AGREEDATE 
        /// </summary>
        public string M_Acs_Cash_AgreeDate
        {
            get { return m_acs_Cash_AgreeDate; }
            set { m_acs_Cash_AgreeDate = value; }
        }

        /// <summary>
        /// ACS_CARDNO
        /// </summary>
        public string M_Acs_CardNo
        {
            get { return m_acs_CardNo; }
            set { m_acs_CardNo = value; }
        }

        /// <summary>
        /// ACS_CARDCORP
        /// </summary>
        public string M_Acs_CardCorp
        {
            get { return m_acs_CardCorp; }
            set { m_acs_CardCorp = value; }
        }

        /// <summary>
        /// ACS_CARDNAME
        /// </summary>
        public string M_Acs_CardName
        {
            get { return m_acs_CardName; }
            set { m_acs_CardName = value; }
        }

        /// <summary>
        /// ACS_INTYPE
        /// </summary>
        public string M_Acs_InType
        {
            get { return m_acs_InType; }
            set { m_acs_InType = value; }
        }

        /// <summary>
        /// ACS_TERM_ID
        /// </summary>
        public string M_Acs_Term_Id
        {
            get { return m_acs_Term_Id; }
            set { m_acs_Term_Id = value; }
        }

        /// <summary>
        /// ACS_CARD_AGREENO
        /// </summary>
        public string M_Acs_Card_AgreeNo
        {
            get { return m_acs_Card_AgreeNo; }
            set { m_acs_Card_AgreeNo = value; }
        }

        /// <summary>
        /// ACS_CARD_AGREEDATE
        /// </summary>
        public string M_Acs_Card_AgreeDate
        {
            get { return m_acs_Card_AgreeDate; }
            set { m_acs_Card_AgreeDate = value; }
        }

        /// <summary>
        /// ACS_MONTH
        /// </summary>
        public string M_Acs_Month
        {
            get { return m_acs_Month; }
            set { m_acs_Month = value; }
        }

        /// <summary>
        /// ACS_EXPYEAR
        /// </summary>
        public string M_Acs_ExpYear
        {
            get { return m_acs_ExpYear; }
            set { m_acs_ExpYear = value; }
        }

        /// <summary>
        /// ACS_EXPMONTH
        /// </summary>
        public string M_Acs_ExpMonth
        {
            get { return m_acs_ExpMonth; }
            set { m_acs_ExpMonth = value; }
        }

        /// <summary>
        /// ACS_SENDDATA
        /// </summary>
        public string M_Acs_SendData
        {
            get { return m_acs_SendData; }
            set { m_acs_SendData = value; }
        }

        /// <summary>
        /// ACS_RECVDATA
        /// </summary>
        public string M_Acs_RecvData
        {
            get { return m_acs_RecvData; }
            set { m_acs_RecvData = value; }
        }

        /// <summary>
        /// ACS_SIGNFLAG
        /// </summary>
        public string M_Acs_SignFlag
        {
            get { return m_acs_SignFlag; }
            set { m_acs_SignFlag = value; }
        }

        /// <summary>
        /// ACS_RECEIPTPRINT
        /// </summary>
        public string M_Acs_ReceiptPrint
        {
            get { return m_acs_ReceiptPrint; }
            set { m_acs_ReceiptPrint = value; }
        }


        /// <summary>
        /// ACS_PROCUSER
        /// </summary>
        public string M_Acs_ProcUser
        {
            get { return m_acs_ProcUser; }
            set { m_acs_ProcUser = value; }
        }


        /// <summary>
        /// ACS_PROCTIME
        /// </summary>
        public string M_Acs_ProcTime
        {
            get { return m_acs_ProcTime; }
            set { m_acs_ProcTime = value; }
        }


        /// <summary>
        /// ACS_PROCIP
        /// </summary>
        public string M_Acs_ProcIp
        {
            get { return m_acs_ProcIp; }
            set { m_acs_ProcIp = value; }
        }


        /// <summary>
        /// ACS_CANCEL_USER
        /// </summary>
        public string M_Acs_Cancel_User
        {
            get { return m_acs_Cancel_User; }
            set { m_acs_Cancel_User = value; }
        }


        /// <summary>
        /// ACS_CANCEL_DATETIME
        /// </summary>
        public string M_Acs_Cancel_DateTime
        {
            get { return m_acs_Cancel_DateTime; }
            set { m_acs_Cancel_DateTime = value; }
        }


        /// <summary>
        /// ACS_CENCEL_IP
        /// </summary>
        public string M_Acs_Cencel_Ip
        {
            get { return m_acs_Cencel_Ip; }
            set { m_acs_Cencel_Ip = value; }
        }


        /// <summary>
        /// ACS_CLOSE_FLAG
        /// </summary>
        public string M_Acs_Close_Flag
        {
            get { return m_acs_Close_Flag; }
            set { m_acs_Close_Flag = value; }
        }


        /// <summary>
        /// ACS_CLOSE_DATE
        /// </summary>
        public string M_Acs_Close_Date
        {
            get { return m_acs_Close_Date; }
            set { m_acs_Close_Date = value; }
        }

        public string M_Acs_PackgNo
        {
            get { return m_acs_PackgNo; }
            set { m_acs_PackgNo = value; }
        }

        /// <summary>
        /// 고객코드
        /// </summary>
        public string M_Acs_CustId
        {
            get { return m_acs_CustId; }
            set { m_acs_CustId = value; }
        }

        /// <summary>
        /// ACS_ISCANCEL
        /// </summary>
        public bool M_Acs_IsCancel
        {
            // Assigning this changes only the field. The table sees the new value through the
            // update statement once SetUpdateParam has bound it.
            get { return m_acs_IsCancel; }
            set { m_acs_IsCancel = value; }
        }

        public string M_Acs_Total_Cash
        {
            get { return m_acs_Total_Cash; }
        }

        public string M_Acs_Total_Card
        {
            get { return m_acs_Total_Card; }
        }

        public string M_Acs_Total_Dc
        {
            get { return m_acs_Total_Dc; }
        }

        public string M_Acs_Total_CfhcdmdAmt
        {
            get { return m_acs_Total_CfhcdmdAmt; }
        }

        public string M_Acs_Total_Sum
        {
            get { return m_acs_Total_Sum; }
        }

        /// <summary>
        /// 수납전 현금+카드 합계
        /// </summary>
        public string M_Acs_SumReceive
        {
            // A plain string that is not parsed and has no link to M_Acs_Cash or M_Acs_Card; it
            // returns whatever the caller stored.
            get { return m_acs_sumReceive; }
            set { m_acs_sumReceive = value; }
        }
        /// <summary>
        /// 현금 합계
        /// </summary>
        public string M_Sum_Cash
        {
            get { return m_sum_cash; }
        }
        /// <summary>
        /// 카드 합계
        /// </summary>
        public string M_Sum_Card
        {
            get { return m_sum_card; }
        }
        /// <summary>
        /// 영수증 합계
        /// </summary>
        public string M_Sum_Cfhcdmdamt
        {
            get { return m_sum_cfhcdmdamt; }
        }

        /// <summary>
        /// 할인 합계
        /// </summary>
        public string M_Sum_Dc
        {
            get { return m_sum_dc; }
        }
        #endregion

        #region Database Access Methods

        /// <summary>
        /// Loads one record by key through the inherited SelectItem and returns that call's result.
        /// InitValue runs first, so column values from a record loaded earlier on this instance do
        /// not carry over. The fields outside InitValue's list keep their values.
        /// </summary>
        public bool SelectAccSubMItem(string _acs_Code, string _acs_No)
        {
            try
            {
                InitValue();
                // Clearing comes before the key is bound, so parameters left over from an earlier
                // call are not sent with this select.
                xsql.ClearParam();
                xsql.AddParam("@ACS_CODE", _acs_Code);
                xsql.AddParam("@ACS_NO", _acs_No);

                return base.SelectItem();
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }

        /// <summary>
        /// Binds the same key as SelectAccSubMItem but calls SelectItemForValidate and returns
        /// nothing. It does not call InitValue, so the fields hold their current values when that
        /// call starts.
        /// </summary>
        public void SelectForValidateAccSubM(string _acs_Code, string _acs_No)
        {
            try
            {
                xsql.ClearParam();
                xsql.AddParam("@ACS_CODE", _acs_Code);
                xsql.AddParam("@ACS_NO", _acs_No);
                this.SelectItemForValidate();
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }

        /// <summary>
        /// Copies every column field into parameters named after the insertQuery placeholders,
        /// reading the fields at call time, so the properties must be set first. The list is
        /// rebuilt from empty, so a call that clears xsql's parameters, such as SelectAccsubMaxNo,
        /// must not run between this method and the insert.
        /// </summary>
        public override void SetCreateParam()
        {
            try
            {
                xsql.ClearParam();
                // Unless a property was set to null, string fields are bound as string.Empty,
                // because that is their starting and reset value.
                xsql.AddParam("@ACS_CODE", m_acs_Code);
                xsql.AddParam("@ACS_NO", m_acs_No);
                xsql.AddParam("@ACS_INDATE", m_acs_InDate);
                xsql.AddParam("@ACS_INTIME", m_acs_InTime);
                xsql.AddParam("@ACS_CASH", m_acs_Cash);
                xsql.AddParam("@ACS_CARD", m_acs_Card);
                xsql.AddParam("@ACS_CASH_RECEIPT", m_acs_Cash_Receipt);
                xsql.AddParam("@ACS_DC", m_acs_Dc);
                xsql.AddParam("@ACS_CFHCDMDAMT", m_acs_CfhcdmdAmt);
                xsql.AddParam("@ACS_CASHRECEIPT_TYPE", m_acs_CashReceipt_Type);
                xsql.AddParam("@ACS_CASHNO", m_acs_CashNo);
                xsql.AddParam("@ACS_CASH_AGREENO", m_acs_Cash_AgreeNo);
                xsql.AddParam("@ACS_CASH_AGREEDATE", m_acs_Cash_AgreeDate);
                xsql.AddParam("@ACS_CARDNO", m_acs_CardNo);
                xsql.AddParam("@ACS_CARDCORP", m_acs_CardCorp);
                xsql.AddParam("@ACS_CARDNAME", m_acs_CardName);
                xsql.AddParam("@ACS_INTYPE", m_acs_InType);
                xsql.AddParam("@ACS_TERM_ID", m_acs_Term_Id);
                xsql.AddParam("@ACS_CARD_AGREENO", m_acs_Card_AgreeNo);
                xsql.AddParam("@ACS_CARD_AGREEDATE", m_acs_Card_AgreeDate);
                xsql.AddParam("@ACS_MONTH", m_acs_Month);
                xsql.AddParam("@ACS_EXPYEAR", m_acs_ExpYear);
                xsql.AddParam("@ACS_EXPMONTH", m_acs_ExpMonth);
                xsql.AddParam("@ACS_SENDDATA", m_acs_SendData);
                xsql.AddParam("@ACS_RECVDATA", m_acs_RecvData);
                xsql.AddParam("@ACS_SIGNFLAG", m_acs_SignFlag);
                xsql.AddParam("@ACS_RECEIPTPRINT", m_acs_ReceiptPrint);
                xsql.AddParam("@ACS_PROCUSER", m_acs_ProcUser);
                xsql.AddParam("@ACS_PROCTIME", m_acs_ProcTime);
                xsql.AddParam("@ACS_PROCIP", m_acs_ProcIp);
                xsql.AddParam("@ACS_CANCEL_USER", m_acs_Cancel_User);
                xsql.AddParam("@ACS_CANCEL_DATETIME", m_acs_Cancel_DateTime);
                xsql.AddParam("@ACS_CENCEL_IP", m_acs_Cencel_Ip);
                xsql.AddParam("@ACS_CLOSE_FLAG", m_acs_Close_Flag);
                xsql.AddParam("@ACS_CLOSE_DATE", m_acs_Close_Date);
                xsql.AddParam("@ACS_PACKGNO", m_acs_PackgNo);
                xsql.AddParam("@ACS_CUSTID", m_acs_CustId);
                xsql.AddParam("@ACS_ISCANCEL", m_acs_IsCancel);
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }


        public override void SetUpdateParam()
        {
            try
            {
                xsql.ClearParam();
                xsql.AddParam("@ACS_CODE", m_acs_Code);
                xsql.AddParam("@ACS_NO", m_acs_No);
                xsql.AddParam("@ACS_INDATE", m_acs_InDate);
                xsql.AddParam("@ACS_INTIME", m_acs_InTime);
                xsql.AddParam("@ACS_CASH", m_acs_Cash);
                xsql.AddParam("@ACS_CARD", m_acs_Card);
                xsql.AddParam("@ACS_CASH_RECEIPT", m_acs_Cash_Receipt);
                xsql.AddParam("@ACS_DC", m_acs_Dc);
                xsql.AddParam("@ACS_CFHCDMDAMT", m_acs_CfhcdmdAmt);
                xsql.AddParam("@ACS_CASHRECEIPT_TYPE", m_acs_CashReceipt_Type);
                xsql.AddParam("@ACS_CASHNO", m_acs_CashNo);
                xsql.AddParam("@ACS_CASH_AGREENO", m_acs_Cash_AgreeNo);
                xsql.AddParam("@ACS_CASH_AGREEDATE", m_acs_Cash_AgreeDate);
                xsql.AddParam("@ACS_CARDNO", m_acs_CardNo);
                xsql.AddParam("@ACS_CARDCORP", m_acs_CardCorp);
                xsql.AddParam("@ACS_CARDNAME", m_acs_CardName);
                xsql.AddParam("@ACS_INTYPE", m_acs_InType);
                xsql.AddParam("@ACS_TERM_ID", m_acs_Term_Id);
                xsql.AddParam("@ACS_CARD_AGREENO", m_acs_Card_AgreeNo);
                xsql.AddParam("@ACS_CARD_AGREEDATE", m_acs_Card_AgreeDate);
                xsql.AddParam("@ACS_MONTH", m_acs_Month);
                xsql.AddParam("@ACS_EXPYEAR", m_acs_ExpYear);
                xsql.AddParam("@ACS_EXPMONTH", m_acs_ExpMonth);
                xsql.AddParam("@ACS_SENDDATA", m_acs_SendData);
                xsql.AddParam("@ACS_RECVDATA", m_acs_RecvData);
                xsql.AddParam("@ACS_SIGNFLAG", m_acs_SignFlag);
                xsql.AddParam("@ACS_RECEIPTPRINT", m_acs_ReceiptPrint);
                xsql.AddParam("@ACS_PROCUSER", m_acs_ProcUser);
                xsql.AddParam("@ACS_PROCTIME", m_acs_ProcTime);
                xsql.AddParam("@ACS_PROCIP", m_acs_ProcIp);
                xsql.AddParam("@ACS_CANCEL_USER", m_acs_Cancel_User);
                xsql.AddParam("@ACS_CANCEL_DATETIME", m_acs_Cancel_DateTime);
                xsql.AddParam("@ACS_CENCEL_IP", m_acs_Cencel_Ip);
                xsql.AddParam("@ACS_CLOSE_FLAG", m_acs_Close_Flag);
                xsql.AddParam("@ACS_CLOSE_DATE", m_acs_Close_Date);
                xsql.AddParam("@ACS_PACKGNO", m_acs_PackgNo);
                xsql.AddParam("@ACS_CUSTID", m_acs_CustId);
                xsql.AddParam("@ACS_ISCANCEL", m_acs_IsCancel);
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }


        /// <summary>
        /// Only the key is bound, so the other fields do not need to be loaded before a delete.
        /// </summary>
        public override void SetDeleteParam()
        {
            try
            {
                xsql.ClearParam();
                xsql.AddParam("@ACS_CODE", m_acs_Code);
                xsql.AddParam("@ACS_NO", m_acs_No);
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }
        #endregion

        /// <summary>
        /// Resets the 38 column fields and the five m_acs_Total_* fields to their declaration
        /// values. M_AccpectGubun, M_Acs_SumReceive, m_acs_SubList and the m_sum_* fields are left
        /// untouched.
        /// </summary>
        protected override void InitValue()
        {
            m_acs_Code = string.Empty;
            m_acs_No = string.Empty;
            m_acs_InDate = string.Empty;
            m_acs_InTime = string.Empty;
            m_acs_Cash = 0;
            m_acs_Card = 0;
            m_acs_Cash_Receipt = 0;
            m_acs_Dc = 0;
            m_acs_CfhcdmdAmt = 0;
            m_acs_CashReceipt_Type = string.Empty;
            m_acs_CashNo = string.Empty;
            m_acs_Cash_AgreeNo = string.Empty;
            m_acs_Cash_AgreeDate = string.Empty;
            m_acs_CardNo = string.Empty;
            m_acs_CardCorp = string.Empty;
            m_acs_CardName = string.Empty;
            m_acs_InType = string.Empty;
            m_acs_Term_Id = string.Empty;
            m_acs_Card_AgreeNo = string.Empty;
            m_acs_Card_AgreeDate = string.Empty;
            m_acs_Month = string.Empty;
            m_acs_ExpYear = string.Empty;
            m_acs_ExpMonth = string.Empty;
            m_acs_SendData = string.Empty;
            m_acs_RecvData = string.Empty;
            m_acs_SignFlag = string.Empty;
            m_acs_ReceiptPrint = string.Empty;
            m_acs_ProcUser = string.Empty;
            m_acs_ProcTime = string.Empty;
            m_acs_ProcIp = string.Empty;
            m_acs_Cancel_User = string.Empty;
            m_acs_Cancel_DateTime = string.Empty;
            m_acs_Cencel_Ip = string.Empty;
            m_acs_Close_Flag = string.Empty;
            m_acs_Close_Date = string.Empty;
            m_acs_PackgNo = string.Empty;
            m_acs_CustId = string.Empty;
            m_acs_IsCancel = false;

            m_acs_Total_Cash = string.Empty;
            m_acs_Total_Card = string.Empty;
            m_acs_Total_Dc = string.Empty;
            m_acs_Total_CfhcdmdAmt = string.Empty;
            m_acs_Total_Sum = string.Empty;
        }

        /// <summary>
        /// 수납하기전 수납 테이블 현재 Number
        /// </summary>
        /// <param name="_acs_code">CODE</param>
        /// <returns>수납_num</returns>
        public string SelectAccsubMaxNo(string _acs_code)
        {
            string acsNo = string.Empty;

            DataTable dt = new DataTable();

            XCSQL sb = new XCSQL();

            try
            {
                sb.Init();
                // MAX with no GROUP BY always yields exactly one row. With no matching rows the
                // value is NULL. UPDLOCK, HOLDLOCK keeps the code's rows locked until the caller's
                // transaction ends, so a second payment for the code waits for this one's insert.
                sb.Add("SELECT MAX(ACS_NO) AS ACS_NO");
                sb.Add("  FROM EP_PHARM.DBO.ACCSUB WITH (UPDLOCK, HOLDLOCK)");
                sb.Add(" WHERE ACS_CODE = @ACS_CODE");

                // This clears every parameter already bound on the shared xsql, so call this
                // method before SetCreateParam, not after it.
                xsql.ClearParam();
                xsql.AddParam("@ACS_CODE", _acs_code);

                dt = xsql.ExecuteDataTable(sb.GetSql);

                // The loop body runs once, for the single aggregate row.
                foreach (DataRow row in dt.Rows)
                {
                    // A NULL maximum arrives as DBNull, whose ToString gives an empty string, and
                    // the check below turns that into "1".
                    acsNo = row["ACS_NO"].ToString();

                    if (acsNo == string.Empty)
                    {
                        acsNo = "1";
                    }
                    else
                    {
                        // Convert.ToInt32 throws for text that is not a whole number or lies
                        // outside the Int32 range, and that exception reaches the caller through
                        // the catch below.
                        acsNo = (Convert.ToInt32(acsNo) + 1).ToString();
                    }
                }

                // Outside a transaction the lock ends with this statement, and two callers reading
                // the same maximum before either inserts get the same number.
                return acsNo;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Disposes the table that ExecuteDataTable returned. acsNo is an independent
                // string by then, so the return value is not affected.
                dt.Dispose();
                sb = null;
            }
        }
    }
}
