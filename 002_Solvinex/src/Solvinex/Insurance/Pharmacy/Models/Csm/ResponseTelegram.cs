using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Newtonsoft.Json;
using System;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    /// <summary>
    /// Only Status, Content and PatientName go into the JSON; ResultCode and Key have no
    /// JsonProperty and are written outside it by ToString.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ResponseTelegram
    {
        /// <summary>
        /// - `0`:성공
        /// - `1`:타임아웃 1~10초까지 5초 단위로 대기, 까지 대기
        /// - `2`:Exception
        /// - `3`:csm회선연결이 존재하지 않음(메세지 전송시 소켓값을 확인 하지 않은 경우)
        /// - `4`:상대방이 메세지 보낸 후 강제로 소켓통신을 끊은 경우
        /// - `5`:메세지가 유효한 포멧이 아님
        /// </summary>
        public ProtocolResultCode ResultCode { get; set; }
        /// <summary>
        /// Not serialized; goes between the separators in ToString.
        /// </summary>
        public string Key { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; } = "200";

        /// <summary>
        /// 데이터포멧 {"data":"","pname":""}
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "pname")]
        public string PatientName { get; set; }

        /// <summary>
        /// Produces "{code}|{key}|{json}", for example "0|K1|{\"status\":\"200\",...}".
        /// </summary>
        public override string ToString()
        {
            var data = this.SerializeJson();

			return $"{ResultCode.GetValue()}|{Key}|{data}";
        }
    }
}
