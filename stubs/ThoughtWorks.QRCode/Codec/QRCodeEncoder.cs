// Replacement for ThoughtWorks.QRCode.Codec.QRCodeEncoder: the members BrareNex calls, handing the QR encoding to QRCoder.
using System;
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }

        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; }

        /// <summary>The symbol version, 1 to 40.</summary>
        public int QRCodeVersion { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        /// <summary>Encodes the content in byte mode at the set version and level; throws when the version is outside 1..40 or the data does not fit.</summary>
        public Image Encode(string content, Encoding encoding)
        {
            if (QRCodeVersion < 1 || QRCodeVersion > 40)
                throw new ArgumentOutOfRangeException(nameof(QRCodeVersion), QRCodeVersion, "QR version must be 1 to 40");
            var level = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, level, encoding is UTF8Encoding, false, QRCodeGenerator.EciMode.Default, QRCodeVersion))
            using (var code = new QRCoder.QRCode(data))
                return code.GetGraphic(QRCodeScale, Color.Black, Color.White, false);
        }
    }
}
