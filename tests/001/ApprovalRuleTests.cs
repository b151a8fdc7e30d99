/*
 * Exercises the approval and cancel entry points of clsApproval in-process. Each test builds a
 * fresh CatSite folder and writes a sale line and a payment line, or a cancel header and a payment
 * line, into the terminal folder. It then calls the entry point and checks the boolean result
 * against the SALE tables, the month workbook's day sheet, the log and the cloud. One test sets
 * the static clsCommon.bizno itself, since no service start loads it here.
 */
using System.IO;
using System.Linq;
using TorneNix.Common;
using Xunit;

namespace Program.Tests
{
    /// <summary>The rules of 001's approval and cancel entries, called in-process in a CatSite folder.</summary>
    public class CatApprovalRuleTests
    {
        /// <summary>
        /// Approves at the current time. ApproveAt lets a test place the approval on another day or
        /// year.
        /// </summary>
        static bool Approve(CatSite site, params string[] lines) => ApproveAt(site, CatSite.Now, lines);

        static bool ApproveAt(CatSite site, string apprdt, params string[] lines)
        {
            // The lines handed back through ref start as null and are never checked: only the
            // return value and what was written count.
            string[] read = null;
            return clsApproval.approval_PM2000(site.Drop("APPR.txt", lines), apprdt, ref read);
        }

        /// <summary>
        /// Drops CANCEL.txt, which holds a header line and a payment line, and cancels at the
        /// current time.
        /// </summary>
        static bool Cancel(CatSite site, params string[] lines)
        {
            string[] read = null;
            return clsApproval.cancel_PM2000(site.Drop("CANCEL.txt", lines), CatSite.Now, ref read);
        }

        /// <summary>
        /// The payment total is otc 9091 plus vat 909, which is 10000. The expected rows put it in
        /// TOTAMT for kind C and in CASHAMT for P, H and M, each with its own APPRDIV, HEALTH_ and
        /// CASHVATAMT values. D10 of today's sheet holds the kind's label.
        /// </summary>
        [Theory]
        [InlineData("C", "10000|0|D1||1|0|0000000000|1", "카드")]
        [InlineData("P", "0|10000|||A|9091|0000000000|1", "현금")]
        [InlineData("H", "0|10000||0|2|9091|0000000000|1", "현금영수증")]
        [InlineData("M", "0|10000||1|2|9091|0000000000|1", "현금영수증")]
        public void EachPaymentKindRecordsItsOwnApprovalFields(string divapp, string appr, string excelKind)
        {
            using (var site = new CatSite("cat-pay-" + divapp))
            {
                Assert.True(Approve(site, CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), CatSite.Payment("9091", "909", "0", divapp, "12345678")));
                Assert.Equal(new[] { appr }, site.Rows("SELECT TOTAMT, CASHAMT, APPRDIV, HEALTH_APPRDIV, HEALTH_MODIFYDIV, CASHVATAMT, PRESKEY, APPR_TYPE FROM SALEAPPR"));
                Assert.Equal(excelKind, CatSite.Cell(site.Sheet(CatSite.MonthFile, CatSite.DaySheet), "D10"));
            }
        }

        /// <summary>
        /// Sale("0","0") carries no products, so only the seeded SALEPRES rows P001 and P002
        /// change. The two prescriptions of 5000 and 3000 get SEQ 1 and 2, but PAYAMT 5000 and 0.
        /// SALEMAIN and SALEAPPR stay empty.
        /// </summary>
        [Fact]
        public void PrescriptionsOnlyArePaidWithoutASaleAndOnlyTheFirstKeepsItsTotal()
        {
            using (var site = new CatSite("cat-pres"))
            {
                Assert.True(Approve(site, CatSite.Sale("0", "0"), CatSite.Payment("0", "0", "8000", "C", "12345678", "P001‡20240105‡1‡C001‡5000", "P002‡20240105‡2‡C002‡3000")));
                Assert.Equal(new[] { "P001|5000|1|5000", "P002|3000|2|0" }, site.Rows("SELECT SERPRES, PRESAMT, SEQ, PAYAMT FROM SALEPRES ORDER BY SERPRES"));
                Assert.Empty(site.Rows("SELECT * FROM SALEMAIN"));
                Assert.Empty(site.Rows("SELECT * FROM SALEAPPR"));
                // Each prescription keeps its own total for a retry and the sheet.
                Assert.Equal(new[] { "5000", "3000" }, new[] { "S10", "S11" }.Select(a => CatSite.Cell(site.Sheet(CatSite.MonthFile, CatSite.DaySheet), a)));
            }
        }

