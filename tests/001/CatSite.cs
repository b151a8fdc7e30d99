using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Program.Tests
{
    /// <summary>
    /// A working folder for 001 (Bradalio_CatSvr): Pharmpay.ini, Pharmpay_Util.ini and the terminal's folder, the SQL Server
    /// stand-in with the part's schema and a few items and prescriptions, the cloud stand-in; the service under mono-service.
    /// </summary>
    sealed class CatSite : IDisposable
    {
        public const string Bizno = "1234567890";
        public static readonly string Bin = Repo.Bin("001_TorneNix");
        public readonly string Dir;
        readonly SqlStandIn sql;
        readonly StandIn cloud;
        string lockFile;

        public CatSite(string name, params string[] settings)
        {
            Dir = Repo.Scratch(name);
            Environment.CurrentDirectory = Dir;
            sql = new SqlStandIn("PHARMPAY", Path.Combine(Bin, "TorneNix.sql"), Dir);
            cloud = new StandIn(Path.Combine(Repo.Bin("stubs/CloudServer"), "CloudServer.exe"), "--port {port}", Dir);
            Exec("INSERT INTO CDITEM VALUES ('D001', '8806521001234', '', '타이레놀', '한국얀센', '10', '정', 3000, 2000)");
            Exec("INSERT INTO IMSTOCK VALUES ('D001', 10)");
            Exec("INSERT INTO SALEPRES (PRESKEY, SERPRES, CUSNM) VALUES ('2024010501', 'P001', '홍환자'), ('2024010502', 'P002', '김환자')");

            var ini = new Dictionary<string, string>
            {
                ["처방전방식설정"] = "Y", ["엑셀방식설정"] = "Y", ["엑셀방식경로"] = "C:\\SYLARIO\\EXCEL", ["클라우드방식설정"] = "N",
                ["DB서버"] = "127.0.0.1," + sql.Port, ["클라우드주소"] = "http://127.0.0.1:" + cloud.Port + "/",
            };
            foreach (string s in settings)
                ini[s.Split('=')[0]] = s.Substring(s.IndexOf('=') + 1);
            string iniPath = Environment.Is64BitOperatingSystem ? "C:\\Program Files (x86)\\(주)melvano\\팜게이트웨이\\Pharmpay.ini" : "C:\\Program Files\\(주)melvano\\팜게이트웨이\\Pharmpay.ini";
            File.WriteAllText(Path.Combine(Dir, iniPath), "[캣포스 설정]\r\n" + string.Concat(ini.Select(kv => kv.Key + "=" + kv.Value + "\r\n")));
            File.WriteAllText(Path.Combine(Dir, "Pharmpay_Util.ini"), "[Pharmpay]\r\nbizno=" + Bizno + "\r\n");
            Directory.CreateDirectory(Path.Combine(Dir, "C:\\Sylario\\CAT"));
        }

        public static string Now => DateTime.Now.ToString("yyyyMMddHHmmss");

        /// <summary>Sale line: pharmacist, customer, otc, vat, discount, count, then barcode‡saleamt‡price‡qty‡modify per product.</summary>
        public static string Sale(string otc, string vat, params string[] products) =>
            string.Join("‡", new[] { "약사1", "고객1", otc, vat, "0", products.Length.ToString() }.Concat(products));

        /// <summary>Payment line: otc, vat, etc, kind, approval no., CAT, card name/no., terminal, time, count, then serpres‡date‡no‡customer‡total per prescription.</summary>
        public static string Payment(string otc, string vat, string etc, string divapp, string apprno, params string[] pres) =>
            string.Join("‡", new[] { otc, vat, etc, divapp, apprno, "CAT01", "신한카드", "1234-56**-****-7890", "T0001", Now, pres.Length.ToString() }.Concat(pres));

        /// <summary>Writes a file into the terminal's folder (UTF-8, as Encoding.Default reads it here).</summary>
        public string Drop(string name, params string[] lines)
        {
            string path = Path.Combine(Dir, "C:\\Sylario\\CAT", name);
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            return path;
        }

        public void Exec(string text) => sql.Exec(text);

        /// <summary>Each row as its values joined by '|'.</summary>
        public string[] Rows(string query) => sql.Rows(query);

        /// <summary>What the cloud stand-in keeps for the business number: "items" or "approvals".</summary>
        public List<Dictionary<string, object>> Cloud(string what, string bizno = Bizno)
        {
            using (var web = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(web.DownloadString("http://127.0.0.1:" + cloud.Port + "/" + what + "?bizno=" + bizno));
        }

        public string Log() => string.Concat(Directory.GetFiles(Dir).Where(f => Path.GetFileName(f).StartsWith("C:\\Sylario\\log\\")).Select(File.ReadAllText));

        public bool Exists(string excelFile) => File.Exists(Path.Combine(Dir, "C:\\SYLARIO\\EXCEL\\" + excelFile));

        public static string MonthFile => "승인내역_" + DateTime.Now.ToString("yyyy") + "년" + DateTime.Now.ToString("MM") + "월.xls";
        public static string DaySheet => DateTime.Now.ToString("MM") + "월" + DateTime.Now.ToString("dd") + "일";

        public ISheet Sheet(string excelFile, string sheet)
        {
            using (var fs = File.OpenRead(Path.Combine(Dir, "C:\\SYLARIO\\EXCEL\\" + excelFile)))
                return new HSSFWorkbook(fs).GetSheet(sheet);
        }

        /// <summary>A cell as text: numbers (and formulas' saved values) in plain digits, "" when empty.</summary>
        public static string Cell(ISheet sheet, string address)
        {
            var a = new CellReference(address);
            ICell cell = sheet.GetRow(a.Row)?.GetCell(a.Col);
            if (cell == null)
                return "";
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            return type == CellType.Numeric ? cell.NumericCellValue.ToString() : type == CellType.String ? cell.StringCellValue : "";
        }

        /// <summary>Runs Bradalio_CatSvr.exe as the service, in this folder (mono-service's application folder, where Pharmpay_Util.dll goes).</summary>
        public void StartService()
        {
            File.Copy(Path.Combine(Bin, "Pharmpay_Util.dll"), Path.Combine(Dir, "Pharmpay_Util.dll"), true);
            lockFile = Path.Combine(Dir, "service.lock");
            Process.Start(new ProcessStartInfo("mono-service", "-d:\"" + Dir + "\" -l:\"" + lockFile + "\" \"" + Path.Combine(Bin, "Bradalio_CatSvr.exe") + "\"") { UseShellExecute = false }).WaitForExit();
            Assert(Repo.WaitFor(() => File.Exists(lockFile), 10000), "the service did not start");
        }

        /// <summary>SIGTERM makes mono-service call OnStop; true when the process has ended.</summary>
        public bool StopService()
        {
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            lockFile = null;
            Process.Start("kill", "-TERM " + pid).WaitForExit();
            return Repo.WaitFor(() => { try { return Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return true; } }, 10000);
        }

        /// <summary>Waits until the service has taken the file and logged the end of its job.</summary>
        public bool WaitDone(string path, string logged, int count = 1) =>
            Repo.WaitFor(() => !File.Exists(path) && Occurrences(logged) >= count, 20000);

        public int Occurrences(string text)
        {
            string log = Log();
            return (log.Length - log.Replace(text, "").Length) / text.Length;
        }

        static void Assert(bool ok, string message)
        {
            if (!ok)
                throw new InvalidOperationException(message);
        }

        public void Dispose()
        {
            if (lockFile != null && File.Exists(lockFile))
                StopService();
            sql.Dispose();
            cloud.Dispose();
        }
    }
}
