/*
 * Runs a background loop that keeps one TCP connection open to the CSM server and reads telegrams
 * that end with an end marker. It answers claim and inquiry requests by exchanging WM_COPYDATA
 * messages with the pharmacy program's window. Start looks up the pharmacy code and queues Service
 * on the thread pool. Service reconnects after failures until Stop sets the stop flag and closes
 * the current socket through a callback. Requests that need data from the window send a message,
 * then block in GetEvnotecResult until SendResult stores the reply in a shared, lock-guarded
 * field. Apart from keepalives and dropped connections, each received telegram is answered with
 * the request key and a 200 or 500 status.
 */
using Solvinex.Insurance.Pharmacy.Models.Zendazo;
using Solvinex.Insurance.Pharmacy.Models.Marshal;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Settings;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Action = Solvinex.Insurance.Pharmacy.Models.Delegates.Action;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    [Guid("09CC326E-78B0-4587-9FFC-7BBA7F10444D")]
    public class CsmClient : ICsmClient, IDisposable
    {
        /// <summary>
        /// Marks the end of every telegram in both directions; SendString appends it and
        /// ReceiveString splits incoming text on it.
        /// </summary>
        private const char Etx = Constants.END_CHAR;

        private string _pharmacyCode;

        /// <summary>
        /// Service replaces this for each new connection so that it closes that connection's
        /// client; Stop invokes it to break a blocking read.
        /// </summary>
        private Action _stopServiceCallBack;

        private readonly object _needsStopLock = new object();

        /// <summary>
        /// Service checks this before each reconnect; Stop sets it, and Service clears it again on
        /// exit so Start can run another loop.
        /// </summary>
        private bool _needsStop;

        private bool _isDisposed;

        private readonly PharmacyClient _pharmacyClient = new PharmacyClient();

        private readonly PharmacyCodeManager _pharmacyCodeManager = new PharmacyCodeManager();
        /// <summary>
        /// The sentinel "empty-value" means no reply has arrived yet. SendResult replaces it and
        /// GetEvnotecResult resets it after each read.
        /// </summary>
        private string _evnotecResult = Constants.EVNOTEC_RESULT_DEFAULT_VALUE;
        private readonly object _evnotecResultLock = new object();

        /// <summary>
        /// Text read past a telegram's end marker, and the bytes of a character split across reads;
        /// they belong to the next telegram of the same connection.
        /// </summary>
        private readonly StringBuilder _received = new StringBuilder();
        /// <summary>
        /// Reset together with _received on every new connection, so partial data from a dropped
        /// connection is not carried over.
        /// </summary>
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// Window handle of the pharmacy program; SendMessage targets it, so it must be set before
        /// any request that talks to the window.
        /// </summary>
        public int EvnotecHandle { get; set; }

        /// <summary>
        /// Start sets this after queuing Service, and only Service clears it when it leaves its
        /// loop, so it stays true while Service waits to reconnect.
        /// </summary>
        public bool IsRunning { get; private set; }

        public CsmClient()
        {
            
        }

        public CsmClient(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress)
            : this()
        {
            SetFields(pharmacyName, pharmacyBusinessNumber, pharmacyAddress);
        }

        public CsmClient(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress, int handle)
        {
            SetFields(pharmacyName, pharmacyBusinessNumber, pharmacyAddress, handle);
        }

        public void SetFields(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress)
        {
            _pharmacyCodeManager.SetFields(pharmacyName, pharmacyBusinessNumber, pharmacyAddress);
        }

        public void SetFields(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress, int handle)
        {
            SetFields(pharmacyName, pharmacyBusinessNumber, pharmacyAddress);
            EvnotecHandle = handle;
            Log.Write($"약국 프로그램 핸들값: {handle}", nameof(CsmClient), nameof(SetFields));
        }

        public void SendResult(string json)
        {
            ThrowExceptionIfDisposed();
            // GetEvnotecResult releases the lock while it waits between polls, so a reply that
            // arrives during polling is taken by that poll.
            lock (_evnotecResultLock)
            {
                // Nothing pulses the lock, so the polling loop sees this value when its current
                // 500 ms wait ends.
                _evnotecResult = json;
            }
        }

        /// <summary>
        /// Sends a WM_COPYDATA message synchronously to the pharmacy window; dwData selects the
        /// request kind and is passed both in the struct and as wParam.
        /// </summary>
        private IntPtr SendMessage(int dwData, string message)
        {
            byte[] byteMessage = Encoding.Default.GetBytes(message ?? string.Empty);

            CopyDataStruct cds = new CopyDataStruct();
            cds.dwData = new IntPtr(dwData);
            // cbData counts the message bytes in the system default code page plus one for a
            // terminating null: a 10-byte message gives 11, and a null message gives empty bytes
            // and 1.
            cds.cbData = (uint)(byteMessage.Length + 1);
            cds.lpData = message;

            // Win32 SendMessage returns only after the target window has handled the message;
            // every caller in this class ignores the return value.
            return User32.SendMessage(new IntPtr(EvnotecHandle), WindowMessage.COPYDATA, new IntPtr(dwData), ref cds);
        }

        /// <summary>
        /// 크레소티의 결과를 받을 때까지 대기, 받으면 결과 가져옴.
        /// </summary>
        /// <returns></returns>
        private string GetEvnotecResult()
        {
            lock (_evnotecResultLock)
            {
                try
                {
                    int timeoutSecond = 20;
                    int count = 0;

                    Log.Write("크레소티 결과 폴링 시작", nameof(CsmClient), nameof(GetEvnotecResult));
                    // Polls at most 21 times, because count runs from 0 through 20 before the
                    // post-increment test fails. Each Monitor.Wait lasts up to 500 ms, so the
                    // total is roughly 10.5 seconds.
                    while (count++ <= timeoutSecond)
                    {
                        // Monitor.Wait releases the lock during the wait so SendResult can store
                        // the reply, then reacquires it before the check.
                        Monitor.Wait(_evnotecResultLock, 500);
                        if (_evnotecResult != Constants.EVNOTEC_RESULT_DEFAULT_VALUE) break;
                    }
                    Log.Write("크레소티 결과 폴링 끝", nameof(CsmClient), nameof(GetEvnotecResult));
                    Log.Write($"크레소티 결과 문자열(encrypted): {_evnotecResult.ToEncryptedBase64Url()}", nameof(CsmClient), nameof(GetEvnotecResult));

                    // These three checks separate an empty reply, no reply within the polling
                    // window, and the not-found marker; each throws, and Service turns that into a
                    // 500 response.
                    if (_evnotecResult.IsNullOrWhitespace())
                        throw new Exception("Evnotec result is null or empty string.");
                    if (_evnotecResult == Constants.EVNOTEC_RESULT_DEFAULT_VALUE)
                        throw new Exception("No result received from the Evnotec.");
                    if (_evnotecResult == Constants.EVNOTEC_NOT_FOUND_VALUE)
                        throw new Exception("해당 환자 정보로 조회되는 조제 정보가 없습니다.");

                    return _evnotecResult;
                }
                finally
                {
                    // Resetting in finally, also when one of the checks throws, keeps a reply from
                    // being handed to the next request.
                    _evnotecResult = Constants.EVNOTEC_RESULT_DEFAULT_VALUE; // 무조건 초기화.
                }
            }
        }

        /// <summary>
        /// Asks the window for dispensing data for one patient and date, then maps the JSON array
        /// reply into a ClaimInfo.
        /// </summary>
        private ClaimInfo GetEvnotecClaimInfo(Rrn rrn, DateTime date)
        {
            // The request carries the date as yyyyMMdd and the full Rrn text, separated by '|',
            // while the log below records only the front number.
            SendMessage(Constants.DWDATA_AUTO_CLAIM_REQUEST, $"{date:yyyyMMdd}|{rrn}");
            Log.Write($@"SendMessage({Constants.DWDATA_AUTO_CLAIM_REQUEST}, ""{date:yyyyMMdd}|{rrn?.FrontNumber}"")",
                nameof(CsmClient), nameof(GetEvnotecClaimInfo));

            ZendazoPrescriptionInfo[] zendazoPrescriptions = CommonUtility.DeserializeJson<ZendazoPrescriptionInfo[]>(GetEvnotecResult());

            ClaimInfo claimInfo = new ClaimInfo();
            // Patient details come from the first element only; an empty array throws here, which
            // Service answers with a 500 response.
            claimInfo.Patient.Name = zendazoPrescriptions[0].PatientName;
            claimInfo.Patient.Sex = zendazoPrescriptions[0].Sex;
            claimInfo.Patient.Age = zendazoPrescriptions[0].Age;
            claimInfo.Patient.Birth = zendazoPrescriptions[0].Birthdate;
            foreach (var zendazoPrescription in zendazoPrescriptions)
            {
                // Every element, including the first, becomes one normalized prescription, kept in
                // reply order.
                claimInfo.Prescriptions.Add(zendazoPrescription.Normalize());
            }
            return claimInfo;
        }

        public void Start()
        {
            ThrowExceptionIfDisposed();
            if (IsRunning)
                throw new Exception("CSM 서비스가 이미 실행중입니다.");

            // The pharmacy code is resolved before Service is queued, because Service sends it as
            // the first message on each connection.
            InitPharmacyCode();
            ThreadPool.QueueUserWorkItem((state) => Service());
            IsRunning = true;
        }

        private void InitPharmacyCode()
        {
            _pharmacyCode = _pharmacyCodeManager.InquiryPharmacyCode();
        }

        /// <summary>
        /// Runs on a thread-pool thread until the stop flag is set. The outer loop creates a fresh
        /// connection each pass, and the inner loop handles telegrams on it until a connection
        /// error.
        /// </summary>
        private void Service()
        {
            Log.Write("CSM 서비스가 시작되었습니다.", nameof(CsmClient));
            while (!NeedsStop())
            {
                try
                {
                    // A receive timeout of 30 minutes (1,800,000 ms) makes an idle read fail with
                    // a socket timeout, which the inner loop treats as a quiet reconnect.
                    using (TcpClientx client = new TcpClientx() { ReceiveTimeout = (int)TimeSpan.FromMinutes(30.0).TotalMilliseconds })
                    {
                        client.SetKeepAlive();
                        // Replaced on every connection so that Stop closes the client currently in
                        // use; closing it makes the blocked read fail, and control returns to the
                        // stop-flag check.
                        _stopServiceCallBack = () =>
                        {
                            Log.Write("사용자의 요청으로 CSM 서비스를 종료합니다.", nameof(CsmClient));
                            client.Close();
                        };

                        client.Connect(IPAddress.Parse(Constants.CSM_SERVER_ADDRESS), Constants.CSM_AUTO_PORT);
                        Log.Write("CSM 서버와 연결됨", nameof(CsmClient));
                        // Leftover text and partial character bytes from a previous connection are
                        // dropped before the first read.
                        _received.Clear();
                        _decoder.Reset();

                        using (NetworkStream stream = client.GetStream())
                        {
                            // 최초에는 기관코드-요청.
                            string content = _pharmacyCode + "-" + GetMacAddress() + "-cre";
                            // The first message identifies this pharmacy as the code, the MAC
                            // address and "cre" joined by '-'; for example, code 123 and MAC AABB
                            // give "123-AABB-cre".
                            SendString(content, stream);
                            Log.Write("기관 코드 전송 성공: " + content, nameof(CsmClient));

                            while (true)
                            {
                                // Created before receiving so the error paths below can still send
                                // a response; its Key is filled in as soon as the request parses.
                                var responseTelegram = new ResponseTelegram();
                                try
                                {
                                    if (!client.Connected)
                                    {
                                        Log.Write("client.Connected value is false. while break.", nameof(CsmClient));
                                        break;
                                    }

                                    PaymentTelegram requestTelegram = ReceiveTelegram(stream);
                                    responseTelegram.Key = requestTelegram.Key;

                                    // Keepalive telegrams get no response, and the loop goes
                                    // straight back to reading.
                                    if (requestTelegram.IsAlive)
                                    {
                                        Log.Write("requestTelegram.IsAlive value is true. while continue.", nameof(CsmClient));
                                        continue;
                                    }

                                    try // telegram에 대한 처리.
                                    {
                                        // A telegram type that matches no case skips all handling
                                        // and gets the 200 response, with no content set here.
                                        switch (requestTelegram.Type)
                                        {
                                            case Constants.AUTO_CLAIM_ID:
                                            case Constants.WEB_CLAIM_ID:
                                                    // Both claim types first fetch the claim data from
                                                    // the window; the inner switch then decides what is
                                                    // done with it.
                                                    Rrn rrn = requestTelegram.PaymentInfo.PatientRrn;
                                                    DateTime date = requestTelegram.PaymentInfo.Date;
                                                    Log.Write(string.Format(@"{0}: '{1}', {2}: '{3:yyyyMMdd}'",
                                            "patientRrn", rrn?.FrontNumber,
                                            "paymentDate", date), nameof(CsmClient));

                                                ClaimInfo claimInfo = GetEvnotecClaimInfo(rrn, date);
                                                Log.Write("claimInfo(encrypted): " + claimInfo?.ToEncryptedString(), nameof(CsmClient));

                                                string patientName = claimInfo.Patient.Name;

                                                switch (requestTelegram.Type)
                                                {
                                                    case Constants.AUTO_CLAIM_ID: // 결제 완료.
                                                        Log.Write($@"requestTelegram.DecryptedContent(encrypted): '{(requestTelegram.DecryptedContent?.ToString()).ToEncryptedBase64Url()}'", nameof(CsmClient));
                                                        string messageId = requestTelegram.DecryptedContent.MessageId;

                                                        claimInfo.Patient.Phone = requestTelegram.PaymentInfo.PatientContact?.GetOrigin();
                                                        claimInfo.Patient.Bank = requestTelegram.PaymentInfo.BankName;
                                                        claimInfo.Patient.Account = requestTelegram.PaymentInfo.BankAccountNumber;
                                                        claimInfo.Patient.Insurer = requestTelegram.PaymentInfo.Insurer;
                                                        claimInfo.Patient.DiagnosisName = requestTelegram.PaymentInfo.DiagnosisName;
                                                        claimInfo.Patient.BeneficiaryName = requestTelegram.PaymentInfo.BeneficiaryName;

                                                        // Sender is lowercased before the test, so "DR_" or
                                                        // "Dr_" anywhere in it also selects "dr"; any other
                                                        // sender uses AUTO_COMP.
                                                        string comp = requestTelegram.DecryptedContent.Sender.ToLower().Contains("dr_") ? "dr" : Constants.AUTO_COMP;
                                                        Log.Write($"comp: '{comp}'", nameof(CsmClient));

                                                        string key = _pharmacyClient.ClaimAuto(rrn, claimInfo, _pharmacyCode, comp, messageId);

                                                        // Only the first prescription's number is reported
                                                        // to the window.
                                                        string prescriptionNumber = claimInfo.Prescriptions[0].PrescriptionNumber;

                                                        // The window receives date|patient
                                                        // name|rrn|prescription number|key; for this type,
                                                        // no response content is set for the server.
                                                        SendMessage(Constants.DWDATA_AUTO_CLAIM_RESPONSE, $"{date:yyyyMMdd}|{patientName}|{rrn}|{prescriptionNumber}|{key}");
                                                        Log.Write("auto claim completed successfully", nameof(CsmClient));
                                                        break;

                                                    case Constants.WEB_CLAIM_ID: // 실손청구-토탈.
                                                        List<string> prices = new List<string>();
                                                        foreach (var prescription in claimInfo.Prescriptions)
                                                        {
                                                            prices.Add(prescription.PaidCharge.ToString());
                                                        }
                                                        // Charges are joined in prescription order; for
                                                        // example, paid charges 1500 and 3000 give
                                                        // "1500,3000" as the response content.
                                                        string price = string.Join(",", prices.ToArray());
                                                        Log.Write("price: " + price);

                                                        responseTelegram.Content = price;
                                                        responseTelegram.PatientName = patientName;
                                                        Log.Write("web claim completed successfully", nameof(CsmClient));
                                                        break;

                                                }
                                                break;

                                            case Constants.KIOSK_CLAIM_ID: // 키오스크 총액(실손).
                                                // The kiosk bundle is forwarded to the window
                                                // without waiting for a reply, so the server gets
                                                // 200 once SendMessage returns.
                                                SendMessage(Constants.DWDATA_KIOSK_CLAIM, requestTelegram.ClaimBundle.ToString());
                                                Log.Write($"SendMessage({Constants.DWDATA_KIOSK_CLAIM})", nameof(CsmClient));
                                                Log.Write("ClaimBundle(encrypted): '" + requestTelegram.ClaimBundle.ToString().ToEncryptedBase64Url() + "'", nameof(CsmClient));

                                                Log.Write("kiosk claim completed successfully.");
                                                break;

                                            case Constants.INQUIRY_PHARMACY_EMR_ID: // EMR 약사 조제 정보 조회.
                                                // A null message is sent as empty data; the result
                                                // arrives later through SendResult and is returned
                                                // unchanged as the response content.
                                                SendMessage(Constants.DWDATA_INQUIRY_PHARMACY_EMR_ID, null);
                                                Log.Write($"SendMessage({Constants.DWDATA_INQUIRY_PHARMACY_EMR_ID})", nameof(CsmClient));
                                                string emrPharmacyInfo = GetEvnotecResult();
                                                responseTelegram.Content = emrPharmacyInfo;

                                                Log.Write("inquiry pharmacy emr completed successfully.");
                                                break;

                                        }
                                    }
                                    catch (Exception taskEx)
                                    {
                                        Log.Write(taskEx, nameof(CsmClient));
                                        // Failures while handling a parsed telegram are answered
                                        // with CatchedException and the exception details, and the
                                        // loop keeps reading on the same connection.
                                        responseTelegram.ResultCode = ProtocolResultCode.CatchedException;
                                        responseTelegram.Status = "500";
                                        responseTelegram.Content = taskEx.ToDetailString();
                                        SendTelegram(responseTelegram, stream);
                                        continue;
                                    }


                                    // 성공 시 evnotec 에다 200.
                                    responseTelegram.ResultCode = ProtocolResultCode.Success;
                                    responseTelegram.Status = "200";
                                    SendTelegram(responseTelegram, stream);
                                }
                                catch (IOException ioEx)
                                {
                                    // 연결이 끊어지면 송수신 시 IOException 예외가 발생하므로. (서버단에서의 telegram json object 예외처리로 인한 Disconnect 등)
                                    // 또한, ProtocolResultCode에 200 등 예외코드를 담았을 때 약국 프로그램 상에서 처리되지 않아 CSM ERROR 발생.
                                    // 그러니 연결이 떨어지는 건 exception을 Send하지 않고 log만 남기고 while 탈출.
                                    if (ioEx.InnerException is SocketException socketException)
                                    {
                                        // A socket timeout, such as the 30-minute idle receive
                                        // timeout, is not logged; other socket errors are logged.
                                        // Both reconnect at once, without the retry delay.
                                        if (socketException.SocketErrorCode != SocketError.TimedOut)
                                        {
                                            Log.Write(ioEx, nameof(CsmClient));
                                        }
                                    }
                                    else
                                    {
                                        // This path includes the end-of-stream IOException thrown
                                        // by ReceiveString, so a connection closed by the server
                                        // is retried after RECONNECTION_INTERVAL.
                                        Log.Write(ioEx, nameof(CsmClient));
                                        DelayForRetry();
                                    }
                                    // Leaving the inner loop disposes the stream and client and
                                    // returns to the stop-flag check.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(ex, nameof(CsmClient));
                                    // Other errors raised while reading, parsing or answering a
                                    // telegram are answered with MalformedTelegramError; if that
                                    // send fails too, the exception reaches the outer catch.
                                    responseTelegram.ResultCode = ProtocolResultCode.MalformedTelegramError;
                                    responseTelegram.Status = "500";
                                    responseTelegram.Content = ex.ToDetailString();
                                    SendTelegram(responseTelegram, stream);
                                    continue;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Connection failures and errors that escape the inner loop land here; after
                    // the delay, the loop reconnects unless a stop was requested.
                    Log.Write(ex, nameof(CsmClient));
                    DelayForRetry();
                    continue;
                }
            }

            // Clears the flag so that a later Start runs a fresh loop instead of exiting at once.
            SetNeedsStop(false);
            IsRunning = false;
            Log.Write("사용자의 요청으로 CSM 서비스가 종료되었습니다.", nameof(CsmClient));
        }

        private void DelayForRetry()
        {
            Log.Write($"await Task.Delay({Constants.RECONNECTION_INTERVAL})", nameof(CsmClient));
            // Blocks the service thread, and Stop does not interrupt this sleep, so stopping can
            // take up to RECONNECTION_INTERVAL.
            Thread.Sleep(Constants.RECONNECTION_INTERVAL);
        }

        private string GetMacAddress()
        {
            string macAddress = "MacAddressNotFound";
            // Interface order comes from the operating system, and the loop uses the first
            // non-loopback adapter without any further filtering.
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    macAddress = nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            // The result has no '-' or ':' separators, so the address adds no extra '-' to the
            // first message.
            return macAddress.Replace("-", "").Replace(":", "");
        }

        private bool NeedsStop()
        {
            lock (_needsStopLock)
            {
                return _needsStop;
            }
        }

        private void SetNeedsStop(bool needsStop)
        {
            lock (_needsStopLock)
            {
                _needsStop = needsStop;
            }
        }

        private void SendString(string content, NetworkStream stream)
        {
            // Frames one message by appending Etx, then writes and flushes it; every outgoing
            // telegram passes through here.
            string telegram = content + Etx;
            Log.Write("telegram(encrypted): " + telegram.ToEncryptedBase64Url(), nameof(CsmClient), nameof(SendString));
            using (var memoryStream = new System.IO.MemoryStream(telegram.GetBytes()))
            {
                memoryStream.CopyStream(stream);
            }
            stream.Flush();
        }

        private void SendTelegram(ProtocolResultCode resultCode, string key, string content, NetworkStream stream)
        {
            // Builds resultCode|key|content; only SendError uses this overload.
            SendString($"{resultCode.GetValue()}|{key}|{content}", stream);
        }

        private void SendTelegram(ResponseTelegram telegram, NetworkStream stream)
        {
            SendString(telegram.ToString(), stream);
        }

        private void SendError(ProtocolResultCode resultCode, string key, Exception exception, NetworkStream stream)
        {
            // Send failures are logged and swallowed here, so reporting an error cannot itself
            // throw.
            try
            {
                SendTelegram(resultCode, key, exception.ToDetailString(), stream);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Returns exactly one telegram, ending in Etx, and reads from the socket only while the
        /// buffered text holds no Etx yet.
        /// </summary>
        private string ReceiveString(NetworkStream stream)
        {
            var builder = _received;

            // Text left in _received by the previous call is checked first, so two telegrams that
            // arrived in one read need only one Read.
            while (builder.ToString().IndexOf(Etx) < 0)
            {
                byte[] buffer = new byte[Constants.BUFFER_SIZE];
                int readSize = stream.Read(buffer, 0, Constants.BUFFER_SIZE);
                if (readSize <= 0)
                    throw new IOException("스트림의 끝에 도달했습니다. 서버와 연결이 끊긴것같습니다.");

                // The decoder keeps the trailing bytes of an incomplete UTF-8 sequence and emits
                // that character once the rest arrives in a later read.
                char[] chunk = new char[_decoder.GetCharCount(buffer, 0, readSize)];
                builder.Append(chunk, 0, _decoder.GetChars(buffer, 0, readSize, chunk, 0));
            }

            // One telegram up to and including its end marker; the rest waits for the next call.
            int length = builder.ToString().IndexOf(Etx) + 1;
            // With "A|1" followed by Etx and then "B" buffered, length is 4: "A|1" plus Etx is
            // returned, and "B" stays buffered.
            string telegram = builder.ToString(0, length);
            builder.Remove(0, length);
            return telegram;
        }

        private PaymentTelegram ReceiveTelegram(NetworkStream stream)
        {
            string content = ReceiveString(stream);

            // The raw content is logged before parsing, so a telegram that fails to parse still
            // appears in the log.
            Log.Write("content: " + content, nameof(CsmClient), nameof(ReceiveTelegram));

            return new PaymentTelegram(content);
        }

        /// <summary>
        /// Acts only while running: it raises the stop flag first, then closes the current
        /// connection so that a blocked read returns.
        /// </summary>
        public void Stop()
        {
            ThrowExceptionIfDisposed();
            try
            {
                if (IsRunning)
                {
                    SetNeedsStop(true);
                    _stopServiceCallBack?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex, nameof(CsmClient), nameof(Stop));
            }
        }

        private void ThrowExceptionIfDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(CsmClient));
        }

        public void Dispose()
        {
            if (_isDisposed) return;

            // Stop runs before _isDisposed is set, because Stop throws ObjectDisposedException
            // once the flag is true.
            Stop();
            _pharmacyClient.Dispose();
            _isDisposed = true;
        }
    }
}
