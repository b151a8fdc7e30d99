/*
 * Writes card, cash and cash-receipt approvals and their cancellations into monthly Excel
 * workbooks through Office COM automation, one sheet per day, and exports a product DataTable to a
 * Master workbook. Each public method makes sure the folders exist, starts its own
 * Excel.Application, creates or opens the workbook, and finds or builds the day's sheet with
 * SheetAttribute. It then writes its rows, adjusts the running totals in rows 5 or 6, saves and
 * quits, and in finally releases the COM objects and ends an Excel process. The next free row is
 * found by scanning column T downward. That scan works because SheetAttribute pre-fills rows 1 to
 * 9 and every written line puts a value in T. Failures are logged through clsCommon.errlog_Write
 * and not rethrown, and progress goes through log_Write into a daily text file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Threading;
using System.IO;

namespace TorneNix.Common
{
    /// <summary>
    /// Static helpers only, with no shared fields, so each call opens and tears down its own Excel
    /// session and the files on disk are the only thing carried between calls.
    /// </summary>
    class clsExcel
    {
        /// <summary>
        /// Exports every row of dt into a one-sheet .xls named Master.xls in excelpath, or into a
        /// same-day backup name when Master.xls is already there. The ref parameters are only read.
        /// The DataTable must have the eight columns read in the loop below; a missing column
        /// throws inside the try, which is logged and leaves no file written.
        /// </summary>
        public static void ExcelBacodeSaveCreateEx(ref string excelpath, ref DataTable dt)
        {
            string excelFilePath = "";
            Excel.Application _excel = null;
            Excel.Workbook _wb = null;
            Excel.Worksheet _ws = null;

            string szDesktopPath = "";


            // Excel automation under the system account expects this Desktop folder in the system
            // profile in order to save files. The SysWOW64 path is taken when clsCommon.Is64Bit()
            // returns true. The folder is created only when missing, given permissions, and
            // followed by a 300 ms pause before Excel starts.
            if (clsCommon.Is64Bit())
            {
                szDesktopPath = "C:\\Windows\\SysWOW64\\config\\systemprofile\\Desktop";
            }
            else
            {
                szDesktopPath = "C:\\Windows\\System32\\config\\systemprofile\\Desktop";
            }

            if (!System.IO.Directory.Exists(szDesktopPath))
            {
                System.IO.DirectoryInfo di;
                di = new System.IO.DirectoryInfo(szDesktopPath);
                di.Create();
                clsCommon.SetDirectorySecurity(szDesktopPath);
                Thread.Sleep(300);
            }


            // The target folder is created when missing, and its permissions are set on every
            // call, not only on creation.
            if (!System.IO.Directory.Exists(excelpath))
            {
                System.IO.Directory.CreateDirectory(excelpath);
            }
            clsCommon.SetDirectorySecurity(excelpath);



            string newFileName = "Master.xls";
            string sSheetDayName = "약품 총 정보";

            // A backslash is always inserted here, so excelpath is expected without a trailing
            // one.
            excelFilePath = excelpath + "\\" + newFileName;

            bool bFileExists = System.IO.File.Exists(excelFilePath);

            // When Master.xls already exists, the export goes to a dated backup name, so the
            // master itself is never overwritten. A backup from the same day already existing
            // makes bFileExists true, and in that case nothing is saved.
            if (System.IO.File.Exists(excelFilePath))
            {
                // This log call runs before the try, so a failure writing the log file propagates
                // straight to the caller.
                log_Write(0, "오늘 날짜로 인한 백업");
                DateTime dt2 = System.DateTime.Now;
                // The backup name is MasterBackup followed by the year, month and day joined with
                // hyphens, plus ".xls", so there is at most one backup name per day.
                newFileName = "MasterBackup" + dt2.ToString("yyyy") + "-" + dt2.ToString("MM") + "-" + dt2.ToString("dd") + ".xls";
                excelFilePath = excelpath + "\\" + newFileName;
                bFileExists = System.IO.File.Exists(excelFilePath);
            }



            try
            {

                // Each call starts a new Excel process through COM; the finally block ends it
                // again.
                _excel = new Excel.Application();

                log_Write(0, "엑셀 파일 생성");
                // Workbooks.Add(Missing.Value) creates a workbook with Excel's default sheets,
                // whose count and names depend on the Excel settings of the account running it.
                _wb = _excel.Workbooks.Add(Missing.Value);




                //기본 시트 삭제
                log_Write(0, "기본 시트 삭제를 한다.");
                // Default sheets named Sheet1 to Sheet3 are deleted as the loop meets them;
                // Sheets.Count is re-read on each pass, so the bound shrinks after every delete.
                for (int i = 1; i <= _wb.Sheets.Count; i++)
                {

                    _ws = _wb.Worksheets.get_Item(i) as Excel.Worksheet;

                    log_Write(0, "시트 : " + _ws.Name);
                    if (_ws.Name == "Sheet1" || _ws.Name == "Sheet2" || _ws.Name == "Sheet3")
                    {
                        log_Write(0, "시트 : " + _ws.Name + " 삭제");
                        _ws.Delete();
                    }
                }

                log_Write(0, "시트 : " + sSheetDayName + " 생성");
                // With all four arguments missing, Worksheets.Add inserts the new sheet before the
                // active one and makes it active. SheetAttribute_DBSave relies on that when it
                // freezes panes through ActiveWindow.
                _ws = _wb.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Excel.Worksheet;
                _ws.Name = sSheetDayName;
                // Writes header row 1, freezes it and formats A1:H65000 as text before any data
                // arrives, so values such as barcodes are kept exactly as written.
                SheetAttribute_DBSave(ref _ws);

                log_Write(0, dt.Rows.Count.ToString());

                //DB데이터 넣기

                log_Write(0, "DB데이터 가져오기 시작");
                log_Write(0, "dt.Rows.Count : " + dt.Rows.Count.ToString());

                // Data starts at row 2 because row 1 holds the headers: table row j goes to sheet
                // row j + 2, so a 3-row table fills rows 2 to 4. Every field passes through
                // ToString, so a DBNull becomes an empty cell. Cells are written one COM call at a
                // time, eight calls per row.
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    _ws.Cells[j + 2, 1] = dt.Rows[j]["CD_CD_BARCODE"].ToString();
                    _ws.Cells[j + 2, 2] = dt.Rows[j]["GOODSNAME"].ToString();
                    _ws.Cells[j + 2, 3] = dt.Rows[j]["SPLNAME"].ToString();
                    _ws.Cells[j + 2, 4] = dt.Rows[j]["CD_NM_UNIT"].ToString();
                    _ws.Cells[j + 2, 5] = dt.Rows[j]["PACK"].ToString();
                    _ws.Cells[j + 2, 6] = dt.Rows[j]["CD_MY_UNIT"].ToString();
                    _ws.Cells[j + 2, 7] = dt.Rows[j]["CD_IN_UNIT"].ToString();
                    _ws.Cells[j + 2, 8] = dt.Rows[j]["IM_QT_SALE_DEBIT"].ToString();
                }

                log_Write(0, "DB데이터 가져오기 완료");



                // Suppresses Excel's prompts, such as the overwrite confirmation of SaveAs, which
                // would otherwise wait for input in an unattended process.
                _excel.DisplayAlerts = false;

                if (!bFileExists)
                {
                    log_Write(0, excelFilePath);
                    // xlWorkbookNormal is the binary .xls format, matching the file extension.
                    _wb.SaveAs(excelFilePath, Excel.XlFileFormat.xlWorkbookNormal, null, null, null, null, Excel.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    log_Write(0, "저장 완료");
                }

                // The new workbook has a path only after SaveAs, so it is closed without saving.
                _wb.Close(false, Type.Missing, Type.Missing);

                _excel.Quit();
            }
            catch (Exception err)
            {

                // Only the exception message is logged; the caller gets no signal that the export
                // failed.
                clsCommon.errlog_Write("엑셀 저장 중 오류 - " + err.Message);

            }
            finally
            {
                // The worksheet is released first, then the workbook, then the application;
                // ReleaseExcelObject also forces a garbage collection after each.
                ReleaseExcelObject(_ws);
                ReleaseExcelObject(_wb);
                ReleaseExcelObject(_excel);

                // _excel stays non-null here whenever the Application was created, even if a later
                // step failed, so this branch runs after every started session. It ends the first
                // process that GetProcessesByName returns under the name Excel.
                if (_excel != null)
                {
                    System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName("Excel");
                    if (process.Length > 0)
                    {
                        process[0].Kill();
                    }
                }
                _excel = null;
            }
        }

        /// <summary>
        /// Appends one approved sale to the month workbook. It writes one payment line in columns A
        /// to K, and one line per prescription and per product in columns L to T, all starting on
        /// the same row. It then adds the payment's ETC and OTC amounts, and one to the count, in
        /// summary row 5. apprdt must hold at least 12 digits in the order yyyyMMddHHmm.
        /// </summary>
        public static void ExcelSaveEx(ref string excelpath, ref string apprdt, ref clsSunabData clssunabdata, ref clsSaleData clssaledata, int nSellResult, ref string ptrdtype, ref string ptrackdate, ref string pcardinmode, ref string papprovalnum, ref string pchkgubun, ref string paudate, ref string naudate, ref string ntrader, ref string npingbn, ref string nchknogbn, ref string ncashinmode, ref string nchkgubun, ref string napprovalnum, ref string apprgubun)
        {

            // The starting value is always replaced, either by SheetAttribute's return or by the
            // column T scan.
            int nRow = 4;

            string excelFilePath = "";
            Excel.Application _excel = null;
            Excel.Workbook _wb = null;
            Excel.Worksheet _ws = null;

            string szDesktopPath = "";


            if (clsCommon.Is64Bit())
            {
                szDesktopPath = "C:\\Windows\\SysWOW64\\config\\systemprofile\\Desktop";
            }
            else
            {
                szDesktopPath = "C:\\Windows\\System32\\config\\systemprofile\\Desktop";
            }

            if (!System.IO.Directory.Exists(szDesktopPath))
            {
                System.IO.DirectoryInfo di;
                di = new System.IO.DirectoryInfo(szDesktopPath);
                di.Create();
                clsCommon.SetDirectorySecurity(szDesktopPath);
                Thread.Sleep(300);
            }

            if (!System.IO.Directory.Exists(excelpath))
            {
                System.IO.Directory.CreateDirectory(excelpath);
            }
            clsCommon.SetDirectorySecurity(excelpath);

            // The file name holds the year and the month, so the same month of a later year gets
            // its own file.
            string newFileName = "승인내역_" + apprdt.Substring(0, 4) + "년" + apprdt.Substring(4, 2) + "월.xls";

            // The sheet name is the two-digit month and day with unit suffixes, so it is unique
            // only within one month's file, which the file name already fixes.
            string sSheetDayName = apprdt.Substring(4, 2) + "월" + apprdt.Substring(6, 2) + "일";

            excelFilePath = excelpath + "\\" + newFileName;

            // bFileExists decides both whether the workbook is created or opened, and at the end
            // whether SaveAs is needed or Close(true) saves in place.
            bool bFileExists = System.IO.File.Exists(excelFilePath);

            log_Write(0, excelFilePath);
            try
            {

                _excel = new Excel.Application();
                // For a new file the default sheets are removed and the day sheet is built;
                // SheetAttribute returns 10, the first data row under the header at row 9.
                if (!bFileExists)
                {
                    log_Write(0, "엑셀 파일 생성");
                    _wb = _excel.Workbooks.Add(Missing.Value);




                    //기본 시트 삭제
                    log_Write(0, "기본 시트 삭제를 한다.");
                    for (int i = 1; i <= _wb.Sheets.Count; i++)
                    {

                        _ws = _wb.Worksheets.get_Item(i) as Excel.Worksheet;

                        log_Write(0, "시트 : " + _ws.Name);
                        if (_ws.Name == "Sheet1" || _ws.Name == "Sheet2" || _ws.Name == "Sheet3")
                        {
                            log_Write(0, "시트 : " + _ws.Name + " 삭제");
                            _ws.Delete();
                        }
                    }

                    log_Write(0, "시트 : " + sSheetDayName + " 생성");
                    _ws = _wb.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Excel.Worksheet;
                    _ws.Name = sSheetDayName;
                    nRow = SheetAttribute(ref _ws, sSheetDayName);
                    log_Write(0, "엑셀 서식 설정 완료");
                }
                else
                {
                    // Opens the existing month workbook with every optional argument left at
                    // Excel's default.
                    _wb = _excel.Workbooks.Open(excelFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    log_Write(0, "엑셀 파일 오픈");

                    bool bFind = false;
                    log_Write(0, (_wb.Sheets.Count.ToString()));
                    // Looks for today's sheet by exact name and stops on a match, leaving _ws on
                    // it; without a match _ws ends on the last sheet and is replaced below.
                    for (int i = 1; i <= _wb.Sheets.Count; i++)
                    {

                        _ws = _wb.Worksheets.get_Item(i) as Excel.Worksheet;

                        
                    
                        
                        bFind = FindSheet(_ws.Name, sSheetDayName);
                        if (bFind)
                        {
                            log_Write(0, "현재 날짜의 시트가 있습니다.");
                            break;
                        }
                    }
                    // Either way, the scan that follows starts at T1 and goes down with xlDown to
                    // the last filled cell of the unbroken block in column T; the next row is the
                    // write row. On a freshly built sheet T1:T9 are filled, so the scan stops at 9
                    // and gives 10. If rows 10 to 12 already carry item numbers, it gives 13. That
                    // is why SheetAttribute's return value is not kept here.
                    if (!bFind)
                    {
                        _ws = _wb.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Excel.Worksheet;
                        _ws.Name = sSheetDayName;
                        SheetAttribute(ref _ws, sSheetDayName); 
                        log_Write(0, "엑셀 서식 설정 완료");
                    }
                    //엑셀 파일을 열었을때 몇열에 저장 될 것인지 가져온다. 
                    nRow = _ws.get_Range("T1", "T65000").get_End(Excel.XlDirection.xlDown).Row + 1;
                    log_Write(0, (nRow.ToString()));
                }


                // apprdt in yyyyMMddHHmm order is rewritten as "yyyy-MM-dd HH:mm" text, which
                // column B's date format lets Excel take as a date-time.
                string dt = apprdt.Substring(0, 4) + "-" + apprdt.Substring(4, 2) + "-" + apprdt.Substring(6, 2) + " " + apprdt.Substring(8, 2) + ":" + apprdt.Substring(10, 2);

                
                log_Write(0, (nRow.ToString()));
                // Past row 65000 the header template is applied again to the same sheet, and its
                // return of 10 becomes the write row.
                if (nRow > 65000)
                {
                    nRow = SheetAttribute(ref _ws, sSheetDayName);
                    log_Write(0, "엑셀 헤더 저장을 완료했습니다.");
                }

                string _addFromCell = "A" + nRow.ToString().Trim();
                string _addToCell = "K" + nRow.ToString().Trim();

                // Only columns A to K of the payment line get the azure fill; the item lines below
                // it are not coloured.
                _ws.get_Range(_addFromCell, _addToCell).Interior.Color = ColorTranslator.ToOle(Color.Azure);

                log_Write(0, "엑셀 결제 내역 저장 시작.");


                // E7 holds =SUM(E5,E6), the count of approvals plus cancellations on this sheet,
                // so the new line number in column A is that count plus one. For example, E5 = 3
                // and E6 = 1 give E7 = 4 and number 5. The cell comes back as a double, and
                // int.Parse reads its string form.
                var presheadcnt = _ws.get_Range("E7", System.Reflection.Missing.Value).get_Value(Type.Missing);
                int presCount = int.Parse(presheadcnt.ToString()) + 1;

                log_Write(0, "엑셀 결제 내역 시작.");
                // divapp "C" writes a card line with card name and number. "P" writes a cash line
                // with columns E and F blank, and any other value writes a cash-receipt line with
                // the identification number in column F. Equals throws if divapp is null.
                if (clssunabdata.divapp.Equals("C"))
                {
                    log_Write(0, "엑셀 카드 결제 내역 시작.");
                    _ws.Cells[nRow, 1] = presCount.ToString();
                    _ws.Cells[nRow, 2] = dt;
                    _ws.Cells[nRow, 3] = clssaledata.salecasher;
                    _ws.Cells[nRow, 4] = "카드";
                    _ws.Cells[nRow, 5] = clssunabdata.cardname;
                    _ws.Cells[nRow, 6] = clssunabdata.cardno;
                    _ws.Cells[nRow, 7] = clssunabdata.apprno;

                    log_Write(0, "엑셀 카드 결제 내역.");
                }
                else if (clssunabdata.divapp.Equals("P"))
                {
                    log_Write(0, "엑셀 현금 결제 내역 시작.");
                    _ws.Cells[nRow, 1] = presCount.ToString();
                    log_Write(0, "1");
                    _ws.Cells[nRow, 2] = dt;
                    log_Write(0, "2");
                    _ws.Cells[nRow, 3] = clssaledata.salecasher;
                    log_Write(0, "3");
                    _ws.Cells[nRow, 4] = "현금";
                    _ws.Cells[nRow, 5] = "";
                    _ws.Cells[nRow, 6] = "";
                    log_Write(0, "5");
                    _ws.Cells[nRow, 7] = clssunabdata.apprno;
                    log_Write(0, "엑셀 현금 결제 내역 끝.");
                }
                else
                {
                    _ws.Cells[nRow, 1] = presCount.ToString();
                    _ws.Cells[nRow, 2] = dt;
                    _ws.Cells[nRow, 3] = clssaledata.salecasher;
                    _ws.Cells[nRow, 4] = "현금영수증";
                    _ws.Cells[nRow, 5] = "";
                    _ws.Cells[nRow, 6] = clssunabdata.cardno;
                    _ws.Cells[nRow, 7] = clssunabdata.apprno;

                    log_Write(0, "엑셀 현금영수증 결제 내역.");
                }

                log_Write(0, "엑셀 금액내역.");
                // Amounts go into H (ETC), I (OTC) and J (VAT) as strings, which Excel turns into
                // numbers because these cells are not text-formatted; the read-back further down
                // depends on that. Column K is their sum computed as doubles: etc "1000", otc
                // "2000" and vat "200" give "3200". A non-numeric amount throws, and the sale is
                // not saved.
                _ws.Cells[nRow, 8] = clssunabdata.etcamt;
                _ws.Cells[nRow, 9] = clssunabdata.otcamt;
                _ws.Cells[nRow, 10] = clssunabdata.vatamt;
                _ws.Cells[nRow, 11] = (double.Parse(clssunabdata.otcamt) + double.Parse(clssunabdata.vatamt) + double.Parse(clssunabdata.etcamt)).ToString();
                log_Write(0, "엑셀 결제내역 저장을 완료했습니다.");
                log_Write(0, "행 : " + nRow.ToString());

                // j numbers this sale's item lines from 1 in column T, continuing from
                // prescriptions into products; k counts the lines written from nRow down.
                int j = 1;

                int k = 0;
                // With prescriptions, their lines come first and products follow on the next rows;
                // without them, product lines start at nRow.
                if (clssunabdata.presData.Length > 0)
                {
                    //총구매항목의 합
                    clsTrans transaction;
                    transaction = new clsTrans();
                    transaction.begin_Tran();//트랜잭션을 시작한다.

                    #region//구매이력 있음

                    //처방내역(recipe) 추가.
                    k = 0;
                    // Each prescription gives one line with the name looked up by serpres, the
                    // prescription number, quantity 1, and totamt as both unit price and sale
                    // amount. The category label appears only on the first line. The two branches
                    // differ only in that label, since with k at 0 both address row nRow.
                    foreach (clsPres pres in clssunabdata.presData)
                    {
                        //조제사 인식자 번호로 조제사 성명을 불러온다.
                        clsTrans transaction1;
                        transaction1 = new clsTrans();
                        // A new clsTrans is created for each lookup, so every prescription costs
                        // one separate lookup call.
                        string strSaler = transaction1.Icusnm_Load(pres.serpres);                        

                        if (k == 0)
                        {
                            _ws.Cells[nRow, 12] = "조제";
                            _ws.Cells[nRow, 13] = strSaler;
                            _ws.Cells[nRow, 14] = pres.serpres;
                            _ws.Cells[nRow, 15] = "";
                            _ws.Cells[nRow, 16] = "";
                            _ws.Cells[nRow, 17] = "1";
                            _ws.Cells[nRow, 18] = pres.totamt;
                            _ws.Cells[nRow, 19] = pres.totamt;
                            _ws.Cells[nRow, 20] = j.ToString();
                        }
                        else
                        {
                            _ws.Cells[nRow + k, 12] = "";
                            _ws.Cells[nRow + k, 13] = strSaler;
                            _ws.Cells[nRow + k, 14] = pres.serpres;
                            _ws.Cells[nRow + k, 15] = "";
                            _ws.Cells[nRow + k, 16] = "";
                            _ws.Cells[nRow + k, 17] = "1";
                            _ws.Cells[nRow + k, 18] = pres.totamt;
                            _ws.Cells[nRow + k, 19] = pres.totamt;
                            _ws.Cells[nRow + k, 20] = j.ToString();
                        }

                        //총구매항목을 증가시킨다.
                        k++;
                        j++;
                    }

                    log_Write(0, "행 : " + nRow.ToString());

                    //구매제품내역
                    for (int i = 0; i < clssaledata.products.Length; i++)
                    {
                        clsProduct product = clssaledata.products[i];
                        clsTrans transaction1;
                        transaction1 = new clsTrans();

                        log_Write(0, "바코드 : " + product.barcode);
                        string strItem = transaction1.Iplunm_Load(product.barcode);
                        // The line amount is unit price times quantity as integers, so price
                        // "1500" and qty "3" give 4500. A decimal or empty string throws and ends
                        // the save in the catch.
                        int itemTotal = int.Parse(product.price) * int.Parse(product.qty);

                        // Only the first product line carries the category label, also when
                        // prescription lines come before it.
                        if (i == 0)
                        {
                            _ws.Cells[nRow + k, 12] = "일반";
                            _ws.Cells[nRow + k, 13] = "";
                            _ws.Cells[nRow + k, 14] = "";
                            _ws.Cells[nRow + k, 15] = product.barcode;
                            _ws.Cells[nRow + k, 16] = strItem;
                            _ws.Cells[nRow + k, 17] = product.qty;
                            _ws.Cells[nRow + k, 18] = product.price;
                            _ws.Cells[nRow + k, 19] = itemTotal.ToString();
                            _ws.Cells[nRow + k, 20] = j.ToString();
                        }
                        else
                        {
                            _ws.Cells[nRow + k, 12] = "";//구분
                            _ws.Cells[nRow + k, 13] = "";//고객
                            _ws.Cells[nRow + k, 14] = "";//처방전
                            _ws.Cells[nRow + k, 15] = product.barcode; //바코드
                            _ws.Cells[nRow + k, 16] = strItem;//물품명
                            _ws.Cells[nRow + k, 17] = product.qty;//개수
                            _ws.Cells[nRow + k, 18] = product.price;//단가
                            _ws.Cells[nRow + k, 19] = itemTotal.ToString();//판매금액
                            _ws.Cells[nRow + k, 20] = j.ToString();
                        }
                        //총구매항목을 증가시킨다.
                        k++;
                        j++;
                    }

                    #endregion//구매이력 있음

                }
                else
                {
                    //총구매항목의 합
                    k = 0;


                    #region//구매이력 없음
                    //구매제품내역
                    for (int i = 0; i < clssaledata.products.Length; i++)
                    {
                        // Same per-product steps as in the branch above, with rows counted from
                        // nRow because no prescription lines come first.
                        clsProduct product = clssaledata.products[i];
                        clsTrans transaction1;
                        transaction1 = new clsTrans();

                        log_Write(0, "바코드 : " + product.barcode);
                        string strItem = transaction1.Iplunm_Load(product.barcode);
                        int itemTotal = int.Parse(product.price) * int.Parse(product.qty);


                        if (i == 0)
                        {

                            _ws.Cells[nRow + k, 12] = "일반"; //구분   
                        }
                        else
                        {
                            _ws.Cells[nRow + k, 12] = "";//구분

                        }

                        _ws.Cells[nRow + k, 13] = "";//고객
                        _ws.Cells[nRow + k, 14] = "";//처방전
                        _ws.Cells[nRow + k, 15] = product.barcode; //바코드
                        _ws.Cells[nRow + k, 16] = strItem;//물품명
                        _ws.Cells[nRow + k, 17] = product.qty;//개수
                        _ws.Cells[nRow + k, 18] = product.price;//단가
                        _ws.Cells[nRow + k, 19] = itemTotal.ToString();//판매금액
                        _ws.Cells[nRow + k, 20] = j.ToString();

                        //총구매항목을 증가시킨다.
                        k++;
                        j++;

                    }
                    #endregion//구매이력 없음


                }
                // sRow is the last line this payment used. If there are no prescriptions and no
                // products, the payment row alone gets its column-T number for the next-row scan.
                if (k == 0)
                {
                    _ws.Cells[nRow, 20] = j.ToString();
                    k++;
                }
                // For example, 2 prescriptions and 1 product written from nRow 20 leave k at 3, so
                // sRow is 22. The bottom border drawn across A:V on that row marks the end of this
                // sale.
                int sRow = nRow + k - 1;
                _addFromCell = "A" + sRow.ToString().Trim();
                _addToCell = "V" + sRow.ToString().Trim();
                log_Write(0, "엑셀 약품 저장을 완료했습니다.");

                _ws.get_Range(_addFromCell, _addToCell).Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlContinuous;


                log_Write(0, "1");
                // Row 5 is the approval row of the summary block: B5 holds the ETC total, C5 the
                // OTC total and E5 the approval count. The VAT amount is not added to either
                // total.
                var total_etc_cnt = _ws.get_Range("B5", System.Reflection.Missing.Value).get_Value(Type.Missing);
                var total_ot_cnt = _ws.get_Range("C5", System.Reflection.Missing.Value).get_Value(Type.Missing);
                var total_cnt = _ws.get_Range("E5", System.Reflection.Missing.Value).get_Value(Type.Missing);
                log_Write(0, "1.5");
                int total_etc = int.Parse(total_etc_cnt.ToString());
                int total_ot = int.Parse(total_ot_cnt.ToString());
                int total = int.Parse(total_cnt.ToString());

                log_Write(0, "2");
                string _addEtc = "H" + nRow.ToString();
                string _addOt = "I" + nRow.ToString();
                var gEtcamt = _ws.get_Range(_addEtc, System.Reflection.Missing.Value).get_Value(Type.Missing);
                var gOtamt = _ws.get_Range(_addOt, System.Reflection.Missing.Value).get_Value(Type.Missing);

                log_Write(0, "3");
                // int.Parse needs whole numbers. A throw here comes after the rows were written
                // but before the save, so nothing of this sale reaches the file.
                int etc = int.Parse(gEtcamt.ToString());
                int ot = int.Parse(gOtamt.ToString());

                total_etc += etc;
                total_ot += ot;
                total += 1;
                log_Write(0, "4");
                // For example, B5 at 10000 plus this sale's ETC of 1000 writes 11000. E5 going
                // from 3 to 4 raises E7 and with it the next sale's line number.
                _ws.Cells[5, 2] = total_etc.ToString();
                _ws.Cells[5, 3] = total_ot.ToString();
                _ws.Cells[5, 5] = total.ToString();




                _excel.DisplayAlerts = false;

                // A new workbook is saved with SaveAs; an opened one is saved in place by
                // Close(true) below.
                if (!bFileExists)
                {
                    log_Write(0, excelFilePath);
                    _wb.SaveAs(excelFilePath, Excel.XlFileFormat.xlWorkbookNormal, null, null, null, null, Excel.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    log_Write(0, "저장 완료");
                }

                // For a new workbook, Close(true) follows the SaveAs and saves once more to the
                // same path.
                _wb.Close(true, Type.Missing, Type.Missing);

                _excel.Quit();
                log_Write(0, "종료 완료");
            }
            catch (Exception err)
            {
                
                // As in the export, only the message is logged. An error anywhere above skips the
                // save, and the finally block then ends Excel with the workbook unsaved.
                clsCommon.errlog_Write("엑셀 저장 중 오류 - " + err.Message);
                
            }
            finally
            {
                
                ReleaseExcelObject(_ws);
                ReleaseExcelObject(_wb);
                ReleaseExcelObject(_excel);

                if (_excel != null)
                {
                    System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName("Excel");
                    if (process.Length > 0)
                    {
                        process[0].Kill();
                    }
                }
                _excel = null;
            }
        }

        /// <summary>
        /// Records the cancellation of an earlier approval. If the original line is found on its
        /// approval-day sheet in this month's workbook, it is marked yellow with the cancel date
        /// and canceller, and its amounts replace those in clssunabdata. A red cancellation line
        /// with negated amounts is then added to today's sheet. Summary row 6 goes down by the ETC
        /// and OTC amounts, and its count goes up by one. clssunabdata is changed for the caller.
        /// </summary>
        public static void ExcelSaveEx_Cancel(ref string excelpath, ref string apprdt, ref clsCancelData clscanceldata, ref clsSunabData clssunabdata)
        {

            // Replaced by SheetAttribute's 10, or by the column T scan, before any cell is written
            // with it.
            int nRow = 0;

            string excelFilePath = "";
            Excel.Application _excel = null;
            Excel.Workbook _wb = null;
            Excel.Worksheet _ws = null;

            string szDesktopPath = "";


            if (clsCommon.Is64Bit())
            {
                szDesktopPath = "C:\\Windows\\SysWOW64\\config\\systemprofile\\Desktop";
            }
            else
            {
                szDesktopPath = "C:\\Windows\\System32\\config\\systemprofile\\Desktop";
            }

            if (!System.IO.Directory.Exists(szDesktopPath))
            {
                System.IO.DirectoryInfo di;
                di = new System.IO.DirectoryInfo(szDesktopPath);
                di.Create();
                clsCommon.SetDirectorySecurity(szDesktopPath);
                log_Write(0, "서비스 권한을 얻기 위해서 Desktop 폴더 생성");
                Thread.Sleep(300);
            }
            if (!System.IO.Directory.Exists(excelpath))
            {
                System.IO.Directory.CreateDirectory(excelpath);
            }

            clsCommon.SetDirectorySecurity(excelpath);


            // The file and sheet names come from the cancellation's own apprdt, so the original
            // approval is searched only in this month's workbook.
            string newFileName = "승인내역_" + apprdt.Substring(0, 4) + "년" + apprdt.Substring(4, 2) + "월.xls";
            string sSheetDayName = apprdt.Substring(4, 2) + "월" + apprdt.Substring(6, 2) + "일";
            excelFilePath = excelpath + "\\" + newFileName;

            bool bFileExists = System.IO.File.Exists(excelFilePath);




            try
            {

                _excel = new Excel.Application();



                // With no workbook yet there is no original line to look up, so the cancellation
                // is written from clssunabdata's amounts as passed in.
                if (!bFileExists)
                {

                    log_Write(0, "엑셀 파일 생성 시작");
                    _wb = _excel.Workbooks.Add(Missing.Value);




                    //기본 시트 삭제
                    log_Write(0, "기본 시트 삭제 시작");
                    for (int i = 1; i <= _wb.Sheets.Count; i++)
                    {
                        _ws = _wb.Worksheets.get_Item(i) as Excel.Worksheet;

                        if (_ws.Name == "Sheet1" || _ws.Name == "Sheet2" || _ws.Name == "Sheet3")
                        {
                            log_Write(0, "시트 : " + _ws.Name + " 삭제");
                            _ws.Delete();
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    log_Write(0, "기본 시트 삭제 종료");

                    log_Write(0, "시트 : " + sSheetDayName + " 생성 시작");
                    _ws = _wb.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Excel.Worksheet;
                    _ws.Name = sSheetDayName;
                    clscanceldata.otcamt = "0";
                    clscanceldata.vatamt = "0";

                    nRow = SheetAttribute(ref _ws, sSheetDayName);
                }
                else
                {//엑셀이 파일이 이미 존재 할 경우 엑셀창을 연다. 

                    log_Write(0, "엑셀 파일 오픈 시도");
                    _wb = _excel.Workbooks.Open(excelFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    log_Write(0, "엑셀 파일 오픈 성공");

                    bool bFind = false;
                    bool bIsFindSheet = false;
                    // The original approval's sheet name, built from clssunabdata.apprdt the same
                    // way as sSheetDayName, so a cancellation on a later day still searches the
                    // earlier day's sheet.
                    string strFindDate = clssunabdata.apprdt.Substring(4, 2) + "월" + clssunabdata.apprdt.Substring(6, 2) + "일";
                    for (int i = 1; i <= _wb.Sheets.Count; i++)
                    {

                        _ws = _wb.Worksheets.get_Item(i) as Excel.Worksheet;



                        bIsFindSheet = FindSheet(_ws.Name, strFindDate);
                        if (bIsFindSheet)
                        {
                            log_Write(0, "조회 : clscanceldata.apprno");
                            // MATCH is placed in A1 as a temporary formula to get the 1-based
                            // position of apprno in G10:G30000, exact match only. apprno is
                            // inserted without quotes, as a number literal.
                            _ws.Cells[1, 1] = "=MATCH(" + clssunabdata.apprno + ",G10:G30000,0)";
                            var _ano = _ws.get_Range("A1", System.Reflection.Missing.Value).get_Value(Type.Missing);
                            // Position 1 is row 10, so adding 9 gives the sheet row: a match at
                            // position 4 means row 13. A failed MATCH does not yield a positive
                            // position, and the check below then ends the search.
                            nRow = int.Parse(_ano.ToString()) + 9;

                            if (nRow <= 0)
                            {
                                log_Write(0,"nRow : " + clssunabdata.apprno + "(해당하는 승인번호를 못찾았습니다)");
                                break;
                            }
                            log_Write(0, "찾은 행 위치 : " + nRow.ToString());
                            // The original line's A:K and U:V are filled yellow; U gets the
                            // cancellation date and V the canceller.
                            _ws.get_Range("A" + nRow.ToString(), "K" + nRow.ToString()).Interior.Color = ColorTranslator.ToOle(Color.Yellow);
                            _ws.get_Range("U" + nRow.ToString(), "V" + nRow.ToString()).Interior.Color = ColorTranslator.ToOle(Color.Yellow);
                            _ws.get_Range("U" + nRow.ToString()).set_Value(Missing.Value, apprdt.Substring(0, 4) + "-" + apprdt.Substring(4, 2) + "-" + apprdt.Substring(6, 2));
                            _ws.get_Range("V" + nRow.ToString()).set_Value(Missing.Value, clscanceldata.salecasher);

                            // Puts back the "." placeholder that SheetAttribute wrote into A1,
                            // removing the lookup formula.
                            _ws.Cells[1, 1] = ".";


                            var gEtcamt = _ws.get_Range("H" + nRow.ToString(), System.Reflection.Missing.Value).get_Value(Type.Missing);
                            var gOtamt = _ws.get_Range("I" + nRow.ToString(), System.Reflection.Missing.Value).get_Value(Type.Missing);
                            var gVatamt = _ws.get_Range("J" + nRow.ToString(), System.Reflection.Missing.Value).get_Value(Type.Missing);
                            clssunabdata.otcamt = gOtamt.ToString();
                            clssunabdata.vatamt = gVatamt.ToString();
                            clssunabdata.etcamt = gEtcamt.ToString();
                            break;
                        }


                    }

                    // A second pass finds today's sheet. When the original sits on today's sheet,
                    // it ends on that same sheet.
                    bFind = false;
                    for (int i = 1; i <= _wb.Sheets.Count; i++)
                    {

                        _ws = _wb.Worksheets.get_Item(i) as Excel.Worksheet;

                        bFind = FindSheet(_ws.Name, sSheetDayName);
                        if (bFind)
                        {
                            log_Write(0, "현재 날짜의 시트 있음");
                            break;
                        }
                    }
                    if (!bFind)
                    {
                        _ws = _wb.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Excel.Worksheet;
                        _ws.Name = sSheetDayName;

                        // When the original line was not found and today's sheet is newly created,
                        // the cancel line's own amounts (it has no ETC amount) replace the approval
                        // amounts in the cancellation line and in the totals.
                        if (!bIsFindSheet)
                        {
                            clssunabdata.otcamt = clscanceldata.otcamt;
                            clssunabdata.vatamt = clscanceldata.vatamt;
                            clssunabdata.etcamt = "0";
                        }
                        // As in ExcelSaveEx, the write row comes from the column T scan below, so
                        // the return value is not kept.
                        SheetAttribute(ref _ws, sSheetDayName);
                    }

                    //엑셀 파일을 열었을때 몇열에 저장 될 것인지 가져온다. 
                    nRow = _ws.get_Range("T1", "T65000").get_End(Excel.XlDirection.xlDown).Row + 1;
                }


                // The same rewrite of yyyyMMddHHmm to "yyyy-MM-dd HH:mm" as for approvals, taken
                // from the cancellation's apprdt.
                string dt = apprdt.Substring(0, 4) + "-" + apprdt.Substring(4, 2) + "-" + apprdt.Substring(6, 2) + " " + apprdt.Substring(8, 2) + ":" + apprdt.Substring(10, 2);



                log_Write(0, nRow.ToString());
                if (nRow > 65000)
                {
                    nRow = SheetAttribute(ref _ws, sSheetDayName);
                    log_Write(0, "엑셀 헤더 저장을 완료했습니다.");
                }

                string _addFromCell = "A" + nRow.ToString().Trim();
                string _addToCell = "K" + nRow.ToString().Trim();

                // Cancellation lines are red across A:K and U:V.
                _ws.get_Range(_addFromCell, _addToCell).Interior.Color = ColorTranslator.ToOle(Color.Red);
                _ws.get_Range("U" + nRow.ToString().Trim(), "V" + nRow.ToString().Trim()).Interior.Color = ColorTranslator.ToOle(Color.Red);
                log_Write(0, "엑셀 결제 내역 저장 시작.");


                // Cancellations share the column A numbering with approvals, since E7 counts both.
                var presheadcnt = _ws.get_Range("E7", System.Reflection.Missing.Value).get_Value(Type.Missing);
                int presCount = int.Parse(presheadcnt.ToString()) + 1;

                log_Write(0, "엑셀 결제 내역 시작.");
                // The same three payment kinds as an approval, labelled as cancellations. The
                // canceller goes to column V (22), and column C stays empty.
                if (clssunabdata.divapp.Equals("C"))
                {
                    log_Write(0, "엑셀 카드 결제 내역 시작.");
                    _ws.Cells[nRow, 1] = presCount.ToString();
                    _ws.Cells[nRow, 2] = dt;
                    _ws.Cells[nRow, 22] = clscanceldata.salecasher;
                    _ws.Cells[nRow, 4] = "카드 취소";
                    _ws.Cells[nRow, 5] = clssunabdata.cardname;
                    _ws.Cells[nRow, 6] = clssunabdata.cardno;
                    _ws.Cells[nRow, 7] = clssunabdata.apprno;
                    log_Write(0, "엑셀 카드 결제 내역.");
                }
                else if (clssunabdata.divapp.Equals("P"))
                {
                    log_Write(0, "엑셀 현금 결제 내역 시작.");
                    _ws.Cells[nRow, 1] = presCount.ToString();
                    _ws.Cells[nRow, 2] = dt;
                    _ws.Cells[nRow, 22] = clscanceldata.salecasher;
                    _ws.Cells[nRow, 4] = "현금 취소";
                    _ws.Cells[nRow, 5] = "";
                    _ws.Cells[nRow, 6] = "";
                    _ws.Cells[nRow, 7] = clssunabdata.apprno;
                    log_Write(0, "엑셀 현금 결제 내역 끝.");
                }
                else
                {
                    log_Write(0, "엑셀 현금영수증 결제 내역 시작.");
                    _ws.Cells[nRow, 1] = presCount.ToString();
                    _ws.Cells[nRow, 2] = dt;
                    _ws.Cells[nRow, 22] = clscanceldata.salecasher;
                    _ws.Cells[nRow, 4] = "현금영수증 취소";
                    _ws.Cells[nRow, 5] = "";
                    _ws.Cells[nRow, 6] = clssunabdata.cardno;
                    _ws.Cells[nRow, 7] = clssunabdata.apprno;
                    log_Write(0, "엑셀 현금영수증 결제 내역 끝.");
                }
                // Column T gets 1 so that this line extends the unbroken column T block that the
                // next row scan relies on.
                _ws.Cells[nRow, 20] = 1;
                log_Write(0, "엑셀 결제내역 저장을 완료 했습니다.");


                _ws.Cells[nRow, 8] = "-" + clssunabdata.etcamt;
                _ws.Cells[nRow, 9] = "-" + clssunabdata.otcamt;
                _ws.Cells[nRow, 10] = "-" + clssunabdata.vatamt;

                // The three amounts must parse as integers: 1000, 2000 and 200 give totamt 3200
                // and column K "-3200".
                int etcamt = int.Parse(clssunabdata.etcamt);
                int otcamt = int.Parse(clssunabdata.otcamt);
                int vatamt = int.Parse(clssunabdata.vatamt);
                int totamt = etcamt + otcamt + vatamt;

                _ws.Cells[nRow, 11] = "-" + totamt.ToString(); //TotMoney
                log_Write(0, "일일 총 금액 저장을 완료 했습니다.");


                _ws.get_Range("A" + nRow.ToString().Trim(), "V" + nRow.ToString().Trim()).Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlContinuous;



                log_Write(0, "total 취소 금액에 해당하는 데이터 excel에서 얻기");
                // Row 6 is the cancellation row of the summary block: B6 holds ETC, C6 holds OTC
                // and E6 the count.
                var total_etc_cnt = _ws.get_Range("B6", System.Reflection.Missing.Value).get_Value(Type.Missing);
                var total_ot_cnt = _ws.get_Range("C6", System.Reflection.Missing.Value).get_Value(Type.Missing);
                var total_cnt = _ws.get_Range("E6", System.Reflection.Missing.Value).get_Value(Type.Missing);


                log_Write(0, "얻은 데이터 숫자로 변경");
                int total_etc = int.Parse(total_etc_cnt.ToString());
                int total_ot = int.Parse(total_ot_cnt.ToString());
                int total = int.Parse(total_cnt.ToString());


                log_Write(0, "단말기 or excel에서 얻은 데이터와 합산");
                // The ETC and OTC totals in row 6 go down by the amounts, so they hold negative
                // sums: B6 at 0 becomes -1000. D6 (=SUM(B6,C6)) follows on its own.
                total_etc -= int.Parse(clssunabdata.etcamt);
                total_ot -= int.Parse(clssunabdata.otcamt);
                // E6 counts cancellations and feeds E7, and through it the next line number.
                total += 1;



                log_Write(0, "합산된 데이터 업데이트");
                _ws.Cells[6, 2] = total_etc.ToString();
                _ws.Cells[6, 3] = total_ot.ToString();
                _ws.Cells[6, 5] = total.ToString();


                _excel.DisplayAlerts = false;

                // The same save rule as ExcelSaveEx: SaveAs only for a new workbook, then
                // Close(true) saves in place.
                if (!bFileExists)
                {
                    log_Write(0, excelFilePath);
                    _wb.SaveAs(excelFilePath, Excel.XlFileFormat.xlWorkbookNormal, null, null, null, null, Excel.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    log_Write(0, "저장 완료");
                }

                _wb.Close(true, Type.Missing, Type.Missing);

                _excel.Quit();
            }
            catch (Exception err)
            {
                // Only the message is logged. If the failure happens after the original line was
                // marked, that change is lost too, because nothing is saved.
                clsCommon.errlog_Write("엑셀 저장 중 오류 - " + err.Message);
            }
            finally
            {
                ReleaseExcelObject(_ws);
                ReleaseExcelObject(_wb);
                ReleaseExcelObject(_excel);

                if (_excel != null)
                {
                    System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName("Excel");
                    if (process.Length > 0)
                    {
                        process[0].Kill();
                    }
                }
                _excel = null;
            }
        }


        /// <summary>
        /// Builds the export sheet's layout. It writes the eight headers in row 1 in the order the
        /// export fills columns A to H, freezes the first row, and makes the headers yellow and
        /// bold. It also centres text at size 10, fixes the column widths and sets text format on
        /// A1:H65000.
        /// </summary>
        private static void SheetAttribute_DBSave(ref Excel.Worksheet _ws)
        {

            List<string> list2 = new List<string>() { "바코드 번호", "상 품 명", "제 약 사", "단위 수량", "단     위", "판 매 가", "사 입 가", "재     고" };

            int nCol = 1;
            foreach (string txt2 in list2)
            {
                _ws.Cells[1, nCol] = txt2;
                nCol++;
            }

            //상단 셀틀 고정
            _ws.Application.ActiveWindow.SplitRow = 1;
            // SplitRow and FreezePanes act on the application's active window, so the sheet being
            // formatted must be the active one, as a freshly added sheet is.
            _ws.Application.ActiveWindow.FreezePanes = true;

            //정렬색상관련
            _ws.get_Range("A1", "H1").Interior.Color = ColorTranslator.ToOle(Color.Yellow);            
            _ws.get_Range("A1", "H1").Font.Bold = true;


            //셀 가운데로 정의
            _ws.get_Range("A1", "H65000").Font.Size = 10;
            _ws.get_Range("A1", "H65000").HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;

            //셀 가로크기
            _ws.get_Range("A1", System.Reflection.Missing.Value).ColumnWidth = 18;
            _ws.get_Range("B1", System.Reflection.Missing.Value).ColumnWidth = 20;
            _ws.get_Range("C1", System.Reflection.Missing.Value).ColumnWidth = 20;
            _ws.get_Range("D1", System.Reflection.Missing.Value).ColumnWidth = 7;
            _ws.get_Range("E1", System.Reflection.Missing.Value).ColumnWidth = 7;
            
            _ws.get_Range("F1", System.Reflection.Missing.Value).ColumnWidth = 14;
            _ws.get_Range("G1", System.Reflection.Missing.Value).ColumnWidth = 14;
            _ws.get_Range("H1", System.Reflection.Missing.Value).ColumnWidth = 10;



            //셀 텍스트 포멧
            _ws.get_Range("A1", "H65000").NumberFormat = "@";
            
        }

        /// <summary>
        /// Lays out a day sheet of the approval workbook and returns 10, the first data row. Rows 1
        /// to 8 hold the title in merged C2:K2 and the summary block A4:E7. Row 9 holds the 22
        /// column headers A to V, and data starts at row 10. Calling it again on a used sheet
        /// rewrites the header area, resets the summary values in B5:E7 and reformats columns, but
        /// leaves data cell values in place.
        /// </summary>
        private static int SheetAttribute(ref Excel.Worksheet _ws, string sDayName)
        {

            _ws.get_Range("C2", "K2").Interior.Color = ColorTranslator.ToOle(Color.Yellow);
            _ws.get_Range("C2:K2", System.Reflection.Missing.Value).Merge(System.Reflection.Missing.Value);
            
            //temp 라벨        
            _ws.get_Range("A1", "V8").set_Value(Missing.Value, ".");            
            
            
            // The "." written into A1:V8 just above keeps column T filled in rows 1 to 8. With the
            // T9 header, that lets the xlDown scan in the save methods run unbroken from T1 to the
            // last data row. The title then overwrites C2.
            _ws.get_Range("C2:C2", System.Reflection.Missing.Value).set_Value(Missing.Value, sDayName + " 상 세 승 인 내 역");
            _ws.get_Range("C2:K2", System.Reflection.Missing.Value).Borders.LineStyle = Excel.XlLineStyle.xlDouble;

            //상단 고정 라인
            _ws.get_Range("C2:C2", System.Reflection.Missing.Value).Font.Size = 20;
            _ws.get_Range("C2:C2", System.Reflection.Missing.Value).Font.Bold = true;

            // SplitRow 9 and SplitColumn 5 freeze rows 1 to 9 and columns A to E in the active
            // window.
            _ws.Application.ActiveWindow.SplitRow = 9;
            _ws.Application.ActiveWindow.SplitColumn = 5;
            _ws.Application.ActiveWindow.FreezePanes = true;

            //0으로 채우기
            _ws.get_Range("B5", "E7").set_Value(Missing.Value, "0");

            

            // list1 becomes the summary headers in row 4, columns A to E. list2 becomes the 22
            // column headers in row 9, A to V, whose positions match the column numbers the save
            // methods write.
            int nCol = 1;
            List<string> list1 = new List<string>() { "구분", "E T C", "O T C", "총 금액", "건수" };

            List<string> list2 = new List<string>() { "NO.1", "승인일시", "판매자", "결제구분", "매입사", "카드/식별번호", "승인번호", "조제금액", "일반금액", "부가세", "총금액", "구분", "고객", "처방전번호", "바코드", "물품명", "개수", "단가", "판매금액", "NO.2", "취소날짜", "취소자" };

            foreach (string txt in list1)
            {
                _ws.Cells[4, nCol] = txt;
                nCol++;
            }



            // Row 5 collects approvals, row 6 cancellations and row 7 their combination, labelled
            // in column A.
            _ws.Cells[5, 1] = "승인 금액";
            _ws.Cells[6, 1] = "취소 금액";
            _ws.Cells[7, 1] = "총 금액";

            nCol = 1;
            foreach (string txt2 in list2)
            {
                _ws.Cells[9, nCol] = txt2;
                nCol++;
            }




            // D5 and D6 sum their ETC and OTC cells, and E7 counts approvals plus cancellations;
            // the save methods use E7 for line numbering.
            _ws.Cells[5, 4] = "=SUM(B5,C5)";
            _ws.Cells[6, 4] = "=SUM(B6,C6)";
            _ws.Cells[7, 5] = "=SUM(E5,E6)";         //건수

            // B7 and C7 sum the ETC and OTC columns over all data rows, including the negative
            // amounts of cancellation lines, and D7 adds those two.
            _ws.Cells[7, 2] = "=SUM(H10:H65000)";
            _ws.Cells[7, 3] = "=SUM(I10:I65000)";
            _ws.Cells[7, 4] = "=SUM(B7,C7)";

            _ws.get_Range("A4", "E4").Font.Color = ColorTranslator.ToOle(Color.White);
            _ws.get_Range("A4", "E4").Interior.Color = ColorTranslator.ToOle(Color.Navy);
            
            _ws.get_Range("A4", "E7").Borders.LineStyle = Excel.XlLineStyle.xlContinuous;


            _ws.get_Range("B5", "E7").Font.Size = 8;

            _ws.get_Range("A9", "V9").Font.Color = ColorTranslator.ToOle(Color.White);
            _ws.get_Range("A9", "V9").Interior.Color = ColorTranslator.ToOle(Color.Navy);
            _ws.get_Range("A9", "V9").Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            //서식 셀 정렬
            _ws.get_Range("A1", "Z65000").HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;


            _ws.get_Range("A11", "Z11").Font.Size = 11;

            _ws.get_Range("A10", "Z65000").Font.Size = 8;


            //금액편집
            _ws.get_Range("B5", "D6").NumberFormatLocal = "#,##0";


            _ws.get_Range("A1", System.Reflection.Missing.Value).ColumnWidth = 7;
            _ws.get_Range("A10", "A65000").NumberFormat = "0";
            _ws.get_Range("B1", System.Reflection.Missing.Value).ColumnWidth = 13;
            // Column B shows date and time, so the "yyyy-MM-dd HH:mm" text written by the save
            // methods displays as a date.
            _ws.get_Range("B10", "B65000").NumberFormat = "yyyy-mm-dd h:mm";
            _ws.get_Range("C1", System.Reflection.Missing.Value).ColumnWidth = 9;
            _ws.get_Range("D1", System.Reflection.Missing.Value).ColumnWidth = 8;
            _ws.get_Range("E1", System.Reflection.Missing.Value).ColumnWidth = 10;
            _ws.get_Range("F1", System.Reflection.Missing.Value).ColumnWidth = 17;
            // Column F is text from the header row down, so card and identification numbers keep
            // their written form.
            _ws.get_Range("F9", "F65000").NumberFormatLocal = "@";
            _ws.get_Range("G1", System.Reflection.Missing.Value).ColumnWidth = 9;
            _ws.get_Range("H1", System.Reflection.Missing.Value).ColumnWidth = 10;
            // H to K use a thousands-separator number format, so amounts stay numeric and can be
            // read back and parsed by the save methods.
            _ws.get_Range("H9", "K65000").NumberFormatLocal = "#,##0";



            _ws.get_Range("I1", System.Reflection.Missing.Value).ColumnWidth = 10;
            _ws.get_Range("J1", System.Reflection.Missing.Value).ColumnWidth = 9;
            _ws.get_Range("K1", System.Reflection.Missing.Value).ColumnWidth = 10;
            _ws.get_Range("L1", System.Reflection.Missing.Value).ColumnWidth = 8;
            // Where format ranges overlap, the later call wins. L and M stay text from row 9, N to
            // P end with "0", and Q to T with "#,##0" from row 10.
            _ws.get_Range("L9", "O65000").NumberFormat = "@";


            _ws.get_Range("M1", System.Reflection.Missing.Value).ColumnWidth = 9;
            _ws.get_Range("N1", System.Reflection.Missing.Value).ColumnWidth = 17;
            _ws.get_Range("N1", "Q65000").NumberFormat = "0";

            _ws.get_Range("O1", System.Reflection.Missing.Value).ColumnWidth = 17;
            _ws.get_Range("P1", System.Reflection.Missing.Value).ColumnWidth = 18;
            _ws.get_Range("Q1", System.Reflection.Missing.Value).ColumnWidth = 6;
            _ws.get_Range("Q10", "T65000").NumberFormat = "#,##0";

            _ws.get_Range("R1", System.Reflection.Missing.Value).ColumnWidth = 10;
            _ws.get_Range("S1", System.Reflection.Missing.Value).ColumnWidth = 10;
            _ws.get_Range("T1", System.Reflection.Missing.Value).ColumnWidth = 7;

            // Always 10, the row right under header row 9.
            return 10;
        }

        /// <summary>
        /// Releases one COM reference when obj is a non-null COM object and skips anything else. A
        /// failure from ReleaseComObject is rethrown, which in the callers' finally blocks stops
        /// the cleanup steps after it. GC.Collect runs either way.
        /// </summary>
        private static void ReleaseExcelObject(object obj)
        {
            try
            {
                if (obj != null && Marshal.IsComObject(obj))
                {
                    Marshal.ReleaseComObject(obj);
                    obj = null;
                }
            }
            catch (Exception ex)
            {
                obj = null;
                throw ex;
            }
            finally
            {
                // Runs on every call, so each public method performs three full collections during
                // cleanup.
                GC.Collect();
            }
        }

        /// <summary>
        /// Case-sensitive ordinal comparison of the two names; a sheet counts as found only on an
        /// exact match.
        /// </summary>
        private static bool FindSheet(string SheetName, string findSheetName)
        {
            if (SheetName == findSheetName)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Appends one line to a daily file named yyyyMMdd.txt in a fixed log folder. presDiv 0
        /// tags the line as an approval entry and 1 as a cancellation; every caller in this class
        /// passes 0. AppendAllText creates the file but not the folder, so a missing folder makes
        /// every call throw.
        /// </summary>
        private static void log_Write(int presDiv, string message)
        {
            String logText = "";
            string LOG_DIR = "C:\\Sylario\\log\\";
            if (presDiv == 0)
            {
                // The time is on a 24-hour clock. Any other presDiv value leaves the prefix
                // empty.
                logText = String.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now) + " [PM2000 승인] ";
            }
            else if (presDiv == 1)
            {
                logText = String.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now) + " [PM2000 취소] ";
            }

            // The file name uses the current date, so lines written after midnight go to the next
            // day's file, even partway through one save.
            String LOG_FILE = string.Format("{0:yyyyMMdd}", System.DateTime.Now) + ".txt";

            System.IO.File.AppendAllText(LOG_DIR + LOG_FILE, logText + message + "\r\n");
        }
    }
}
