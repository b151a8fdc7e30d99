/*
 * Covers 001's item upload, approval sending, drug-master export and key check. The first three
 * tests start the service under mono-service, drop trigger or approval files into the terminal
 * folder, and poll the cloud, the workbook or the log. The rest call clsBridgeSave, clsTrans and
 * clsExcel in-process, so the static clsCommon.bizno must be set before an upload runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorneNix.Common;
using Xunit;

namespace Program.Tests
{
    /// <summary>001's cloud sending, item/stock upload, drug-master export and pharmacy key (Pharmpay_Util).</summary>
    public class CatCloudTests
    {
        /// <summary>
        /// Besides the seeded D001 with stock 10, D002 has stock -3 and D003 has 2.5. The expected
        /// items send -3 as count 3 with minus 1, and 2.5 as count 2. D002's 14-digit code goes out
        /// as barcode 8806521001241, while stdcode keeps the leading zero.
        /// </summary>
        [Fact]
        public void UploadTriggerSendsEachItemWithItsStockUnderThePharmacyKey()
        {
            using (var site = new CatSite("cat-upload"))
            {
                site.Exec("INSERT INTO CDITEM VALUES ('D002', '08806521001241', '', '게보린', '삼진제약', '10', '정', 2500, 1500); INSERT INTO IMSTOCK VALUES ('D002', -3)");
                site.Exec("INSERT INTO CDITEM VALUES ('D003', '8806521001258', '', '판콜', '동화약품', '10', '정', 1000, 500); INSERT INTO IMSTOCK VALUES ('D003', 2.5)");
                site.StartService();
                site.Drop("BRIDGE_SAVE");
                // The service uploads on its own schedule, so the test polls for up to 20 seconds.
                // The items are sorted before comparing because their send order is not checked.
                Assert.True(Repo.WaitFor(() => site.Cloud("items").Count == 3, 20000));
                Assert.Equal(new[] { "8806521001234|8806521001234|타이레놀|10|0|2000|3000", "8806521001241|08806521001241|게보린|3|1|1500|2500", "8806521001258|8806521001258|판콜|2|0|500|1000" },
                    site.Cloud("items").Select(i => string.Join("|", new[] { "barcode", "stdcode", "goodsname", "count", "minus", "in_unit", "my_unit" }.Select(k => i[k]))).OrderBy(s => s));
            }
        }

        [Fact]
        public void ServiceSendsEachApprovalToTheCloudWhenSwitchedOn()
        {
            using (var site = new CatSite("cat-cloud-appr", "클라우드방식설정=Y"))
            {
                site.StartService();
                string file = site.Drop("APPR0001.txt", CatSite.Sale("9091", "909", "8806521001234‡10000‡5000‡2‡0"),
                    CatSite.Payment("9091", "909", "5000", "C", "12345678", "P001‡20240105‡1‡C001‡5000"));
                // WaitDone needs the file gone and the log line written, so the cloud is read only
                // after the save.
                Assert.True(site.WaitDone(file, "저장 성공 True"));
                var appr = site.Cloud("approvals").Single();
                Assert.Equal(new object[] { "12345678", "약사1", "C", "신한카드" }, new[] { "apprno", "salecasher", "divapp", "cardname" }.Select(k => appr[k]));
                // JavaScriptSerializer turns JSON arrays into ArrayList and objects into
                // Dictionary<string, object>, hence the casts.
                Assert.Equal("8806521001234", ((Dictionary<string, object>)((ArrayList)appr["products"])[0])["barcode"]);
                Assert.Equal("P001", ((Dictionary<string, object>)((ArrayList)appr["presdata"])[0])["serpres"]);
            }
        }

        [Fact]
        public void ExportTriggerSavesTheDrugMasterToMasterXls()
        {
            using (var site = new CatSite("cat-master"))
            {
                site.StartService();
                site.Drop("MASTER_SAVE");
                Assert.True(Repo.WaitFor(() => site.Exists("Master.xls") && site.Occurrences("저장 완료") > 0, 20000));
                var sheet = site.Sheet("Master.xls", "약품 총 정보");
                // Row 2 is the seeded item: F2 and G2 hold its 3000 and 2000, and H2 its stock of
                // 10.
                Assert.Equal(new[] { "바코드 번호", "8806521001234", "타이레놀", "한국얀센", "3000", "2000", "10" },
                    new[] { "A1", "A2", "B2", "C2", "F2", "G2", "H2" }.Select(a => CatSite.Cell(sheet, a)));
            }
        }

        /// <summary>
        /// Sets the static key before the upload that reads it, then runs the upload synchronously
        /// on the dropped trigger file.
        /// </summary>
        static void Upload(CatSite site, string bizno)
        {
            clsCommon.bizno = bizno;
            clsBridgeSave.DB_Bacode_to_Bridge_Save(site.Drop("BRIDGE_SAVE"));
        }

        [Fact]
        public void AnEmptyKeyStopsTheUploadBeforeAnySend()
        {
            using (var site = new CatSite("cat-nokey"))
            {
                // An empty key is logged as a key failure with no send error, and the cloud holds
                // nothing under the empty key.
                Upload(site, "");
                Assert.Contains("키값 가져오기 실패", site.Log());
                Assert.DoesNotContain("클라우드 전송 오류", site.Log());
                Assert.Empty(site.Cloud("items", ""));
            }
        }

        [Fact]
        public void AFailedSendStopsTheUpload()
        {
            using (var site = new CatSite("cat-sendfail"))
            {
                // After one row with an empty barcode is added, the send error is logged. The
                // cloud ends with only the seeded barcode, not the added 8806521001258.
                site.Exec("INSERT INTO CDITEM (DRUGCODE, CD_CD_BARCODE) VALUES ('D002', ''), ('D003', '8806521001258')");
                Upload(site, CatSite.Bizno);
                Assert.Contains("클라우드 전송 오류", site.Log());
                Assert.Equal(new object[] { "8806521001234" }, site.Cloud("items").Select(i => i["barcode"]));
            }
        }

        [Fact]
        public void UploadedBarcodesAreNormalisedToThirteenDigits()
        {
            using (var site = new CatSite("cat-barcodes"))
            {
                // Expected mappings: 000000001238806521001234 gives stdcode 1238806521001234 and
                // barcode 8806521001234. 998806521001258 and 9998806521001265 keep their last 13
                // digits. 123456789012345678 is sent unchanged. Items come back in insertion
                // order.
                site.Exec("DELETE FROM CDITEM; INSERT INTO CDITEM (DRUGCODE, CD_CD_BARCODE) VALUES ('D1', '000000001238806521001234'), ('D2', '08806521001241'),"
                    + " ('D3', '998806521001258'), ('D4', '9998806521001265'), ('D5', '010880652100127217'), ('D6', '123456789012345678')");
                // D7's BARCODE value ' 12345 ' is sent trimmed instead of its CD_CD_BARCODE. D8
                // has an empty BARCODE, so it sends 12.
                site.Exec("INSERT INTO CDITEM (DRUGCODE, CD_CD_BARCODE, BARCODE) VALUES ('D7', '8806521009999', ' 12345 '), ('D8', '12', '')");
                Upload(site, CatSite.Bizno);
                Assert.Equal(new[] { "1238806521001234>8806521001234", "08806521001241>8806521001241", "998806521001258>8806521001258", "9998806521001265>8806521001265",
                    "010880652100127217>8806521001272", "123456789012345678>123456789012345678", "8806521009999>12345", "12>12" },
                    site.Cloud("items").Select(i => i["stdcode"] + ">" + i["barcode"]));
            }
        }

        [Fact]
        public void ASecondExportOnTheSameDayWritesNothingNew()
        {
            using (var site = new CatSite("cat-backup"))
            {
                System.Data.DataTable dt;
                string path = "C:\\SYLARIO\\EXCEL", backup = "MasterBackup" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".xls";
                // Stock is 1, 2 and 3 on the three runs. The first writes Master.xls, the second
                // writes the dated backup, and the third writes neither. So H2 reads 1 and 2, and
                // two .xls files exist.
                for (int i = 0; i < 3; i++)
                {
                    site.Exec("UPDATE IMSTOCK SET IM_QT_SALE_DEBIT = " + (i + 1));
                    Assert.True(new clsTrans().BarcodeItemList_Load(out dt));
                    clsExcel.ExcelBacodeSaveCreateEx(ref path, ref dt);
                }
                Assert.Equal("1", CatSite.Cell(site.Sheet("Master.xls", "약품 총 정보"), "H2"));
                Assert.Equal("2", CatSite.Cell(site.Sheet(backup, "약품 총 정보"), "H2"));
                Assert.Equal(2, Directory.GetFiles(site.Dir, "*.xls").Length);
            }
        }
    }
}
