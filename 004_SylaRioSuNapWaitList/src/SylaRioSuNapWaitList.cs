/*
 * Reads pending-payment prescriptions from a database and imports payment approval and
 * cancellation records into the ACCSUB table. The two GetEpharm methods check that the folder in
 * ConstM.M_Path exists and read the DATABASE settings from the XML file. They then open the
 * connection through ConstM and return GetSunapWaitList's pipe-joined rows. The two
 * AccpectAndCancelDataChk overloads take '‡'-separated records, either from files in the import
 * folder or from a string argument. The record handlers fill the shared accSub_BatchSaveM header
 * and the accSub_Batch row array, then call BatchSave inside an XSQL transaction; cancellations
 * look up the earlier uncancelled rows by approval number and store their amounts negated. Every
 * step is appended to a dated log through AddErorrLog, which writes to m_erorrlogpath, so each
 * import entry point sets that path before its first log call.
 */
using System;
using System.Data;
using System.Text;

using System.IO;
using System.Runtime.InteropServices;   //외부 호출 위해 사용
using System.Xml.Schema;
using System.Resources;

using SylaRioSuNapWaitList.Accsub;
using SylaRioSuNapWaitList.XUtil;
using SylaRioSuNapWaitList.XDataBase;


namespace SylaRioSuNapWaitList
{
    /// <summary>
    /// Exposed for COM interop with a fixed Guid and implements ICallClass. The instance keeps
    /// per-run state in its fields: the backup and log paths, the batch header and the row array.
    /// Two imports running at the same time on one instance would overwrite each other's state.
    /// </summary>
    [Guid("D7475030-6D2B-497C-AB41-51CD86A56AE4")]
    public class SylaRioSuNapWaitList : ICallClass
    {
        /// <summary>
        /// Holds the day's backup folder for processed approval files. Only the parameterless
        /// AccpectAndCancelDataChk sets it, so AccpectToAccsub depends on being called from there.
        /// </summary>
        private string m_accpectBackPath = string.Empty;
        /// <summary>
        /// Holds the day's backup folder for processed cancellation files. Like the approval path,
        /// it is set only by the folder-scanning import and read by CancelToAccsub.
        /// </summary>
        private string m_cancelBackPath = string.Empty;
        /// <summary>
        /// Names the log file that AddErorrLog opens in append mode. It stays empty until one of
        /// the AccpectAndCancelDataChk overloads assigns it, so logging before that point has no
        /// file to open.
        /// </summary>
        private string m_erorrlogpath = string.Empty;

        /// <summary>
        /// Holds the header fields shared by every row of the record being imported. Both import
        /// entry points recreate it over the run's XSQL, and it is cleared with ValueClear before
        /// each record so that values from the previous record do not carry over.
        /// </summary>
        private AccSub_BatchSaveM accSub_BatchSaveM = null;
        /// <summary>
        /// Holds the rows of the current record, one per code. Its length comes from the record's
        /// item count, or for a cancellation from the database count. Each handler's finally resets
        /// it to null.
        /// </summary>
        private AccSub_BatchM[] accSub_Batch = null;

        /// <summary>
        /// Holds the executing assembly's version, which AddErorrLog writes at the front of every
        /// log line.
        /// </summary>
        private System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;


        #region 성분조회 조제대기 정보 오늘
        /// <summary>
        /// 조제대기 정보 오늘
        /// </summary>
        /// <returns></returns>
        public string GetEpharmSetupChk()
        {
            // Returns an empty string when the configured folder or the DATABASE settings are
            // missing, and "없음" when the query finds no rows. A caller can therefore tell a
            // missing setup apart from an empty list.
            ConstM constM = new ConstM();
            StringBuilder sb = new StringBuilder();

            try
            {
                if (Directory.Exists(constM.M_Path).Equals(false)) {
                    return string.Empty;
                }

                DataTable dt = new DataTable();
                // Loads the DATABASE section of the XML settings file as a table. A null result
                // means there are no connection settings, and the method returns before any
                // connection is attempted.
                XXML xml = new XXML(constM.M_XmlPath);
                dt = xml.ExecuteDataTable("DATABASE");
                if (dt == null) {
                    return string.Empty;
                }
                //DB접속
                XDBConnection db = constM.SetDbConnection(dt);

                // An empty code makes GetSunapWaitList list today's prescriptions. Passing true
                // keeps only the prescriptions whose billed amount is still larger than what has
                // been paid.
                sb = GetSunapWaitList(String.Empty, true);
                db = null;
                dt.Dispose();
                // An empty builder means every row was skipped or none came back. Either way the
                // caller receives the literal "없음" instead of an empty string.
                if (sb.ToString() == string.Empty) {
                    return "없음";
                }
                return sb.ToString();
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                sb = null;
            }
        }
        #endregion

        #region 성분조회 조제대기 정보
        /// <summary>
        /// 조제대기 정보
        /// </summary>
        /// <returns></returns>
        public string GetEpharmCodeInfo(string _jojeCode, bool _isInpriceCheck)
        {
            // Runs the same setup sequence as GetEpharmSetupChk but forwards the caller's code and
            // flag. An empty _jojeCode falls back to the list for today's date.
            ConstM constM = new ConstM();
            StringBuilder sb = new StringBuilder();

            try
            {
                if (Directory.Exists(constM.M_Path).Equals(false)) {
                    return string.Empty;
                }

                DataTable dt = new DataTable();
                XXML xml = new XXML(constM.M_XmlPath);
                dt = xml.ExecuteDataTable("DATABASE");
                if (dt == null) {
                    return string.Empty;
                }
                //DB접속
                XDBConnection db = constM.SetDbConnection(dt);

                // With a non-empty code the query matches PS_CODE exactly, so at most that one
                // prescription's row comes back.
                sb = GetSunapWaitList(_jojeCode, _isInpriceCheck);
                db = null;
                dt.Dispose();
                if (sb.ToString() == string.Empty) {
                    return "없음";
                }
                return sb.ToString();
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                sb = null;
            }
        }
        #endregion

        #region GetSunapWaitList : 과거 수납대기 리스트
        /// <summary>
        /// 과거 수납대기 리스트
        /// </summary>
        /// <returns></returns>
        private StringBuilder GetSunapWaitList(string _psCode, bool _isInpriceCheck)
        {
            // Flattens the rows into one string with each field followed by '|'. A row gives
            // "code|name|birth|amount|cashno|", and two rows give ten fields with no row separator
            // between them, so a reader has to split the result and take the fields in groups of
            // five.
            StringBuilder m_sb = new StringBuilder();
            DataTable dt = null;

            try
            {
                // Both branches bind the same @DOSEDATE parameter. An empty code sends today's
                // date as yyyyMMdd, which is matched against PS_DOSDATE. Any other value is
                // matched against PS_CODE.
                if (_psCode == string.Empty) {
                    dt = FindPrsSunapWaitList(DateTime.Now.ToString("yyyyMMdd"), false, _isInpriceCheck);
                } else {
                    dt = FindPrsSunapWaitList(_psCode, true, _isInpriceCheck);
                }

                foreach (DataRow row in dt.Rows) {
                    // Rows with an empty prescription code are left out entirely, so they add no
                    // empty fields to the output.
                    if (row["PSCODE"].ToString() == string.Empty) { continue; }

                    m_sb.Append(row["PSCODE"].ToString());                  m_sb.Append("|");
                    m_sb.Append(row["CUSTNAME"].ToString());                m_sb.Append("|");
                    m_sb.Append(row["CM_BIRTH"].ToString());                m_sb.Append("|");
                    m_sb.Append(row["SUMUSER"].ToString());                 m_sb.Append("|");
                    m_sb.Append(row["CMCASHNO"].ToString());                m_sb.Append("|");
                }
                return m_sb;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Clearing the local in finally does not affect the caller, because the returned
                // reference was already taken when the return statement ran.
                m_sb = null;
            }
        }
        #endregion

