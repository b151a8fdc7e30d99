/*
 * Converts between bytes and URL-safe Base64. Encode turns the standard alphabet's '+' and '/'
 * into '-' and '_' and, by default, strips the '=' padding. Decode maps the characters back and
 * restores the padding from the text's length before handing the result to Convert.
 */
using System;
using System.Collections.Generic;

namespace NeoSmart.Utils
{
    public static class UrlBase64
    {
        private static readonly char[] TwoPads = new char[] { '=', '=' };
        public static string Encode(byte[] bytes, PaddingPolicy padding = PaddingPolicy.Discard)
        {
            var base64 = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
            if (padding == PaddingPolicy.Discard)
            {
                // With padding discarded, the single byte 0xFF encodes as "/w==", is remapped to
                // "/w==" with '_' for '/', and leaves as "_w".
                base64 = base64.TrimEnd('=');
            }
            return base64;
        }

        public static byte[] Decode(string encoded)
        {
            var base64 = new List<char>(encoded.ToCharArray());
            for (var i = 0; i < base64.Count; ++i)
            {
                if (base64[i] == '_')
                {
                    base64[i] = '/';
                }
                else if (base64[i] == '-')
                {
                    base64[i] = '+';
                }
            }

            // The character mapping is one for one, so the input length decides the padding.
            // Length 2 mod 4 (e.g. "_w") gets "==" and 3 gets "=". A length of 0 mod 4 needs none,
            // and 1 is passed on unchanged, so Convert rejects it.
            switch (encoded.Length % 4)
            {
                case 2:
                    base64.AddRange(TwoPads);
                    break;
                case 3:
                    base64.Add('=');
                    break;
            }

            var data = base64.ToArray();
            return Convert.FromBase64CharArray(data, 0, data.Length);
        }
    }
}
