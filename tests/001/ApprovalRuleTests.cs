using System.IO;
using System.Linq;
using TorneNix.Common;
using Xunit;

namespace Program.Tests
{
    /// <summary>The rules of 001's approval and cancel entries, called in-process in a CatSite folder.</summary>
    public class CatApprovalRuleTests
    {
        static bool Approve(CatSite site, params string[] lines)
        {
            string[] read = null;
            return clsApproval.approval_PM2000(site.Drop("APPR.txt", lines), CatSite.Now, ref read);
        }

        static bool Cancel(CatSite site, params string[] lines)
        {
            string[] read = null;
            return clsApproval.cancel_PM2000(site.Drop("CANCEL.txt", lines), CatSite.Now, ref read);
        }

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

        [Fact]
        public void PrescriptionsOnlyArePaidWithoutASaleAndOnlyTheFirstKeepsItsTotal()
        {
            using (var site = new CatSite("cat-pres"))
            {
                Assert.True(Approve(site, CatSite.Sale("0", "0"), CatSite.Payment("0", "0", "8000", "C", "12345678", "P001‡20240105‡1‡C001‡5000", "P002‡20240105‡2‡C002‡3000")));
                Assert.Equal(new[] { "P001|5000|1|5000", "P002|3000|2|0" }, site.Rows("SELECT SERPRES, PRESAMT, SEQ, PAYAMT FROM SALEPRES ORDER BY SERPRES"));
                Assert.Empty(site.Rows("SELECT * FROM SALEMAIN"));
                Assert.Empty(site.Rows("SELECT * FROM SALEAPPR"));
            }
        }

        [Fact]
        public void AFailedStepIsRetriedOnceThenEverythingIsRolledBack()
        {
            using (var site = new CatSite("cat-retry"))
            {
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
                Assert.True(Cancel(site, "김취소‡4545‡455", CatSite.Payment("4545", "455", "0", "C", "99999999")));
                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                Assert.Equal(new[] { "", "카드 취소", "99999999", "-4545", "-5000" }, new[] { "V10", "D11", "G11", "I11", "K11" }.Select(a => CatSite.Cell(sheet, a)));
                Assert.Contains("해당하는 승인번호를 못찾았습니다", site.Log());
            }
        }
    }
}
