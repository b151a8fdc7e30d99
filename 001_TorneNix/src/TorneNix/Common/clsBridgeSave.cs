/*
 * Reads barcode item rows through clsTrans and sends each row, with the business number from
 * clsCommon.bizno, to clsCloud.URL_Update_Send, one call per row. DB_Bacode_to_Bridge_Save deletes
 * the given file first and then runs GetBacodeData. GetBacodeData strips leading zeros from long
 * standard codes and turns the quantity column into a positive count plus a sign flag. It uses
 * GetBarcode to supply a code when BARCODE is blank. Each step is appended through log_Write to a
 * per-day text file.
 */
using System;
using System.Data;
using System.IO;

namespace TorneNix.Common
{
    class clsBridgeSave
    {
        public static void DB_Bacode_to_Bridge_Save(string filename)
        {
            // File.Delete does nothing when the file is absent, so a first run needs no existing
            // file.
            File.Delete(filename);

            GetBacodeData();
        }


        /// <summary>
        /// Returns false only when the business number is empty or reading it throws. A failed load
        /// skips the loop, and a failed send ends it early, but both still return true. Exceptions
        /// inside the loop are not caught here, for example Convert.ToInt32 on a DBNull unit
        /// column.
        /// </summary>
        private static bool GetBacodeData()
        {
            clsTrans clsdb = new clsTrans();

            log_Write(0, "사업자 번호 가져오기");
            DataTable dt;
            string bizno = "";

            try
            {
                bizno = clsCommon.bizno;
                log_Write(0, bizno);

                if (bizno == "")
                {
                    log_Write(0, "키값 가져오기 실패");
                    return false;
                }

                log_Write(0, "키값 가져오기 성공 : " + bizno);
                log_Write(0, "사업자 번호 : " + bizno);
            }
            catch (Exception ex)
            {
                clsCommon.errlog_Write(ex.Message);
                return false;
            }


            bool bsuc = clsdb.BarcodeItemList_Load(out dt);

            // Holds the DRUGCODE that began the current run of rows, so a row repeating the
            // previous code takes the first branch. Both branches read the same columns; only the
            // else branch records a new code.
            string fdrug_code = "";

            if (bsuc == true)
            {

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string fbarcode = "";
                    string fgoodsname = "";
                    string fsplname = "";
                    string funit = "";
                    string fpack = "";
                    string fmy_unit = "";
                    string fin_unit = "";
                    string fqt_onhand = "";
                    string fstdcode = "";

                    // 상품코드 비교
                    if (dt.Rows[i]["DRUGCODE"].ToString().CompareTo(fdrug_code) == 0)
                    {
                        fstdcode = dt.Rows[i]["CD_CD_BARCODE"].ToString();
                        // 바코드 앞쪽의 '0'을 제거
                        // 20 자리수 이상의 바코드 문제점을 개선
                        if (fstdcode.Length > 20)
                        {
                            int zerocnt = 0;
                            char[] chChars = fstdcode.ToCharArray();
                            foreach (char chChar in chChars)
                            {
                                if (chChar.CompareTo('0') != 0)
                                    break;

                                zerocnt++;
                            }
                            fstdcode = fstdcode.Substring(zerocnt, fstdcode.Length - zerocnt);
                        }

                        fbarcode = dt.Rows[i]["BARCODE"].ToString();
                        fgoodsname = dt.Rows[i]["GOODSNAME"].ToString();
                        fsplname = dt.Rows[i]["SPLNAME"].ToString();
                        funit = dt.Rows[i]["CD_NM_UNIT"].ToString();
                        fpack = dt.Rows[i]["PACK"].ToString();
                        fmy_unit = Convert.ToInt32(dt.Rows[i]["CD_MY_UNIT"]).ToString();
                        fin_unit = Convert.ToInt32(dt.Rows[i]["CD_IN_UNIT"]).ToString();
                        fqt_onhand = dt.Rows[i]["IM_QT_SALE_DEBIT"].ToString();

                    }
                    else
                    {
                        fdrug_code = dt.Rows[i]["DRUGCODE"].ToString();
                        fstdcode = dt.Rows[i]["CD_CD_BARCODE"].ToString();

                        // 바코드 앞쪽의 '0'을 제거
                        if (fstdcode.Length > 20)
                        {
                            int zerocnt = 0;
                            char[] chChars = fstdcode.ToCharArray();
                            foreach (char chChar in chChars)
                            {
                                if (chChar.CompareTo('0') != 0)
                                    break;

                                zerocnt++;
                            }
                            fstdcode = fstdcode.Substring(zerocnt, fstdcode.Length - zerocnt);
                        }

                        fbarcode = dt.Rows[i]["BARCODE"].ToString();
                        fgoodsname = dt.Rows[i]["GOODSNAME"].ToString();
                        fsplname = dt.Rows[i]["SPLNAME"].ToString();
                        funit = dt.Rows[i]["CD_NM_UNIT"].ToString();
                        fpack = dt.Rows[i]["PACK"].ToString();
                        fmy_unit = Convert.ToInt32(dt.Rows[i]["CD_MY_UNIT"]).ToString();
                        fin_unit = Convert.ToInt32(dt.Rows[i]["CD_IN_UNIT"]).ToString();
                        fqt_onhand = dt.Rows[i]["IM_QT_SALE_DEBIT"].ToString();

                    }

                    // The fstdcode sent below is the zero-stripped code itself. GetBarcode's
                    // result is used only when BARCODE is blank after trimming.
                    string data = GetBarcode(fstdcode);

                    string Barcode = fbarcode;

                    Barcode = Barcode.Trim();

                    if (String.IsNullOrEmpty(Barcode))
                        Barcode = data;

                    int count = 0;

                    if (fpack != null)
                    {
                        // An empty IM_QT_SALE_DEBIT counts as 0 and a decimal one as its whole part.
                        double dCount = 0;
                        double.TryParse(fqt_onhand, out dCount);
                        count = (int)dCount;

                        // A negative quantity is sent as its absolute value with flag "1". For
                        // example, "-3.7" casts to -3 because the int cast truncates toward zero,
                        // so 3 is sent with "1"; "5" is sent as 5 with "0".
                        if (count >= 0)
                            fqt_onhand = "0";
                        else
                        {
                            count = count * -1;
                            fqt_onhand = "1";
                        }
                    }
                    else
                    {
                        count = 0;
                        fqt_onhand = "0";
                    }

                    // The first send that returns false ends the loop, so later rows are not sent.
                    if (clsCloud.URL_Update_Send(bizno, Barcode, fstdcode, fgoodsname, fsplname, count.ToString(), fin_unit, fmy_unit, fqt_onhand) == false)
                        break;
                }

            }


