/*
 * Runs the TorneNix service against a CatSite scratch site. Each service test drops terminal text
 * files and waits until WaitDone sees the expected success text for that file. It then checks rows
 * in the sale tables and cells on the day sheet of the month workbook. The installer test does not
 * start the service; it reflects over the service assembly. Disposing the CatSite at the end of
 * each using block ends that test's site.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace Program.Tests
{
    /// <summary>001 run as mono-service runs it: terminal files dropped into C:\Sylario\CAT, rows and .xls cells checked.</summary>
    public class CatServiceTests
    {
        [Fact]
        public void ServiceRecordsAnApprovalFileAndStopsPollingOnStop()
        {
            using (var site = new CatSite("cat-approval"))
            {
                // The service starts before the file is dropped, so this file arrives while the
                // service is already running; the cancel test drops its files first and starts the
                // service afterwards.
                site.StartService();
                string file = site.Drop("APPR0001.txt", CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"),
                    CatSite.Payment("9091", "909", "5000", "C", "12345678", "P001‡20240105‡1‡C001‡5000"));
                Assert.True(site.WaitDone(file, "저장 성공 True"));

                // The sale's supply and VAT amounts add up to the sale amount: 9091 + 909 = 10000
                // in SALEAMT.
                Assert.Equal(new[] { "1|고객1|약사1|10000.00|9091.00|909.00|6000.00" }, site.Rows("SELECT SALENO, CUSTNO, SALER, SALEAMT, SUPAMT, VATAMT, PRICEAMT FROM SALEMAIN"));
                Assert.Equal(new[] { "1|8806521001234|2.00|3000.00|Y" }, site.Rows("SELECT SEQ, BARCODE, QTY, PRICE, FIXYN FROM SALESUB"));
                Assert.Equal(new[] { "8" }, site.Rows("SELECT IM_QT_SALE_DEBIT FROM IMSTOCK"));
                Assert.Equal(new[] { "2024010501|1|10000|D1|3" }, site.Rows("SELECT PRESKEY, SALENO, TOTAMT, APPRDIV, APPR_TYPE FROM SALEAPPR"));
                // One payment yields two SALEPRES rows: P001 carries the payment's 5000, and P002
                // has empty amount, sequence and approval fields. ORDER BY makes their order fixed
                // for the comparison.
                Assert.Equal(new[] { "P001|5000|2|C", "P002|||" }, site.Rows("SELECT SERPRES, PRESAMT, SEQ, DIVAPP FROM SALEPRES ORDER BY SERPRES"));

                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                Assert.Equal(new[] { "1", "약사1", "카드", "12345678", "5000", "9091", "15000", "조제", "홍환자", "1" },
                    new[] { "A10", "C10", "D10", "G10", "H10", "I10", "K10", "L10", "M10", "T10" }.Select(a => CatSite.Cell(sheet, a)));
                Assert.Equal(new[] { "일반", "8806521001234", "타이레놀", "2", "10000", "2" },
                    new[] { "L11", "O11", "P11", "Q11", "S11", "T11" }.Select(a => CatSite.Cell(sheet, a)));
                // D5 is the sum of B5 and C5: 5000 + 9091 = 14091.
                Assert.Equal(new[] { "5000", "9091", "1", "14091" }, new[] { "B5", "C5", "E5", "D5" }.Select(a => CatSite.Cell(sheet, a)));

                // Once StopService reports success, a file dropped afterwards must still exist
                // after four seconds, which shows nothing picked it up.
                Assert.True(site.StopService());
                string later = site.Drop("APPR0002.txt", "x");
                Thread.Sleep(4000);
                Assert.True(File.Exists(later));
            }
        }

        [Fact]
        public void ServiceWritesACancelFileAsANegativeLineAgainstItsApproval()
        {
            using (var site = new CatSite("cat-cancel"))
            {
                // The approval and the cancel share one payment line with a zero amount, so the
                // cancel can be matched to that approval.
                string payment = CatSite.Payment("9091", "909", "0", "C", "12345678");
                // The cancel file's first line names the canceller and repeats the 9091/909 split
                // of the approval it reverses.
                string cancel = site.Drop("CANCEL0002.txt", "김취소‡9091‡909", payment);
                string file = site.Drop("APPR0002.txt", CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"), payment);
                // Both files are in place before start-up, so the service finds both on its first
                // pass.
                site.StartService();
                Assert.True(site.WaitDone(file, "저장 성공 True"));
                Assert.True(site.WaitDone(cancel, "취소 저장 성공 True"));

                var sheet = site.Sheet(CatSite.MonthFile, CatSite.DaySheet);
                // The canceller's name is also written into the approval's own row at V10.
                Assert.Equal(new[] { "김취소", "." }, new[] { "V10", "A1" }.Select(a => CatSite.Cell(sheet, a)));
                // The cancel becomes row 11, with each amount negated: -9091, -909 and -10000
                // against the approval's figures.
                Assert.Equal(new[] { "2", "카드 취소", "12345678", "-9091", "-909", "-10000", "김취소" },
                    new[] { "A11", "D11", "G11", "I11", "J11", "K11", "V11" }.Select(a => CatSite.Cell(sheet, a)));
                Assert.Equal(new[] { "-9091", "1", "2", "0" }, new[] { "C6", "E6", "E7", "C7" }.Select(a => CatSite.Cell(sheet, a)));
            }
        }

        [Fact]
        public void InstallerRegistersTheTorneNixServiceAsLocalSystem()
        {
            // What -install's installer run does: every [RunInstaller(true)] Installer of the exe.
            var installers = typeof(TorneNix.Service1).Assembly.GetTypes()
                .Where(t => typeof(Installer).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .SelectMany(t => ((Installer)System.Activator.CreateInstance(t)).Installers.Cast<Installer>()).ToList();
            // Single throws unless the installers yield exactly one ServiceInstaller, and the next
            // line does the same for exactly one ServiceProcessInstaller.
            Assert.Equal("TorneNix", installers.OfType<ServiceInstaller>().Single().ServiceName);
            Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
        }
    }
}