        #region FindPrsSunapWaitList : 조제대기환자(수납대기)조회
        /// <summary>
        /// 조제대기환자(수납대기)조회
        /// </summary>
        /// <returns></returns>
        private DataTable FindPrsSunapWaitList(String _doseDate, bool _isPsCode, bool _isInpriceCheck)
        {
            // Builds the query text in XCSQL and runs it through a new XSQL, with @DOSEDATE bound
            // to either a date or a prescription code. It then decrypts the cash number column
            // before handing the table back.
            XSQL _xsql = new XSQL();
            XCSQL _xcsql = new XCSQL();

            DataTable dt = null;
            ConstM constM = new ConstM();

            try
            {
                _xcsql.Init();
                // TOP 30 together with the ORDER BY at the end keeps at most the 30 rows with the
                // latest dose time, and ties are broken by the higher code.
                _xcsql.Add(" SELECT TOP 30 TA.PS_CODE AS PSCODE, ");
                // SUMUSER is the outstanding amount: the billed total minus INPRICE, which is the
                // sum of the matching ACCSUB amounts computed in the inner query.
                _xcsql.Add("        (TA.PB_SUMUSER-TA.INPRICE) AS SUMUSER,");
                _xcsql.Add("\t      TC.CM_CUSTNAME AS CUSTNAME,");
                // SUBSTRING with start 3 and length 6 takes characters 3 to 8 of CM_BIRTH, so an
                // eight-digit yyyyMMdd value such as 19850317 becomes 850317.
                _xcsql.Add("        SUBSTRING(TC.CM_BIRTH, 3,6) AS CM_BIRTH, ");
                _xcsql.Add("\t      TC.CM_CASHNO AS CMCASHNO");
                _xcsql.Add("  FROM");  
                _xcsql.Add("      (");  
                _xcsql.Add("       SELECT A.PS_CODE, B.PB_SUMUSER, ");
                // The flag changes what counts as paid. When it is true, cash, card, discount and
                // the two other amount columns are all summed. When it is false, only
                // ACS_CFHCDMDAMT and ACS_GODANG are subtracted, so SUMUSER comes out larger.
                if (_isInpriceCheck) {
                    // Because ACCSUB is left-joined, a prescription with no payment rows has a
                    // NULL SUM, and ISNULL turns that into 0. Such a prescription therefore shows
                    // its full billed amount.
                    _xcsql.Add(" \t\t\t    ISNULL(SUM(C.ACS_CASH + C.ACS_CARD + C.ACS_DC + C.ACS_CFHCDMDAMT + C.ACS_GODANG), 0) AS INPRICE, ");
                } else {
                    _xcsql.Add(" \t\t\t    ISNULL(SUM(C.ACS_CFHCDMDAMT + C.ACS_GODANG), 0) AS INPRICE, ");
                }

                _xcsql.Add(" \t\t\t\tA.PS_CUSTID, A.PS_DOSTIME ");
                _xcsql.Add("         FROM EP_PHARM.DBO.PRESCRIPT AS A WITH (NOLOCK)");
                _xcsql.Add("        INNER JOIN EP_PHARM.DBO.PRSBILL AS B WITH (NOLOCK)");
                _xcsql.Add("                ON B.PB_CODE = A.PS_CODE ");
                _xcsql.Add("         LEFT OUTER JOIN EP_PHARM.DBO.ACCSUB AS C WITH (NOLOCK)");
                _xcsql.Add("                      ON C.ACS_CODE = A.PS_CODE");
                // CHARINDEX returns the 1-based position of the first '2', so testing for 1 keeps
                // only the codes whose first character is '2'.
                _xcsql.Add("\t\t  WHERE CHARINDEX('2', A.PS_CODE ) = 1 ");
                // The parameter is named @DOSEDATE in both cases, but in this branch it carries a
                // prescription code.
                if (_isPsCode) {
                    _xcsql.Add("          AND A.PS_CODE = @DOSEDATE");
                }
                else {
                    _xcsql.Add("          AND A.PS_DOSDATE = @DOSEDATE");
                }
                // Grouping by prescription collapses the many ACCSUB rows joined to one
                // prescription into one row with summed amounts. PB_SUMUSER has to be listed here
                // because it is selected without being aggregated.
                _xcsql.Add("        GROUP BY A.PS_CODE, B.PB_SUMUSER, A.PS_CUSTID, A.PS_DOSTIME");
                _xcsql.Add("        ) AS TA");                
                _xcsql.Add(" INNER JOIN EP_PHARM.DBO.CUSTMAST AS TC WITH (NOLOCK)");
                _xcsql.Add("         ON TC.CM_CUSTID = TA.PS_CUSTID");

                // This filter applies only when payments are checked. For example, a bill of 10000
                // with 10000 paid is dropped, while 7000 paid leaves a row with SUMUSER 3000.
                // Without the flag, every prescription for the date or code is returned.
                if (_isInpriceCheck) {
                    _xcsql.Add("WHERE TA.PB_SUMUSER > TA.INPRICE");
                }

                _xcsql.Add("ORDER BY TA.PS_DOSTIME DESC, TA.PS_CODE DESC ");
                _xsql.ClearParam();
                _xsql.AddParam("@DOSEDATE", _doseDate);
                dt = _xsql.ExecuteDataTable(_xcsql.GetSql);

                // This call runs before the loop below, which writes decrypted values back into
                // every row of the result.
                XDataTable.DataTableReadOnlyOff(dt);
                foreach (DataRow row in dt.Rows)
                {
                    // CM_CASHNO is stored encrypted. Each row's value is replaced with its
                    // decryption under the ConstM seed key, so the caller receives the plain
                    // value.
                    row["CMCASHNO"] = XSeed.DecryptCashNo(row["CMCASHNO"].ToString(), constM.M_SeedKey);

                }

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _xcsql = null;
                _xsql = null;
                constM = null;
            }
        }  
        #endregion

        #region GetCodeAcceptCost : 코드별 승인금액
        ///<summary>
        /// 코드별 승인금액
        ///</summary>
        private string GetCodeAcceptCost(string _prsCode, string _acs_CardNo, string _acs_CardAgreeNo, XSQL _xsql, bool _isCard) {
            // Returns the summed amount of one code's ACCSUB rows as a string, using one of three
            // queries. A card uses SUM(ACS_CARD) matched on the card number. A non-card call with
            // no number uses SUM(ACS_CASH) over rows without a cash receipt. A non-card call with
            // a number uses SUM(ACS_CASH_RECEIPT) matched on that number.
            XCSQL xCSql = new XCSQL();
            DataTable dt = new DataTable();
            ConstM constM = new ConstM();
            string m_resulData = string.Empty;

            try
            {
                xCSql.Init();
                if (_isCard) {
                    xCSql.Add(" SELECT SUM(ACS_CARD) AS CANCEL_PRICE ");
                }
                else {
                    if (_acs_CardNo == string.Empty) {
                        xCSql.Add(" SELECT SUM(ACS_CASH) AS CANCEL_PRICE ");
                    }
                    else {
                        xCSql.Add(" SELECT SUM(ACS_CASH_RECEIPT) AS CANCEL_PRICE ");
                    }
                }

                xCSql.Add("  FROM EP_PHARM.DBO.ACCSUB WITH(NOLOCK) ");
                xCSql.Add("WHERE ACS_CODE\t\t\t= @ACS_CODE");

                // These WHERE branches follow the same three cases as the SELECT above. The plain
                // cash case therefore has no number placeholder, and the parameter block below
                // must bind nothing for it.
                if (!_isCard && _acs_CardNo == string.Empty) {
                    xCSql.Add("  AND ACS_CASH_RECEIPT = 0 ");
                }
                else {
                    if (!_isCard) {
                        // The number passed in may be stored in either form, so the query matches
                        // the value as given or its decryption. The decrypted form is bound as
                        // @ACS_CASHNO_DEC.
                        xCSql.Add("  AND (ACS_CASHNO\t\t\t= @ACS_CARDNO  OR ACS_CASHNO\t\t\t= @ACS_CASHNO_DEC)");
                    }
                    else {
                        xCSql.Add("  AND ACS_CARDNO\t\t\t= @ACS_CARDNO ");
                    }
                }

                // An approval number narrows the match only when one is given. The cash callers
                // always pass an empty string, so for them only the code and number decide.
                if (_acs_CardAgreeNo != string.Empty) {
                    xCSql.Add("\tAND ACS_CARD_AGREENO\t= @ACS_CARD_AGREENO");
                }

                _xsql.ClearParam();
                _xsql.AddParam("@ACS_CODE", _prsCode);

                // Parameters are bound for exactly the placeholders added above, which is why this
                // empty branch is the plain-cash case with no number.
                if (!_isCard && _acs_CardNo == string.Empty) { }
                else {
                    _xsql.AddParam("@ACS_CARDNO", _acs_CardNo);
                    if ( !_isCard ){
                        _xsql.AddParam("@ACS_CASHNO_DEC", XSeed.DecryptCashNo(_acs_CardNo, constM.M_SeedKey));
                    }
                }

                if (_acs_CardAgreeNo != string.Empty) {
                    _xsql.AddParam("@ACS_CARD_AGREENO", _acs_CardAgreeNo);
                }

                dt = _xsql.ExecuteDataTable(xCSql.GetSql);

                // SUM without GROUP BY returns a single row. If nothing matched its value is NULL,
                // which gives an empty string, and the next check turns that into "0".
                foreach (DataRow row in dt.Rows)
                {
                    m_resulData = row["CANCEL_PRICE"].ToString();
                }

                if (m_resulData == string.Empty)
                {
                    m_resulData = "0";
                }

                return m_resulData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The XSQL passed in is shared with the rest of the import and is not released
                // here. Its parameters were cleared above, so every later query on it binds its
                // own.
                xCSql = null;
                if (dt != null) {
                    dt.Dispose();
                }
                constM = null;
            }
        }
        #endregion

