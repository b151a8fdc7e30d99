/*
 * Tests PharmacyClient through IPharmacyClient, and PharmacyCodeManager and CsmWebClient directly,
 * against a new ClaimServer for each test. Results come back as JSON strings parsed with
 * Newtonsoft.Json. Side effects are checked in the text files the server writes: claims.txt,
 * pharmacies.txt and notifications.txt. ClaimServer deletes the stored setting file, so the first
 * code request in a test is issued afresh as 90000001, unless the test writes its own setting
 * first.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PharmacyTerm;
using Solvinex.Insurance.Pharmacy;
using Solvinex.Insurance.Pharmacy.Models;
using Solvinex.Insurance.Pharmacy.Models.Csm;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Settings;
using Xunit;

namespace Program.Tests
{
    /// <summary>The IPharmacyClient calls as the pharmacy program makes them, and CsmWebClient, against the claim-server stand-in.</summary>
    public class PharmacyClientTests : IDisposable
    {
        readonly ClaimServer server = new ClaimServer("002-pharmacy");
        readonly IPharmacyClient client = new PharmacyClient();

        public PharmacyClientTests() => client.SetFields("행복약국", "1234567890", "서울시 중구 세종대로 1");

        public void Dispose() => server.Dispose();

        [Fact]
        public void GetInsurers_gives_the_servers_insurer_list()
        {
            JArray insurers = JArray.Parse(client.GetInsurers());

            Assert.Equal(new[] { ClaimServer.Meritz, "1.2.410.200071.1.1.1.1.2.4" }, insurers.Select(i => (string)i["Code"]));
            Assert.Equal("메리츠화재", (string)insurers[0]["Name"]);
            Assert.True((bool)insurers[0]["IsPartnership"]);
            Assert.False((bool)insurers[0]["NeedsVirtualFax"]);
            Assert.True((bool)insurers[1]["NeedsVirtualFax"]);
        }

        [Fact]
        public void A_reply_longer_than_one_read_keeps_its_korean_text()
        {
            // Forty identical lines are written before the call, so the reply spans several reads.
            // Each Korean character takes three bytes in UTF-8, so a character may be split at a
            // read boundary.
            File.WriteAllText(Path.Combine(server.Folder, "insurers.txt"),
                string.Concat(Enumerable.Range(1, 40).Select(i => $"1.2.410.200071.1.1.1.1.3.{i}|현대해상화재보험|N|Y\n")));

            Assert.All(JArray.Parse(client.GetInsurers()), insurer => Assert.Equal("현대해상화재보험", (string)insurer["Name"]));
        }

        [Fact]
        public void An_insurer_equals_an_insurer_with_the_same_code_and_not_null()
        {
            // Insurers compare by code, and comparing one with null gives false through both the
            // operator and Equals.
            Assert.True(new Insurer(ClaimServer.Meritz) == new Insurer(ClaimServer.Meritz));
            Assert.False(new Insurer() == null);
            Assert.False(new Insurer().Equals(null));
        }

        [Fact]
        public void IsInsurerMember_tells_whether_the_patient_is_insured_there()
        {
            Assert.True(client.IsInsurerMember(ClaimServer.Rrn, ClaimServer.Meritz));
            Assert.False(client.IsInsurerMember(ClaimServer.Rrn, "1.2.410.200071.1.1.1.1.2.4"));
        }

        [Fact]
        public void Claim_sends_the_claim_data_and_returns_the_servers_key()
        {
            JObject result = JObject.Parse(client.Claim(ClaimServer.Example("data/claim.json")));

            Assert.True((bool)result["IsSuccess"]);
            // Each claims.txt line splits on | into the key, the source, the pharmacy code, the
            // RRN digits without the dash, the insurer code, another field, and the claim JSON at
            // index 6.
            string[] stored = server.Data("claims.txt").Trim().Split('|');
            Assert.Equal((string)result["Key"], stored[0]);
            Assert.Equal(new[] { "MANUAL", "90000001", "8501011234567", ClaimServer.Meritz }, stored.Skip(1).Take(4));
            Assert.Contains("\"prescriptionNumber\":\"2024081600012\"", stored[6]);
        }

        [Fact]
        public void Claim2_sends_the_pharmacy_programs_bundle_and_returns_the_servers_key()
        {
            JObject result = JObject.Parse(client.Claim2(ClaimServer.Example("data/claim2.json")));

            // Claim2's result uses camelCase names (isSuccess, key), while Claim's result uses
            // PascalCase (IsSuccess, Key).
            Assert.True((bool)result["isSuccess"]);
            string[] stored = server.Data("claims.txt").Trim().Split('|');
            Assert.Equal((string)result["key"], stored[0]);
            Assert.Equal("1.2.410.200071.1.1.1.1.2.4", stored[4]);
            JObject claim = JObject.Parse(stored[6]);
            Assert.Equal("홍길동", (string)claim["patient"]["name"]);
            Assert.Equal(7000, (int)claim["prescriptions"][0]["organizationCharge"]);
            Assert.Equal("타이레놀정500mg", (string)claim["prescriptions"][0]["medicines"][0]["name"]);
        }

        [Theory]
        [InlineData("보험청구정보.계좌번호", "계좌번호 누락")]
        [InlineData("조제정보[0].납부한금액", "납부한금액 누락")]
        public void Claim2_refuses_a_bundle_that_fails_validation_with_its_message(string field, string message)
        {
            JObject bundle = JObject.Parse(ClaimServer.Example("data/claim2.json"));
            // The JSONPath selects one required field by its Korean name, and Replace blanks it.
            // Each case expects that field's own message and no stored claim.
            bundle.SelectToken(field).Replace("");

            JObject result = JObject.Parse(client.Claim2(bundle.ToString()));

            Assert.False((bool)result["isSuccess"]);
            Assert.Equal(message, (string)result["message"]);
            Assert.Equal("", server.Data("claims.txt"));
        }

        [Fact]
        public void A_claim_the_server_refuses_gives_a_failed_result()
        {
            JObject bundle = JObject.Parse(ClaimServer.Example("data/claim2.json"));
            // The server does not know this insurer code, so the claim fails with a null key and
            // nothing is stored.
            bundle["보험청구정보"]["보험사코드"] = "1.2.410.200071.1.1.1.1.2.99";

            JObject result = JObject.Parse(client.Claim2(bundle.ToString()));

            Assert.False((bool)result["isSuccess"]);
            Assert.Null((string)result["key"]);
            Assert.Equal("", server.Data("claims.txt"));
        }

        [Fact]
        public void GetCustomerInfo_gives_the_customers_information_and_refuses_an_empty_rrn()
        {
            Assert.Equal("홍길동", (string)JObject.Parse(client.GetCustomerInfo(ClaimServer.Rrn))["name"]);
            // An empty RRN is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => client.GetCustomerInfo(""));
        }

        [Fact]
        public void GetBanks_lists_the_bank_names()
        {
            // The bank list must match BANK_NAME.BANK_NAME_LIST entry for entry and in the same
            // order.
            Assert.Equal(BANK_NAME.BANK_NAME_LIST, JArray.Parse(client.GetBanks()).Select(b => (string)b));
        }

        [Fact]
        public void Dispose_ends_the_client()
        {
            client.Dispose();

            // After Dispose, every later call on the client throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => client.GetBanks());
        }

        [Fact]
        public void The_pharmacy_code_is_issued_for_the_business_number_and_kept()
        {
            var manager = new PharmacyCodeManager("행복약국", "1234567890", "서울시 중구 세종대로 1");

            // The first inquiry obtains a code from the server. It then stores the code and the
            // business number locally, and the server records the pharmacy under the business
            // number.
            Assert.Equal("90000001", manager.InquiryPharmacyCode());

            Assert.Equal("90000001", manager.GetPharmacyCodeFromLocal());
            Assert.Equal("1234567890", manager.GetSettingFromLocal().BusinessNumber);
            Assert.StartsWith("1234567890|90000001|행복약국", server.Data("pharmacies.txt"));
        }

        [Fact]
        public void A_kept_code_is_reused_for_the_same_business_number_and_reissued_for_another()
        {
            Directory.CreateDirectory(Constants.APP_DATA_PATH);
            // A setting written in advance for the same business number makes the inquiry return
            // 77777777 without contacting the server, so pharmacies.txt stays empty.
            File.WriteAllText(Constants.SETTING_FILE_NAME, "{\"pharmacyCode\":\"77777777\",\"businessNumber\":\"1234567890\"}");
            var manager = new PharmacyCodeManager("행복약국", "1234567890", "서울시 중구 세종대로 1");

            Assert.Equal("77777777", manager.InquiryPharmacyCode());
            Assert.Equal("", server.Data("pharmacies.txt"));

            // After SetFields changes the business number, the stored code no longer applies. A
            // new code is issued and the setting is overwritten with the new number.
            manager.SetFields("다른약국", "9876543210", "부산시 중구 중앙대로 2");
            Assert.Equal("90000001", manager.InquiryPharmacyCode());
            Assert.Equal("9876543210", manager.GetSettingFromLocal().BusinessNumber);
        }

        [Fact]
        public void ExecSendPharmReceiptAuto_returns_the_key_of_an_accepted_claim_and_throws_on_a_refused_one()
        {
            var web = new CsmWebClient();
            // The pharmacy code is obtained first because the automatic claim line records it.
            string code = new PharmacyCodeManager("행복약국", "1234567890", "서울").InquiryPharmacyCode();
            var claimInfo = new ClaimInfo();
            claimInfo.Patient.Name = "홍길동";
            claimInfo.Patient.Insurer = new Insurer(ClaimServer.Meritz);
            claimInfo.Prescriptions.Add(new PrescriptionInfo { PrescriptionNumber = "2024081600012" });

            string key = web.ExecSendPharmReceiptAuto(new Rrn(ClaimServer.Rrn), claimInfo, code, "crea", "M-1");

            Assert.StartsWith(key + "|AUTO:crea|" + code + "|8501011234567|" + ClaimServer.Meritz + "|M-1|", server.Data("claims.txt"));
            claimInfo.Prescriptions.Clear();
            // With no prescriptions the server refuses the claim. Assert.Throws requires the exact
            // Exception type, not a subclass.
            Assert.Throws<Exception>(() => web.ExecSendPharmReceiptAuto(new Rrn(ClaimServer.Rrn), claimInfo, code, "crea", "M-2"));
        }

        [Fact]
        public void ExecSendBitAlim_sends_the_notification()
        {
            new CsmWebClient().ExecSendBitAlim("홍길동", new Contact("010-1234-5678"), "행복약국", "1234567890");

            // The contact's dashes are removed before sending: 010-1234-5678 appears as
            // 01012345678.
            Assert.EndsWith("|홍길동|01012345678|1234567890|행복약국\n", server.Data("notifications.txt"));
        }
    }
}
