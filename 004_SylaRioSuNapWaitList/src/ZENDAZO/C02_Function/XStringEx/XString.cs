/*
 * Turns entered text into numbers and cuts substrings. IsNumber checks the text against a digit,
 * comma and decimal-point pattern. GetNumber uses IsNumber on the trimmed text and then converts
 * it to decimal. GetNumber_Int32 narrows that decimal to int, and SubString cuts text after
 * clamping a length that runs past its end.
 */
using System;
using System.Text.RegularExpressions;

namespace ZENDAZO.C02_Function.XStringEx
{

    /// <summary>
    /// String 형식 데이터 처리용
    /// </summary>
    public static class XString
    {

        public static decimal GetNumber(string _stringData, bool _isZero = true)
        {
            decimal rtValue = 0;
            try
            {
                // IsNumber sees the trimmed text, so surrounding spaces are accepted; null input
                // fails at Trim and that exception is rethrown.
                if (IsNumber(_stringData.Trim()) == false)
                {
                    // With the default _isZero of true, non-numeric text yields 0 instead of an
                    // exception.
                    if (_isZero == true)
                        return decimal.Zero;
                    else
                        throw new Exception("숫자를 입력하세요");
                }
                else
                {
                    rtValue = System.Convert.ToDecimal(_stringData.Trim());
                }

                return rtValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool IsNumber(string _chkString)
        {
            Regex myRegEx;

            try
            {
                // The pattern allows an optional leading digit or minus sign, then digits or
                // commas, an optional point and digits, so "-1,234.5" matches and "1.2.3" does
                // not; the empty string also matches, hence the check below.
                myRegEx = new Regex("^(\\d|-)?(\\d|,)*\\.?\\d*$");

                if (myRegEx.Match(_chkString).Success == true)
                {
                    if (_chkString == string.Empty)
                        return false;
                    else
                        return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myRegEx = null;
            }
        }

        /// <summary>
        /// 문자열을 잘라준다.
        /// </summary>
        /// <param name="_data">자를 메세지</param>
        /// <param name="_startPos">자를 시작위치</param>
        /// <param name="_length">자를길이 </param>
        /// <returns></returns>
        public static string SubString(string _data, int _startPos, int _length)
        {
            try
            {
                if (_startPos < 0) return "";

                if (_data.Length == 0)
                    return "";
                // For data "ABCDE", start 3 and length 5, the sum 8 exceeds 5, so length becomes 2
                // and "DE" is returned.
                if ((_data.Length < (_startPos + _length)))
                    _length = _data.Length - _startPos;                              //자를 길이를 필드의 길이보다 크게 넣어놨을경우 길이를 재설정
                // A start past the end would have made the length negative above; returning here
                // keeps Substring from being called with it.
                if (_data.Length < _startPos)
                    return "";
                return _data.Substring(_startPos, _length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        
        /// <summary>
        /// 문자를 숫자로 변경한후 Int32로 변경
        /// </summary>
        /// <param name="_stringData"></param>
        /// <param name="_isZero"></param>
        /// <returns></returns>
        public static int GetNumber_Int32(string _stringData, bool _isZero = true)
        {
            try
            {
                // Convert.ToInt32 rounds the decimal to the nearest integer with halves to even,
                // so 2.5 gives 2; values outside the int range throw OverflowException.
                return System.Convert.ToInt32(GetNumber(_stringData, _isZero));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
