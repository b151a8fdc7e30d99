using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.Utilities
{
    /// <summary>
    ///  Provides common methods for utility.
    /// </summary>
    public static class CommonUtility
    {
        /// <summary>
        /// Serializes the specified <see cref="object"/> to a JSON string.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to serialize.</param>
        /// <returns>A JSON string representation of the object.</returns>
        public static string SerializeJson(this object obj)
        {
            // Output is indented, so the JSON spans several lines; this is the form written to the
            // local setting file.
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        /// <summary>
        /// Deserializes the JSON string to the specified .NET type.
        /// </summary>
        /// <typeparam name="T">T is <see cref="Type"/> of the object.</typeparam>
        /// <param name="json">The JSON string.</param>
        /// <returns>The object.</returns>
        public static T DeserializeJson<T>(this string json)
        {
            // Returns default(T) for an empty or null-literal JSON string and throws on malformed
            // JSON; callers that read from disk catch this.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Serializes the object to the specified XML string.
        /// </summary>
        /// <typeparam name="T">T is <see cref="Type"/> of the object.</typeparam>
        /// <param name="obj">T is <see cref="object"/> to serializse.</param>
        /// <returns>a XML string</returns>
        public static string SerializeXml<T>(T obj)
        {
            // The serializer targets the static type T, not the runtime type, so a derived
            // instance passed as its base type is written with only the base members.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            {
                // Serialize the object to the MemoryStream
                serializer.Serialize(memoryStream, obj);

                // Convert the byte array to a string using UTF-8 encoding
                byte[] byteArray = memoryStream.ToArray();
                // The XML declaration emitted by XmlSerializer over a stream names the encoding,
                // and the bytes are decoded here as UTF-8 to match it.
                return System.Text.Encoding.UTF8.GetString(byteArray);
            }
        }

        /// <summary>
        /// Deserializes the XML string to the specified .NET type.
        /// </summary>
        /// <typeparam name="T">T is <see cref="Type"/> of the object.</typeparam>
        /// <param name="xml">T is a XML string to deserializse.</param>
        /// <returns>T is an object.</returns>
        public static T DeserializeXml<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                // Throws InvalidOperationException when the root element or namespace does not
                // match T's XmlRoot.
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Sets content to the <see cref="HttpWebRequest"/> object using a byte array.
        /// </summary>
        /// <param name="httpRequest">The <see cref="HttpWebRequest"/> object.</param>
        /// <param name="content">The byte array to be set as content.</param>
        public static void SetContent(HttpWebRequest httpRequest, byte[] content)
        {
            // The body can only be sent with POST, so any other method, including null, is
            // replaced before the request stream is opened.
            if (httpRequest.Method?.ToUpper() != "POST")
            {
                httpRequest.Method = "POST";
            }

            // GetRequestStream must be called before the response is requested; once the body is
            // written the method and headers can no longer change.
            using (Stream requestStream = httpRequest.GetRequestStream())
            {
                using (MemoryStream memoryStream = new MemoryStream(content))
                {
                    CopyStream(memoryStream, requestStream);
                }
            }
        }

        /// <summary>
        /// Sets content to the <see cref="HttpWebRequest"/> object using a string.
        /// </summary>
        /// <param name="httpRequest">The <see cref="HttpWebRequest"/> object.</param>
        /// <param name="content">The string to be set as content.</param>
        public static void SetContent(HttpWebRequest httpRequest, string content)
        {
            // Always UTF-8; a content type header naming another charset would disagree with these
            // bytes.
            var utf8Bytes = System.Text.Encoding.UTF8.GetBytes(content);
            SetContent(httpRequest, utf8Bytes);
        }

        /// <summary>
        /// Gets the content from the <see cref="HttpWebResponse"/> object as a string.
        /// </summary>
        /// <param name="httpResponse">The <see cref="HttpWebResponse"/> object.</param>
        /// <returns>The content as a string.</returns>
        public static string GetContent(HttpWebResponse httpResponse)
        {
            // StreamReader falls back to UTF-8 unless a byte order mark says otherwise, and does
            // not look at the response charset header.
            using (Stream stream = httpResponse.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Converts a string to its SHA256 hash representation.
        /// </summary>
        /// <param name="str">The string to hash.</param>
        /// <returns>The SHA256 hash of the string.</returns>
        public static string ToSha256Hash(string str)
        {
            // Hashes the UTF-8 bytes, so the same text gives the same digest whatever the platform
            // encoding.
            using (SHA256 sha256 = SHA256.Create())
            {
                // 입력 문자열을 바이트 배열로 변환
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(str));

                // 바이트 배열을 16진수 문자열로 변환
                StringBuilder hashString = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Lower-case hex, two characters per byte: 32 bytes give a 64-character
                    // string.
                    hashString.Append(bytes[i].ToString("x2"));
                }

                return hashString.ToString();
            }
        }

        /// <summary>
        /// Copies the content of the source stream to the destination stream.
        /// </summary>
        /// <param name="sourceStream">The source stream.</param>
        /// <param name="destStream">The destination stream.</param>
        public static void CopyStream(this Stream sourceStream, Stream destStream)
        {
            while (true)
            {
                // A new 4096-byte buffer is allocated on each pass; a 10,000-byte source takes
                // three reads plus one final empty read.
                byte[] buffer = new byte[4096];
                int bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
                // A read of zero bytes marks the end of the stream; the destination is neither
                // flushed nor closed here.
                if (bytesRead <= 0)
                {
                    break;
                }

                destStream.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Checks whether the given object is null, or a string that is empty or consists only of white space.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns><see cref="bool"/></returns>
        public static bool IsNullOrWhitespace(this object obj)
        {
            if (obj is string str)
            {
                // Strings that are empty or consist only of white space both count as missing.
                if (string.IsNullOrEmpty(str))
                {
                    return true;
                }

                if (str.Trim() == "")
                {
                    return true;
                }

                return false;
            }

            // Any non-string object counts as present, so a boxed 0 or an empty list passes.
            return obj == null;
        }
    }
}
