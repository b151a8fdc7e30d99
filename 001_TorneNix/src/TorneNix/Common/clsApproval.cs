using System;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace TorneNix.Common
{
    /// <summary>
    /// Holds only static members. Calls share no state beyond the files, INI settings and database
    /// they touch.
    /// </summary>
    class clsApproval
    {
        /// <summary>
        /// Returns true only when the file parses and the database step either succeeds or is
        /// skipped. It returns false on an empty file, on any exception outside the database loop,
        /// or when the database step fails twice. filename must hold at least two lines. apprdt
        /// must have at least eight characters, because its first eight become the sale date used
        /// by every database call. reData receives the raw lines before the file is deleted, so the
        /// caller keeps them even after a later failure.
        /// </summary>
        public static bool approval_PM2000(string filename, string apprdt, ref string[] reData)
        {

            bool bRtn = false;

            try
            {

                // nRetryCnt counts failed database passes and bReTryFlag keeps the while loop
                // below going. bFlag marks a pass that failed part way, so the checks after each
                // inner loop roll back and restart.
                int nRetryCnt = 0;
                bool bFlag = false;
                bool bReTryFlag = true;

                // Encoding.Default is the system's ANSI code page, so the terminal file must use
                // that encoding for the '‡' split to find its fields.
                string[] strLines = System.IO.File.ReadAllLines(filename, System.Text.Encoding.Default);

                // An empty file returns false before reData is set and before deletion, so the
                // file stays where it is.
                if (strLines.Length == 0)
                {
                    log_Write(0, "단말기 파일내용이 없습니다.");
                    return bRtn;
                }

                reData = strLines;
                // Every raw line is logged before the file is deleted, so apart from reData the
                // log is the only copy left on disk.
                foreach (string strline in strLines)
                {
                    log_Write(0, strline);
                }

                // The file is deleted before any parsing or saving. A parse or database error
                // later on leaves no file to process again.
                File.Delete(filename);

                log_Write(0, "단말기 파일 삭제가 완료 되었습니다.");
                // Sale line fields are: 0 cashier, 1 customer, 2 otc amount, 3 VAT, 4 discount, 5
                // product count, then five fields per product starting at index 6.
                string[] saledata = strLines[0].Split('‡');      // 판매 내역
                clsSaleData saledatastrt = new clsSaleData();
                // An empty products array keeps products.Length readable for logging and for the
                // cloud send when no sale line is parsed.
                saledatastrt.products = new clsProduct[0];
                int nSaledateCnt = 0;

                // A sale line without any '‡' means there are no over-the-counter items. In that
                // case nSaledateCnt stays 0 and saledatastrt stays an empty sale with no products.
                if (saledata.Length > 1) {
                    log_Write(0, "nSaledateCnt : " + nSaledateCnt.ToString());
                    // The same field sizes the array in saledata_Set, so the product loop below
                    // and the array always agree on the count. When the count is 0, the product
                    // path is skipped and the prescription-only path may run.
                    nSaledateCnt = int.Parse(saledata[5]);
                }
                log_Write(0, "판매 내역");
                if (saledata.Length > 1) {
                    // saledata_Set throws when the line has fewer fields than its product count
                    // needs. The outer catch then returns false.
                    saledatastrt = saledata_Set(saledata);
                }
                log_Write(0, "수납 내역");
                string[] sunabdata = strLines[1].Split('‡');     // 수납 내역
                // sunabdata_Set may also replace empty prescription totals and fill the total
                // field, both of which are used further down.
                clsSunabData sunabStrt = sunabdata_Set(sunabdata);
                log_Write(0, "정보 넣기 완료");

                // The first eight characters of apprdt are the sale date for every database call
                // below. A shorter apprdt throws into the outer catch.
                string strSunabDat = apprdt.Substring(0, 8);
                // Each variable from here on is filled by the payment branch below. It is then
                // passed by position to Isaleappr_Create, Isalepres_Update and ExcelSaveEx, so
                // follow the assignments rather than the names. For example, for a card the sale
                // date goes into med_otccashamt.
                double dTotAmt = 0;
                double dTotFreeAmt = 0;
                double dFreeAmt = 0;
                double dCashAmt = 0;
                double dCashVatAmt = 0;
                double dAppr = 0;
                double dRetAmt = 0;
                string apprdiv = "";
                string med_apprdiv = "";
                string med_modifydiv = "";
                string med_excepfreeamt = "";
                string med_otccashamt = "";
                string med_cashreceiptno = "";
                string health = "";
                string health_apprdiv = "";
                string health_modifydiv = "";
                string health_excepfreeamt = "";
                string health_cardrecno = "";
                string health_moneydiv = "";
                string health_cashrecno = "";
                string health_apprno = "";


                if (sunabStrt.divapp.Equals("P")) // 제로페이 결제
                {
                    log_Write(0, "P");
                    // Kind "P" puts the amounts in the cash fields. dCashAmt is otc plus VAT,
                    // dCashVatAmt the otc part and dRetAmt the VAT part. For example, otcamt 10000
                    // and vatamt 1000 give 11000, 10000 and 1000.
                    dCashAmt = double.Parse(sunabStrt.otcamt) + double.Parse(sunabStrt.vatamt);
                    dCashVatAmt = double.Parse(sunabStrt.otcamt);
                    dRetAmt = double.Parse(sunabStrt.vatamt);
                    health_cardrecno = strSunabDat;
                    health_cashrecno = sunabStrt.apprno;
                    health_modifydiv = "A";
                    health = "KIC";
                }
                else if (sunabStrt.divapp.Equals("C")) // 신용카드 결제
                {
                    log_Write(0, "C");
                    // A card splits the same way, but into dTotAmt, dFreeAmt and dAppr instead of
                    // the cash fields. apprdiv is set to "D1" only here, so every other kind
                    // passes an empty apprdiv.
                    dTotAmt = double.Parse(sunabStrt.otcamt) + double.Parse(sunabStrt.vatamt);
                    dFreeAmt = double.Parse(sunabStrt.otcamt);
                    dAppr = double.Parse(sunabStrt.vatamt);
                    // For a card, the card number goes to med_apprdiv and the approval number to
                    // med_cashreceiptno.
                    med_apprdiv = sunabStrt.cardno;
                    apprdiv = "D1";
                    health = "KIC";
                    med_otccashamt = strSunabDat; // 전표번호
                    health_modifydiv = "1";
                    med_modifydiv = "1";
                    med_cashreceiptno = sunabStrt.apprno;
                }
                else // 현찰 결제, 선불카드
                {
                    // Every other kind, "H" included, takes the same cash split as "P". It also
                    // gets fields that only this branch sets.
                    dCashAmt = double.Parse(sunabStrt.otcamt) + double.Parse(sunabStrt.vatamt);
                    dCashVatAmt = double.Parse(sunabStrt.otcamt);
                    dRetAmt = double.Parse(sunabStrt.vatamt);
                    med_excepfreeamt = "KIC";
                    health_cardrecno = strSunabDat;
                    
                    log_Write(0, "H");
                    if (sunabStrt.divapp.Equals("H")) // 선불카드
                    {
                        health_apprdiv = "0";
                    }
                    else // 현찰 결제, 삼성페이 , 카카오 페이
                    {
                        health_apprdiv = "1";
                    }

                    // For these kinds, cardno goes to health_apprno and apprno to
                    // health_cashrecno. health_moneydiv is set only in this branch and is passed
                    // only to the spreadsheet.
                    health_apprno = sunabStrt.cardno;
                    health_cashrecno = sunabStrt.apprno;
                    health_moneydiv = "1";
                    health_excepfreeamt = "1";
                    health_modifydiv = "2";
                }

                log_Write(0, "구조체 저장을 완료 하였습니다.");

                // Defaults when a key is absent: the database step is off, the cloud step is off,
                // and the spreadsheet step is on.
                bool bPresState = false;
                bool bPharmState = false;
                bool bPresUseState = true;

                string sSettingPath;
                string sHomePath = "";

                // The INI file is read from a fixed install folder whose Program Files root
                // depends on what clsCommon.Is64Bit reports.
                if (clsCommon.Is64Bit()) {
                    sHomePath = "C:\\Program Files (x86)\\(주)melvano\\팜게이트웨이\\";
                }
                else {
                    sHomePath = "C:\\Program Files\\(주)melvano\\팜게이트웨이\\";
                }

                sSettingPath = sHomePath + "Pharmpay.ini";
                // KeyExists is checked before each Read, so a missing key keeps the default set
                // above.
                clsINI clsINICls = new clsINI(sSettingPath);

                // Default spreadsheet folder. It is replaced by the INI path only when the Excel
                // switch is on.
                sSettingPath = "C:\\SYLARIO\\EXCEL";

                // Pharmpay.ini 로드
                if (clsINICls.KeyExists("처방전방식설정", "캣포스 설정"))
                {
                    // Each of the three switches is off only for exactly "N". Any other value,
                    // including empty text, turns it on.
                    if (clsINICls.Read("처방전방식설정", "캣포스 설정").Equals("N"))
                    {
                        bPresState = false;
                    }
                    else
                    {
                        bPresState = true;
                    }
                }

                if (clsINICls.KeyExists("엑셀방식설정", "캣포스 설정"))
                {
                    if (clsINICls.Read("엑셀방식설정", "캣포스 설정").Equals("N"))
                    {
                        bPresUseState = false;
                    }
                    else
                    {
                        // clsCommon.excel_Close runs as soon as the Excel switch is found on,
                        // before the folder is read and long before the spreadsheet write.
                        clsCommon.excel_Close();
                        bPresUseState = true;
                        sSettingPath = clsINICls.Read("엑셀방식경로", "캣포스 설정");
                    }
                }

                if (clsINICls.KeyExists("클라우드방식설정", "캣포스 설정"))
                {
                    if (clsINICls.Read("클라우드방식설정", "캣포스 설정").Equals("N"))
                    {
                        bPharmState = false;
                        log_Write(0, "클라우드방식 N");
                    }
                    else
                    {
                        log_Write(0, "클라우드방식 Y");
                        bPharmState = true;
                    }
                }
                
                // Only two cases reach the database: products on the sale line, or no products but
                // at least one prescription. A payment with neither writes nothing here and the
                // loop ends after one pass.
                if (bPresState == true)
                {
                    // Retry loop. Each pass opens a new transaction. A failure rolls back, and
                    // sets bReTryFlag and bFlag only while nRetryCnt is 0. A second failure
                    // returns false, so there are at most two attempts.
                    while (bReTryFlag)
                    {
                        // Both flags are cleared at the start of every pass, so only a failure in
                        // the current pass can ask for another.
                        bFlag = false;
                        bReTryFlag = false;

                        // Product path: one transaction creates the sale header and one sale line
                        // plus stock update per product. It then sets the header price and writes
                        // either a plain approval or one update per prescription plus an approval.
                        // The serial update and the commit come last.
                        if (nSaledateCnt > 0)
                        {
                            log_Write(0, "일반약 판매내역이 있으면 전표를 생성한다");
                            // For example, otcamt 10000, vatamt 1000 and disamt 500 give
                            // dSaleTotAmt 11500 and dSaleAmt 11000. An empty amount throws here,
                            // outside the inner try, so it ends in the outer catch with false.
                            double dSaleTotAmt = double.Parse(saledatastrt.otcamt) + double.Parse(saledatastrt.vatamt) + double.Parse(saledatastrt.disamt);
                            double dSaleAmt = double.Parse(saledatastrt.otcamt) + double.Parse(saledatastrt.vatamt);
                            // dSaleVatAmt is set only for a card payment and stays 0 otherwise. It
                            // feeds two amount arguments of Isalepres_Update.
                            double dSaleVatAmt = 0;

                            if (sunabStrt.divapp.Equals("C")) {
                                dSaleVatAmt = double.Parse(saledatastrt.otcamt);
                                double dSaleFreeAmt = double.Parse(saledatastrt.vatamt);
                            }
                            else {
                                double dSaleFreeAmt = double.Parse(saledatastrt.otcamt);
                                double dSaleFreeVatAmt = double.Parse(saledatastrt.vatamt);
                            }

                            string strSaleNo = "";
                            // Each pass creates a new clsTrans, so a retry starts a fresh
                            // transaction after the failed one is rolled back.
                            clsTrans sqlTransactionDb = new clsTrans();
                            try
                            {
                                // Every database call after this runs in this one transaction
                                // until commit_Tran or a rollback.
                                sqlTransactionDb.begin_Tran();

                                // 판매 메인 테이블에 입력
                                string sRetDiv = sqlTransactionDb.Isalemain_Create(strSunabDat, saledatastrt.customer, saledatastrt.salecasher, dSaleTotAmt.ToString(), saledatastrt.disamt, dSaleAmt.ToString(), "0", "0", saledatastrt.otcamt, saledatastrt.vatamt, "0", out strSaleNo);
                                // Each clsTrans call reports success with empty text and failure
                                // with its error text. Isalemain_Create also returns the new sale
                                // number in strSaleNo, which every later call of this pass uses.
                                if (!sRetDiv.Equals(""))
                                {
                                    log_Write(0, "Main 전표 저장 중 오류\r\n" + sRetDiv);
                                    sqlTransactionDb.rollback_Tran();
                                    if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                    {
                                        bRtn = false;
                                        return bRtn;
                                    }
                                    else
                                    {
                                        // On the first failure, count it and ask for one more
                                        // pass. nRetryCnt is shared by every failure point, so any
                                        // two failures in total end the method with false.
                                        bReTryFlag = true;
                                        bFlag = true;
                                        nRetryCnt++;
                                    }
                                    // continue returns to the while test, where bReTryFlag decides
                                    // whether a second pass starts.
                                    continue;
                                }

                                // bFlag is reset at the top of each pass, so it is never true at
                                // this point.
                                if (bFlag == true)
                                {
                                    sqlTransactionDb.rollback_Tran();
                                    log_Write(0, "Sub 전표 저장 중 오류 실패로 rollback_Tran()\r\n");
                                    continue;
                                }

                                bReTryFlag = false;
                                log_Write(0, "Main 전표 저장을 완료 하였습니다.");
                                double dTotPrice = 0;
                                log_Write(0, saledatastrt.products.Length.ToString());
                                log_Write(0, saledatastrt.products.Length.ToString());
                                // Products are visited in file order and numbered from 1 through
                                // nCnt + 1 for Isalesub_Create.
                                for (int nCnt = 0; nCnt < nSaledateCnt; nCnt++)
                                {
                                    clsProduct cls_Data_Product = saledatastrt.products[nCnt];
                                    string strPrice = "0";
                                    // 사용-> 0002220240234123134213415  
                                    if (cls_Data_Product.barcode.Length > 20)
                                    {
                                        // Barcodes longer than 20 characters lose all their
                                        // leading '0' characters. For example, a 23-character
                                        // barcode starting with "000" keeps its last 20
                                        // characters, and an all-zero barcode becomes empty.
                                        int nNum = 0; //카운팅
                                        // 문자열을 char 배열로 변환하여 특정 문자를 찾습니다.
                                        char[] charArray = cls_Data_Product.barcode.ToCharArray();
                                        foreach (char value in charArray)
                                        {
                                            if (value.CompareTo('0') != 0)
                                            {
                                                break;
                                            }
                                            nNum++;
                                        }
                                        // "0"를 제거한 새로운 문자열을 생성
                                        string cleanedString = cls_Data_Product.barcode.Substring(nNum, cls_Data_Product.barcode.Length - nNum);
                                        // The trimmed value replaces the barcode in the product
                                        // object itself, so later calls, the cloud send and the
                                        // spreadsheet all see it.
                                        cls_Data_Product.barcode = cleanedString;
                                    }

                                    // GetBarcode gives the form passed as the second barcode
                                    // argument, while the stored barcode goes as the first.
                                    string sBarCode = GetBarcode(cls_Data_Product.barcode);
                                    if (cls_Data_Product.barcode == "")
                                    {
                                        // Reached only for an empty barcode. GetBarcode has
                                        // already returned "" for it, so sBarCode does not change
                                        // and only the log line is added.
                                        sBarCode = cls_Data_Product.barcode;
                                        log_Write(0, "바코드" + cls_Data_Product.barcode.Trim() + "가 규격에 맞지 않습니다.");
                                    }
                                    // strPrice comes back from Isalesub_Create and is used for the
                                    // header price below.
                                    sRetDiv = sqlTransactionDb.Isalesub_Create(strSaleNo, strSunabDat, saledatastrt.customer, cls_Data_Product.saleamt, cls_Data_Product.qty
                                        , (nCnt + 1).ToString(), cls_Data_Product.barcode, sBarCode, out strPrice);

                                    if (!sRetDiv.Equals(""))
                                    {
                                        log_Write(0, "Sub 전표 저장 중 오류\r\n" + sRetDiv);
                                        sqlTransactionDb.rollback_Tran();
                                        if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                        {
                                            bRtn = false;
                                            return bRtn;
                                        }
                                        else
                                        {
                                            bReTryFlag = true;
                                            bFlag = true;
                                            nRetryCnt++;
                                        }
                                        // break only leaves the product loop. The bFlag check
                                        // after the loop then does the rollback and starts the
                                        // retry.
                                        break;
                                    }

                                    bReTryFlag = false;
                                    // For example, qty "2" with a returned price of "1500" adds
                                    // 3000 to dTotPrice. An empty qty or a non-numeric price
                                    // throws, and the inner catch then treats it like a returned
                                    // error.
                                    dTotPrice = dTotPrice + double.Parse(cls_Data_Product.qty) * double.Parse(strPrice);
                                    // Stock is adjusted per product right after its sale line and
                                    // inside the same transaction, so a rollback undoes both.
                                    sRetDiv = sqlTransactionDb.Isalefix_Update(strSaleNo, cls_Data_Product.barcode, strSunabDat, cls_Data_Product.qty);
                                    if (!sRetDiv.Equals(""))
                                    {
                                        log_Write(0, cls_Data_Product.barcode + " 의 재고 저장 중 오류\r\n" + sRetDiv);
                                        sqlTransactionDb.rollback_Tran();
                                        if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                        {
                                            bRtn = false;
                                            return bRtn;
                                        }
                                        else
                                        {
                                            bReTryFlag = true;
                                            bFlag = true;
                                            nRetryCnt++;
                                        }
                                        // As with the sale-line failure, break only leaves the
                                        // product loop, and the bFlag check below restarts the
                                        // pass.
                                        break;
                                    }
                                    else
                                    {
                                        bReTryFlag = false;
                                        log_Write(0, cls_Data_Product.barcode + " 의 재고 반영을 완료 하였습니다.");
                                    }
                                }

                                // bFlag here means the product loop stopped on a failure. The pass
                                // then restarts through continue without writing the header price.
                                if (bFlag == true)
                                {
                                    sqlTransactionDb.rollback_Tran();
                                    log_Write(0, "오류로 인한 rollback_Tran()\r\n");
                                    continue;
                                }

                                // The header price is the sum of qty times returned price, not the
                                // amounts from the file.
                                sqlTransactionDb.Isalemainprice_Update(strSaleNo, strSunabDat, dTotPrice.ToString());
                                log_Write(0, "전표 생성을 완료하였습니다.");

                                if (sunabStrt.presData.Length == 0) // 약품은 있는데 처방건이 없을 경우
                                {
                                    // Without prescriptions, one approval record is written with
                                    // the key "0000000000" and record type "1". It carries
                                    // dCashVatAmt where the prescription path passes
                                    // sunabStrt.total, and the full apprdt instead of only its
                                    // date part.
                                    log_Write(0, "약품은 있는데 처방건이 없을 경우");
                                    sRetDiv = sqlTransactionDb.Isaleappr_Create("0000000000", strSunabDat, strSaleNo, dTotAmt.ToString(), dCashAmt.ToString(), dTotFreeAmt.ToString()
                                        , apprdiv, med_apprdiv, sunabStrt.termno, dFreeAmt.ToString(), "0", dAppr.ToString()
                                        , med_otccashamt, med_modifydiv, med_cashreceiptno, "1", health, health_cardrecno, "", dCashVatAmt.ToString(), dRetAmt.ToString()
                                        , health_apprdiv, health_apprno, "", health_excepfreeamt, health_cashrecno, med_excepfreeamt, health_modifydiv, sunabStrt.apprdt
                                        , "0", "0");

                                    if (!sRetDiv.Equals(""))
                                    {
                                        log_Write(0, "판매 결제데이타 저장 중 오류\r\n" + sRetDiv);
                                        sqlTransactionDb.rollback_Tran();
                                        if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                        {
                                            bRtn = false;
                                            return bRtn;
                                        }
                                        else
                                        {
                                            bReTryFlag = true;
                                            bFlag = true;
                                            nRetryCnt++;
                                        }
                                        // This continue leaves bFlag set. The next pass clears it
                                        // at the top.
                                        continue;
                                    }

                                    bReTryFlag = false;
                                }
                                else // 약품 있고 처방건이 있을 경우
                                {
                                    log_Write(0, "약품 있고 처방건이 있을 경우");
                                    // strSeq stays "2" for every prescription on this path, unlike
                                    // the prescription-only path where the first prescription gets
                                    // "1".
                                    string strSeq = "2";
                                    string strPres = "";

                                    double dPubAmt = 0;
                                    double dPrivAmt = 0;

                                    
                                    // Each prescription is updated by its serial number. strPres
                                    // holds what the last successful call returned and becomes the
                                    // key of the approval record below.
                                    foreach (clsPres cls_Data_Pres in sunabStrt.presData)
                                    {
                                        double dPresAmt = sunabStrt.divapp.Equals("C") ? double.Parse(cls_Data_Pres.totamt) : double.Parse(cls_Data_Pres.totamt);

                                        // dSaleVatAmt fills both amount arguments, so a card sends
                                        // the sale line's otc amount and other kinds send 0. Each
                                        // prescription's own totamt is passed as well.
                                        sRetDiv = sqlTransactionDb.Isalepres_Update(sunabStrt.apprdt.Substring(0, 8), cls_Data_Pres.serpres, "0", "0", apprdiv, med_apprdiv, sunabStrt.termno, dSaleVatAmt.ToString(), dSaleVatAmt.ToString()
                                            , "0", med_otccashamt, med_modifydiv, med_cashreceiptno, "1", health, health_cardrecno, cls_Data_Pres.totamt, "0", med_excepfreeamt, health_excepfreeamt
                                            , health_cashrecno, med_excepfreeamt, strSeq, health_modifydiv, sunabStrt.apprdt, "0", sunabStrt.divapp, "", out strPres);
                                        if (!sRetDiv.Equals(""))
                                        {
                                            log_Write(0, "처방전 연동 결제 작업 중 오류\r\n" + sRetDiv);
                                            sqlTransactionDb.rollback_Tran();
                                            if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                            {
                                                bRtn = false;
                                                return bRtn;
                                            }
                                            else
                                            {
                                                bReTryFlag = true;
                                                bFlag = true;
                                                nRetryCnt++;
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            bReTryFlag = false;
                                        }
                                    }

                                    // A break out of the prescription loop lands here. The pass
                                    // rolls back and restarts without writing the approval record.
                                    if (bFlag)
                                    {
                                        sqlTransactionDb.rollback_Tran();
                                        log_Write(0, "오류로 인한 rollback_Tran()\r\n");
                                        continue;
                                    }

                                    double dMedCashAmt = 0;
                                    double dMedFreeAmt = 0;

                                    // etcamt goes into dPubAmt for a card and into dPrivAmt
                                    // otherwise. For example, etcamt 4000 with a card gives 4000
                                    // and 0.
                                    if (sunabStrt.divapp.Equals("C"))
                                    {
                                        dMedCashAmt = double.Parse(sunabStrt.etcamt);
                                    }
                                    else
                                    {
                                        dMedFreeAmt = double.Parse(sunabStrt.etcamt);
                                    }

                                    dPubAmt = dPubAmt + dMedCashAmt;
                                    dPrivAmt = dPrivAmt + dMedFreeAmt;

                                    // Approval record of type "3". It carries sunabStrt.total,
                                    // which sunabdata_Set fills only when a prescription total was
                                    // empty in the file, and only the date part of apprdt.
                                    sRetDiv = sqlTransactionDb.Isaleappr_Create(strPres, strSunabDat, strSaleNo, dTotAmt.ToString(), dCashAmt.ToString(), dTotFreeAmt.ToString()
                                        , apprdiv, med_apprdiv, sunabStrt.termno, dFreeAmt.ToString(), "0", dAppr.ToString(),
                                        med_otccashamt, med_modifydiv, med_cashreceiptno, "3", health, health_cardrecno, "", sunabStrt.total, dRetAmt.ToString()
                                        , health_apprdiv, health_apprno, "", health_excepfreeamt, health_cashrecno, med_excepfreeamt, health_modifydiv, sunabStrt.apprdt.Substring(0, 8)
                                        , dPubAmt.ToString(), dPrivAmt.ToString());

                                    if (!sRetDiv.Equals(""))
                                    {
                                        log_Write(0, "판매 결제데이타 저장 중 오류\r\n" + sRetDiv);
                                        sqlTransactionDb.rollback_Tran();
                                        if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                        {
                                            bRtn = false;
                                            return bRtn;
                                        }
                                        else
                                        {
                                            bReTryFlag = true;
                                            bFlag = true;
                                            nRetryCnt++;
                                        }
                                        continue;
                                    }

                                    bReTryFlag = false;
                                    log_Write(0, "처방전 연동 결제 작업을 완료 하였습니다.");
                                }

                                if (bFlag)
                                {
                                    sqlTransactionDb.rollback_Tran();
                                    log_Write(0, "오류로 인한 rollback_Tran()\r\n");
                                    continue;
                                }

                                log_Write(0, "일반약 판매 작업을 완료 하였습니다.");
                                // The serial update takes only the sale date and runs last, just
                                // before the commit.
                                sRetDiv = sqlTransactionDb.Isalepreserial_Update(strSunabDat);
                                if (!sRetDiv.Equals(""))
                                {
                                    log_Write(0, "PRESERIAL 저장 중 오류\r\n" + sRetDiv);
                                    sqlTransactionDb.rollback_Tran();
                                    if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                    {
                                        bRtn = false;
                                        return bRtn;
                                    }
                                    else
                                    {
                                        bReTryFlag = true;
                                        bFlag = true;
                                        nRetryCnt++;
                                    }
                                    continue;
                                }

                                if (bFlag)
                                {
                                    sqlTransactionDb.rollback_Tran();
                                    log_Write(0, "오류로 인한 rollback_Tran()\r\n");
                                    continue;
                                }

                                bReTryFlag = false;
                                log_Write(0, "PRESERIAL 저장을 완료 하였습니다.");
                                // Commit happens only when every call in this pass returned empty
                                // text.
                                sqlTransactionDb.commit_Tran();
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the pass, such as a number that fails to parse,
                                // rolls back and counts toward the same limit of one retry as a
                                // returned error.
                                sqlTransactionDb.rollback_Tran();
                                clsCommon.errlog_Write(ex.Message);
                                if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                {
                                    bRtn = false;
                                    return bRtn;
                                }
                                else
                                {
                                    bReTryFlag = true;
                                    bFlag = true;
                                    nRetryCnt++;
                                }
                                continue;
                            }

                            // Reached only after a commit, because every failure above leaves
                            // through continue or return. bFlag is false here and the loop ends.
                            if (bFlag)
                            {
                                sqlTransactionDb.rollback_Tran();
                                log_Write(0, "오류로 인한 rollback_Tran()\r\n");
                            }
                            else
                            {
                                bReTryFlag = false;
                            }
                        }
                        else if (sunabStrt.presData.Length > 0) // 처방건만 있는 결제일 경우.
                        {
                            // Prescription-only path: no sale header and no sale number. There is
                            // one Isalepres_Update per prescription inside one transaction.
                            log_Write(0, "처방건만 있는 결제일 경우.");
                            clsTrans sqlTransactionDb = new clsTrans();
                            try
                            {
                                // Every prescription update shares this transaction, so either all
                                // of them commit or none do.
                                sqlTransactionDb.begin_Tran();
                                int nPresCount = 2;
                                string strSeq = "1";
                                string strPres = "";
                                
                                foreach (clsPres cls_Data_Pres in sunabStrt.presData)
                                {
                                    double dPrivAmt = 0;
                                    string presAmt = cls_Data_Pres.totamt;
                                    string payAmt = cls_Data_Pres.totamt;
                                    log_Write(0, "토탈 값 : " + cls_Data_Pres.totamt);
                                    // Only the first prescription gets strSeq "1" and keeps its
                                    // total. Every later one is sent with payAmt "0", while
                                    // presAmt carries its original value. The stored totamt is
                                    // left as it is for a retry and the cloud and spreadsheet.
                                    if (strSeq.CompareTo("2") == 0)
                                    {
                                        log_Write(0, cls_Data_Pres.totamt);
                                        payAmt = "0";
                                        log_Write(0, payAmt);
                                    }
                                    // Apart from presAmt and payAmt, the amount arguments here are
                                    // 0. For example, prescriptions of 30000 and 20000 send payAmt
                                    // 30000 then 0, with presAmt 30000 and 20000.
                                    string sRetDiv = sqlTransactionDb.Isalepres_Update(sunabStrt.apprdt.Substring(0, 8), cls_Data_Pres.serpres, "0", "0", apprdiv, med_apprdiv, sunabStrt.termno, dPrivAmt.ToString(), dPrivAmt.ToString()
                                            , "0", med_otccashamt, med_modifydiv, med_cashreceiptno, "1", health, health_cardrecno, presAmt, "0", med_excepfreeamt, health_excepfreeamt
                                            , health_cashrecno, med_excepfreeamt, strSeq, health_modifydiv, sunabStrt.apprdt, payAmt, sunabStrt.divapp, "", out strPres);
                                    if (!sRetDiv.Equals(""))
                                    {
                                        log_Write(0, "처방전 연동 결제 작업 중 오류\r\n" + sRetDiv);
                                        sqlTransactionDb.rollback_Tran();
                                        if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                        {
                                            bRtn = false;
                                            return bRtn;
                                        }
                                        else
                                        {
                                            bReTryFlag = true;
                                            bFlag = true;
                                            nRetryCnt++;
                                        }
                                        break;
                                    }
                                    bReTryFlag = false;
                                    nPresCount--;
                                    // Set after the first successful update. strSeq is declared
                                    // inside the pass, so a retry starts again at "1".
                                    strSeq = "2";
                                }

                                if (bFlag)
                                {
                                    sqlTransactionDb.rollback_Tran();
                                    log_Write(0, "오류로 인한 rollback_Tran()\r\n");
                                    continue;
                                }

                                bReTryFlag = false;
                                // Commit only after every prescription returned empty text.
                                sqlTransactionDb.commit_Tran();
                                log_Write(0, "처방전 연동 결제 작업을 완료 하였습니다.");
                            }
                            catch (Exception ex)
                            {
                                sqlTransactionDb.rollback_Tran();
                                clsCommon.errlog_Write(ex.Message);
                                if (nRetryCnt > 0) // 2회 이상 시도시 실패 처리 , 1회만 재시도 후 그만한다
                                {
                                    bRtn = false;
                                    return bRtn;
                                }
                                else
                                {
                                    // This catch sets no bFlag. The retry depends on bReTryFlag
                                    // alone.
                                    bReTryFlag = true;
                                    nRetryCnt++;
                                }
                                continue;
                            }

                            bReTryFlag = false;
                        }
                    }
                }

                // Cloud sending runs whether or not the database step ran. Its result is only
                // logged and never changes the return value.
                if (bPharmState == true)
                {
                    log_Write(0, "클라우드 승인 저장 시작");
                    // The cloud send gets the parsed sale and payment as they stand after the
                    // database step, including barcodes trimmed there. Without a sale line, it
                    // gets the empty sale made above.
                    bool bRet = clsCloud.URL_Approval_Send(saledatastrt.salecasher, saledatastrt.customer, saledatastrt.otcamt, saledatastrt.vatamt, saledatastrt.disamt, saledatastrt.products, sunabStrt.etcamt, sunabStrt.divapp
                        , sunabStrt.apprno, sunabStrt.catno, sunabStrt.cardno, sunabStrt.termno, sunabStrt.apprdt, sunabStrt.presData, sunabStrt.cardname);

                    // The result only picks which log line is written.
                    if (bRet == true)
                    {
                        log_Write(0, "클라우드 승인 저장 성공");
                    }
                    else
                    {
                        log_Write(0, "클라우드 승인 저장 실패");
                    }
                }

                // 엑셀파일에 기록하기 위함 
                if (bPresUseState == true)
                {
                    // ExcelSaveEx gets the spreadsheet folder, the full apprdt and the approval
                    // fields by reference, with 0 as a fixed argument. It runs after the database
                    // step succeeded or was skipped.
                    clsExcel.ExcelSaveEx(ref sSettingPath, ref apprdt, ref sunabStrt, ref saledatastrt, 0, 
                        ref apprdiv, ref med_apprdiv, ref med_modifydiv, ref med_cashreceiptno, ref health, 
                        ref med_otccashamt, ref health_cardrecno, ref health_apprdiv, ref health_moneydiv, 
                        ref health_apprno, ref health_excepfreeamt, ref med_excepfreeamt, 
                        ref health_cashrecno, ref health_modifydiv);
                }

                log_Write(0, "저장 성공 True");
                // A failed cloud send still returns true.
                bRtn = true;

            }
            catch (Exception ex)
            {
                // Any exception outside the database loop ends here with false, often after the
                // terminal file has already been deleted.
                log_Write(0, "승인 저장 실패");
                clsCommon.errlog_Write(ex.Message);

                bRtn = false;
            }

            return bRtn;
        }

        /// <summary>
        /// Reads one terminal cancel file: line 0 is the cancel (cashier, otc amount, VAT), line 1
        /// the payment being cancelled, in the approval's layout. The file is deleted, then the
        /// cancel line goes to the month's spreadsheet when the Excel switch of Pharmpay.ini is on.
        /// apprdt is the cancel time (yyyyMMddHHmm at least).
        /// </summary>
        public static bool cancel_PM2000(string filename, string apprdt, ref string[] reData)
        {

            bool bRtn = false;

            try
            {
                string[] strLines = System.IO.File.ReadAllLines(filename, System.Text.Encoding.Default);

                // An empty cancel file returns false and is left on disk, like an empty approval
                // file.
                if (strLines.Length == 0)
                {
                    log_Write(1, "단말기 파일내용이 없습니다.");
                    return bRtn;
                }

                reData = strLines;
                foreach (string strline in strLines)
                {
                    log_Write(1, strline);
                }

                // As with approvals, the file is gone before parsing, so a bad cancel file
                // survives only in reData and the log.
                File.Delete(filename);

                log_Write(1, "단말기 파일 삭제가 완료 되었습니다.");
                log_Write(1, "취소 내역");
                // Both lines are required. The cancel line needs at least three fields, and the
                // payment line needs the full layout of sunabdata_Set, including its prescription
                // count.
                clsCancelData cancelStrt = canceldata_Set(strLines[0].Split('‡'));
                log_Write(1, "수납 내역");
                clsSunabData sunabStrt = sunabdata_Set(strLines[1].Split('‡'));
                log_Write(1, "정보 넣기 완료");

                // Pharmpay.ini 로드: the Excel switch and folder as in approval_PM2000.
                bool bPresUseState = true;
                // The INI path comes from clsCommon.ini_Path rather than the fixed folder used for
                // approvals. Only the Excel switch is read, so no database or cloud step runs for
                // a cancel.
                clsINI clsINICls = new clsINI(clsCommon.ini_Path());
                string sSettingPath = "C:\\SYLARIO\\EXCEL";

                if (clsINICls.KeyExists("엑셀방식설정", "캣포스 설정"))
                {
                    if (clsINICls.Read("엑셀방식설정", "캣포스 설정").Equals("N"))
                    {
                        bPresUseState = false;
                    }
                    else
                    {
                        // Same order as for approvals: clsCommon.excel_Close first, then the
                        // folder from the INI.
                        clsCommon.excel_Close();
                        bPresUseState = true;
                        sSettingPath = clsINICls.Read("엑셀방식경로", "캣포스 설정");
                    }
                }

                // 엑셀파일에 취소 기록
                if (bPresUseState == true)
                {
                    clsExcel.ExcelSaveEx_Cancel(ref sSettingPath, ref apprdt, ref cancelStrt, ref sunabStrt);
                }

                log_Write(1, "취소 저장 성공 True");
                // True means the file was read and parsed, and the spreadsheet step, if on, ran
                // without an exception.
                bRtn = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a file with a single line or a short payment line, ends
                // here with false.
                log_Write(1, "취소 저장 실패");
                clsCommon.errlog_Write(ex.Message);

                bRtn = false;
            }

            return bRtn;
        }




        /// <summary>
        /// Builds the sale from the split line. Fields 0 to 4 are copied as text, field 5 gives the
        /// product count, and each product takes five fields starting at index 6. An index past the
        /// end throws IndexOutOfRangeException to the caller.
        /// </summary>
        private static clsSaleData saledata_Set(string[] saledata)
        {

            clsSaleData cls_Data_SaleData = new clsSaleData();

            log_Write(0, "판매약사 정보 넣기");
            log_Write(0, saledata[0]);
            cls_Data_SaleData.salecasher = saledata[0];  //판매약사
            log_Write(0, "고객 정보 넣기");
            log_Write(0, saledata[1]);
            cls_Data_SaleData.customer = saledata[1];        // 고객정보
            log_Write(0, "일반약 금액 정보 넣기");
            log_Write(0, saledata[2]);
            cls_Data_SaleData.otcamt = saledata[2];          //일반약 금액
            log_Write(0, "부가세 정보 넣기");
            log_Write(0, saledata[3]);
            cls_Data_SaleData.vatamt = saledata[3];          // 부가세
            log_Write(0, "할인액 정보 넣기");
            log_Write(0, saledata[4]);
            cls_Data_SaleData.disamt = saledata[4];          // 할인액
            int nDataCount = int.Parse(saledata[5]);
            // A count of 0 gives an empty array. A negative count makes the array creation throw,
            // and an empty field makes int.Parse throw.
            clsProduct[] products = new clsProduct[nDataCount];
            for (int nDataNum = 0; nDataNum < nDataCount; nDataNum++)
            {
                clsProduct tmp_products = new clsProduct();
                for (int nDataCnt = 0; nDataCnt < 5; nDataCnt++)
                {
                    // The field index is 6 + 5 × product + position. For example, the second
                    // product (nDataNum 1) reads fields 11 to 15.
                    int nNx = (5 * nDataNum) + nDataCnt + 6;
                    if (nDataCnt == 0)          // 바코드
                    {
                        tmp_products.barcode = saledata[nNx];
                    }
                    else if (nDataCnt == 1)     // 판매액
                    {
                        tmp_products.saleamt = saledata[nNx];
                        // An empty sale amount or price becomes "0". qty and modify are copied as
                        // they are, so an empty qty fails later at double.Parse.
                        if (tmp_products.saleamt.Equals("")) {
                            tmp_products.saleamt = "0";
                        }
                    }
                    else if (nDataCnt == 2)     // 단가 (병원처방코드 혹은 EDI코드 (급여의 경우))
                    {
                        tmp_products.price = saledata[nNx];
                        if (tmp_products.price.Equals(""))
                        {
                            tmp_products.price = "0";
                        }
                    }
                    else if (nDataCnt == 3)     // 수량
                    {
                        tmp_products.qty = saledata[nNx];
                    }
                    else if (nDataCnt == 4)     // 가격조정 (정상 : 0, 감액 : 1, 증액 : 2)
                    {
                        tmp_products.modify = saledata[nNx];
                    }
                }
                products[nDataNum] = tmp_products;
            }
            cls_Data_SaleData.products = products;
            return cls_Data_SaleData;
        }

        /// <summary>
        /// Field layout is: 0 cashier of the cancel, 1 otc amount, 2 VAT.
        /// </summary>
        private static clsCancelData canceldata_Set(string[] canceldata)
        {
            // Only three fields are read. Extra fields are ignored, and fewer fields throw
            // IndexOutOfRangeException.
            clsCancelData cls_Data_CancelData = new clsCancelData();
            cls_Data_CancelData.salecasher = canceldata[0];  // 취소자
            cls_Data_CancelData.otcamt = canceldata[1];      // 일반약 금액
            cls_Data_CancelData.vatamt = canceldata[2];      // 부가세
            return cls_Data_CancelData;
        }

        /**
        * 결제 관련 정보 복사하기
        */
        private static clsSunabData sunabdata_Set(string[] sunabdata)
        {
            // Fields 0 to 9 are copied as text, field 10 is the prescription count, and each
            // prescription takes five fields starting at index 11. For example, the second
            // prescription reads fields 16 to 20.
            clsSunabData cls_Data_SunabData = new clsSunabData();
            cls_Data_SunabData.otcamt = sunabdata[0];        // 약품 판매액
            cls_Data_SunabData.vatamt = sunabdata[1];        // 약품 판매 부가세
            cls_Data_SunabData.etcamt = sunabdata[2];        // 약품 외 판매액 
            cls_Data_SunabData.divapp = sunabdata[3];        // 지불 방식
            cls_Data_SunabData.apprno = sunabdata[4];        // 승인번호
            cls_Data_SunabData.catno = sunabdata[5];         // CAT번호
            cls_Data_SunabData.cardname = sunabdata[6];      // 카드사명
            cls_Data_SunabData.cardno = sunabdata[7];        // 카드번호
            cls_Data_SunabData.termno = sunabdata[8];        // 단말기번호
            cls_Data_SunabData.apprdt = sunabdata[9];        // 승인일시
            log_Write(0, "수납 기본 세팅");
            // An empty or non-integer count makes int.Parse throw, so the approval or cancel fails
            // in its catch.
            int nDataCount = int.Parse(sunabdata[10]);      //처방전 
            clsPres[] presses = new clsPres[nDataCount];
            for (int nDataNum = 0; nDataNum < nDataCount; nDataNum++)
            {
                clsPres tmp_presses = new clsPres();
                for (int nDataCnt = 0; nDataCnt < 5; nDataCnt++)
                {
                    // The same layout as the products: index = 11 + 5 × prescription + position.
                    int nNx = (5 * nDataNum) + nDataCnt + 11;
                    if (nDataCnt == 0)          // 일련번호
                    {
                        tmp_presses.serpres = sunabdata[nNx];
                    }
                    else if (nDataCnt == 1)     // 조제일
                    {
                        tmp_presses.inDate = sunabdata[nNx];
                    }
                    else if (nDataCnt == 2)     // 조제 번호
                    {
                        tmp_presses.inNo = sunabdata[nNx];
                    }
                    else if (nDataCnt == 3)     // 고객 번호
                    {
                        tmp_presses.customer = sunabdata[nNx];
                    }
                    else if (nDataCnt == 4)     // 처방건 전체 합계액
                    {
                        tmp_presses.totamt = sunabdata[nNx];
                        // An empty prescription total is replaced by etcamt plus otcamt, with
                        // empty values taken as 0. For example, etcamt 4000 and otcamt 0 give
                        // "4000". The same value goes to total, and the fill-ins change the parsed
                        // payment itself.
                        if (tmp_presses.totamt.Equals(""))
                        {
                            log_Write(0, "null");
                            if (cls_Data_SunabData.etcamt == null || cls_Data_SunabData.etcamt == "")
                            {
                                log_Write(0, "null1");
                                log_Write(0, cls_Data_SunabData.etcamt);
                                cls_Data_SunabData.etcamt = "0";
                            }

                            if (cls_Data_SunabData.otcamt == null || cls_Data_SunabData.otcamt == "")
                            {
                                log_Write(0, "null2");
                                log_Write(0, cls_Data_SunabData.otcamt);
                                cls_Data_SunabData.otcamt = "0";
                            }
                            log_Write(0, "null3");
                            // int.Parse is used here, so an amount with decimals throws, unlike
                            // the double parsing elsewhere.
                            int nEtc_Amt = int.Parse(cls_Data_SunabData.etcamt);
                            int nOtc_Amt = int.Parse(cls_Data_SunabData.otcamt);
                            int nTotMount = nEtc_Amt + nOtc_Amt;
                            tmp_presses.totamt = nTotMount.ToString().Trim();
                            cls_Data_SunabData.total = tmp_presses.totamt;
                        }
                    }
                }
                presses[nDataNum] = tmp_presses;
            }
            cls_Data_SunabData.presData = presses;

            return cls_Data_SunabData;
        }

        /// <summary>
        /// Cuts a barcode to the 13 characters that start with "880" when that code sits after zero
        /// to three leading characters at lengths 13 to 16. For example, "08801234567890" (14)
        /// gives "8801234567890". Shorter barcodes, 13-character ones without "880", and unmatched
        /// longer ones are returned unchanged, and "" gives "".
        /// </summary>
        private static string GetBarcode(string strOriginal)
        {
            log_Write(0, strOriginal);
            string strBarcode = "";                                         // 조작된 바코드
            int nNumber = strOriginal.Length;                               // 원본 바코드 길이체크
            if (nNumber <= 0) return "";
            // Math.Min keeps Substring in range for barcodes under three characters. The result is
            // only logged.
            log_Write(0, strOriginal.Substring(0, Math.Min(nNumber, 3)).CompareTo("880").ToString());
            log_Write(0, nNumber.ToString());
            // 길이가 13자리 미만일 경우
            if (nNumber < 13)
            {
                log_Write(0, "nNumber < 13");
                log_Write(0, "strOriginal : " + strOriginal);
                strBarcode = strOriginal;
            }
            else if (nNumber == 13 && strOriginal.Substring(0, 3).Equals("880"))
            {
                log_Write(0, "nNumber == 13");
                log_Write(0, "strOriginal : " + strOriginal);
                strBarcode = strOriginal;
            }
            else if (nNumber == 14 && strOriginal.Substring(1, 3).CompareTo("880") == 0)
            {
                log_Write(0, "nNumber == 14");
                log_Write(0, "Barcode : " + strOriginal.Substring(1, 13) + "/strOriginal : " + strOriginal);
                strBarcode = strOriginal.Substring(1, 13);
            }
            else if (nNumber == 15 && strOriginal.Substring(2, 3).CompareTo("880") == 0)
            {
                log_Write(0, "nNumber == 15");
                log_Write(0, "Barcode : " + strOriginal.Substring(2, 13) + "/strOriginal : " + strOriginal);
                strBarcode = strOriginal.Substring(2, 13);
            }
            else if (nNumber == 16 && strOriginal.Substring(3, 3).CompareTo("880") == 0)
            {
                log_Write(0, "nNumber == 16");
                log_Write(0, "Barcode : " + strOriginal.Substring(3, 13) + "/strOriginal : " + strOriginal);
                strBarcode = strOriginal.Substring(3, 13);
            }
            else if (nNumber > 17 && strOriginal.Substring(16, 2).CompareTo("17") == 0 && strOriginal.Substring(0, 2).CompareTo("01") == 0)
            {
                // For lengths over 17 that start with "01" and have "17" at indexes 16 and 17, the
                // 13 characters from index 3 are taken. For example, "0108801234567890170801"
                // gives "8801234567890". A length of exactly 17 goes to the else branch.
                log_Write(0, "nNumber == 17");
                //바코드 2차원 타입이 01885322000854 170801300253440100109주의20 인 이런형태는 0이 하나 앞에 붙어있으니<-- 이아이도 if에 있으면 0에서 에러발생 
                // 이때 고객 코드로 100109주의17 이 되는경우도 아직 있으니 체크하지 말기 
                log_Write(0, "Barcode : " + strOriginal.Substring(3, 13) + "/strOriginal : " + strOriginal);
                strBarcode = strOriginal.Substring(3, 13);
            }
            else  //nNumber >= 17 인형테의 특이한 바코드 경우 0723용
            {
                log_Write(0, "else");
                log_Write(0, "strOriginal : " + strOriginal);
                strBarcode = strOriginal;
            }
            return strBarcode;
        }

        /// <summary>
        /// Appends to a daily file under C:\Sylario\log, which must already exist. Any presDiv other
        /// than 0 or 1 writes no prefix. The time is on a 24-hour clock.
        /// </summary>
        private static void log_Write(int presDiv, string message)
        {
            string strLogType = "";
            string strLogPath = "C:\\Sylario\\log\\";

            if (presDiv == 0)
            {
                strLogType = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + " [PM2000 승인] ";
            }
            else if (presDiv == 1)
            {
                strLogType = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + " [PM2000 취소] ";
            }

            // One file per day, named yyyyMMdd. Approvals and cancels share it and are told apart
            // by their prefix.
            string strFileName = string.Format("{0:yyyyMMdd}", DateTime.Now) + ".txt";
            // Each call opens, appends and closes the file, so lines appear in call order.
            File.AppendAllText(strLogPath + strFileName, strLogType + message + "\r\n");
        }


    }

}