            return true;

        }

        /// <summary>
        /// presDiv 0 and 1 choose a timestamped approval or cancel tag, and any other value writes
        /// the bare message. AppendAllText creates the day's file if needed but throws if the fixed
        /// log directory is missing.
        /// </summary>
        private static void log_Write(int presDiv, string message)
        {
            string strLogType = "";
            string logpath = "C:\\Sylario\\log\\";

            if (presDiv == 0)
            {
                strLogType = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + " [PM2000 승인] ";
            }
            else if (presDiv == 1)
            {
                strLogType = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + " [PM2000 취소] ";
            }

            // One file per calendar day, with the time on a 24-hour clock.
            string logfile = string.Format("{0:yyyyMMdd}", DateTime.Now) + ".txt";

            File.AppendAllText(logpath + logfile, strLogType + message + "\r\n");
        }


        /// <summary>
        /// Cuts a 13-character code out of a longer one when "880" sits at the expected offset.
        /// Otherwise it returns the input unchanged, including 13-character codes not starting with
        /// "880" and every 17-character code.
        /// </summary>
        private static string GetBarcode(string strOriginal)
        {
            log_Write(0, strOriginal);

            string strReturn = "";
            int nNumber = strOriginal.Length;

            if (nNumber <= 0)
                return "";


            // Math.Min keeps Substring in range for codes shorter than 3 characters.
            log_Write(0, strOriginal.Substring(0, Math.Min(nNumber, 3)).CompareTo("880").ToString());

            log_Write(0, nNumber.ToString());


            if (nNumber < 13)
            {
                log_Write(0, "nNumber < 13");
                log_Write(0, "strOriginal : " + strOriginal);
                strReturn = strOriginal;
            }
            else if (nNumber == 13 && strOriginal.Substring(0, 3).Equals("880"))
            {
                log_Write(0, "nNumber == 13");
                log_Write(0, "strOriginal : " + strOriginal);
                strReturn = strOriginal;
            }
            else if (nNumber == 14 && strOriginal.Substring(1, 3).CompareTo("880") == 0)
            {
                log_Write(0, "nNumber == 14");
                log_Write(0, "Barcode : " + strOriginal.Substring(1, 13) + "/strOriginal : " + strOriginal);
                strReturn = strOriginal.Substring(1, 13);
            }
            else if (nNumber == 15 && strOriginal.Substring(2, 3).CompareTo("880") == 0)
            {
                log_Write(0, "nNumber == 15");
                log_Write(0, "Barcode : " + strOriginal.Substring(2, 13) + "/strOriginal : " + strOriginal);
                strReturn = strOriginal.Substring(2, 13);
            }
            else if (nNumber == 16 && strOriginal.Substring(3, 3).CompareTo("880") == 0)
            {
                log_Write(0, "nNumber == 16");
                log_Write(0, "Barcode : " + strOriginal.Substring(3, 13) + "/strOriginal : " + strOriginal);
                strReturn = strOriginal.Substring(3, 13);
            }
            else if (nNumber > 17 && strOriginal.Substring(16, 2).CompareTo("17") == 0 &&
                strOriginal.Substring(0, 2).CompareTo("01") == 0)
            {
                log_Write(0, "nNumber == 17");
                log_Write(0, "Barcode : " + strOriginal.Substring(3, 13) + "/strOriginal : " + strOriginal);
                strReturn = strOriginal.Substring(3, 13);
            }
            else
            {
                log_Write(0, "else");
                log_Write(0, "strOriginal : " + strOriginal);
                strReturn = strOriginal;
            }

            return strReturn;
        }

    }
}
