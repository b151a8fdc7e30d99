/*
 * Saves a batch of payment rows one by one and then refreshes the paid totals of the bill each row
 * belongs to. BatchSave walks M_AccSub_BatchM and copies a row's amounts into the inherited
 * fields. When M_IsPrescriptAuto is set, it also copies the row's card and cash-receipt details.
 * It then fetches a receipt number, forces insert mode and calls SaveItem. The first letter of the
 * code then chooses which bill table is recomputed from all ACCSUB rows with that code. Every
 * statement goes through the one inherited xsql command, so parameters are cleared before each
 * update.
 */
using System;
using SylaRioSuNapWaitList.XBaseModel;
using SylaRioSuNapWaitList.XDataBase;

namespace SylaRioSuNapWaitList.Accsub
{
    /// <summary>
    /// 수납상세일괄저장 모델
    /// </summary>
    public class AccSub_BatchSaveM : AccSubM
    {
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_xsql"></param>
        public AccSub_BatchSaveM(XSQL _xsql)
            : base(_xsql)
        {
            //쿼리초기화
            base.InitSQL();
        }

        /// <summary>구매자코드로 생성된지 체크</summary>
        public bool M_IsPrescriptAuto
        {
            // When false, BatchSave leaves the card and cash-receipt detail fields untouched, so
            // they keep whatever values they already held.
            get;
            set;
        }

        /// <summary>수납가상클래스</summary>
        public AccSub_BatchM[] M_AccSub_BatchM
        {
            // Null entries and entries with an empty code are skipped; a null array makes the
            // foreach throw, and the exception is rethrown.
            get;
            set;
        }

