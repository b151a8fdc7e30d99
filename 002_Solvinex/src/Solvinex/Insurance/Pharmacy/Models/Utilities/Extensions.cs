using Solvinex.Insurance.Pharmacy.Models.Csm;
using NeoSmart.Utils;

using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace Solvinex.Insurance.Pharmacy.Models.Utilities
{
    /// <summary>
    /// Provides extension methods for various sources.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Retrieves detailed information as a string from an exception object.
        /// </summary>
        /// <param name="obj">The exception object.</param>
        /// <returns>Detailed information as a string.</returns>
        public static string ToDetailString(this Exception obj)
        {
            // Only the first inner exception is included; deeper nested exceptions are dropped.
            var result = obj.Message + Environment.NewLine + obj.StackTrace;
            if (obj.InnerException != null)
            {
                var iex = obj.InnerException;
                result += Environment.NewLine + "Inner Exception: " + iex.Message + Environment.NewLine + iex.StackTrace;
            }
            return result;
        }

        /// <summary>
        /// Converts a sequence of bytes to a UTF-8 string.
        /// </summary>
        /// <param name="obj">A stream of bytes.</param>
        /// <returns>The decoded string.</returns>
        public static string GetString(this IEnumerable<byte> obj)
        {
            // The sequence is copied into a list first because Encoding needs an array.
            var list = new List<byte>();
            foreach (var b in obj)
            {
                list.Add(b);
            }
            return Encoding.UTF8.GetString(list.ToArray());
        }

        /// <summary>
        /// Gets a string representation of the bytes in the specified range from the source sequence.
        /// </summary>
        /// <param name="obj">The source sequence of bytes.</param>
        /// <param name="index">The index in the source sequence at which to begin.</param>
        /// <param name="count">The number of bytes to return.</param>
        /// <returns>A string representation of the bytes in the specified range from the source sequence.</returns>
        public static string GetString(this IEnumerable<byte> obj, int index, int count)
        {
            var list = new List<byte>();
            foreach (var b in obj)
            {
                list.Add(b);
            }
            // index and count apply to bytes, not characters; a range that splits a multi-byte
            // character decodes to a replacement character.
            return Encoding.UTF8.GetString(list.ToArray(), index, count);
        }

        /// <summary>
        /// Converts a UTF-8 <see cref="string"/> to a byte array.
        /// </summary>
        /// <param name="obj">The UTF-8 <see cref="string"/> to convert.</param>
        /// <returns>The byte array containing the UTF-8 string.</returns>
        public static byte[] GetBytes(this string obj)
        {
            return Encoding.UTF8.GetBytes(obj);
        }

        /// <summary>
        /// Retrieves a string value from the specified <see cref="ProtocolResultCode"/>.
        /// </summary>
        /// <param name="obj"><see cref="ProtocolResultCode"/> to get string value.</param>
        /// <returns>The three-digit result code.</returns>
        /// <exception cref="NotImplementedException">Thrown for an unknown result code.</exception>
        public static string GetValue(this ProtocolResultCode obj)
        {
            // These three-digit strings are protocol values; changing one changes what is sent.
            switch (obj)
            {
                case ProtocolResultCode.Success:
                    return "000";
                case ProtocolResultCode.Timeout:
                    return "100";
                case ProtocolResultCode.CatchedException:
                    return "200";
                case ProtocolResultCode.NoClinicConnectionExists:
                    return "300";
                case ProtocolResultCode.CommunicationErrorWithClinicServer:
                    return "301";
                case ProtocolResultCode.MalformedTelegramError:
                    return "400";
                default:
                    // A newly added enum member throws here until it is given a code.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Executes the specified action on each element of the source array.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the array.</typeparam>
        /// <param name="source">The source array to iterate over.</param>
        /// <param name="action">The action to perform on each element.</param>
        public static void ForEach<T>(this T[] source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Converts a string to an encrypted and Base64 URL encoded string.
        /// </summary>
        /// <param name="str">The string to be converted.</param>
        /// <returns>The encrypted and Base64 URL encoded string.</returns>
        public static string ToEncryptedBase64Url(this string str)
        {
            // Null and empty both give null, so the property is left out or sent as null rather
            // than as an encrypted empty string.
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // Base64 padding is discarded, so the receiver must accept unpadded URL-safe Base64.
            return UrlBase64.Encode(
                PharmUtil.AES128Utility.AESEncrypt128(str),
                PaddingPolicy.Discard);
        }

        /// <summary>
        /// Converts a string to a URL-encoded UTF-8 encoded string.
        /// </summary>
        /// <param name="str">The string to be converted.</param>
        /// <returns>The URL-encoded UTF-8 encoded string.</returns>
        public static string ToUtf8Url(this string str)
        {
            return HttpUtility.UrlEncode(str, Encoding.UTF8);
        }

        /// <summary>
        /// Removes hyphens from a string.
        /// </summary>
        /// <param name="str">The string to remove hyphens from.</param>
        /// <returns>The string with hyphens removed.</returns>
        public static string RemoveHyphen(this string str)
        {
            // Null passes through as null instead of throwing.
            return str?.Replace("-", "");
        }

        /// <summary>
        /// Checks if a target value is present in an array of values.
        /// </summary>
        /// <typeparam name="T">The type of elements in the array.</typeparam>
        /// <param name="obj">The target value to check.</param>
        /// <param name="targets">The array of values to search.</param>
        /// <returns>True if the target value is found in the array, otherwise false.</returns>
        public static bool In<T>(this T obj, params T[] targets) where T : IEquatable<T>
        {
            var result = false;
            foreach (var val in targets)
            {
                // Calls Equals on each element, so a null element in targets throws; a null obj
                // with non-null targets returns false.
                if (val.Equals(obj))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
    }
}