        #region GetFindAgreeNoToPrsCode : 승인번호로 해당 진료코드
        ///<summary>
        /// 승인번호로 해당 진료코드
        ///</summary>
        private DataTable GetFindAgreeNoToPrsCode(string _agreeNo, string _gubun, XSQL _xsql)
        {
            // Returns the ACS_CODE of every uncancelled ACCSUB row that carries the approval
            // number. The payment types C, I, W, A, U, K, Z and N search the card approval column,
            // and any other type searches the cash approval column, matching the card branch used
            // in the import handlers.
            XCSQL xCSql = new XCSQL();

            try
            {
                xCSql.Init();
                xCSql.Add(" SELECT A.ACS_CODE   ");
                xCSql.Add("   FROM EP_PHARM.DBO.ACCSUB AS A WITH (NOLOCK)");

                switch(_gubun) {
                    case "C":
                    case "I":
                    case "W":
                    case "A":
                    case "U":
                    case "K":
                    case "Z":
                    case "N":
                        xCSql.Add("WHERE A.ACS_CARD_AGREENO = @AGREENO");
                        break;
                    default:
                        xCSql.Add("WHERE A.ACS_CASH_AGREENO = @AGREENO");
                        break;
                }
                
                xCSql.Add("  AND A.ACS_ISCANCEL  = '0'");

                _xsql.ClearParam();
                _xsql.AddParam("@AGREENO", _agreeNo);

                // One approval can cover several codes, so several rows may come back. The query
                // has no ORDER BY, so whichever row the handlers read as Rows[0] is not fixed.
                return _xsql.ExecuteDataTable(xCSql.GetSql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                xCSql = null;
            }
        }
        #endregion

        #region GetFindAgreeNoToPrcCodeCnt : 승인번호로 해당 진료코드 자료수
        ///<summary>
        /// 승인번호로 해당 진료코드 자료수
        ///</summary>
        private string GetFindAgreeNoToPrcCodeCnt(string _agreeNo, string _gubun, XSQL _xsql)
        {
            // Uses the same type switch and WHERE clause as GetFindAgreeNoToPrsCode, so the count
            // matches that method's rows unless data changes between the two calls. COUNT always
            // returns one row, and the value is handed back as a string for the caller to parse.
            XCSQL xCSql = new XCSQL();
            DataTable dt = new DataTable();
            string m_resulData = string.Empty;

            try
            {
                xCSql.Init();
                xCSql.Add(" SELECT COUNT(A.ACS_CODE) AS ACS_CODE ");
                xCSql.Add("   FROM EP_PHARM.DBO.ACCSUB AS A WITH (NOLOCK)");

                switch (_gubun)
                {
                    case "C":
                    case "I":
                    case "W":
                    case "A":
                    case "U":
                    case "K":
                    case "Z":
                    case "N":
                        xCSql.Add("WHERE A.ACS_CARD_AGREENO = @AGREENO");
                        break;
                    default:
                        xCSql.Add("WHERE A.ACS_CASH_AGREENO = @AGREENO");
                        break;
                }

                xCSql.Add("  AND A.ACS_ISCANCEL  = '0'");

                _xsql.ClearParam();
                _xsql.AddParam("@AGREENO", _agreeNo);

                dt = _xsql.ExecuteDataTable(xCSql.GetSql);

                foreach (DataRow row in dt.Rows) {
                    m_resulData = row["ACS_CODE"].ToString();
                }

                return m_resulData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                xCSql = null;
                if (dt != null) 
                {
                    dt.Dispose();
                }
            }
        }
        #endregion
        
        #region AccpectAndCancelDataChk : 팜페이 승인 및 취소 자료체크후 저장
        /// <summary>
        /// 팜페이 승인 및 취소 자료체크후 저장
        /// </summary>
        public void AccpectAndCancelDataChk()
        {
            // Scans the import folder for approval and cancellation files and writes each one to
            // ACCSUB in its own transaction. Missing setup, a missing folder or a failed
            // connection ends the run quietly with a return. Any exception that reaches this
            // method is logged, rolled back and rethrown.
            ConstM constM = new ConstM();
            XDBConnection db = null;
            
            DataTable dt = new DataTable();
            FileInfo[] fileInfo = null;
            XSQL _xsql = null;

            // The backup folders and the log file are placed under a subfolder named after today's
            // date in yyyyMMdd. The paths are fixed when the run starts, so a run that crosses
            // midnight keeps writing under the start date.
            this.m_accpectBackPath = "C:\\EPharmSylaRioLog\\승인내역\\" + DateTime.Now.ToString("yyyyMMdd") + "\\";
            this.m_cancelBackPath = "C:\\EPharmSylaRioLog\\취소내역\\" + DateTime.Now.ToString("yyyyMMdd") + "\\";
            this.m_erorrlogpath = "C:\\EPharmSylaRioLog\\log\\" + DateTime.Now.ToString("yyyyMMdd") + "\\log.txt";

            try {
                #region 1.DB 접속 후 DB Connection 가지고 온다
                // Because this message begins with "1.", AddErorrLog writes a blank line before
                // it, which separates one run from the next in the log.
                AddErorrLog("1.DB접속전");
                if (Directory.Exists(constM.M_Path).Equals(false)) {
                    return;
                }

                XXML xml = new XXML(constM.M_XmlPath);
                dt = xml.ExecuteDataTable("DATABASE");
                if (dt == null) {
                    return;
                }

                //DB접속
                db = constM.SetDbConnection(dt);
                _xsql = new XSQL();

                // Connection recovery tries Reconnection first and then Open. If the connection is
                // still not open, the failure is logged and the method returns without throwing
                // and without starting a transaction.
                if (!XDBConnection.IsOpened()) {
                    _xsql.Reconnection();
                    if (!XDBConnection.IsOpened()) {
                        XDBConnection.Open();
                        if (!XDBConnection.IsOpened()) {
                            AddErorrLog("1-1.DB접속오류");
                            return;
                        }
                    }
                }
                #endregion
                AddErorrLog("2.DB접속완료 - EPharmSylaRio 폴더 확인");
                // When the import folder is missing the run ends here, before any transaction is
                // begun.
                if (Directory.Exists(@"C:\EPharmSylaRio").Equals(false)) {
                    return;
                }
                #region 2.접속 = EPharm 사용중이 아니면 API 정보를 가지고 온다.
                fileInfo = null;
                // The batch header is built over the same XSQL that the transaction calls below
                // use, and it is kept in a field so that the handlers can fill it.
                accSub_BatchSaveM = new AccSub_BatchSaveM(_xsql);

                // Each file is written inside its own transaction: it is committed after the file's
                // handler and the next one begun, and rolled back if an exception reaches this method.
                _xsql.Begin();
                fileInfo = XFile.DirectoryListFileInfo(@"C:\EPharmSylaRio\");
                AddErorrLog("3.DB접속완료 - 승인 및 취소 처리 시작");
                
                // Only files directly in C:\EPharmSylaRio are taken; a name after the folder path
                // that still holds '\' comes from a subfolder and is skipped. The first four characters of the
                // name pick the handler, and names with any other prefix are left in place.
                foreach (FileInfo file in fileInfo) {
                    // GetFullPath keeps the trailing backslash, so the substring is the name
                    // relative to the folder. For example, C:\EPharmSylaRio\APPR_1.txt gives
                    // APPR_1.txt, while a file in a subfolder still contains a '\' and is skipped.
                    string m_fileName = file.FullName.Substring(Path.GetFullPath(@"C:\EPharmSylaRio\").Length);
                    if (m_fileName.Contains(@"\")) {
                        continue;
                    }

                    // Each handler catches and logs its own exceptions without rethrowing and rolls
                    // back that file's rows, so one bad file does not stop the loop and the files
                    // before it stay committed.
                    switch (ZENDAZO.C02_Function.XStringEx.XString.SubString(m_fileName, 0, 4)) {
                        // The header is cleared before each record, so the card or cash fields of
                        // one file never reach the next file's rows.
                        case "APPR":
                            accSub_BatchSaveM.ValueClear();
                            AccpectToAccsub(m_fileName, _xsql);
                            break;
                        case "CANL":
                            accSub_BatchSaveM.ValueClear();
                            CancelToAccsub(m_fileName, _xsql);
                            break;
                    }
                    // The commit runs for every file, including files with an unknown prefix and
                    // handlers that returned early. After the last file, the Begin that follows
                    // leaves an empty transaction open, which the final Commit closes.
                    _xsql.Commit();
                    _xsql.Begin();
                }
                AddErorrLog("X.정상완료 ");
                _xsql.Commit();
                #endregion
            }
            catch(Exception ex)
            {
                // Only the transaction that is still open is rolled back; files committed earlier
                // in the loop stay saved.
                if (_xsql != null) {
                    _xsql.Rollback();
                }
                AddErorrLog(ex.ToString());
                // This overload logs the error and rethrows it, while the string overload logs it
                // and returns false.
                throw ex;
            }
            finally {
                db = null;
                if (dt != null) {
                    dt.Dispose();
                }
            }
        }
        #endregion

        #region AccpectAndCancelDataChk : 팜페이 승인 및 취소 자료체크후 저장
        /// <summary>
        /// 팜페이 승인 및 취소 자료체크후 저장
        /// </summary>
        public bool AccpectAndCancelDataChk(string _dataType, string _fileData)
        {
            // Imports one record passed as a string, with _dataType "APPR" or "CANL", inside a
            // single transaction. It returns true after the commit. It returns false when setup or
            // connection fails, or when any exception is logged and rolled back. An unknown
            // _dataType saves nothing but still commits and returns true.
            ConstM constM = new ConstM();
            XDBConnection db = null;
            XXML xml = null;

            DataTable dt = new DataTable();
                        
            XSQL _xsql = null;

            // Only the log path is set. This path never backs up files, so the backup folders are
            // not needed.
            this.m_erorrlogpath = "C:\\EPharmSylaRioLog\\log\\" + DateTime.Now.ToString("yyyyMMdd") + "\\log.txt";

            try {
                #region 1.DB 접속 후 DB Connection 가지고 온다
                AddErorrLog("1.DB접속전");
                if (Directory.Exists(constM.M_Path).Equals(false)) {
                    return false;
                }

                xml = new XXML(constM.M_XmlPath);
                dt = xml.ExecuteDataTable("DATABASE");
                if (dt == null) {
                    return false;
                }

                //DB접속
                db = constM.SetDbConnection(dt);
                _xsql = new XSQL();

                if (!XDBConnection.IsOpened()) {
                    _xsql.Reconnection();
                    if (!XDBConnection.IsOpened()) {
                        XDBConnection.Open();
                        if (!XDBConnection.IsOpened()) {
                            AddErorrLog("1-1.DB접속오류");
                            return false;
                        }
                    }
                }
                #endregion
                AddErorrLog("2.DB접속완료 - EPharmSylaRio 폴더 확인");

                #region 승인 및 취소 자료 처리
                // The header is rebuilt over this call's XSQL so that BatchSave works with the
                // connection opened here.
                accSub_BatchSaveM = new AccSub_BatchSaveM(_xsql);

                _xsql.Begin();
                AddErorrLog("3.DB접속완료 - 승인 및 취소 처리 시작");

                
                // Unlike the folder scan, the type comes from the argument and not from a file
                // name prefix, and there is no per-record commit. The single Commit below covers
                // the whole call.
                switch (_dataType) {
                    case "APPR":
                        accSub_BatchSaveM.ValueClear();
                        AccpectToAccsubToData(_fileData, _xsql);
                        break;
                    case "CANL":
                        accSub_BatchSaveM.ValueClear();
                        CancelToAccsubToData(_fileData, _xsql);
                        break;
                }

                AddErorrLog("X.정상완료 ");
                _xsql.Commit();
                return true;
                #endregion
            }
            catch (Exception ex) {
                if (_xsql != null) {
                    _xsql.Rollback();
                }
                AddErorrLog(ex.ToString());
                return false;
            }
            finally {
                xml = null;
                db = null;
                _xsql = null;
                if (dt != null) {
                    dt.Dispose();
                }
            }
        }
        #endregion

        #region AddErorrLog : 에러로그
        /// <summary>
        /// 에러로그기록
        /// </summary>
        private void AddErorrLog(string _erorr)
        {
            // Appends one line to m_erorrlogpath. The line starts with the assembly version and
            // the current time, and messages starting with "1." or "4." get a blank line before
            // them. For example, "10. ..." yields "10" from its first two characters and gets no
            // blank line.
            FileStream fileStream = null;
            StreamWriter sw = null;
            string m_Data = string.Empty;

            try{
                // The dated log folder is created before the file is opened, since FileMode.Append
                // creates the file but not the missing folders above it.
                XFile.DirectoryIsExists_Create("C:\\EPharmSylaRioLog\\log\\" + DateTime.Now.ToString("yyyyMMdd"));

                fileStream = new FileStream(this.m_erorrlogpath, FileMode.Append, FileAccess.Write);

                switch(ZENDAZO.C02_Function.XStringEx.XString.SubString(_erorr, 0, 2)) {
                    case "1.":
                    case "4.":
                        m_Data = Environment.NewLine + "Ver. " + this.version.ToString() + "-[" + DateTime.Now + "] " + _erorr;
                        break;
                    default:
                        m_Data = "Ver. " + this.version.ToString() + "-[" + DateTime.Now + "] " + _erorr;
                        break;
                }

                // The log is written with the same Encoding.Default that the import files are read
                // with.
                sw = new StreamWriter(fileStream, System.Text.Encoding.Default);
                sw.WriteLine(m_Data);
            }
            catch(Exception ex)
            {
                // A failure to write the log is rethrown, so it ends the calling import step like
                // any other exception, even when the call was made from a catch block.
                throw ex;
            }
            finally {
                if (sw != null) {
                    sw.Close();
                }
                if (fileStream != null) {
                    fileStream.Close();
                }
            }
        }
        #endregion

        #region AccpectToAccsub : 승인정보 가지고 오기
        /// <summary>
        /// *.tmp 파일을 DB Insert 하기위해 변수에 데이타 저장 (승인)
        /// </summary> 
        /// <param name="_fileName"></param>
        private void AccpectToAccsub(string _fileName, XSQL _xsql)
        {
            // Reads the second line of an approval file, turns it into one header and one row per
            // code, saves them, then copies the file to the backup folder and deletes it. Errors
            // roll back this file's rows and are only logged, so the file stays in place for the
            // next run.
            StreamReader sr = null;
            string strLine = string.Empty;
            ConstM constM = new ConstM();

            int m_accSubListCnt = 0;
            int m_receipt = 0;
            int m_totalRow = 0;
            int m_accsub = 0;

            try
            {
                if (Directory.Exists(this.m_accpectBackPath).Equals(false)) {
                    Directory.CreateDirectory(this.m_accpectBackPath);
                }

                // A file that has vanished since the folder was listed is skipped silently, and
                // the caller still commits and moves on.
                if (XFile.IsFileExists(@"C:\EPharmSylaRio\" + _fileName).Equals(false)) {
                    return;
                }

                AddErorrLog("4. 팜페이 결제파일정보 읽기");
                sr = new StreamReader(@"C:\EPharmSylaRio\" + _fileName, Encoding.Default);
                // The first line of the file is skipped; only the second line carries the record.
                sr.ReadLine();

                AddErorrLog("5. 조제결제정보");
                // A file holding only its header line gives no second line: it counts as empty.
                strLine = sr.ReadLine() ?? string.Empty;

                //파일 스트림을 닫는다.                
                sr.Close();

                string[] split = null;
                // The '‡' split gives fixed positions. Index 2 is the amount that is checked for
                // zero, 3 the payment type, 4 the approval number, 5 the terminal id, 6 and 7 the
                // card name and number, 8 the installment, 9 the approval timestamp, 10 the item
                // count and 11 the package number. Item groups of five start after that.
                split = strLine.Split('‡');

                // Split on an empty string still returns one element, so this check is what keeps
                // an empty record from reaching the indexing below.
                if (strLine == string.Empty) {
                    return;
                }

                // A zero amount stores nothing. The file is still backed up and deleted so that it
                // is not read again on the next run.
                if (ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[2].ToString(), true) == 0)
                {
                    AddErorrLog("5.1.조제 결제 금액 없음 -" + _fileName);

                    File.Copy(@"C:\EPharmSylaRio\" + _fileName, this.m_accpectBackPath + _fileName, true);
                    File.Delete(@"C:\EPharmSylaRio\" + _fileName);
                    return;
                }

                // The item count read from index 10 sets the length of the row array and the
                // number of passes through the item loop below.
                m_accSubListCnt = ZENDAZO.C02_Function.XStringEx.XString.GetNumber_Int32(split[10].ToString(), true);
                accSub_Batch = new AccSub_BatchM[m_accSubListCnt];

                // Each item's code is read from split[m_receipt - 1] and its amount from
                // split[m_totalRow - 1], and both advance by five per item. Item 0 uses indexes 11
                // and 15, item 1 uses 16 and 20, and item 2 uses 21 and 25. Index 11 is therefore
                // also the first item's code.
                m_receipt = 12;
                m_totalRow = 16;

                #region Paypay 결제정보 저장
                //팜페이 결제정보 변수저장
                AddErorrLog("6. 결제정보 변수저장");
                accSub_BatchSaveM.M_Acs_PackgNo = split[11].ToString();
                // InDate and InTime record when the import ran. The approval date comes separately
                // from index 9.
                accSub_BatchSaveM.M_Acs_InDate = System.DateTime.Now.ToString("yyyyMMdd");
                accSub_BatchSaveM.M_Acs_InTime = System.DateTime.Now.ToString("HHmmss");

                //촛 금액파악
                decimal m_total = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);

                //결제정보
                switch(split[3].ToString()) {
                    //신용카드
                    case "C":
                    case "I":
                    case "W":
                    case "A":
                    case "U":
                    case "K":
                    case "Z":
                    case "N":
                        //신용카드명
                        accSub_BatchSaveM.M_Acs_CardName = split[6].ToString();
                        //카드번호
                        accSub_BatchSaveM.M_Acs_CardNo = split[7].ToString();
                        //카드승인일자
                        if (split[9].ToString().Length > 0) {
                            // Only the first eight characters of the approval timestamp are kept,
                            // for example the yyyyMMdd part of a yyyyMMddHHmmss value. An empty
                            // field leaves the date unset.
                            accSub_BatchSaveM.M_Acs_Card_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Card_AgreeNo = split[4].ToString();
                        //할부
                        accSub_BatchSaveM.M_Acs_Month = split[8].ToString();
                        //유효기간 - 20 / 11
                        accSub_BatchSaveM.M_Acs_ExpMonth = string.Empty;
                        accSub_BatchSaveM.M_Acs_ExpYear = string.Empty;
                        //TerminalID
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        accSub_BatchSaveM.M_Acs_RecvData = split[3].ToString();
                        break;
                    //현금영수증 소득공제, 지출증빙
                    case "H":
                        // The cash number is stored encrypted with the ConstM seed key. This is
                        // why GetCodeAcceptCost later matches both the stored and the decrypted
                        // form.
                        accSub_BatchSaveM.M_Acs_CashNo = XSeed.Encrypt(split[7].ToString(), constM.M_SeedKey);
                        //카드승인일자 - 20191126    
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Cash_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        break;
                    //계좌이체
                    case "P":
                        // P and any unknown type set the same three header fields: the cash
                        // approval number, the terminal id and an empty input type.
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                    default:
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                }


                //결제 리스트정보
                for (int inx = 0; inx < m_accSubListCnt; inx++)
                {
                    // Each row takes its code and amount from the item group. Card types put the
                    // amount in Card. H puts it in Cash and copies it to Cash_Receipt. P and
                    // unknown types put it in Cash with Cash_Receipt 0. An empty amount field
                    // becomes 0.
                    accSub_Batch[m_accsub] = new AccSub_BatchM();

                    switch(split[3].ToString()){
                        //신용카드
                        case "C":
                        case "I":
                        case "W":
                        case "A":
                        case "U":
                        case "K":
                        case "Z":
                        case "N":
                            accSub_Batch[m_accsub].M_Acs_Code = split[m_receipt - 1].ToString();
                            accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;

                            if (split[m_totalRow - 1].ToString().Length > 0) {
                                accSub_Batch[m_accsub].M_Acs_Card = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);
                            }
                            else {
                                accSub_Batch[m_accsub].M_Acs_Card = 0;
                            }
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;
                        //현금영수증
                        case "H":
                            accSub_Batch[m_accsub].M_Acs_Code = split[m_receipt - 1].ToString();
                            
                            if (split[m_totalRow - 1].ToString().Length > 0) {
                                accSub_Batch[m_accsub].M_Acs_Cash = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);
                            }
                            else {
                                accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            }

                            // For a cash receipt the receipt amount always equals the cash amount.
                            // GetCodeAcceptCost relies on this when a cancellation sums
                            // ACS_CASH_RECEIPT.
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = accSub_Batch[m_accsub].M_Acs_Cash;
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;
                        //계좌이체 무조건 현금영수증
                        case "P":
                        default:
                            accSub_Batch[m_accsub].M_Acs_Code = split[m_receipt - 1].ToString();
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;

                            if (split[m_totalRow - 1].ToString().Length > 0) {
                                accSub_Batch[m_accsub].M_Acs_Cash = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);
                            }
                            else {
                                accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            }
                            break;
                    }
                    
                    // m_accsub advances together with inx, so every array slot from 0 to the item
                    // count minus one is filled.
                    m_accsub++;
                    m_receipt += 5;
                    m_totalRow += 5;
                }
                #endregion

                // BatchSave runs before the source file is backed up and deleted, so a file whose
                // rows fail to save stays in place for the next run.
                accSub_BatchSaveM.M_AccSub_BatchM = this.accSub_Batch;

                //결제정보 저장
                if (accSub_BatchSaveM.M_AccSub_BatchM != null) {
                    AddErorrLog("7. 결제정보 저장 시작");
                    // BatchSave writes the header and all rows through the XSQL whose transaction
                    // the caller began. An exception here skips the backup and delete below.
                    accSub_BatchSaveM.BatchSave();
                    AddErorrLog("8. 결제정보 저장 완료");
                }

                AddErorrLog("9. 결제정보 파일 백업 " + _fileName);

                //SALE_00003494-2019-12-11 09:49:39.txt
                File.Copy(@"C:\EPharmSylaRio\" + _fileName, this.m_accpectBackPath + _fileName, true);
                AddErorrLog("10. 결제정보 기존파일 삭제 " + _fileName);
                // The source is deleted only after the copy succeeded. A failed copy therefore
                // leaves the file to be picked up again, while its saved rows are rolled back in
                // the catch.
                File.Delete(@"C:\EPharmSylaRio\" + _fileName);
                AddErorrLog("11. 결제정보 저장 루틴 완료");
            }
            catch(Exception ex)
            {
                // The rows this file saved so far are rolled back; the caller begins the next
                // transaction.
                _xsql.Rollback();
                AddErorrLog(ex.ToString());
            }
            finally
            {
                if (sr != null) {
                    sr.Close();
                }
                // The row array is cleared on every exit path so that it cannot be reused by the
                // next record.
                this.accSub_Batch = null;
                constM = null;
            }
        }
        #endregion

        #region CancelToAccsub : 취소정보 가지고 오기
        /// <summary>
        /// 취소)*.tmp 파일을 DB Insert 하기위해 변수에 데이타 저장
        /// </summary> 
        /// <param name="_fileName"></param>
        private void CancelToAccsub(string _fileName, XSQL _xsql)
        {
            // Reads the second line of a cancellation file and finds the uncancelled ACCSUB rows
            // that carry its approval number. It saves one row per code with the original amount
            // negated, then backs up and deletes the file. Errors are rolled back and logged, and
            // the file stays in place.
            StreamReader sr = null;
            string m_ReadData = string.Empty;
            ConstM constM = new ConstM();

            int m_accSubListCnt = 0;
            int m_receipt = 0;
            int m_totalRow = 0;
            int m_accsub = 0;

            try
            {
                if (Directory.Exists(this.m_cancelBackPath).Equals(false)) {
                    Directory.CreateDirectory(this.m_cancelBackPath);
                }

                // Unlike the approval handler, this one does not check that the file exists first.
                // A missing file throws in the StreamReader, and the catch logs it.
                AddErorrLog("4. 팜페이 결제취소파일정보 읽기");
                sr = new StreamReader(@"C:\EPharmSylaRio\" + _fileName, Encoding.Default);
                sr.ReadLine();

                AddErorrLog("5. 조제결제취소정보");
                m_ReadData = sr.ReadLine() ?? string.Empty;

                //파일 스트림을 닫는다. - 이유는 모르지만 파일이안지워짐
                sr.Close();

                string[] split = null;
                split = m_ReadData.Split('‡');

                // As with approvals, an empty second line returns before split is indexed, and the
                // caller still commits and moves on.
                if (m_ReadData == string.Empty) {
                    return;
                }

                if (ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[2].ToString(), true) == 0){
                    AddErorrLog("5.1.조제 결제 취소 금액 없음 -" + _fileName);

                    File.Copy(@"C:\EPharmSylaRio\" + _fileName, this.m_cancelBackPath + _fileName, true);
                    File.Delete(@"C:\EPharmSylaRio\" + _fileName);
                    return;
                }
                //PP_DATA_00002959-2019-12-11 14:20:23.txt

                m_accSubListCnt = ZENDAZO.C02_Function.XStringEx.XString.GetNumber_Int32(GetFindAgreeNoToPrcCodeCnt(split[4].ToString(), split[3].ToString(), _xsql), true);
                // The row count comes from the database, not from the file: it is the number of
                // uncancelled rows that carry the approval number at index 4, found by the same
                // type-based column choice.
                accSub_Batch = new AccSub_BatchM[m_accSubListCnt];

                m_receipt = 12;
                m_totalRow = 3;

                #region Paypay 결제취소정보 저장
                //팜페이 결제정보 변수저장
                AddErorrLog("6. 결제취소정보 변수저장");
                // This package number is only provisional; after the lookup below it is replaced
                // by the first matching code.
                accSub_BatchSaveM.M_Acs_PackgNo = split[11].ToString();
                accSub_BatchSaveM.M_Acs_InDate = System.DateTime.Now.ToString("yyyyMMdd");
                accSub_BatchSaveM.M_Acs_InTime = System.DateTime.Now.ToString("HHmmss");

                //결제정보
                switch (split[3].ToString())
                {
                    //신용카드
                    case "C":
                    case "I":
                    case "W":
                    case "A":
                    case "U":
                    case "K":
                    case "Z":
                    case "N":
                        //신용카드명
                        accSub_BatchSaveM.M_Acs_CardName = split[6].ToString();
                        //카드번호
                        accSub_BatchSaveM.M_Acs_CardNo = split[7].ToString();
                        //카드승인일자
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Card_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Card_AgreeNo = split[4].ToString();
                        //할부
                        accSub_BatchSaveM.M_Acs_Month = split[8].ToString();
                        //유효기간 - 20 / 11
                        accSub_BatchSaveM.M_Acs_ExpMonth = string.Empty;
                        accSub_BatchSaveM.M_Acs_ExpYear = string.Empty;
                        //TerminalID
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        accSub_BatchSaveM.M_Acs_RecvData = split[3].ToString();
                        break;
                    //현금영수증 소득공제, 지출증빙
                    case "H":
                        // The encrypted cash number set here is what the H branch of the loop
                        // passes to GetCodeAcceptCost as the number to match.
                        accSub_BatchSaveM.M_Acs_CashNo = XSeed.Encrypt(split[7].ToString(), constM.M_SeedKey);
                        //카드승인일자 - 20191126    
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Cash_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        break;

                    //계좌이체
                    case "P":
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                    default:
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                }

                DataTable dt = null;
                // The lookup uses the same approval number and type as the count above, so its
                // rows normally line up with the array's length.
                dt = GetFindAgreeNoToPrsCode(split[4].ToString(), split[3].ToString(), _xsql);
                // The first matching ACS_CODE overwrites the package number taken from split[11].
                // With no matching uncancelled row, Rows[0] throws, and the catch below logs it and
                // the file stays in place.
                accSub_BatchSaveM.M_Acs_PackgNo = dt.Rows[0]["ACS_CODE"].ToString();

                // An empty first code ends the handler without saving or backing up, and the file
                // stays in the folder.
                if (accSub_BatchSaveM.M_Acs_PackgNo == string.Empty) {
                    return;
                }

                // The loop bound is set to the number of rows actually returned, so dt.Rows[inx]
                // is never read past the end.
                if (dt.Rows.Count != m_accSubListCnt) {
                    m_accSubListCnt = dt.Rows.Count;
                }

                //결제 리스트정보
                for (int inx = 0; inx < m_accSubListCnt; inx++) {
                    accSub_Batch[m_accsub] = new AccSub_BatchM();

                    string m_Price = string.Empty;

                    switch (split[3].ToString()) {
                        //신용카드 
                        case "C":
                        case "I":
                        case "W":
                        case "A":
                        case "U":
                        case "K":
                        case "Z":
                        case "N":
                            // The amount cancelled is the ACS_CARD sum of that code's rows with
                            // the same card and approval numbers, negated. For example, an
                            // original 15000 is stored as -15000.
                            m_Price = GetCodeAcceptCost(dt.Rows[inx]["ACS_CODE"].ToString(), accSub_BatchSaveM.M_Acs_CardNo, accSub_BatchSaveM.M_Acs_Card_AgreeNo, _xsql, true);

                            accSub_Batch[m_accsub].M_Acs_Code = dt.Rows[inx]["ACS_CODE"].ToString();
                            accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;
                            accSub_Batch[m_accsub].M_Acs_Card = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(m_Price, true) * (-1);
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;
                        //현금영수증
                        case "H":
                            // The H branch passes the encrypted CashNo and no approval number.
                            // GetCodeAcceptCost then sums ACS_CASH_RECEIPT over the rows whose
                            // stored number matches in either form.
                            m_Price = GetCodeAcceptCost(dt.Rows[inx]["ACS_CODE"].ToString(), accSub_BatchSaveM.M_Acs_CashNo, string.Empty, _xsql, false);

                            accSub_Batch[m_accsub].M_Acs_Code = dt.Rows[inx]["ACS_CODE"].ToString();
                            accSub_Batch[m_accsub].M_Acs_Cash =  ZENDAZO.C02_Function.XStringEx.XString.GetNumber(m_Price, true) * -1;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = accSub_Batch[m_accsub].M_Acs_Cash;
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;

                        //계좌이체 현금영수증 취소처리
                        case "P":
                        default:
                            // P and unknown types pass no number, so GetCodeAcceptCost sums
                            // ACS_CASH over the code's rows that have no cash receipt, and the
                            // result is negated into Cash.
                            m_Price = GetCodeAcceptCost(dt.Rows[inx]["ACS_CODE"].ToString(), string.Empty, string.Empty, _xsql, false);

                            accSub_Batch[m_accsub].M_Acs_Code = dt.Rows[inx]["ACS_CODE"].ToString();
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash =  ZENDAZO.C02_Function.XStringEx.XString.GetNumber(m_Price, true) * -1;
                            break;
                    }
                    
                    m_accsub++;
                    m_receipt += 5;
                    m_totalRow += 5;
                }

                dt = null;
                #endregion

                // BatchSave runs before the source file is backed up and deleted, so a file whose
                // rows fail to save stays in place for the next run.
                accSub_BatchSaveM.M_AccSub_BatchM = this.accSub_Batch;

                //결제정보 저장
                if (accSub_BatchSaveM.M_AccSub_BatchM != null) {
                    AddErorrLog("7. 결제취소정보 저장 시작");
                    // As with approvals, the negated rows are saved before the file is touched, so
                    // a failed save leaves the file in place.
                    accSub_BatchSaveM.BatchSave();
                    AddErorrLog("8. 결제취소정보 저장 완료");
                }

                AddErorrLog("9. 결제취소정보 파일 백업 " + _fileName);
                //SALE_00003494-2019-12-11 09:49:39.txt
                File.Copy(@"C:\EPharmSylaRio\" + _fileName, this.m_cancelBackPath + _fileName, true);

                AddErorrLog("10. 결제취소정보 기존파일 삭제 " + _fileName);
                File.Delete(@"C:\EPharmSylaRio\" + _fileName);
                AddErorrLog("11. 결제취소정보 저장 루틴 완료");
            }
            catch (Exception ex)
            {
                // The rows this file saved so far are rolled back; the caller begins the next
                // transaction.
                _xsql.Rollback();
                AddErorrLog(ex.ToString());
            }
            finally
            {
                if (sr != null) {
                    sr.Close();
                }
                accSub_Batch = null;
                constM = null;
            }
        }
        #endregion

        #region AccpectToAccsub : 승인정보 가지고 오기 자료형식으로 받기
        /// <summary>
        /// 승인 자료형식 받기
        /// </summary> 
        /// <param name="_fileData"></param>
        private void AccpectToAccsubToData(string _fileData, XSQL _xsql)
        {
            // Parses an approval record passed as a string, using the same field positions as
            // AccpectToAccsub but with no file, backup or delete. Its errors are logged and
            // rethrown, so the string overload rolls back and returns false.
            ConstM constM = new ConstM();
            string m_ReadData = string.Empty;

            int m_accSubListCnt = 0;
            int m_receipt = 0;
            int m_totalRow = 0;
            int m_accsub = 0;

            try
            {
                // An empty record returns before Split, so the caller commits nothing new and
                // still returns true.
                if(_fileData == string.Empty) {
                    return;
                }

                //PPAY_00003486-2019-12-11 10:23:14.txt
                string[] split = null;
                split = _fileData.Split('‡');

                // A zero amount at index 2 also returns without saving anything, and the caller
                // still reports success.
                if (ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[2].ToString(), true) == 0) {
                    return;
                }

                m_accSubListCnt = ZENDAZO.C02_Function.XStringEx.XString.GetNumber_Int32(split[10].ToString(), true);
                accSub_Batch = new AccSub_BatchM[m_accSubListCnt];

                m_receipt = 12;
                m_totalRow = 16;

                #region Paypay 결제정보 저장
                //팜페이 결제정보 변수저장
                AddErorrLog("4. [data] 결제정보 변수저장");
                // The package number at index 11 is kept for approvals; only the cancellation
                // handlers replace it after a lookup.
                accSub_BatchSaveM.M_Acs_PackgNo = split[11].ToString();
                accSub_BatchSaveM.M_Acs_InDate = System.DateTime.Now.ToString("yyyyMMdd");
                accSub_BatchSaveM.M_Acs_InTime = System.DateTime.Now.ToString("HHmmss");

                //촛 금액파악
                decimal m_total = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);

                //결제정보
                switch (split[3].ToString())
                {
                    //신용카드
                    case "C":
                    case "I":
                    case "W":
                    case "A":
                    case "U":
                    case "K":
                    case "Z":
                    case "N":
                        //신용카드명
                        accSub_BatchSaveM.M_Acs_CardName = split[6].ToString();
                        //카드번호
                        accSub_BatchSaveM.M_Acs_CardNo = split[7].ToString();
                        //카드승인일자
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Card_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Card_AgreeNo = split[4].ToString();
                        //할부
                        accSub_BatchSaveM.M_Acs_Month = split[8].ToString();
                        //유효기간 - 20 / 11
                        accSub_BatchSaveM.M_Acs_ExpMonth = string.Empty;
                        accSub_BatchSaveM.M_Acs_ExpYear = string.Empty;
                        //TerminalID
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        accSub_BatchSaveM.M_Acs_RecvData = split[3].ToString();
                        break;
                    //현금영수증 소득공제, 지출증빙
                    case "H":
                        accSub_BatchSaveM.M_Acs_CashNo = XSeed.Encrypt(split[7].ToString(), constM.M_SeedKey);
                        //카드승인일자 - 20191126    
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Cash_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        break;

                    //계좌이체 - 무조건 현금영수증처리
                    case "P":
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                    default:
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                }
                #endregion

                //결제 리스트정보
                for (int inx = 0; inx < m_accSubListCnt; inx++)
                {
                    // Each row is filled from the item group in the same way as in the file
                    // handler: card types put the amount in Card, H puts it in Cash and
                    // Cash_Receipt, and other types put it in Cash only.
                    accSub_Batch[m_accsub] = new AccSub_BatchM();

                    switch (split[3].ToString())
                    {
                        //신용카드
                        case "C":
                        case "I":
                        case "W":
                        case "A":
                        case "U":
                        case "K":
                        case "Z":
                        case "N":
                            accSub_Batch[m_accsub].M_Acs_Code = split[m_receipt - 1].ToString();
                            accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;
                            
                            if (split[m_totalRow - 1].ToString().Length > 0) {
                                accSub_Batch[m_accsub].M_Acs_Card = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);
                            }
                            else {
                                accSub_Batch[m_accsub].M_Acs_Card = 0;
                            }
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;
                        //현금영수증
                        case "H":
                            accSub_Batch[m_accsub].M_Acs_Code = split[m_receipt - 1].ToString();

                            if (split[m_totalRow - 1].ToString().Length > 0) {
                                accSub_Batch[m_accsub].M_Acs_Cash = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);
                            }
                            else {
                                accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            }
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = accSub_Batch[m_accsub].M_Acs_Cash;
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;

                        //계좌이체
                        case "P":
                        default:
                            accSub_Batch[m_accsub].M_Acs_Code = split[m_receipt - 1].ToString();
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;

                            if (split[m_totalRow - 1].ToString().Length > 0) {
                                accSub_Batch[m_accsub].M_Acs_Cash = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[m_totalRow - 1].ToString(), true);
                            }
                            else {
                                accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            }
                            break;
                    }
                    
                    m_accsub++;
                    m_receipt += 5;
                    m_totalRow += 5;
                }

                // The row array is handed to the header object so that BatchSave writes the header
                // and its rows together.
                this.accSub_BatchSaveM.M_AccSub_BatchM = this.accSub_Batch;

                //결제정보 저장
                if (this.accSub_BatchSaveM.M_AccSub_BatchM != null)
                {
                    AddErorrLog("5. [data] 결제정보 저장 시작");
                    accSub_BatchSaveM.BatchSave();
                    AddErorrLog("6. [data] 결제정보 저장 완료");
                }
                // This message is logged whether or not BatchSave ran, so it marks the end of
                // parsing and not a confirmed save.
                AddErorrLog("7. [data] 결제정보 저장 루틴 완료");
            }
            catch (Exception ex)
            {
                // Like the cancel importer, this one rethrows, so the caller rolls back and returns
                // false.
                AddErorrLog(ex.ToString());
                throw ex;
            }
            finally
            {
                this.accSub_Batch = null;
                constM = null;
            }
        }
        #endregion

        #region CancelToAccsub : 취소정보 가지고 오기 자료형식으로 받기
        /// <summary>
        /// 취소 자료형식으로 받기
        /// </summary> 
        /// <param name="_fileData"></param>
        private void CancelToAccsubToData(string _fileData, XSQL _xsql)
        {
            // Parses a cancellation record passed as a string and negates the original amounts,
            // using the same lookups as CancelToAccsub but with no file handling. Every exception
            // is logged and rethrown to the caller.
            ConstM constM = new ConstM();

            int m_accSubListCnt = 0;
            int m_receipt = 0;
            int m_totalRow = 0;
            int m_accsub = 0;

            try
            {
                string[] split = null;
                // This handler has no empty-string check. An empty record splits into one element,
                // indexing split[2] throws, and the caller rolls back and returns false.
                split = _fileData.Split('‡');

                if (ZENDAZO.C02_Function.XStringEx.XString.GetNumber(split[2].ToString(), true) == 0){
                    return;
                }

                // The array length is the database count of uncancelled rows for the approval
                // number and type, not a count taken from the record.
                m_accSubListCnt = ZENDAZO.C02_Function.XStringEx.XString.GetNumber_Int32(GetFindAgreeNoToPrcCodeCnt(split[4].ToString(), split[3].ToString(), _xsql), true);
                accSub_Batch = new AccSub_BatchM[m_accSubListCnt];

                m_receipt = 12;
                m_totalRow = 3;

                #region Paypay 결제취소정보 저장
                //팜페이 결제정보 변수저장
                AddErorrLog("4. [data] 결제취소정보 변수저장");
                // The package number from the record is overwritten below by the first code
                // returned by the lookup.
                accSub_BatchSaveM.M_Acs_PackgNo = split[11].ToString();
                accSub_BatchSaveM.M_Acs_InDate = System.DateTime.Now.ToString("yyyyMMdd");
                accSub_BatchSaveM.M_Acs_InTime = System.DateTime.Now.ToString("HHmmss");

                //결제정보
                switch (split[3].ToString())
                {
                    //신용카드
                    case "C":
                    case "I":
                    case "W":
                    case "A":
                    case "U":
                    case "K":
                    case "Z":
                    case "N":
                        //신용카드명
                        accSub_BatchSaveM.M_Acs_CardName = split[6].ToString();
                        //카드번호
                        accSub_BatchSaveM.M_Acs_CardNo = split[7].ToString();
                        //카드승인일자
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Card_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Card_AgreeNo = split[4].ToString();
                        //할부
                        accSub_BatchSaveM.M_Acs_Month = split[8].ToString();
                        //유효기간 - 20 / 11
                        accSub_BatchSaveM.M_Acs_ExpMonth = string.Empty;
                        accSub_BatchSaveM.M_Acs_ExpYear = string.Empty;
                        //TerminalID
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        accSub_BatchSaveM.M_Acs_RecvData = split[3].ToString();
                        break;

                    //현금영수증 소득공제, 지출증빙
                    case "H":
                        accSub_BatchSaveM.M_Acs_CashNo = XSeed.Encrypt(split[7].ToString(), constM.M_SeedKey);
                        //카드승인일자 - 20191126    
                        if (split[9].ToString().Length > 0) {
                            accSub_BatchSaveM.M_Acs_Cash_AgreeDate = split[9].ToString().Substring(0, 8);
                        }
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = "A";
                        break;

                    //계좌이체
                    case "P":
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                    default:
                        accSub_BatchSaveM.M_Acs_Cash_AgreeNo = split[4].ToString();
                        accSub_BatchSaveM.M_Acs_Term_Id = split[5].ToString();
                        accSub_BatchSaveM.M_Acs_InType = string.Empty;
                        break;
                }

                DataTable dt = null;
                // The code lookup must use the same approval number and type as the count above,
                // so that the rows line up with the array.
                dt = GetFindAgreeNoToPrsCode(split[4].ToString(), split[3].ToString(), _xsql);
                // The first matching ACS_CODE overwrites the package number taken from split[11].
                // With no matching uncancelled row, Rows[0] throws, and the catch below logs and
                // rethrows it.
                accSub_BatchSaveM.M_Acs_PackgNo = dt.Rows[0]["ACS_CODE"].ToString();

                // An empty first code returns before any row is built, and the caller commits
                // nothing new and returns true.
                if (accSub_BatchSaveM.M_Acs_PackgNo == string.Empty) {
                    return;
                }

                // The loop bound follows the rows actually returned, so dt.Rows[inx] stays in
                // range.
                if (dt.Rows.Count != m_accSubListCnt) {
                    m_accSubListCnt = dt.Rows.Count;
                }

                //결제 리스트정보
                for (int inx = 0; inx < m_accSubListCnt; inx++)
                {
                    accSub_Batch[m_accsub] = new AccSub_BatchM();

                    // Starting at "0" gives a zero amount if a branch leaves the price unset.
                    // Every branch below does assign it from GetCodeAcceptCost.
                    string m_Price = "0";

                    switch (split[3].ToString())
                    {
                        //신용카드
                        case "C":
                        case "I":
                        case "W":
                        case "A":
                        case "U":
                        case "K":
                        case "Z":
                        case "N":
                            // Card cancellations sum ACS_CARD for the code, matched on the card
                            // and approval numbers from the header, and the sum is stored negated.
                            m_Price = GetCodeAcceptCost(dt.Rows[inx]["ACS_CODE"].ToString(), accSub_BatchSaveM.M_Acs_CardNo, accSub_BatchSaveM.M_Acs_Card_AgreeNo, _xsql, true);

                            accSub_Batch[m_accsub].M_Acs_Code = dt.Rows[inx]["ACS_CODE"].ToString();
                            accSub_Batch[m_accsub].M_Acs_Cash = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;
                            accSub_Batch[m_accsub].M_Acs_Card = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(m_Price, true) * (-1);
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;

                        //현금영수증
                        case "H":
                            // Cash receipt cancellations match the encrypted cash number in either
                            // stored form, and the negated sum is written to both Cash and
                            // Cash_Receipt.
                            m_Price = GetCodeAcceptCost(dt.Rows[inx]["ACS_CODE"].ToString(), accSub_BatchSaveM.M_Acs_CashNo, string.Empty, _xsql, false);

                            accSub_Batch[m_accsub].M_Acs_Code = dt.Rows[inx]["ACS_CODE"].ToString();
                            accSub_Batch[m_accsub].M_Acs_Cash =  ZENDAZO.C02_Function.XStringEx.XString.GetNumber(m_Price, true) * -1;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = accSub_Batch[m_accsub].M_Acs_Cash;
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            break;

                        //계좌이체 - 현금영수증 취소처리임
                        case "P":
                        default:
                            // P and unknown types sum the plain cash rows without a receipt, and
                            // only Cash receives the negated value.
                            m_Price = GetCodeAcceptCost(dt.Rows[inx]["ACS_CODE"].ToString(), string.Empty, string.Empty, _xsql, false);

                            accSub_Batch[m_accsub].M_Acs_Code = dt.Rows[inx]["ACS_CODE"].ToString();
                            accSub_Batch[m_accsub].M_Acs_Card = 0;
                            accSub_Batch[m_accsub].M_Acs_Dc = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash_Receipt = 0;
                            accSub_Batch[m_accsub].M_Acs_Cash = ZENDAZO.C02_Function.XStringEx.XString.GetNumber(m_Price, true) * -1;
                            break;
                    }

                    m_accsub++;
                    m_receipt += 5;
                    m_totalRow += 5;
                }

                dt = null;
                #endregion

                // The negated rows are attached to the header so that BatchSave writes them with
                // the shared approval fields.
                this.accSub_BatchSaveM.M_AccSub_BatchM = this.accSub_Batch;

                //결제정보 저장
                if (this.accSub_BatchSaveM.M_AccSub_BatchM != null)
                {
                    AddErorrLog("5. [data] 결제취소정보 저장 시작");
                    accSub_BatchSaveM.BatchSave();
                    AddErorrLog("6. [data] 결제취소정보 저장 완료");
                }
                // Like the approval version, this message is logged even when no batch was saved,
                // so it marks the end of the handler and not a confirmed save.
                AddErorrLog("7.  [data] 결제취소정보 저장 루틴 완료");
            }
            catch (Exception ex)
            {
                // Errors here are logged and rethrown, so the caller rolls back and returns false.
                AddErorrLog(ex.ToString());
                throw ex;
            }
            finally
            {
                this.accSub_Batch = null;
                constM = null;
            }
        }
        #endregion
    }
}