        /// <summary>
        /// 수납내용
        /// </summary>
        /// <returns></returns>
        public bool BatchSave()
        {
            XCSQL xcsql = new XCSQL();
            try
            {
                //수납리스트에서 체크된애들만 저장해줌
                foreach(AccSub_BatchM batchM in M_AccSub_BatchM)
                {
                    if (batchM == null)
                    {
                        continue;
                    }

                    if(batchM.M_Acs_Code == string.Empty)
                    {
                        continue;
                    }

                    // The inherited fields are shared by every row, so each value needed for this
                    // row must be assigned here; anything not assigned carries over from the
                    // previous row.
                    M_Acs_Code = batchM.M_Acs_Code;					//수납코드 (처방전,매출)        
                    M_Acs_Cash = batchM.M_Acs_Cash;                    //수납현금         
                    M_Acs_Cash_Receipt = batchM.M_Acs_Cash_Receipt;    //현금영수증
                    M_Acs_Card = batchM.M_Acs_Card;                    //수납카드         
                    M_Acs_Dc = batchM.M_Acs_Dc;                        //수납DC           
                    M_Acs_CfhcdmdAmt = batchM.M_Acs_CfhcDmdAmt;

                    //MaxNo를 가져옴
                    M_Acs_No = SelectAccsubMaxNo(M_Acs_Code);
     
                    /*
                     * 처방전 수납건일 경우에 포장지처방전그룹번호수정
                     */
                    if (batchM.M_Acs_Code == M_Acs_PackgNo)
                    {
                        // Pads the group number to 13 characters and appends the receipt number:
                        // with M_Acs_PackgNo "P1234" and receipt number "2", the result is
                        // "P1234", eight spaces, "-" and "2". A value of 13 or more characters
                        // gets no padding. A later row with the same code no longer equals the
                        // changed field and is left alone.
                        M_Acs_PackgNo = M_Acs_PackgNo.PadRight(13, ' ') + "-" + M_Acs_No; 
                    }


                    // Forces insert mode, so SaveItem always goes to CreateItem and writes a new
                    // row rather than updating an existing one.
                    base.sqlMode = XBasemodel.SQLMode.SAVE;

                    // 구매자코드로 생성된지 체크
                    if (M_IsPrescriptAuto)
                    {
                        // Cleared first so that, with neither card nor cash, the input type stays
                        // empty. With card only, it is the card's type. With cash as well, the
                        // cash type written below wins.
                        M_Acs_InType = string.Empty;

                        if(M_Acs_Card != 0)
                        {
                            M_Acs_CardNo = batchM.M_Acs_CardNo;						
                            M_Acs_CardName = batchM.M_Acs_CardName;						
                            M_Acs_Card_AgreeNo = batchM.M_Acs_Card_AgreeNo;				
                            M_Acs_Card_AgreeDate = batchM.M_Acs_Card_AgreeDate;				
                            M_Acs_Month = batchM.M_Acs_Card_Month;					
                            M_Acs_Term_Id = batchM.M_Acs_Card_Term_Id	;					
                            M_Acs_InType = batchM.M_Acs_Card_InType;					
                            M_Acs_ExpMonth = batchM.M_Acs_ExpMonth;					
                            M_Acs_ExpYear = batchM.M_Acs_ExpYear;
                        }
                        else
                        {
                            M_Acs_CardNo = string.Empty;						
                            M_Acs_CardName = string.Empty;						
                            M_Acs_Card_AgreeNo = string.Empty;				
                            M_Acs_Card_AgreeDate = string.Empty;				
                            M_Acs_Month = string.Empty;					
                            M_Acs_Term_Id = string.Empty;						
                            M_Acs_ExpMonth = string.Empty;					
                            M_Acs_ExpYear = string.Empty;
                        }

                        if(M_Acs_Cash != 0)
                        {
                            M_Acs_CashNo = batchM.M_Acs_CashNo;
                            // This repeats the copy made at the top of the loop; in the zero-cash
                            // branch below, the cash-receipt amount is reset to 0 instead.
                            M_Acs_Cash_Receipt = batchM.M_Acs_Cash_Receipt;
                            M_Acs_Cash_AgreeDate = batchM.M_Acs_Cash_AgreeDate;
                            M_Acs_Cash_AgreeNo = batchM.M_Acs_Cash_AgreeNo;
                            M_Acs_CashReceipt_Type  = batchM.M_Acs_Cash_ReceipType;
                            M_Acs_InType = batchM.M_Acs_Cash_InType;
                        }
                        else
                        {
                            M_Acs_CashNo = string.Empty;
                            M_Acs_Cash_Receipt = 0;
                            M_Acs_Cash_AgreeDate = string.Empty;
                            M_Acs_Cash_AgreeNo = string.Empty;
                            M_Acs_CashReceipt_Type = string.Empty;  
                        }
                    }

                    //저장
                    base.SaveItem();

                    // Only the first character picks the table: "D" recomputes P32_DIABETES_BILL,
                    // "S" recomputes SALES, and any other letter recomputes PRSBILL, each keyed by
                    // the full code.
                    switch (M_Acs_Code.Substring(0, 1))
                    {
                            //매출건
                        case "D":
                            UpdateReceive(M_Acs_Code);
                            break;
                            //성분일수 처방건
                            //추정조제일 경우 eph 수납
                        case "S":
                            UpdateSaleReceive(M_Acs_Code);
                            break;

                        default :
                            DefaultUpdateReceive(M_Acs_Code);
                            break;
                    }
                }

                // BatchSave neither begins nor commits a transaction; if the caller began one on
                // the shared xsql, every statement here runs inside it.
                return true;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                xcsql = null;
            }
        }

        #region 수납금 업로드
        /// <summary>
        /// 수납금 업로드
        /// </summary>
        /// <param name="_acsCode">수납코드</param>
        /// <returns></returns>
        private bool DefaultUpdateReceive(string _acsCode)
        {
            XCSQL xcsql = new XCSQL();

            try
            {
                xcsql.Init();

                xcsql.Add(" UPDATE A ");
                // Recomputes rather than adds: the paid amount is the sum of cash plus card over
                // all ACCSUB rows with this code. Two rows of 1000+2000 and 500+0 give 3500
                // however often this runs, and ISNULL turns a code with no rows into 0.
                xcsql.Add("    SET A.PB_RECEIVE = ISNULL((SELECT SUM(B.ACS_CASH + B.ACS_CARD) ");
                xcsql.Add("       \t\t\t\t\t\t   FROM EP_PHARM.DBO.ACCSUB AS B ");
                xcsql.Add("    \t\t\t\t              WHERE B.ACS_CODE = A.PB_CODE),0), ");
                xcsql.Add("        A.PB_DC = ISNULL((SELECT SUM(B.ACS_DC) ");
                xcsql.Add("           \t              FROM EP_PHARM.DBO.ACCSUB AS B ");
                xcsql.Add("    \t\t\t\t         WHERE B.ACS_CODE = A.PB_CODE),0), ");
                // Only PRSBILL also receives the copay total; the other two bill updates set just
                // the paid and discount amounts.
                xcsql.Add("        A.PB_CFHCDMDAMT = ISNULL((SELECT SUM(B.ACS_CFHCDMDAMT) ");
                xcsql.Add("           \t                      FROM EP_PHARM.DBO.ACCSUB AS B ");
                xcsql.Add("    \t\t\t\t                 WHERE B.ACS_CODE = A.PB_CODE),0) ");
                xcsql.Add("   FROM EP_PHARM.DBO.PRSBILL AS A ");
                xcsql.Add("  WHERE A.PB_CODE   = @PSCODE ");



                // The command is shared with SaveItem, so its insert parameters are cleared before
                // the single @PSCODE parameter is added.
                base.xsql.ClearParam();
                base.xsql.AddParam("@PSCODE", _acsCode);
                base.xsql.Execute(xcsql.GetSql);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                xcsql = null;
            }
        }

