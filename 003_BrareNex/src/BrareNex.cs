/*
 * Turns text into QR code image files and reads such text back for a registered user, and is
 * exposed to COM callers through an interface. Made_Qrcode either encodes the text as is or first
 * runs it through Zip, then Barcode picks a QR version from the UTF-8 byte count, encodes at error
 * level M and saves a PNG, JPEG or BMP to a fixed path. Read_Qrcode expects text produced by Zip,
 * restores it with UnZip, and pulls two fields out of the '@'- and '‡'-separated result. It then
 * asks History_Insert to check the user in SQL Server and log the read. The decoded text is
 * returned only when that logging succeeds. Every public method reports failure as an empty string
 * rather than an exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
 using ThoughtWorks.QRCode.Codec;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Microsoft.VisualBasic;

namespace BrareNex
{
    /// <summary>
    /// Contract published to COM clients; the class below implements both members with the same
    /// parameter order.
    /// </summary>
    public interface BrareNex_IF
    {
         /// <summary>
         /// Returns the path of the saved image, or an empty string on an unknown mode, an unknown
         /// image type or any error.
         /// </summary>
         string Made_Qrcode(string s, string Key_Value, string photo);
         /// <summary>
         /// Returns the decompressed payload when the user is found and the read is logged,
         /// otherwise an empty string.
         /// </summary>
         string Read_Qrcode(string s, string Key_Value);


    }
    /// <summary>
    /// AutoDual plus the ProgId let late-bound COM clients create the class by the name "BrareNex"
    /// and call its public methods directly.
    /// </summary>
    [Serializable]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("BrareNex")]
    public class BrareNex : BrareNex_IF
    {
        /// <summary>
        /// Key_Value picks the mode and photo picks the image format, so both must be one of the
        /// exact, case-sensitive codes matched below.
        /// </summary>
        public string Made_Qrcode(string Str, string Key_Value, string photo)
        {
            string result = "";
              string zipped ="";
            try
            {
                // Any Key_Value other than "QR" or "NCSS" falls through with result still empty.
                switch (Key_Value)
                {
                    case "QR":
                        result = Barcode(Str, photo);
                        break;
                    // The compressed form is Base64, so it is pure ASCII and encodes at one UTF-8
                    // byte per character. This is usually smaller than raw non-Latin text, which
                    // takes three UTF-8 bytes per character.
                    case "NCSS":
                         zipped = Zip(Str);
                        // Zip returns an empty string on failure. Compressing even empty text
                        // still yields a gzip header, so a non-empty value here means compression
                        // worked.
                        if (zipped.Length > 0)
                            result = Barcode(zipped, photo);
                        break;
                }
            }
            catch (Exception err)
            {
            }
            // Exceptions from Zip or Barcode are swallowed, so callers see only an empty string.
            return result;
        }
        /// <summary>
        /// Encodes s and writes the image to a fixed file under C:\ for the given format, so each
        /// call overwrites the previous image of that type.
        /// </summary>
        private static string Barcode(string s, string photo)
        {
            int size = 0;
            QRCodeEncoder encoder = new QRCodeEncoder();
            Image img = default(Image);
            byte[] bb;
            try
            {
                bb = Encoding.UTF8.GetBytes(s);
                // This estimates the data bits for Size_Check_M: (bytes + 1) * 8 + 8, and 4 bits more
                // past version 9's capacity (1456), where the character count takes 16 bits. For 100
                // UTF-8 bytes it gives 816, which maps to version 6. The estimate must stay on the
                // same scale as the table thresholds.
                size = (bb.Length + 1) * 8 + 8;
                if (size > 1456) size += 4;
                // For data above 18672 estimated bits, past version 40 at level M, the version
                // passed on is -1.
                size = Size_Check_M(size);

                // Byte mode matches the UTF-8 byte count that the size estimate above is based on.
                encoder.QRCodeEncodeMode = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ENCODE_MODE.BYTE;  //設定編碼模式(依需求決定是否使用) 
                // Scale 4 gives four pixels per module, so the image width grows with the chosen
                // version.
                encoder.QRCodeScale = 4;            // 大小(值愈大．註解就愈大) 
                encoder.QRCodeVersion = size;          //版本(值愈大．QRCode｜圖形愈大) 
                // The error level must match the table used for size. Changing to L, Q or H means
                // calling Size_Check_L, Size_Check_Q or Size_Check_H instead.
                encoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.M;// 錯誤修正容錯率(L．7% / M．15% / Q．25% / H．30%) 
                // The encoder receives the same UTF-8 encoding used for the size estimate, keeping
                // the chosen version consistent with the bytes actually written.
                img = encoder.Encode(s, Encoding.UTF8);
                // Only "P", "J" and "B" save a file; any other code reaches the final return with
                // an empty string.
                switch (photo)
                {
                    case "P":
                        img.Save("C:\\test.png", System.Drawing.Imaging.ImageFormat.Png);
                        encoder = null;
                        img.Dispose();
                        return ("C:\\test.png");
                    case "J":
                        img.Save("C:\\test.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                        encoder = null;
                        img.Dispose();
                        return("C:\\test.jpg");
                    case "B":
                        img.Save("C:\\test.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
                        encoder = null;
                        img.Dispose();
                        return("C:\\test.bmp");
                }
            }
            catch (Exception err)
            {
                 return("");
            }
            finally
            {
                // An unknown photo code or a failed save leaves the image undisposed above.
                if (img != null) img.Dispose();
            }
		    return "";

        }

        /// <summary>
        /// Maps an estimated data-bit count to the smallest QR version whose level-M capacity holds
        /// it. Each threshold is the version's data codewords times 8; for example version 1-M has
        /// 16 codewords, and 16 × 8 = 128. Values beyond the last row return -1.
        /// </summary>
        private static int Size_Check_M(int ii)
        {
            // Tiers are checked in ascending order, so the first bound that is not exceeded wins.
            // For example, 200 bytes gives (201 × 8) + 8 = 1616, plus 4 = 1620, which passes the
            // 1456 row and stops at 1728, giving version 10.
            if (ii <= 128)
                return 1;
            else if (ii <= 224)
                return 2;
            else if (ii <= 352)
                return 3;
            else if (ii <= 512)
                return 4;
            else if (ii <= 688)
                return 5;
            else if (ii <= 864)
                return 6;
            else if (ii <= 992)
                return 7;
            else if (ii <= 1232)
                return 8;
            else if (ii <= 1456)
                return 9;
            else if (ii <= 1728)
                return 10;
            else if (ii <= 2032)
                return 11;
            else if (ii <= 2320)
                return 12;
            else if (ii <= 2672)
                return 13;
            else if (ii <= 2920)
                return 14;
            else if (ii <= 3320)
                return 15;
            else if (ii <= 3624)
                return 16;
            else if (ii <= 4056)
                return 17;
            else if (ii <= 4504)
                return 18;
            else if (ii <= 5016)
                return 19;
            else if (ii <= 5352)
                return 20;
            else if (ii <= 5712)
                return 21;
            else if (ii <= 6256)
                return 22;
            else if (ii <= 6880)
                return 23;
            else if (ii <= 7312)
                return 24;
            else if (ii <= 8000)
                return 25;
            else if (ii <= 8496)
                return 26;
            else if (ii <= 9024)
                return 27;
            else if (ii <= 9544)
                return 28;
            else if (ii <= 10136)
                return 29;
            else if (ii <= 10984)
                return 30;
            else if (ii <= 11640)
                return 31;
            else if (ii <= 12328)
                return 32;
            else if (ii <= 13048)
                return 33;
            else if (ii <= 13800)
                return 34;
            else if (ii <= 14496)
                return 35;
            else if (ii <= 15312)
                return 36;
            else if (ii <= 15936)
                return 37;
            else if (ii <= 16816)
                return 38;
            else if (ii <= 17728)
                return 39;
            else if (ii <= 18672)
                return 40;
            else
                return -1;
        }
        /// <summary>
        /// Same lookup for error level L; version 1-L holds 19 codewords, so its bound is 152.
        /// </summary>
        private static int Size_Check_L(int ii)
        {
            if (ii <= 152)
                return 1;
            else if (ii <= 272)
                return 2;
            else if (ii <= 440)
                return 3;
            else if (ii <= 640)
                return 4;
            else if (ii <= 864)
                return 5;
            else if (ii <= 1088)
                return 6;
            else if (ii <= 1248)
                return 7;
            else if (ii <= 1552)
                return 8;
            else if (ii <= 1856)
                return 9;
            else if (ii <= 2192)
                return 10;
            else if (ii <= 2592)
                return 11;
            else if (ii <= 2960)
                return 12;
            else if (ii <= 3424)
                return 13;
            else if (ii <= 3688)
                return 14;
            else if (ii <= 4184)
                return 15;
            else if (ii <= 4712)
                return 16;
            else if (ii <= 5176)
                return 17;
            else if (ii <= 5768)
                return 18;
            else if (ii <= 6360)
                return 19;
            else if (ii <= 6888)
                return 20;
            else if (ii <= 7456)
                return 21;
            else if (ii <= 8048)
                return 22;
            else if (ii <= 8752)
                return 23;
            else if (ii <= 9392)
                return 24;
            else if (ii <= 10208)
                return 25;
            else if (ii <= 10960)
                return 26;
            else if (ii <= 11744)
                return 27;
            else if (ii <= 12248)
                return 28;
            else if (ii <= 13048)
                return 29;
            else if (ii <= 13880)
                return 30;
            else if (ii <= 14744)
                return 31;
            else if (ii <= 15640)
                return 32;
            else if (ii <= 16568)
                return 33;
            else if (ii <= 17528)
                return 34;
            else if (ii <= 18448)
                return 35;
            else if (ii <= 19472)
                return 36;
            else if (ii <= 20528)
                return 37;
            else if (ii <= 21616)
                return 38;
            else if (ii <= 22496)
                return 39;
            else if (ii <= 23648)
                return 40;
            else
                return -1;
        }
        /// <summary>
        /// Same lookup for error level Q; version 1-Q holds 13 codewords, so its bound is 104.
        /// </summary>
        private static int Size_Check_Q(int ii)
        {
            if (ii <= 104)
                return 1;
            else if (ii <= 176)
                return 2;
            else if (ii <= 272)
                return 3;
            else if (ii <= 384)
                return 4;
            else if (ii <= 496)
                return 5;
            else if (ii <= 608)
                return 6;
            else if (ii <= 704)
                return 7;
            else if (ii <= 880)
                return 8;
            else if (ii <= 1056)
                return 9;
            else if (ii <= 1232)
                return 10;
            else if (ii <= 1440)
                return 11;
            else if (ii <= 1648)
                return 12;
            else if (ii <= 1952)
                return 13;
            else if (ii <= 2088)
                return 14;
            else if (ii <= 2360)
                return 15;
            else if (ii <= 2600)
                return 16;
            else if (ii <= 2936)
                return 17;
            else if (ii <= 3176)
                return 18;
            else if (ii <= 3560)
                return 19;
            else if (ii <= 3880)
                return 20;
            else if (ii <= 4096)
                return 21;
            else if (ii <= 4544)
                return 22;
            else if (ii <= 4912)
                return 23;
            else if (ii <= 5312)
                return 24;
            else if (ii <= 5744)
                return 25;
            else if (ii <= 6032)
                return 26;
            else if (ii <= 6464)
                return 27;
            else if (ii <= 6968)
                return 28;
            else if (ii <= 7288)
                return 29;
            else if (ii <= 7880)
                return 30;
            else if (ii <= 8264)
                return 31;
            else if (ii <= 8920)
                return 32;
            else if (ii <= 9368)
                return 33;
            else if (ii <= 9848)
                return 34;
            else if (ii <= 10288)
                return 35;
            else if (ii <= 10832)
                return 36;
            else if (ii <= 11408)
                return 37;
            else if (ii <= 12016)
                return 38;
            else if (ii <= 12656)
                return 39;
            else if (ii <= 13328)
                return 40;
            else
                return -1;
        }
        /// <summary>
        /// Same lookup for error level H; version 1-H holds 9 codewords, so its bound is 72.
        /// </summary>
        private static int Size_Check_H(int ii)
        {
            if (ii <= 72)
                return 1;
            else if (ii <= 128)
                return 2;
            else if (ii <= 208)
                return 3;
            else if (ii <= 288)
                return 4;
            else if (ii <= 368)
                return 5;
            else if (ii <= 480)
                return 6;
            else if (ii <= 528)
                return 7;
            else if (ii <= 688)
                return 8;
            else if (ii <= 800)
                return 9;
            else if (ii <= 976)
                return 10;
            else if (ii <= 1120)
                return 11;
            else if (ii <= 1264)
                return 12;
            else if (ii <= 1440)
                return 13;
            else if (ii <= 1576)
                return 14;
            else if (ii <= 1784)
                return 15;
            else if (ii <= 2024)
                return 16;
            else if (ii <= 2264)
                return 17;
            else if (ii <= 2504)
                return 18;
            else if (ii <= 2728)
                return 19;
            else if (ii <= 3080)
                return 20;
            else if (ii <= 3248)
                return 21;
            else if (ii <= 3536)
                return 22;
            else if (ii <= 3712)
                return 23;
            else if (ii <= 4112)
                return 24;
            else if (ii <= 4304)
                return 25;
            else if (ii <= 4768)
                return 26;
            else if (ii <= 5024)
                return 27;
            else if (ii <= 5288)
                return 28;
            else if (ii <= 5608)
                return 29;
            else if (ii <= 5960)
                return 30;
            else if (ii <= 6344)
                return 31;
            else if (ii <= 6760)
                return 32;
            else if (ii <= 7208)
                return 33;
            else if (ii <= 7688)
                return 34;
            else if (ii <= 7888)
                return 35;
            else if (ii <= 8432)
                return 36;
            else if (ii <= 8768)
                return 37;
            else if (ii <= 9136)
                return 38;
            else if (ii <= 9776)
                return 39;
            else if (ii <= 10208)
                return 40;
            else
                return -1;
        }
        /// <summary>
        /// Str must be Zip output (length prefix plus gzip, in Base64). Key_Value is the user code
        /// looked up in Pharm_User.
        /// </summary>
        public string Read_Qrcode(string Str, string Key_Value)
        {
            string hospital_no;
            string pharm_no;
            string[] Str_value;
            string[] Str_value_buf;
            string unZip_Str;
            // An empty user code is rejected before any decompression or database work.
            if (string.IsNullOrEmpty(Key_Value))
            return "";
            try
            {
                // Invalid Base64 throws inside UnZip before its own try block; the catch here
                // turns that into an empty string.
                unZip_Str = UnZip(Str);
                // The payload needs at least five '@' fields. With fewer, the indexing below
                // throws and the method returns an empty string.
                Str_value = unZip_Str.Split('@');
                // Example: "a@b@x‡H1@c@p‡q‡r‡P9" gives field 2 "x‡H1", and its second part "H1"
                // becomes hospital_no.
                Str_value_buf = Str_value[2].Split('‡');
                hospital_no = Str_value_buf[1];
                // In the same example, field 4 "p‡q‡r‡P9" splits into four parts, and the fourth,
                // "P9", becomes pharm_no.
                Str_value_buf = Str_value[4].Split('‡');
                pharm_no = Str_value_buf[3];
                // The decoded text is released only after the read has been recorded, so an
                // unknown user or a failed insert yields an empty string.
                if (History_Insert(Key_Value, hospital_no, pharm_no) == true)
                {
                    return (unZip_Str);
                }
                else
                {
                    return ("");
                }
            }
            catch (Exception err)
            {
                return("");
            }

        }
        /// <summary>
        /// Returns true only when at least one enabled user row matches Key_Value and the history
        /// insert then completes. Any database error turns the result to false, even after the user
        /// was found.
        /// </summary>
        private static bool History_Insert(string Key_Value,string hospital_no,string pharm_no)
        {
         
            SqlCommand sqlCmd;
            SqlConnection Conn = new SqlConnection();

           
            bool foundUser = false;


            
            // Uses the "Pharm_Qr" connection string from the application config, and falls back to
            // the literal only when that entry is missing.
            string connectionString = ConfigurationManager.ConnectionStrings["Pharm_Qr"]?.ConnectionString ?? "server=203.0.113.10; database=Pharm_Qr; uid=<db_user>; pwd=<db_password> ";                        
                try
            {

                // A freshly constructed SqlConnection is always Closed, so this branch always runs
                // and replaces it with one built from connectionString.
                if (Conn.State == System.Data.ConnectionState.Closed)
                {
                    Conn = new SqlConnection(connectionString);
                                  
                    Conn.Open();
                }
               // The connectionString variable is reused from here on to hold SQL text; the
               // connection has already been opened with the real string.
               connectionString = "Select * From  [dbo].Pharm_User ";
                connectionString = connectionString + "Where User_Pncd=@User_Pncd ";
                connectionString += "  And User_Qr='Y' ";
                sqlCmd = new SqlCommand(connectionString, Conn);
                // Key_Value is passed as a parameter rather than concatenated, so its content
                // cannot change the query text.
                sqlCmd.Parameters.AddWithValue("@User_Pncd", Key_Value);
                
                SqlDataReader sqlReader;
                 sqlReader = sqlCmd.ExecuteReader();
                
                // Rows are only counted as present; one match or several gives the same true
                // result.
                while (sqlReader.Read())
                {

                    foundUser = true;                   
                }
                sqlReader.Close();
                sqlCmd.Dispose();
                // The history row is written only for a user that exists with User_Qr set to 'Y'.
                if (foundUser == true)
                {
                     // The VALUES list is positional, so Pharm_History must have exactly these
                     // four columns in this order: time, hospital number, user code, pharmacy
                     // number.
                     connectionString = "Insert Into [dbo].Pharm_History Values(Getdate(),@hospital_no,@Key_Value,@pharm_no) ";
                    sqlCmd = new SqlCommand(connectionString, Conn);                    
                    sqlCmd.Parameters.AddWithValue("@hospital_no", hospital_no);
                    sqlCmd.Parameters.AddWithValue("@Key_Value", Key_Value);
                    sqlCmd.Parameters.AddWithValue("@pharm_no", pharm_no);
                    sqlReader = sqlCmd.ExecuteReader();
                    sqlReader.Close();
                    sqlCmd.Dispose();
                    

                }
                Conn.Close();
                Conn.Dispose();
                
                
                               
            }
                catch (Exception err)
            {
                // Resets the flag so that a failure after the user lookup, such as during the
                // insert, still reports false.
                foundUser = false;
            }
            finally
            {
                // Closing the connection also closes a reader left open by an error.
                Conn.Dispose();
            }

           


            return (foundUser);
        }
        /// <summary>
        /// Output layout before Base64: 4 bytes holding the UTF-16 byte length from BitConverter in
        /// machine byte order, then the gzip stream. For "AB", the 4 UTF-16 bytes put 4 in the
        /// prefix.
        /// </summary>
        public static string Zip(string text)
        {
            // UTF-16 is used here, so UnZip must decode with Encoding.Unicode as well.
            byte[] bb = System.Text.Encoding.Unicode.GetBytes(text);

            MemoryStream ms = new MemoryStream();
            try
            {

                // leaveOpen is true, so disposing the gzip stream flushes its final block into ms
                // without closing ms, which is still read below.
                using (GZipStream sw = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    sw.Write(bb, 0, bb.Length);
                }
                // Rewinds to the start so the whole compressed stream is copied.
                ms.Position = 0;
                using (MemoryStream outStream = new MemoryStream())
                {
                    byte[] tInput = new byte[ms.Length];
                    ms.Read(tInput, 0, tInput.Length);
                    // Four extra bytes are reserved at the front for the uncompressed length
                    // prefix.
                    byte[] tOutput = new byte[tInput.Length + 4];
                    Buffer.BlockCopy(tInput, 0, tOutput, 4, tInput.Length);
                    Buffer.BlockCopy(System.BitConverter.GetBytes(bb.Length), 0, tOutput, 0, 4);
                    // Base64 makes the result plain ASCII text; n bytes grow to 4 × ceil(n / 3)
                    // characters.
                    return Convert.ToBase64String(tOutput);
                }

            }
            catch (Exception ex)
            {
                 return ("");
            }

        }
        /// <summary>
        /// Reverses Zip: reads the 4-byte length prefix, decompresses the rest and decodes it as
        /// UTF-16. Returns an empty string on a negative length or any decompression error.
        /// </summary>
        public static string UnZip(string Text)
        {
            // This conversion sits outside the try, so malformed Base64 or a null argument throws
            // to the caller instead of returning an empty string.
            byte[] bb = Convert.FromBase64String(Text);
           
            try
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    // Input with fewer than 4 bytes makes this throw, and the catch returns an
                    // empty string.
                    int originalLength = System.BitConverter.ToInt32(bb, 0);
                    if (originalLength < 0)
                        return ("");

                    // Skips the 4-byte prefix so that only the gzip data reaches the decompressor.
                    mStream.Write(bb, 4, bb.Length - 4);
                    mStream.Position = 0;

                    using (MemoryStream outStream = new MemoryStream())
                    {
                        using (GZipStream dStream = new GZipStream(mStream, CompressionMode.Decompress))
                        {
                            byte[] buffer = new byte[4096];
                            // The prefix caps the output. Decompression stops after that many
                            // bytes even if the stream holds more, and it stops earlier if the
                            // stream ends first.
                            int remaining = originalLength;
                            int read;
                            // Each read asks for at most what is still allowed. For example, a
                            // prefix of 5000 reads 4096 bytes and then 904.
                            while (remaining > 0 && (read = dStream.Read(buffer, 0, Math.Min(buffer.Length, remaining))) > 0)
                            {
                                outStream.Write(buffer, 0, read);
                                remaining -= read;
                            }
                        }
                        byte[] tInput = outStream.ToArray();
                        // Must use the same UTF-16 encoding as Zip. An odd byte count from a short
                        // stream leaves the last character incomplete.
                        return System.Text.Encoding.Unicode.GetString(tInput, 0, tInput.Length);
                    }
                }
            }
            catch (Exception err)
            {
                // Corrupt gzip data, a short prefix or decoding errors all come back as an empty
                // string.
                return("");
            }

        }
    }
}
