/*
 * Drives the library's public call class end to end against one SQL Server process that carries
 * the EP_PHARM schema. Each test first writes the encrypted settings file the library reads to
 * connect, clears the tables and seeds two customers. It then adds prescriptions, bills and
 * payments and checks the library's string replies and the rows it writes to ACCSUB and the bill
 * tables. Payments arrive either as terminal files in a watched folder or as one '‡'-separated
 * line passed in directly. Tests run one at a time against the shared server, so the constructor
 * must reset every table the tests touch.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SylaRioSuNapWaitList.Accsub;
using SylaRioSuNapWaitList.XDataBase;
using SylaRioSuNapWaitList.XUtil;
using Xunit;

namespace Program.Tests
{
    /// <summary>The SQL Server stand-in with the EP_PHARM schema, shared by the 004 tests: the library keeps one static connection per process.</summary>
    public sealed class EpharmDb : SqlStandIn
    {
        /// <summary>
        /// Starts the server in a fresh scratch folder and runs the repository's EP_PHARM schema
        /// script once, so the schema exists before any test's constructor clears or seeds rows.
        /// </summary>
        public EpharmDb() : base("EP_PHARM", Path.Combine(Repo.Root, "004_SylaRioSuNapWaitList/src/XDataBase/EP_PHARM.sql"), Repo.Scratch("004-server")) { }

        /// <summary>The rows of a query as "a,b;c,d".</summary>
        public string Table(string sql) => string.Join(";", Rows(sql, ","));
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one EpharmDb for all tests in this class and disposes it
    /// afterwards, while it creates a new instance of this class, and so runs the constructor, for
    /// each test.
    /// </summary>
    public class SylaRioSuNapWaitListTests : IClassFixture<EpharmDb>
    {
        /// <summary>
        /// Encrypts both the settings and C1's cash number. The tests later compare stored
        /// cash-receipt numbers with Encrypt of the same digits, which only holds if Encrypt gives
        /// the same output for the same input and key.
        /// </summary>
        const string Key = "SEED_KEY_HERE_16";
        /// <summary>
        /// Uses the yyyyMMdd form that PS_DOSDATE holds and that the backup and log folder names
        /// use.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyyMMdd");
        readonly EpharmDb db;
        readonly SylaRioSuNapWaitList.ICallClass call = new SylaRioSuNapWaitList.SylaRioSuNapWaitList();

        /// <summary>A scratch working folder with the settings and the terminal folder, and empty tables with two customers.</summary>
        public SylaRioSuNapWaitListTests(EpharmDb db)
        {
            this.db = db;
            // Each test gets a new working folder, so the Windows-style paths below, which the
            // shared assembly note treats as relative to it, start out empty.
            Environment.CurrentDirectory = Repo.Scratch("004");
            Directory.CreateDirectory(@"C:\New_E_pharm");
            Directory.CreateDirectory(@"C:\EPharmSylaRio");
            // Encrypts each setting separately with Key: the loopback address with the fixture's
            // port, the database name, the login and the password.
            File.WriteAllText(@"C:\New_E_pharm\config\edbcon.xml", "<ZENDAZO><DATABASE>"
                + "<SERVERIP>" + XSeed.Encrypt("127.0.0.1," + db.Port, Key) + "</SERVERIP><DBNAME>" + XSeed.Encrypt("EP_PHARM", Key) + "</DBNAME>"
                + "<LOGINID>" + XSeed.Encrypt("sa", Key) + "</LOGINID><PASSWORD>" + XSeed.Encrypt("epharm", Key) + "</PASSWORD></DATABASE></ZENDAZO>");
            // The fixture database outlives each test, so every table a test fills is emptied here
            // before seeding.
            db.Exec("DELETE FROM ACCSUB; DELETE FROM PRESCRIPT; DELETE FROM PRSBILL; DELETE FROM CUSTMAST; DELETE FROM P32_DIABETES_BILL; DELETE FROM SALES");
            // C1's cash number is stored encrypted and C2's in plain digits; the expected replies
            // show both as plain digits, and birth dates appear cut to their last six characters,
            // e.g. 19800101 becomes 800101.
            db.Exec("INSERT INTO CUSTMAST (CM_CUSTID, CM_CUSTNAME, CM_BIRTH, CM_CASHNO) VALUES (@p0, @p1, @p2, @p3)", "C1", "홍길동", "19800101", XSeed.Encrypt("0101234567", Key));
            db.Exec("INSERT INTO CUSTMAST (CM_CUSTID, CM_CUSTNAME, CM_BIRTH, CM_CASHNO) VALUES (@p0, @p1, @p2, @p3)", "C2", "김영희", "19751231", "01099998888");
        }

        /// <summary>
        /// Links a PRESCRIPT row and a PRSBILL row by the same code; PB_SUMUSER is what the patient
        /// owes before any ACCSUB payment.
        /// </summary>
        void Prescription(string code, string custId, string date, decimal sumUser)
        {
            db.Exec("INSERT INTO PRESCRIPT (PS_CODE, PS_CUSTID, PS_DOSDATE, PS_DOSTIME) VALUES (@p0, @p1, @p2, @p3)", code, custId, date, "090000");
            db.Exec("INSERT INTO PRSBILL (PB_CODE, PB_SUMUSER) VALUES (@p0, @p1)", code, sumUser);
        }

        void Paid(string code, int no, decimal cash, decimal card)
        {
            db.Exec("INSERT INTO ACCSUB (ACS_CODE, ACS_NO, ACS_CASH, ACS_CARD, ACS_ISCANCEL) VALUES (@p0, @p1, @p2, @p3, @p4)", code, no, cash, card, false);
        }

        /// <summary>A terminal payment line: kind, total, payment type, approval number, card or cash-receipt number, then code and amount per item.</summary>
        static string Line(string kind, decimal total, string type, string agreeNo, string number, params object[] items)
        {
            // Eleven fixed fields come first, with the item count last, e.g. two items give 2. The
            // timestamp's first eight digits become the stored approval date 20240105.
            var fields = new object[] { kind, "0001", total, type, agreeNo, "TERM0001", "국민카드", number, "00", "20240105101500", items.Length / 2 }.ToList();
            // Each item adds five fields ending in its amount, so a one-item line has 16 fields.
            for (int i = 0; i < items.Length; i += 2)
                fields.AddRange(new[] { items[i], "홍길동", "800101", "0", items[i + 1] });
            // A later test swaps the count "1" before the first code for "2", so the count no
            // longer matches the items and the line is rejected.
            return string.Join("‡", fields);
        }

        /// <summary>
        /// The library reads the payment from the second line; the first "HEAD" line is kept when
        /// the file is moved to backup.
        /// </summary>
        static void TerminalFile(string name, string line) => File.WriteAllText(@"C:\EPharmSylaRio\" + name, "HEAD\n" + line + "\n");

        /// <summary>
        /// Ordering by code, then number, keeps the joined text the same across runs.
        /// </summary>
        const string Accsub = "SELECT ACS_CODE, ACS_NO, ACS_CASH, ACS_CARD, ACS_CASH_RECEIPT FROM ACCSUB ORDER BY ACS_CODE, ACS_NO";

        [Fact]
        public void TodaysList_ShowsOnlyTodaysPrescriptionsStillOwing()
        {
            // With no prescriptions at all, the reply is "없음".
            Assert.Equal("없음", call.GetEpharmSetupChk());

            Prescription("2000000001", "C1", Today, 20000);
            Paid("2000000001", 1, 5000, 0);
            Prescription("2000000002", "C2", Today, 10000);
            Paid("2000000002", 1, 0, 10000);
            Prescription("2000000003", "C1", "20200101", 10000);
            Prescription("1000000004", "C1", Today, 10000);

            // Only 2000000001 qualifies: 20000 owed minus 5000 paid gives 15000. 2000000002 is
            // fully paid and 2000000003 is not today's, and 1000000004 is today's and unpaid yet
            // still left out.
            Assert.Equal("2000000001|홍길동|800101|15000|0101234567|", call.GetEpharmSetupChk());
        }

        [Fact]
        public void CodeInfo_ChecksPaymentsOnlyWhenAsked()
        {
            Prescription("2000000002", "C2", "20200101", 10000);
            Paid("2000000002", 1, 0, 10000);
            Prescription("2000000005", "C1", Today, 1000);

            // With the payment check on, a fully paid code gives "없음" even when it is asked for by
            // code.
            Assert.Equal("없음", call.GetEpharmCodeInfo("2000000002", true));
            // With the check off, the 2020 date does not filter the code out, and the amount is
            // the bill's 10000, not the 0 still owed.
            Assert.Equal("2000000002|김영희|751231|10000|01099998888|", call.GetEpharmCodeInfo("2000000002", false));
            // An empty code falls back to today's prescriptions; only one exists here.
            Assert.Equal("2000000005|홍길동|800101|1000|0101234567|", call.GetEpharmCodeInfo("", false));
        }

        [Fact]
        public void FileImport_StoresApprovalThenCancel_AndMovesFilesToBackup()
        {
            Prescription("2000000001", "C1", Today, 15000);
            // The cancel file is written first, yet the approval is stored as row 1 and the cancel
            // as row 2.
            TerminalFile("CANL_0001.txt", Line("CANL", 15000, "C", "30001234", "9410-1234", "2000000001", 15000));
            TerminalFile("APPR_0001.txt", Line("APPR", 15000, "C", "30001234", "9410-1234", "2000000001", 15000));
            // Files in a subfolder are left in place and stored nowhere, since only one approval
            // row appears.
            TerminalFile(@"sub\APPR_0002.txt", Line("APPR", 15000, "C", "30005678", "9410-1234", "2000000001", 15000));
            // Files that are not named as approvals or cancels stay where they are.
            TerminalFile("NOTE.txt", "other");
            TerminalFile("ab", "other");

            call.AccpectAndCancelDataChk();

            // Card type "C" stores the amount as card: 15000 and then -15000.
            Assert.Equal("2000000001,1,0,15000,0;2000000001,2,0,-15000,0", db.Table(Accsub));
            Assert.Equal("9410-1234,30001234,20240105,False", db.Table("SELECT ACS_CARDNO, ACS_CARD_AGREENO, ACS_CARD_AGREEDATE, ACS_ISCANCEL FROM ACCSUB WHERE ACS_NO = 1"));
            // Receipts net to zero after the cancel.
            Assert.Equal("0", db.Table("SELECT PB_RECEIVE FROM PRSBILL"));
            Assert.False(File.Exists(@"C:\EPharmSylaRio\APPR_0001.txt") || File.Exists(@"C:\EPharmSylaRio\CANL_0001.txt"));
            // Processed files move under a folder per kind and per day.
            Assert.True(File.Exists(@"C:\EPharmSylaRioLog\승인내역\" + Today + @"\APPR_0001.txt"));
            Assert.True(File.Exists(@"C:\EPharmSylaRioLog\취소내역\" + Today + @"\CANL_0001.txt"));
            Assert.True(File.Exists(@"C:\EPharmSylaRio\sub\APPR_0002.txt"));
            Assert.True(File.Exists(@"C:\EPharmSylaRio\NOTE.txt") && File.Exists(@"C:\EPharmSylaRio\ab"));
            Assert.Contains("X.정상완료", File.ReadAllText(@"C:\EPharmSylaRioLog\log\" + Today + @"\log.txt"));
            // After the cancel the full 15000 is owed again.
            Assert.Equal("2000000001|홍길동|800101|15000|0101234567|", call.GetEpharmSetupChk());
        }

        [Fact]
        public void DataLine_StoresCashReceiptApprovalThenCancel()
        {
            Prescription("2000000001", "C1", Today, 8000);
            Prescription("2000000002", "C2", Today, 7000);

            // Type "H" stores each item as cash and also as cash receipt, one ACCSUB row per code,
            // with the two items adding up to the 15000 total.
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 15000, "H", "70001111", "01012345678", "2000000001", 8000, "2000000002", 7000)));

            Assert.Equal("2000000001,1,8000,0,8000;2000000002,1,7000,0,7000", db.Table(Accsub));
            string cashNo = XSeed.Encrypt("01012345678", Key);
            // The cash-receipt number is stored encrypted, the same value on both rows.
            Assert.Equal(cashNo + ",70001111;" + cashNo + ",70001111", db.Table("SELECT ACS_CASHNO, ACS_CASH_AGREENO FROM ACCSUB ORDER BY ACS_CODE"));
            Assert.Equal("8000;7000", db.Table("SELECT PB_RECEIVE FROM PRSBILL ORDER BY PB_CODE"));

            Assert.True(call.AccpectAndCancelDataChk("CANL", Line("CANL", 15000, "H", "70001111", "01012345678", "2000000001", 8000, "2000000002", 7000)));

            // The cancel adds a negative row numbered 2 under each code instead of changing row 1.
            Assert.Equal("2000000001,1,8000,0,8000;2000000001,2,-8000,0,-8000;2000000002,1,7000,0,7000;2000000002,2,-7000,0,-7000", db.Table(Accsub));
            Assert.Equal("0;0", db.Table("SELECT PB_RECEIVE FROM PRSBILL ORDER BY PB_CODE"));
        }

        [Fact]
        public void Payments_MapByTypeAndUpdateTheBillOfTheirCode()
        {
            Prescription("2000000001", "C1", Today, 9000);
            db.Exec("INSERT INTO P32_DIABETES_BILL (P32_CODE) VALUES (@p0)", "D000000001");
            db.Exec("INSERT INTO SALES (SA_CODE) VALUES (@p0)", "S000000001");

            // One line pays three codes, and each code's amount goes to its own table: PRSBILL,
            // P32_DIABETES_BILL or SALES.
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 6000, "P", "P-1", "", "2000000001", 1000, "D000000001", 2000, "S000000001", 3000)));
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 4000, "W", "40001111", "9410-9999", "2000000001", 4000)));
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 500, "X", "X-1", "", "2000000001", 500)));

            // "P" and "X" store cash without a receipt amount and "W" stores card; numbering
            // continues per code, 1 to 3 for 2000000001.
            Assert.Equal("2000000001,1,1000,0,0;2000000001,2,0,4000,0;2000000001,3,500,0,0;D000000001,1,2000,0,0;S000000001,1,3000,0,0", db.Table(Accsub));
            // 1000 + 4000 + 500 = 5500.
            Assert.Equal("5500", db.Table("SELECT PB_RECEIVE FROM PRSBILL"));
            Assert.Equal("2000", db.Table("SELECT P32_RECEIVE_AMT FROM P32_DIABETES_BILL"));
            Assert.Equal("3000", db.Table("SELECT SA_RECEIVE FROM SALES"));
        }

        [Fact]
        public void Cancel_TakesAmountsFromTheApprovedRows()
        {
            Prescription("2000000001", "C1", Today, 30000);
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 15000, "C", "30001234", "9410-1234", "2000000001", 15000)));
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 3000, "H", "70001111", "01012345678", "2000000001", 3000)));
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 5000, "P", "P-1", "", "2000000001", 5000)));

            // The 99999 amounts are ignored: each cancel negates the approved row that has the
            // same approval number and type, giving -15000 card and -5000 cash.
            Assert.True(call.AccpectAndCancelDataChk("CANL", Line("CANL", 99999, "C", "30001234", "9410-1234", "2000000001", 99999)));
            Assert.True(call.AccpectAndCancelDataChk("CANL", Line("CANL", 99999, "P", "P-1", "", "2000000001", 99999)));

            Assert.Equal("2000000001,1,0,15000,0;2000000001,2,3000,0,3000;2000000001,3,5000,0,0;2000000001,4,0,-15000,0;2000000001,5,-5000,0,0", db.Table(Accsub));
            // 15000 + 3000 + 5000 - 15000 - 5000 = 3000.
            Assert.Equal("3000", db.Table("SELECT PB_RECEIVE FROM PRSBILL"));
        }

        [Fact]
        public void FilesWithoutAmount_AreMovedToBackupUntouched()
        {
            Prescription("2000000001", "C1", Today, 15000);
            // A total of 0 marks a line that should store nothing, although its item still carries
            // 15000.
            string appr = Line("APPR", 0, "C", "30001234", "9410-1234", "2000000001", 15000);
            string canl = Line("CANL", 0, "C", "30001234", "9410-1234", "2000000001", 15000);
            TerminalFile("APPR_0001.txt", appr);
            TerminalFile("CANL_0001.txt", canl);

            call.AccpectAndCancelDataChk();

            Assert.Equal("", db.Table(Accsub));
            // The moved files keep their exact content.
            Assert.Equal("HEAD\n" + appr + "\n", File.ReadAllText(@"C:\EPharmSylaRioLog\승인내역\" + Today + @"\APPR_0001.txt"));
            Assert.Equal("HEAD\n" + canl + "\n", File.ReadAllText(@"C:\EPharmSylaRioLog\취소내역\" + Today + @"\CANL_0001.txt"));
            Assert.False(File.Exists(@"C:\EPharmSylaRio\APPR_0001.txt") || File.Exists(@"C:\EPharmSylaRio\CANL_0001.txt"));
            // A direct call with a zero total reports success yet still stores nothing.
            Assert.True(call.AccpectAndCancelDataChk("APPR", appr));
            Assert.Equal("", db.Table(Accsub));
        }

        [Fact]
        public void MissingSetupBrokenLineOrUnknownCancel_GivesEmptyOrFalseAndStoresNothing()
        {
            Prescription("2000000001", "C1", Today, 15000);
            // A count that does not match the items gives false.
            Assert.False(call.AccpectAndCancelDataChk("APPR", Line("APPR", 15000, "C", "30001234", "9410-1234", "2000000001", 15000).Replace("‡1‡2000000001", "‡2‡2000000001")));
            // A cancel whose approval number matches no stored approval gives false.
            Assert.False(call.AccpectAndCancelDataChk("CANL", Line("CANL", 15000, "C", "30009999", "9410-1234", "2000000001", 15000)));
            Assert.Equal("", db.Table(Accsub));

            // A settings file without a DATABASE element makes the call fail before it stores
            // anything.
            File.WriteAllText(@"C:\New_E_pharm\config\edbcon.xml", "<ZENDAZO />");
            Assert.False(call.AccpectAndCancelDataChk("APPR", Line("APPR", 15000, "C", "30001234", "9410-1234", "2000000001", 15000)));

            // With the settings folder gone, the text calls return "" and the payment call returns
            // false.
            Directory.Delete(@"C:\New_E_pharm");
            Assert.Equal("", call.GetEpharmSetupChk());
            Assert.Equal("", call.GetEpharmCodeInfo("2000000001", false));
            Assert.False(call.AccpectAndCancelDataChk("APPR", Line("APPR", 15000, "C", "30001234", "9410-1234", "2000000001", 15000)));
            Assert.Equal("", db.Table(Accsub));
        }

        [Fact]
        public void SaveAfterASearchThatFindsNothing_InsertsTheRow()
        {
            Paid("2000000001", 1, 5000, 0);
            using (var conn = new SqlConnection(db.ConnectionString))
            {
                conn.Open();
                // Works on a connection of the test's own, not the library's shared one.
                var accsub = new AccSubM(new XSQL(conn));
                Assert.True(accsub.SelectAccSubMItem("2000000001", "1"));
                // The failed search leaves the object set up so that SaveItem inserts a new row
                // instead of updating row 1.
                Assert.False(accsub.SelectAccSubMItem("2000000001", "2"));
                accsub.M_Acs_Code = "2000000001";
                accsub.M_Acs_No = "2";
                accsub.M_Acs_Cash = 3000;
                Assert.True(accsub.SaveItem());
            }
            // Row 1 keeps its 5000, so the save touched only the new row.
            Assert.Equal("2000000001,1,5000,0,0;2000000001,2,3000,0,0", db.Table(Accsub));
        }

        [Fact]
        public void Connections_KeepTheirTransactions_AndTheSharedOneOutlivesShutdown()
        {
            // An XSQL on a connection of its own keeps its transaction while the shared one is shut down.
            XDBConnection.Shutdown();
            using (var conn = new SqlConnection(db.ConnectionString))
            {
                conn.Open();
                var own = new XSQL(conn);
                own.Begin();
                own.Execute("INSERT INTO ACCSUB (ACS_CODE, ACS_NO) VALUES ('2000000001', 1)");
                own.Rollback();
            }
            Assert.Equal("", db.Table(Accsub));

            // The library opens the shared connection anew; finalizing the wrappers of the old one leaves it open.
            Assert.Equal("없음", call.GetEpharmSetupChk());
            var shared = new XSQL();
            // Forces the finalizers of any wrappers left from earlier calls to run before the
            // shared connection is used again.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // 0 because the own connection's insert was rolled back.
            Assert.Equal("0", shared.ExecuteScalar("SELECT COUNT(*) FROM ACCSUB").ToString());

            // Disposing an XSQL whose transaction is still begun ends it, so the next job can begin its own.
            shared.Begin();
            shared.Dispose();
            Prescription("2000000001", "C1", Today, 15000);
            Assert.True(call.AccpectAndCancelDataChk("APPR", Line("APPR", 15000, "C", "30001234", "9410-1234", "2000000001", 15000)));
            // A separate connection sees the row, so the job's transaction was committed.
            Assert.Equal("2000000001,1,0,15000,0", db.Table(Accsub));
        }
    }
}