        [Fact]
        public void APaymentWithoutASaleLineIsSentToTheCloudAndWrittenToTheSheet()
        {
            using (var site = new CatSite("cat-nosale", "클라우드방식설정=Y"))
            {
                // clsCommon.bizno is static, so this value stays set in the process after the test
                // ends.
                clsCommon.bizno = CatSite.Bizno;   // the service loads it at its start
                // The empty first line is a payment with no sale. With the cloud switch on,
                // approval 12345678 reaches the cloud's approvals list. The sheet gets it in G10
                // and the prescription serial in N10.
                Assert.True(Approve(site, "", CatSite.Payment("0", "0", "5000", "C", "12345678", "P001‡20240105‡1‡C001‡5000")));
                Assert.Equal(new object[] { "12345678" }, site.Cloud("approvals").Select(a => a["apprno"]));
                Assert.Equal(new[] { "12345678", "P001" }, new[] { "G10", "N10" }.Select(a => CatSite.Cell(site.Sheet(CatSite.MonthFile, CatSite.DaySheet), a)));
            }
        }

        [Fact]
        public void AProductWithAShortBarcodeIsSold()
        {
            using (var site = new CatSite("cat-short"))
            {
                // The two-digit barcode "12" is kept as it is, and its quantity reads back as
                // 2.00.
                Assert.True(Approve(site, CatSite.Sale("9091", "909", "12‡10000‡5000‡2‡0"), CatSite.Payment("9091", "909", "0", "C", "12345678")));
                Assert.Equal(new[] { "12|2.00" }, site.Rows("SELECT BARCODE, QTY FROM SALESUB"));
            }
        }

        [Fact]
        public void APaymentWithNeitherPrescriptionsNorProductsKeepsItsRow()
        {
            using (var site = new CatSite("cat-empty"))
            {
                // Two product-less sales on the same day each keep their own row: rows 10 and 11
                // are numbered 1 and 2, with their own approval numbers, and E5 shows 2.
                Assert.True(Approve(site, CatSite.Sale("9091", "909"), CatSite.Payment("9091", "909", "0", "C", "11111111")));
                Assert.True(Approve(site, CatSite.Sale("9091", "909"), CatSite.Payment("9091", "909", "0", "C", "22222222")));
                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                Assert.Equal(new[] { "1", "11111111", "2", "22222222", "2" }, new[] { "A10", "G10", "A11", "G11", "E5" }.Select(a => CatSite.Cell(sheet, a)));
            }
        }

