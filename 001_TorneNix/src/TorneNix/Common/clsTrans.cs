/*
 * Writes sales, sale lines, stock changes, payments and prescription serials to SQL Server, and
 * reads names and the item list. The write methods share one connection and transaction held in
 * m_Conn and m_Tran. A caller calls begin_Tran first, then any number of writes, then commit_Tran
 * or rollback_Tran; without begin_Tran the commands have no connection and each write returns the
 * error text. The writes catch their own exceptions and return the message, so the caller decides
 * whether to roll back. The name and list readers open a short connection of their own and need no
 * transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TorneNix.Common
{
    /// <summary>
    /// Database work of the service (SQL Server, schema in TorneNix.sql). Each instance has its own
    /// connection: begin_Tran opens it with a transaction that the write methods use. The string
    /// methods return "" on success and the error text on failure.
    /// </summary>
    class clsTrans
    {
        /// <summary>
        /// Both fields are null outside a begin_Tran to commit_Tran or rollback_Tran span;
        /// close_Conn resets them so the same instance can start another transaction.
        /// </summary>
        private SqlConnection m_Conn = null;
        private SqlTransaction m_Tran = null;

        /// <summary>
        /// The server comes from Pharmpay.ini ([캣포스 설정] DB서버, e.g. 127.0.0.1,1433), the
        /// database and login from the DBInfo resource.
        /// </summary>
        private static string conn_String()
        {
            // Because a new INI reader is made on each call, an edit to the server entry takes
            // effect on the next connection.
            clsINI clsINICls = new clsINI(clsCommon.ini_Path());
            string strDatabase, strUserId, strPassword;
            xmlRead.xml_Read("DBInfo", "database", out strDatabase);
            xmlRead.xml_Read("DBInfo", "userid", out strUserId);
            xmlRead.xml_Read("DBInfo", "password", out strPassword);

            // Connection Timeout=3 makes Open give up after three seconds when the server cannot
            // be reached, instead of the default fifteen.
            return "Data Source=" + clsINICls.Read("DB서버", "캣포스 설정") + ";Initial Catalog=" + strDatabase + ";User ID=" + strUserId
                + ";Password=" + strPassword + ";Connection Timeout=3;";
        }

        public void begin_Tran()
        {
            // If Open throws, m_Conn is already set and m_Tran stays null; rollback_Tran still
            // closes and clears the connection.
            m_Conn = new SqlConnection(conn_String());
            m_Conn.Open();
            m_Tran = m_Conn.BeginTransaction();
        }

        public void commit_Tran()
        {
            // The connection is closed right after the commit, so the next batch of writes needs a
            // fresh begin_Tran.
            m_Tran.Commit();
            close_Conn();
        }

        /// <summary>
        /// A second call finds no transaction and does nothing.
        /// </summary>
        public void rollback_Tran()
        {
            if (m_Tran != null)
            {
                try
                {
                    // A failed rollback, for example on a connection the server has already
                    // dropped, is logged and swallowed so that close_Conn below still runs.
                    m_Tran.Rollback();
                }
                catch (Exception ex)
                {
                    clsCommon.errlog_Write("rollback 오류 - " + ex.Message);
                }
            }
            close_Conn();
        }

        private void close_Conn()
        {
            // The transaction is cleared first, so later rollback_Tran calls skip the rollback
            // even if Close throws.
            m_Tran = null;
            if (m_Conn != null)
            {
                m_Conn.Close();
                m_Conn = null;
            }
        }

        /// <summary>
        /// A command in the open transaction; values are given as name, value pairs.
        /// </summary>
        private SqlCommand tran_Command(string sql, params string[] nameValues)
        {
            SqlCommand cmd = new SqlCommand(sql, m_Conn, m_Tran);
            // nameValues must come in pairs; an odd count throws IndexOutOfRangeException when the
            // last name has no value. For example, ("@QTY", "2") adds one parameter.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                // The cast to object is needed for ?? to mix a string with DBNull.Value, so a null
                // argument is stored as SQL NULL. Values are sent as strings and SQL Server
                // converts them to the column types, so a non-numeric amount fails when the
                // command runs.
                cmd.Parameters.AddWithValue(nameValues[i], (object)nameValues[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// 판매 메인: the sale number is the next one of the sale date.
        /// </summary>
        public string Isalemain_Create(string saledt, string custno, string saler, string totamt, string disamt, string saleamt, string presamt, string retamt,
            string supamt, string vatamt, string pointamt, out string saleno)
        {
            saleno = "";
            try
            {
                // The number is one past the highest on that sale date. With sales 1 and 3 already
                // there, the next is 4; on a date with no sales, MAX is NULL, COALESCE turns it
                // into 0, and the first number is 1.
                object objNo = tran_Command("SELECT COALESCE(MAX(SALENO), 0) + 1 FROM SALEMAIN WHERE SALEDT = @SALEDT", "@SALEDT", saledt).ExecuteScalar();
                saleno = Convert.ToInt32(objNo).ToString();

                // PRICEAMT starts at 0 and is filled later by Isalemainprice_Update once the
                // lines' prices are known. If this insert fails, saleno still holds the number
                // chosen above.
                tran_Command("INSERT INTO SALEMAIN (SALEDT, SALENO, CUSTNO, SALER, TOTAMT, DISAMT, SALEAMT, PRESAMT, RETAMT, SUPAMT, VATAMT, POINTAMT, PRICEAMT)"
                    + " VALUES (@SALEDT, @SALENO, @CUSTNO, @SALER, @TOTAMT, @DISAMT, @SALEAMT, @PRESAMT, @RETAMT, @SUPAMT, @VATAMT, @POINTAMT, 0)",
                    "@SALEDT", saledt, "@SALENO", saleno, "@CUSTNO", custno, "@SALER", saler, "@TOTAMT", totamt, "@DISAMT", disamt, "@SALEAMT", saleamt,
                    "@PRESAMT", presamt, "@RETAMT", retamt, "@SUPAMT", supamt, "@VATAMT", vatamt, "@POINTAMT", pointamt).ExecuteNonQuery();
                // An empty string means success; callers compare the result with "" rather than
                // testing a bool.
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 판매 서브: price receives the item's sale price from the item master ("0" for an
        /// unknown item).
        /// </summary>
        public string Isalesub_Create(string saleno, string saledt, string custno, string saleamt, string qty, string seq, string barcode, string stdcode, out string price)
        {
            price = "0";
            try
            {
                // The barcode is matched against both barcode columns and the standard code
                // against CD_CD_BARCODE; when several items match, ExecuteScalar takes the first
                // row's price.
                object objPrice = tran_Command("SELECT CD_MY_UNIT FROM CDITEM WHERE BARCODE = @BARCODE OR CD_CD_BARCODE = @BARCODE OR CD_CD_BARCODE = @STDCODE",
                    "@BARCODE", barcode, "@STDCODE", stdcode).ExecuteScalar();
                // A missing item or a NULL price leaves price at "0", and the line is still
                // inserted.
                if (objPrice != null && objPrice != DBNull.Value)
                {
                    price = objPrice.ToString();
                }

                // FIXYN 'N' marks the line as not yet taken off stock until Isalefix_Update sets
                // it to 'Y'. The price written here is the one returned, so the caller can add qty
                // × price (for example 2 × 1500 = 3000) to the total for Isalemainprice_Update.
                tran_Command("INSERT INTO SALESUB (SALEDT, SALENO, SEQ, CUSTNO, BARCODE, STDCODE, QTY, PRICE, SALEAMT, FIXYN)"
                    + " VALUES (@SALEDT, @SALENO, @SEQ, @CUSTNO, @BARCODE, @STDCODE, @QTY, @PRICE, @SALEAMT, 'N')",
                    "@SALEDT", saledt, "@SALENO", saleno, "@SEQ", seq, "@CUSTNO", custno, "@BARCODE", barcode, "@STDCODE", stdcode,
                    "@QTY", qty, "@PRICE", price, "@SALEAMT", saleamt).ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 재고 반영: takes the quantity off the item's stock and marks the sale line as applied.
        /// </summary>
        public string Isalefix_Update(string saleno, string barcode, string saledt, string qty)
        {
            try
            {
                // Every stock row whose DRUGCODE belongs to an item with this barcode is reduced;
                // a barcode with no item changes no stock and raises no error. No lower bound is
                // checked, so stock can go below zero.
                tran_Command("UPDATE IMSTOCK SET IM_QT_SALE_DEBIT = IM_QT_SALE_DEBIT - @QTY"
                    + " WHERE DRUGCODE IN (SELECT DRUGCODE FROM CDITEM WHERE BARCODE = @BARCODE OR CD_CD_BARCODE = @BARCODE)",
                    "@QTY", qty, "@BARCODE", barcode).ExecuteNonQuery();
                // Every line of the sale with this barcode is marked, not a single sequence
                // number, so two lines with the same barcode are both set to 'Y'.
                tran_Command("UPDATE SALESUB SET FIXYN = 'Y' WHERE SALEDT = @SALEDT AND SALENO = @SALENO AND BARCODE = @BARCODE",
                    "@SALEDT", saledt, "@SALENO", saleno, "@BARCODE", barcode).ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 판매 메인의 단가 합계 (sum of quantity × item price).
        /// </summary>
        public string Isalemainprice_Update(string saleno, string saledt, string priceamt)
        {
            try
            {
                // Zero matched rows is not treated as an error.
                tran_Command("UPDATE SALEMAIN SET PRICEAMT = @PRICEAMT WHERE SALEDT = @SALEDT AND SALENO = @SALENO",
                    "@PRICEAMT", priceamt, "@SALEDT", saledt, "@SALENO", saleno).ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 판매 결제 (승인) 데이타. appr_type is "1" for a sale alone, "3" for a sale with prescriptions.
        /// </summary>
        public string Isaleappr_Create(string preskey, string saledt, string saleno, string totamt, string cashamt, string totfreeamt, string apprdiv,
            string med_apprdiv, string termno, string freeamt, string pointamt, string appramt, string med_otccashamt, string med_modifydiv,
            string med_cashreceiptno, string appr_type, string health, string health_cardrecno, string etc1, string cashvatamt, string retamt,
            string health_apprdiv, string health_apprno, string etc2, string health_excepfreeamt, string health_cashrecno, string med_excepfreeamt,
            string health_modifydiv, string apprdt, string pubamt, string privamt)
        {
            try
            {
                // A plain insert of one payment row with every argument as a parameter. Nothing is
                // looked up or derived here, so the caller supplies the sale date and the number
                // returned by Isalemain_Create.
                tran_Command("INSERT INTO SALEAPPR (PRESKEY, SALEDT, SALENO, TOTAMT, CASHAMT, TOTFREEAMT, APPRDIV, MED_APPRDIV, TERMNO, FREEAMT, POINTAMT, APPRAMT,"
                    + " MED_OTCCASHAMT, MED_MODIFYDIV, MED_CASHRECEIPTNO, APPR_TYPE, HEALTH, HEALTH_CARDRECNO, ETC1, CASHVATAMT, RETAMT, HEALTH_APPRDIV,"
                    + " HEALTH_APPRNO, ETC2, HEALTH_EXCEPFREEAMT, HEALTH_CASHRECNO, MED_EXCEPFREEAMT, HEALTH_MODIFYDIV, APPRDT, PUBAMT, PRIVAMT)"
                    + " VALUES (@PRESKEY, @SALEDT, @SALENO, @TOTAMT, @CASHAMT, @TOTFREEAMT, @APPRDIV, @MED_APPRDIV, @TERMNO, @FREEAMT, @POINTAMT, @APPRAMT,"
                    + " @MED_OTCCASHAMT, @MED_MODIFYDIV, @MED_CASHRECEIPTNO, @APPR_TYPE, @HEALTH, @HEALTH_CARDRECNO, @ETC1, @CASHVATAMT, @RETAMT, @HEALTH_APPRDIV,"
                    + " @HEALTH_APPRNO, @ETC2, @HEALTH_EXCEPFREEAMT, @HEALTH_CASHRECNO, @MED_EXCEPFREEAMT, @HEALTH_MODIFYDIV, @APPRDT, @PUBAMT, @PRIVAMT)",
                    "@PRESKEY", preskey, "@SALEDT", saledt, "@SALENO", saleno, "@TOTAMT", totamt, "@CASHAMT", cashamt, "@TOTFREEAMT", totfreeamt,
                    "@APPRDIV", apprdiv, "@MED_APPRDIV", med_apprdiv, "@TERMNO", termno, "@FREEAMT", freeamt, "@POINTAMT", pointamt, "@APPRAMT", appramt,
                    "@MED_OTCCASHAMT", med_otccashamt, "@MED_MODIFYDIV", med_modifydiv, "@MED_CASHRECEIPTNO", med_cashreceiptno, "@APPR_TYPE", appr_type,
                    "@HEALTH", health, "@HEALTH_CARDRECNO", health_cardrecno, "@ETC1", etc1, "@CASHVATAMT", cashvatamt, "@RETAMT", retamt,
                    "@HEALTH_APPRDIV", health_apprdiv, "@HEALTH_APPRNO", health_apprno, "@ETC2", etc2, "@HEALTH_EXCEPFREEAMT", health_excepfreeamt,
                    "@HEALTH_CASHRECNO", health_cashrecno, "@MED_EXCEPFREEAMT", med_excepfreeamt, "@HEALTH_MODIFYDIV", health_modifydiv, "@APPRDT", apprdt,
                    "@PUBAMT", pubamt, "@PRIVAMT", privamt).ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 처방전 연동 결제: writes the payment onto the waiting prescription of that serial;
        /// preskey receives its key. A serial not in SALEPRES is an error.
        /// </summary>
        public string Isalepres_Update(string paydt, string serpres, string pubamt, string privamt, string apprdiv, string med_apprdiv, string termno,
            string otcamt, string otcappramt, string pointamt, string med_otccashamt, string med_modifydiv, string med_cashreceiptno, string appr_type,
            string health, string health_cardrecno, string presamt, string retamt, string med_excepfreeamt, string health_excepfreeamt,
            string health_cashrecno, string med_excepfreeamt2, string seq, string health_modifydiv, string apprdt, string payamt, string divapp,
            string etc1, out string preskey)
        {
            preskey = "";
            try
            {
                // All payment columns are overwritten on every row with this serial, whatever they
                // held before.
                int nCount = tran_Command("UPDATE SALEPRES SET PAYDT = @PAYDT, PUBAMT = @PUBAMT, PRIVAMT = @PRIVAMT, APPRDIV = @APPRDIV, MED_APPRDIV = @MED_APPRDIV,"
                    + " TERMNO = @TERMNO, OTCAMT = @OTCAMT, OTCAPPRAMT = @OTCAPPRAMT, POINTAMT = @POINTAMT, MED_OTCCASHAMT = @MED_OTCCASHAMT,"
                    + " MED_MODIFYDIV = @MED_MODIFYDIV, MED_CASHRECEIPTNO = @MED_CASHRECEIPTNO, APPR_TYPE = @APPR_TYPE, HEALTH = @HEALTH,"
                    + " HEALTH_CARDRECNO = @HEALTH_CARDRECNO, PRESAMT = @PRESAMT, RETAMT = @RETAMT, MED_EXCEPFREEAMT = @MED_EXCEPFREEAMT,"
                    + " HEALTH_EXCEPFREEAMT = @HEALTH_EXCEPFREEAMT, HEALTH_CASHRECNO = @HEALTH_CASHRECNO, MED_EXCEPFREEAMT2 = @MED_EXCEPFREEAMT2, SEQ = @SEQ,"
                    + " HEALTH_MODIFYDIV = @HEALTH_MODIFYDIV, APPRDT = @APPRDT, PAYAMT = @PAYAMT, DIVAPP = @DIVAPP, ETC1 = @ETC1 WHERE SERPRES = @SERPRES",
                    "@PAYDT", paydt, "@PUBAMT", pubamt, "@PRIVAMT", privamt, "@APPRDIV", apprdiv, "@MED_APPRDIV", med_apprdiv, "@TERMNO", termno,
                    "@OTCAMT", otcamt, "@OTCAPPRAMT", otcappramt, "@POINTAMT", pointamt, "@MED_OTCCASHAMT", med_otccashamt, "@MED_MODIFYDIV", med_modifydiv,
                    "@MED_CASHRECEIPTNO", med_cashreceiptno, "@APPR_TYPE", appr_type, "@HEALTH", health, "@HEALTH_CARDRECNO", health_cardrecno,
                    "@PRESAMT", presamt, "@RETAMT", retamt, "@MED_EXCEPFREEAMT", med_excepfreeamt, "@HEALTH_EXCEPFREEAMT", health_excepfreeamt,
                    "@HEALTH_CASHRECNO", health_cashrecno, "@MED_EXCEPFREEAMT2", med_excepfreeamt2, "@SEQ", seq, "@HEALTH_MODIFYDIV", health_modifydiv,
                    "@APPRDT", apprdt, "@PAYAMT", payamt, "@DIVAPP", divapp, "@ETC1", etc1, "@SERPRES", serpres).ExecuteNonQuery();
                // Zero rows updated means the serial is unknown; preskey stays empty and the
                // message is returned like any other error.
                if (nCount == 0)
                {
                    return "처방전 " + serpres + " 이(가) 없습니다.";
                }

                // The key is read inside the same transaction, after the update; if several rows
                // share the serial, the first one's key is returned.
                preskey = tran_Command("SELECT PRESKEY FROM SALEPRES WHERE SERPRES = @SERPRES", "@SERPRES", serpres).ExecuteScalar().ToString();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 처방 일련번호: counts the sale date's serial up by one.
        /// </summary>
        public string Isalepreserial_Update(string saledt)
        {
            try
            {
                // The code updates first and inserts only when no row exists. The first call for a
                // date stores 1 and each later call adds one, so the third call leaves 3.
                if (tran_Command("UPDATE PRESERIAL SET SERIALNO = SERIALNO + 1 WHERE SALEDT = @SALEDT", "@SALEDT", saledt).ExecuteNonQuery() == 0)
                {
                    tran_Command("INSERT INTO PRESERIAL (SALEDT, SERIALNO) VALUES (@SALEDT, 1)", "@SALEDT", saledt).ExecuteNonQuery();
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The customer's name of a prescription ("" when unknown).
        /// </summary>
        public string Icusnm_Load(string serpres)
        {
            return name_Load("SELECT CUSNM FROM SALEPRES WHERE SERPRES = @KEY", serpres);
        }

        /// <summary>
        /// The item name of a barcode ("" when unknown).
        /// </summary>
        public string Iplunm_Load(string barcode)
        {
            return name_Load("SELECT GOODSNAME FROM CDITEM WHERE BARCODE = @KEY OR CD_CD_BARCODE = @KEY", barcode);
        }

        private string name_Load(string sql, string key)
        {
            try
            {
                // This is a separate connection outside m_Tran, so names can be read without
                // begin_Tran, and the using block closes it on every path.
                using (SqlConnection conn = new SqlConnection(conn_String()))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@KEY", key);
                    object objName = cmd.ExecuteScalar();
                    // ExecuteScalar gives null when there is no row and DBNull.Value for a NULL
                    // column; both map to "".
                    return objName == null || objName == DBNull.Value ? "" : objName.ToString();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and returns "", the same as an unknown key, so callers
                // cannot tell the two apart.
                clsCommon.errlog_Write(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// The item master with each item's stock, in DRUGCODE order (the columns clsBridgeSave and
        /// clsExcel read).
        /// </summary>
        public bool BarcodeItemList_Load(out DataTable dt)
        {
            // dt is never null: on failure the caller gets an empty table and false.
            dt = new DataTable();
            try
            {
                using (SqlConnection conn = new SqlConnection(conn_String()))
                {
                    // The LEFT JOIN keeps items that have no stock row, and COALESCE gives them 0
                    // stock; an item with several stock rows appears once per row. Fill opens and
                    // closes the connection itself.
                    SqlDataAdapter adapter = new SqlDataAdapter("SELECT A.DRUGCODE, A.CD_CD_BARCODE, A.BARCODE, A.GOODSNAME, A.SPLNAME, A.CD_NM_UNIT, A.PACK,"
                        + " A.CD_MY_UNIT, A.CD_IN_UNIT, COALESCE(B.IM_QT_SALE_DEBIT, 0) AS IM_QT_SALE_DEBIT"
                        + " FROM CDITEM AS A LEFT JOIN IMSTOCK AS B ON A.DRUGCODE = B.DRUGCODE ORDER BY A.DRUGCODE, A.CD_CD_BARCODE", conn);
                    adapter.Fill(dt);
                }
                return true;
            }
            catch (Exception ex)
            {
                clsCommon.errlog_Write(ex.Message);
                return false;
            }
        }
    }
}
