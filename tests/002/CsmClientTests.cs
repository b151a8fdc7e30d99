/*
 * Drives CsmClient the way the pharmacy program would. The constructor registers a static window
 * procedure for a fixed handle through the user32 RegisterWindowProc import, hands that handle to
 * CsmClient and starts it. Tests push telegrams through ClaimServer.Ask. The client forwards
 * requests to the window as messages, and WindowProc records each one and may reply through
 * SendResult. The reply Ask returns is the client's answer to the telegram. The static current
 * field routes the static callback to the running test instance, and the answer delegate set by
 * each test decides what the window replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Solvinex.Insurance.Pharmacy;
using Solvinex.Insurance.Pharmacy.Models.Csm;
using Solvinex.Insurance.Pharmacy.Models.Marshal;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// CsmClient as the pharmacy program drives it: this class plays the program's window through the user32 stand-in,
    /// the claim-server stand-in sends the telegrams and gives back the client's reply.
    /// </summary>
    public class CsmClientTests : IDisposable
    {
        const int Handle = 0x2002A;

        delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32")]
        static extern int RegisterWindowProc(IntPtr hWnd, WndProc proc);

        /// <summary>
        /// Holding the delegate in a static field keeps it reachable for as long as native code may
        /// call it.
        /// </summary>
        static readonly WndProc windowProc = WindowProc;
        /// <summary>
        /// xUnit builds a new instance for each test, so the constructor repoints this field every
        /// time.
        /// </summary>
        static CsmClientTests current;

        readonly ClaimServer server = new ClaimServer("002-csm");
        readonly CsmClient csm = new CsmClient();
        readonly List<string> messages = new List<string>();
        /// <summary>
        /// By default the window answers nothing, so the client is left waiting;
        /// No_answer_within_the_wait_gives_500 relies on this.
        /// </summary>
        Func<int, string> answer = dwData => null;

        public CsmClientTests()
        {
            current = this;
            RegisterWindowProc(new IntPtr(Handle), windowProc);
            csm.SetFields("행복약국", "1234567890", "서울시 중구 세종대로 1", Handle);
            csm.Start();
        }

        public void Dispose()
        {
            csm.Dispose();
            server.Dispose();
        }

        /// <summary>The pharmacy program's window: records each WM_COPYDATA and answers through SendResult.</summary>
        static IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // Each record has the form msg:dwData:lpData; the 74 in the assertions is WM_COPYDATA
            // (0x4A).
            CopyDataStruct data = Marshal.PtrToStructure<CopyDataStruct>(lParam);
            current.messages.Add(msg + ":" + data.dwData + ":" + data.lpData);
            string result = current.answer((int)data.dwData);
            if (result != null)
                current.csm.SendResult(result);
            return new IntPtr(1);
        }

        /// <summary>
        /// Only request code 1000 gets an answer, the example prescriptions for that patient; every
        /// other code gets null.
        /// </summary>
        string Prescriptions(int dwData) => dwData == 1000 ? ClaimServer.Example("data/prescriptions/8501011234567.json") : null;

        /// <summary>
        /// 90000001 is the pharmacy code the server issues on a fresh setting. Carriage returns are
        /// stripped so assertions can use bare \n.
        /// </summary>
        string Push(string type, string body = "") => server.Ask("PUSH|90000001|" + type + "|" + body).Replace("\r", "");

        static string Log()
        {
            // The log is one file per day, so reading today's file picks up whatever the client
            // has written during the test.
            string file = Path.Combine(Constants.LOG_PATH, DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void Start_connects_with_the_pharmacy_code_and_Stop_ends_the_loop()
        {
            Assert.True(Repo.WaitFor(() => server.Data("connections.txt") != "", 10000));
            // Each connection is logged as a timestamp, then the pharmacy code, a word and the
            // suffix -cre.
            Assert.Matches(@"^[-0-9: ]+\|90000001-\w+-cre\n$", server.Data("connections.txt"));
            Assert.True(csm.IsRunning);

            csm.Stop();

            Assert.True(Repo.WaitFor(() => !csm.IsRunning, 15000));
        }

        [Fact]
        public void The_client_reconnects_after_the_connection_fails()
        {
            Assert.True(Repo.WaitFor(() => server.Data("connections.txt") != "", 10000));

            // DROP cuts the client's connection on the server side; a second -cre line then proves
            // that the client connected again on its own.
            Assert.Equal("DROPPED", server.Ask("DROP|90000001"));

            Assert.True(Repo.WaitFor(() => Regex.Matches(server.Data("connections.txt"), "-cre").Count == 2, 20000));
        }

        [Fact]
        public void HA2_claims_the_payment_tells_the_pharmacy_program_and_replies_200()
        {
            answer = Prescriptions;

            string reply = Push("HA2", ClaimServer.Example("telegrams/ha2.json"));

            Assert.Matches("^000\\|K1\\|\\{\n  \"status\": \"200\"", reply);
            // HA2 sends two window messages in order: code 1000 with the date and the RRN digits,
            // then code 2000 with the patient details. The resulting claim is stored with the
            // source AUTO:dr.
            Assert.Equal("74:1000:20240816|8501011234567", messages[0]);
            Assert.Equal("74:2000:20240816|홍길동|8501011234567|2024081600012|C000001", messages[1]);
            Assert.StartsWith("C000001|AUTO:dr|90000001|8501011234567|1.2.410.200071.1.1.1.1.2.1|M-0001|", server.Data("claims.txt"));
        }

        [Fact]
        public void PA1_replies_the_paid_charges_and_the_patient_name_and_logs_no_patient_data()
        {
            answer = Prescriptions;
            // The current log length is taken first, so only text written during this push is
            // searched for the patient's name.
            int logged = Log().Length;

            string reply = Push("PA1", ClaimServer.Example("telegrams/payment.json"));

            Assert.Equal("000|K1|{\n  \"status\": \"200\",\n  \"data\": \"3000,5700\",\n  \"pname\": \"홍길동\"\n}", reply);
            // PA1 only answers with charges; it stores no claim.
            Assert.Equal("", server.Data("claims.txt"));
            Assert.DoesNotContain("홍길동", Log().Substring(logged));
        }

        [Fact]
        public void HP1_hands_the_claim_bundle_to_the_pharmacy_program()
        {
            string reply = Push("HP1", ClaimServer.Example("data/claim2.json"));

            Assert.StartsWith("000|K1|{\n  \"status\": \"200\"", reply);
            Assert.StartsWith("74:3000:{", messages[0]);
            Assert.Contains("\"청구키\": \"E-0001\"", messages[0]);
        }

        [Fact]
        public void AA1_replies_the_pharmacy_programs_dispensing_info()
        {
            answer = dwData => dwData == 5000 ? "{\"pharmacist\":\"김약사\"}" : null;

            string reply = Push("AA1", "-");

            Assert.Equal("74:5000:", messages[0]);
            // The window's JSON reply is embedded as an escaped string in data, and pname stays
            // null for AA1.
            Assert.Equal("000|K1|{\n  \"status\": \"200\",\n  \"data\": \"{\\\"pharmacist\\\":\\\"김약사\\\"}\",\n  \"pname\": null\n}", reply);
        }

        [Fact]
        public void A_reply_the_pharmacy_program_sends_while_the_client_waits_is_used()
        {
            // The window returns nothing at once, but a thread sends the result one second later,
            // which shows that the client keeps waiting for a late SendResult.
            answer = dwData => { new Thread(() => { Thread.Sleep(1000); csm.SendResult("{}"); }).Start(); return null; };

            Assert.StartsWith("000|K1|{\n  \"status\": \"200\",\n  \"data\": \"{}\"", Push("AA1", "-"));
        }

        [Fact]
        public void A_telegram_split_over_two_reads_or_sharing_one_read_with_another_is_answered()
        {
            // "K8|PA2|" is 7 bytes, so with 4088 x's the 3-byte UTF-8 marker starts at byte 4095
            // and ends in the next read.
            Assert.StartsWith("000|K8|", Push("RAW", "K8|PA2|" + new string('x', 4088)));   // its end marker straddles the 4096-byte read

            // Two telegrams arrive in one write: ISALIVE, which gets no reply, and then K9, which
            // must still be answered.
            Assert.StartsWith("000|K9|", Push("RAW", "ISALIVE껶K9|PA2|x"));
        }

        [Fact]
        public void Keep_alive_gets_no_reply_and_an_unknown_type_a_bare_000()
        {
            Assert.Equal("", Push("ISALIVE"));

            Assert.Equal("000|K2|{\n  \"status\": \"200\",\n  \"data\": null,\n  \"pname\": null\n}", Push("PA2", "x"));
        }

        [Fact]
        public void A_malformed_telegram_gets_400()
        {
            // A malformed telegram gets 400 with an empty key on the outer line, while its JSON
            // body carries status 500 and the separator-count message.
            Assert.StartsWith("400||{\n  \"status\": \"500\",\n  \"data\": \"구분자의 갯수가 올바르지 않습니다. [K|PA1]", Push("RAW", "K|PA1"));
        }

        [Fact]
        public void Not_found_from_the_pharmacy_program_gives_500_with_its_message()
        {
            answer = dwData => "not-found";

            // A not-found answer from the window keeps the outer 200 but sets the inner status to
            // 500 with the not-found message.
            Assert.StartsWith("200|K1|{\n  \"status\": \"500\",\n  \"data\": \"해당 환자 정보로 조회되는 조제 정보가 없습니다.", Push("PA1", ClaimServer.Example("telegrams/payment.json")));
        }

        [Fact]
        public void No_answer_within_the_wait_gives_500()
        {
            Assert.StartsWith("200|K1|{\n  \"status\": \"500\",\n  \"data\": \"No result received from the Evnotec.", Push("AA1", "-"));
        }
    }
}