        /// <summary>
        /// 수납금 업로드
        /// </summary>
        /// <param name="_acsCode">수납코드</param>
        /// <returns></returns>
        private bool UpdateReceive(string _acsCode)
        {
            XCSQL xcsql = new XCSQL();

            try
            {
                xcsql.Init();

                xcsql.Add(" UPDATE A ");
                // Same recomputation as for PRSBILL, writing the paid and discount sums into the
                // P32_DIABETES_BILL row whose P32_CODE equals the code.
                xcsql.Add("    SET A.P32_RECEIVE_AMT = ISNULL((SELECT SUM(B.ACS_CASH + B.ACS_CARD) ");
                xcsql.Add("       \t\t\t\t\t\t        FROM EP_PHARM.DBO.ACCSUB AS B ");
                xcsql.Add("    \t\t\t\t                   WHERE B.ACS_CODE = A.P32_CODE),0), ");
                xcsql.Add("        A.P32_DC_AMT = ISNULL((SELECT SUM(B.ACS_DC) ");
                xcsql.Add("           \t                   FROM EP_PHARM.DBO.ACCSUB AS B ");
                xcsql.Add("    \t\t\t\t              WHERE B.ACS_CODE = A.P32_CODE),0) ");
                xcsql.Add("   FROM EP_PHARM.DBO.P32_DIABETES_BILL AS A ");
                xcsql.Add("  WHERE A.P32_CODE   = @P32_CODE ");



                base.xsql.ClearParam();
                base.xsql.AddParam("@P32_CODE", _acsCode);
                base.xsql.Execute(xcsql.GetSql);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                xcsql = null;
            }
        }

        /// <summary>
        /// 수납금 업로드
        /// </summary>
        /// <param name="_acsCode">수납코드</param>
        /// <returns></returns>
        private void UpdateSaleReceive(string _acsCode)
        {
            XCSQL xcsql = new XCSQL();

            try
            {
                try
                {
                    xcsql.Init();

                    xcsql.Add(" UPDATE A ");
                    // Writes the ACCSUB totals for the code into SALES: cash plus card into
                    // SA_RECEIVE and the discount sum into SA_DCPRICE, both 0 when no rows exist.
                    xcsql.Add("    SET A.SA_RECEIVE = ISNULL((SELECT SUM(B.ACS_CASH + B.ACS_CARD) ");
                    xcsql.Add("           \t\t\t           FROM EP_PHARM.DBO.ACCSUB AS B ");
                    xcsql.Add("                                WHERE B.ACS_CODE = A.SA_CODE),0),");
                    xcsql.Add("        A.SA_DCPRICE = ISNULL((SELECT SUM(B.ACS_DC) ");
                    xcsql.Add("           \t\t\t           FROM EP_PHARM.DBO.ACCSUB AS B ");
                    xcsql.Add("                                WHERE B.ACS_CODE = A.SA_CODE),0)");
                    xcsql.Add("   FROM EP_PHARM.DBO.SALES AS A "); 
                    xcsql.Add("  WHERE A.SA_CODE   = @SACODE ");

                    base.xsql.ClearParam();
                    base.xsql.AddParam("@SACODE", _acsCode);
                    base.xsql.Execute(xcsql.GetSql);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            finally
            {
                xcsql = null;
            }
        }
        #endregion
    }
}
