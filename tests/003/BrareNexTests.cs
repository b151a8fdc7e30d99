/*
 * Tests BrareNex through its BrareNex_IF interface, with the current directory moved to a new
 * scratch folder for each test. Made_Qrcode writes an image and returns its path, zbarimg decodes
 * the image back to text, and Zip and UnZip are checked directly. The nested PharmQr type builds a
 * Pharm_Qr database from Pharm_Qr.sql, adds two users and swaps the Pharm_Qr connection string to
 * point at it. Read_Qrcode is expected to return the text only for a user marked Y and to add one
 * history row when it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Program.Tests
{
    /// <summary>003_BrareNex through BrareNex_IF as the host calls it, in a scratch working folder (C:\test.* are names there).</summary>
    public class BrareNexTests
    {
        /// <summary>
        /// Sections are separated by @ and fields by ‡. The history row takes 11223344 from the
        /// HOSP section and 55667788 from the PHARM section.
        /// </summary>
        const string Text = "NCSS@20240105@HOSP‡11223344‡행복의원@PAT‡홍길동‡800101@PHARM‡행복약국‡02-123-4567‡55667788";
        readonly BrareNex.BrareNex_IF qr = new BrareNex.BrareNex();

        public BrareNexTests() => Environment.CurrentDirectory = Repo.Scratch("003");

        /// <summary>The text of the QR code in an image file, read with zbarimg.</summary>
        static string Scan(string file)
        {
            // --raw prints only the decoded data. Reading stderr asynchronously keeps a full error
            // pipe from blocking zbarimg while stdout is read to the end.
            var p = Process.Start(new ProcessStartInfo("zbarimg", "--raw -q \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 });
            p.BeginErrorReadLine();
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text.TrimEnd('\n');
        }

        /// <summary>The SQL Server stand-in holding the Pharm_Qr schema, users U001 (allowed) and U002 (not allowed); the host setting points at it.</summary>
        sealed class PharmQr : IDisposable
        {
            readonly SqlStandIn server;

            public PharmQr()
            {
                server = new SqlStandIn("Pharm_Qr", Path.Combine(Repo.Root, "003_BrareNex", "src", "Pharm_Qr.sql"), Repo.Scratch("003-db"));
                server.Exec("INSERT INTO Pharm_User (User_Pncd, User_Qr) VALUES (@p0, 'Y'), (@p1, 'N')", "U001", "U002");
                // The entry is removed before being added, so a Pharm_Qr entry left from an
                // earlier set-up does not clash with the new one.
                ConfigurationManager.ConnectionStrings.Remove("Pharm_Qr");
                ConfigurationManager.ConnectionStrings.Add(new ConnectionStringSettings("Pharm_Qr", server.ConnectionString));
            }

            /// <summary>Pharm_History rows as "time|hospital|user|pharmacy".</summary>
            public List<string> History()
            {
                var rows = new List<string>();
                using (var c = new SqlConnection(server.ConnectionString))
                using (var cmd = new SqlCommand("SELECT History_Date, Hospital_No, User_Pncd, Pharm_No FROM Pharm_History", c))
                {
                    c.Open();
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            rows.Add(Convert.ToDateTime(r[0]).ToString("yyyy-MM-dd") + "|" + r[1] + "|" + r[2] + "|" + r[3]);
                }
                return rows;
            }

            public void Dispose()
            {
                ConfigurationManager.ConnectionStrings.Remove("Pharm_Qr");
                server.Dispose();
            }
        }

        [Fact]
        public void MadeQrcode_SavesImageThatDecodesToTheText()
        {
            // The photo letter picks the format (P gives png, J jpg, B bmp). With the NCSS key the
            // image holds the zipped text, so the scan needs UnZip.
            Assert.Equal(@"C:\test.png", qr.Made_Qrcode(Text, "QR", "P"));
            Assert.Equal(Text, Scan(@"C:\test.png"));
            Assert.Equal(@"C:\test.jpg", qr.Made_Qrcode(Text, "NCSS", "J"));
            Assert.Equal(Text, BrareNex.BrareNex.UnZip(Scan(@"C:\test.jpg")));
            Assert.Equal(@"C:\test.bmp", qr.Made_Qrcode(Text, "QR", "B"));
            Assert.Equal(Text, Scan(@"C:\test.bmp"));
        }

        [Fact]
        public void ReadQrcode_AllowedUser_ReturnsTheTextAndRecordsHistory()
        {
            using (var db = new PharmQr())
            {
                Assert.Equal(Text, qr.Read_Qrcode(BrareNex.BrareNex.Zip(Text), "U001"));
                Assert.Equal(new[] { DateTime.Now.ToString("yyyy-MM-dd") + "|11223344|U001|55667788" }, db.History());
            }
        }

        [Fact]
        public void ZipAndUnZip_RoundTripThroughLengthPrefixedGzip()
        {
            byte[] zipped = Convert.FromBase64String(BrareNex.BrareNex.Zip(Text));
            // The first four bytes are a little-endian length of Text.Length * 2, the UTF-16 byte
            // count. For example, 50 characters give 100. The gzip magic bytes 1f 8b follow.
            Assert.Equal(Text.Length * 2, BitConverter.ToInt32(zipped, 0));
            Assert.Equal(new byte[] { 0x1f, 0x8b }, new[] { zipped[4], zipped[5] });
            Assert.Equal(Text, BrareNex.BrareNex.UnZip(BrareNex.BrareNex.Zip(Text)));
        }

        [Fact]
        public void MadeQrcode_UnknownKeyOrPhoto_GivesEmptyAndSavesNothing()
        {
            // An unknown key or photo letter returns an empty path and leaves the scratch folder
            // with no files.
            Assert.Equal("", qr.Made_Qrcode(Text, "XX", "P"));
            Assert.Equal("", qr.Made_Qrcode(Text, "QR", "X"));
            Assert.Empty(Directory.GetFiles("."));
        }

        [Fact]
        public void MadeQrcode_VersionFollowsTheDataSize_AndTooMuchDataGivesEmpty()
        {
            // 100 bytes: (100 + 1) * 8 + 8 = 816 bits, version 6 at level M: 41 modules of 4 pixels.
            qr.Made_Qrcode(new string('A', 100), "QR", "P");
            using (var img = new Bitmap(@"C:\test.png"))
                Assert.Equal((17 + 4 * 6) * 4, img.Width);
            // 214 bytes: (214 + 1) * 8 + 8 + 4 = 1732 bits, past version 10's 1728: version 11.
            qr.Made_Qrcode(new string('a', 214), "QR", "P");
            using (var img = new Bitmap(@"C:\test.png"))
                Assert.Equal((17 + 4 * 11) * 4, img.Width);
            // 2400 bytes exceed what the largest symbol can hold, so no image path is returned.
            Assert.Equal("", qr.Made_Qrcode(new string('A', 2400), "QR", "B"));
        }

        [Fact]
        public void ReadQrcode_UserNotAllowedOrUnknown_GivesEmptyAndWritesNoHistory()
        {
            using (var db = new PharmQr())
            {
                string zipped = BrareNex.BrareNex.Zip(Text);
                // U002 is stored with 'N', U999 has no row, and an empty user matches nothing.
                Assert.Equal("", qr.Read_Qrcode(zipped, "U002"));
                Assert.Equal("", qr.Read_Qrcode(zipped, "U999"));
                Assert.Equal("", qr.Read_Qrcode(zipped, ""));
                Assert.Empty(db.History());
            }
        }

        [Fact]
        public void ReadQrcode_MalformedText_GivesEmptyAndWritesNoHistory()
        {
            using (var db = new PharmQr())
            {
                // These cases are, in order: text that is not base64, a length prefix of 9
                // followed by bytes that are not gzip, text with too few sections, and a PAT
                // section with no fields.
                Assert.Equal("", qr.Read_Qrcode("not base64!", "U001"));
                Assert.Equal("", qr.Read_Qrcode(Convert.ToBase64String(new byte[] { 9, 0, 0, 0, 1, 2, 3 }), "U001"));
                Assert.Equal("", qr.Read_Qrcode(BrareNex.BrareNex.Zip("NCSS@20240105@HOSP‡11223344"), "U001"));
                Assert.Equal("", qr.Read_Qrcode(BrareNex.BrareNex.Zip("NCSS@20240105@HOSP‡11223344@PAT@PHARM‡행복약국‡55667788"), "U001"));
                Assert.Empty(db.History());
            }
        }
    }
}
