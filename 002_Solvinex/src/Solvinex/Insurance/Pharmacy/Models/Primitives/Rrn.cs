using Solvinex.Insurance.Pharmacy.Models.Utilities;

using System;

namespace Solvinex.Insurance.Pharmacy.Models.Primitives
{
    /// <summary>
    /// Resident Registration Number
    /// </summary>
    public class Rrn
    {
        private const string PARSING_ERROR_MESSAGE = "올바른 주민등록번호 형식이 아닙니다.";

        /// <summary>
        /// Rrn Front Num
        /// </summary>
        public string FrontNumber { get; private set; }

        /// <summary>
        /// Rrn Back Num
        /// </summary>
        public string BackNumber { get; private set; }

        /// <summary>
        /// 남/녀
        /// </summary>
        public Sex Sex
        {
            get
            {
                // Any first back digit other than 9, 1, 3, 5 or 7 counts as female, including a
                // missing digit.
                if (!BackNumber.Substring(0, 1).In("9", "1", "3", "5", "7"))
                {
                    return Sex.Female;
                }
                else
                {
                    return Sex.Male;
                }
            }
        }

        /// <summary>
        /// 나이
        /// </summary>
        public int Age
        {
            get
            {
                //생년
                var front = FrontNumber.Substring(0, 2);
                var year = string.Empty;
                // The first back digit gives the century: front "85" with back digit 1 gives 1985.
                switch (BackNumber.Substring(0, 1))
                {
                    //1800년대(내/외국인)
                    case "9":
                    case "0":
                        year = $"18{front}";
                        break;

                    //1900년대(내/외국인)
                    case "1":
                    case "2":
                    case "5":
                    case "6":
                        year = $"19{front}";
                        break;

                    //2000년대(내/외국인)
                    case "3":
                    case "4":
                    case "7":
                    case "8":
                        year = $"20{front}";
                        break;

                    default:
                        break;
                }
                // Age is the calendar-year difference and ignores whether the birthday has passed;
                // an unmatched digit leaves year empty, and int.Parse then throws.
                return DateTime.Now.Year - int.Parse(year);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rrn"/> class.
        /// </summary>
        /// <param name="rrn">The resident registration number, with or without a separator.</param>
        /// <exception cref="ArgumentException">Thrown when the number is not in the correct format.</exception>
        public Rrn(string rrn)
        {
            //trim
            var process = rrn.Trim();

            // 13 characters are split at six digits; 14 characters are split on whatever character
            // sits at index 6, for example "850101-1234567".
            switch (process.Length)
            {
                //character length 13
                case 13:
                    Init(process.Substring(0, 6), process.Substring(6, 7));
                    break;

                //character length 14
                case 14:
                    var hyphen = process[6];
                    // If the separator character also appears elsewhere, the split yields more
                    // parts and only the first two are used.
                    var arr = process.Split(hyphen);
                    Init(arr[0], arr[1]);
                    break;

                default:
                    throw new ArgumentException(PARSING_ERROR_MESSAGE);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rrn"/> class.
        /// </summary>
        /// <param name="frontNumber">The front part of the number.</param>
        /// <param name="backNumber">The back part of the number.</param>
        public Rrn(string frontNumber, string backNumber) { Init(frontNumber, backNumber); }

        private void Init(string frontNumber, string backNumber)
        {
            // TryParse accepts signs and leading spaces, so "-12345" passes; the length of the
            // front part is not checked here.
            var chk_1 = int.TryParse(frontNumber, out _);
            // An empty back number is allowed, so an Rrn can hold only the front part.
            var chk_2 = string.IsNullOrEmpty(backNumber) || int.TryParse(backNumber, out _);
            if (chk_1 == false || chk_2 == false)
            {
                throw new ArgumentException(PARSING_ERROR_MESSAGE);
            }

            FrontNumber = frontNumber;
            BackNumber = backNumber;
        }

        /// <summary>
        /// Returns a string representation of Rrn.
        /// </summary>
        /// <returns>A string containing the Rrn data.</returns>
        public override string ToString() { return ToString(false); }

        /// <summary>
        /// Returns a string representation of the Rrn object with a hyphen separator.
        /// </summary>
        /// <param name="isHyphen">
        /// A boolean value that determines whether to include a hyphen separator between the Rrn data.
        /// </param>
        /// <returns>
        /// A string containing the Rrn data, with or without a hyphen separator between the numbers.
        /// </returns>
        public string ToString(bool isHyphen)
        {
            if (isHyphen)
            {
                return $"{FrontNumber}-{BackNumber}";
            }

            return $"{FrontNumber}{BackNumber}";
        }
    }
}
