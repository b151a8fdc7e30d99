using Solvinex.Insurance.Pharmacy.Models.Utilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    /// <summary>
    /// MessageId|Type|BodyJson
    /// </summary>
    public class RequestTelegram
    {
        /// <summary>
        /// {MessageId}|{Type}|{BodyJson}
        /// </summary>
        public string Raw { get; private set; }

        /// <summary>
        /// First field of the telegram; echoed back as the key of the reply.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// - ***`0` paymentType***필수 `String` `"HP1"` : 청구정보 전송
        ///  - ***`1` paymentType***필수 `String` `"PA1"` : 결제정보 전송
        ///  - ***`2` paymentType***필수 `String` `"PA2"` : 그외(CSM에서는 수신 버림 -> 병원에 전송 안하는 항목)
        ///  - ***`3` paymentType***필수 `String` `"PA3"` : 그외(CSM에서는 수신 버림 -> 병원에 전송 안하는 항목)
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Third field, still encoded; how it is decrypted depends on Type.
        /// </summary>
        public string Content { get; private set; }

        public bool IsAlive { get; private set; } = false;

        public RequestTelegram(IEnumerable<byte> bytes) : this(bytes.GetString())
        {
            
        }

        public RequestTelegram(string telegram)
        {
            Raw = telegram;

            // A single trailing terminator character is stripped before parsing, so it does not
            // end up inside Content.
            if (telegram.EndsWith(Constants.END_CHAR.ToString()))
            {
                telegram = telegram.Remove(telegram.Length - 1, 1);
            }

            // The check ignores case and matches anywhere in the text, so any telegram containing
            // "isalive" is treated as a keep-alive and is not split.
            if (telegram.ToUpper().Contains(Constants.IS_ALIVE))
            {
                IsAlive = true;
                return;
            }

            // Content must not contain '|', because any extra separator changes the field count
            // and throws.
            var splited = telegram.Split(Constants.SEPARATOR);

            // Exactly three fields are required, for example "K1|PA1|abc"; anything else throws
            // with the telegram text in the message.
            if (splited.Length != 3)
            {
                throw new Exception($"구분자의 갯수가 올바르지 않습니다. [{telegram}]");
            }

            Key = splited[0];
            Type = splited[1];
            Content = splited[2];
        }
    }
}