        [Fact]
        public void TheSameMonthOfLastYearKeepsItsOwnFile()
        {
            using (var site = new CatSite("cat-lastyear"))
            {
                string sale = CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), payment = CatSite.Payment("9091", "909", "0", "C", "12345678");
                // An approval dated one year earlier, in the same month, does not go into this
                // year's file. Today's sheet holds only row 10 from the second call, and E5 counts
                // 1.
                Assert.True(ApproveAt(site, System.DateTime.Now.AddYears(-1).ToString("yyyyMMddHHmmss"), sale, payment));
                Assert.True(Approve(site, sale, payment));
                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                Assert.Equal(new[] { "1", "", "1" }, new[] { "A10", "A11", "E5" }.Select(a => CatSite.Cell(sheet, a)));
            }
        }

        [Fact]
        public void AFailedStepIsRetriedOnceThenEverythingIsRolledBack()
        {
            using (var site = new CatSite("cat-retry"))
            {
                // P404 is not among the prescriptions the site seeds, so that step fails. Its log
                // line appearing twice means the first attempt plus one retry. Empty SALEMAIN and
                // SALESUB, and stock still at the seeded 10, show the whole sale was rolled back.
                Assert.False(Approve(site, CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), CatSite.Payment("9091", "909", "5000", "C", "12345678", "P404‡20240105‡1‡C001‡5000")));
                Assert.Equal(2, site.Occurrences("처방전 연동 결제 작업 중 오류"));
                Assert.Empty(site.Rows("SELECT * FROM SALEMAIN"));
                Assert.Empty(site.Rows("SELECT * FROM SALESUB"));
                Assert.Equal(new[] { "10" }, site.Rows("SELECT IM_QT_SALE_DEBIT FROM IMSTOCK"));
            }
        }

        [Fact]
        public void SwitchesOffRecordNothingButTheFilesAreTaken()
        {
            // With the prescription and Excel switches off, both calls still return true and the
            // terminal folder ends empty. Yet no SALEMAIN row and no month file are written.
            using (var site = new CatSite("cat-off", "처방전방식설정=N", "엑셀방식설정=N"))
            {
                string payment = CatSite.Payment("9091", "909", "0", "C", "12345678");
                Assert.True(Approve(site, CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), payment));
                Assert.True(Cancel(site, "김취소‡9091‡909", payment));
                Assert.Empty(site.Rows("SELECT * FROM SALEMAIN"));
                Assert.False(site.Exists(CatSite.MonthFile));
                Assert.Empty(Directory.GetFiles(Path.Combine(site.Dir, "C:\\Sylario\\CAT")));
            }
        }

        [Fact]
        public void AMalformedFileGivesFalseAndNoRows()
        {
            using (var site = new CatSite("cat-bad"))
            {
                // The Replace changes the declared product count from 1 to 2. The sale line then
                // promises two products but carries the five fields of only one.
                Assert.False(Approve(site, CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0").Replace("‡1‡8806", "‡2‡8806"), CatSite.Payment("9091", "909", "0", "C", "12345678")));
                Assert.Empty(site.Rows("SELECT * FROM SALEMAIN"));
                Assert.Empty(site.Rows("SELECT * FROM SALEAPPR"));
                Assert.False(site.Exists(CatSite.MonthFile));
            }
        }

        [Fact]
        public void ACancelWhoseApprovalIsNotOnTheSheetIsStillWrittenWithItsOwnAmounts()
        {
            using (var site = new CatSite("cat-cancel-missing"))
            {
                Assert.True(Approve(site, CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), CatSite.Payment("9091", "909", "0", "C", "11111111")));
                // Cancel number 99999999 matches no approval on the sheet, so V10 of the approved
                // row stays empty. The cancel becomes row 11 with amounts from its own payment
                // line (-4545 and -5000), and the log notes the missing number.
                Assert.True(Cancel(site, "김취소‡4545‡455", CatSite.Payment("4545", "455", "0", "C", "99999999")));
                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                Assert.Equal(new[] { "", "카드 취소", "99999999", "-4545", "-5000" }, new[] { "V10", "D11", "G11", "I11", "K11" }.Select(a => CatSite.Cell(sheet, a)));
                Assert.Contains("해당하는 승인번호를 못찾았습니다", site.Log());
            }
        }

        [Fact]
        public void ACancelWhoseApprovalDayIsNotInTheFileIsWrittenWithTheCancelAmounts()
        {
            using (var site = new CatSite("cat-cancel-noday"))
            {
                // Day 01 of this month, or 02 when today is the 1st. The approval thus lands on
                // another sheet of the same month file, away from today's cancel.
                string otherDay = System.DateTime.Now.ToString("yyyyMM") + (System.DateTime.Now.Day == 1 ? "02" : "01") + "120000";
                Assert.True(ApproveAt(site, otherDay, CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), CatSite.Payment("9091", "909", "0", "C", "11111111")));
                Assert.True(Cancel(site, "김취소‡4545‡455", CatSite.Payment("4545", "455", "0", "C", "99999999")));
                // The cancel fills row 10 of today's sheet with its own amounts, where K10 is
                // -4545 plus -455, giving -5000. The summary cells B6 and C6 read 0 and -4545.
                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                Assert.Equal(new[] { "99999999", "-4545", "-455", "-5000", "0", "-4545" }, new[] { "G10", "I10", "J10", "K10", "B6", "C6" }.Select(a => CatSite.Cell(sheet, a)));
            }
        }
    }
}
