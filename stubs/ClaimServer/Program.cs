// Stand-in for the CSM claim server that 002_Solvinex (CsmWebClient, CsmClient) talks to, on 127.0.0.1.
// Web port: one request and one reply per connection, items joined with '|', each message ended with '껶'.
// Push port: CsmClient connects and says "{code}-{MAC}-cre"; telegrams "Key|Type|Content" (or ISALIVE) go to it
// when asked with "PUSH|{code or *}|{type}|{body}" on the web port, and its replies are recorded and answered back;
// "DROP|{code}" closes that pharmacy's push connection.
// Plain data files in DATAFOLDER (default: the working folder): insurers.txt (code|name|vfax|datayn),
// members.txt (rrn|insurerCode), customers.txt (rrn|name|phone|bank|account) are read; pharmacies.txt
// (bizno|code|name|address) is read and added to; claims.txt, notifications.txt, connections.txt, replies.txt are written.
// Usage: mono ClaimServer.exe WEBPORT PUSHPORT [DATAFOLDER]
//        mono ClaimServer.exe push WEBPORT CODE TYPE [BODYFILE]   (asks a running stand-in to send a telegram; prints the reply)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Program
{
    const char Etx = '껶';
    static readonly byte[] Key = Encoding.UTF8.GetBytes("YOUR_AES_128_KEY").Take(16).ToArray();
    static readonly object FileLock = new object();
    static readonly ConcurrentDictionary<string, PushConnection> Connections = new ConcurrentDictionary<string, PushConnection>();
    static PushConnection lastConnection;
    static int telegramCount;

    class PushConnection
    {
        public TcpClient Client;
        public NetworkStream Stream;
        public BlockingCollection<string> Replies = new BlockingCollection<string>();
    }

    static int Main(string[] args)
    {
        if (args.Length >= 4 && args[0] == "push")
        {
            string body = args.Length > 4 ? File.ReadAllText(args[4]) : "";
            using (var client = new TcpClient("127.0.0.1", int.Parse(args[1])))
            {
                Write(client.GetStream(), string.Join("|", "PUSH", args[2], args[3], body));
                Console.WriteLine(Read(client.GetStream()));
            }
            return 0;
        }

        if (args.Length > 2)
            Environment.CurrentDirectory = args[2];
        var web = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        var push = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
        web.Start();
        push.Start();
        Console.WriteLine($"claim server stand-in: web port {args[0]}, push port {args[1]}, data in {Environment.CurrentDirectory}");
        new Thread(() => Accept(push, ServePush)) { IsBackground = true }.Start();
        Accept(web, ServeWeb);
        return 0;
    }

    static void Accept(TcpListener listener, Action<TcpClient> serve)
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => serve(client)) { IsBackground = true }.Start();
        }
    }

    // ---- messages -------------------------------------------------------------------------------

    /// <summary>Reads one message (without its end character); null when the peer closed first.</summary>
    static string Read(NetworkStream stream)
    {
        var bytes = new MemoryStream();
        var buffer = new byte[4096];
        while (true)
        {
            int n = stream.Read(buffer, 0, buffer.Length);
            if (n <= 0)
                return null;
            bytes.Write(buffer, 0, n);
            string text = Encoding.UTF8.GetString(bytes.ToArray());
            if (text.EndsWith(Etx.ToString()))
                return text.Substring(0, text.Length - 1);
        }
    }

    static void Write(NetworkStream stream, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text + Etx);
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }

    // ---- AES128 (CBC, PKCS7, IV = key) as the client encrypts ------------------------------------

    static byte[] Aes(byte[] data, bool encrypt)
    {
        using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, KeySize = 128, BlockSize = 128, Key = Key, IV = Key })
        using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
            return transform.TransformFinalBlock(data, 0, data.Length);
    }

    static string Encrypt64(string text) => Convert.ToBase64String(Aes(Encoding.UTF8.GetBytes(text), true));

    static string EncryptUrl(string text) => Encrypt64(text).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    static string Decrypt(string base64OrUrl)
    {
        string base64 = base64OrUrl.Replace('-', '+').Replace('_', '/');
        base64 += new string('=', (4 - base64.Length % 4) % 4);
        return Encoding.UTF8.GetString(Aes(Convert.FromBase64String(base64), false));
    }

    // ---- data files ------------------------------------------------------------------------------

    static List<string[]> Rows(string file)
    {
        lock (FileLock)
            return File.Exists(file)
                ? File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('|')).ToList()
                : new List<string[]>();
    }

    static void Append(string file, params string[] items)
    {
        lock (FileLock)
            File.AppendAllText(file, string.Join("|", items) + "\n", new UTF8Encoding(false));
    }

    static string Digits(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());

    // ---- web port ------------------------------------------------------------------------------

    static void ServeWeb(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string request = Read(stream);
                if (request == null)
                    return;
                string[] items = request.Split('|');
                Console.WriteLine("web: " + items[0]);
                string reply;
                try
                {
                    reply = Handle(items);
                }
                catch (Exception ex)
                {
                    reply = Fail(ex.Message);
                }
                Write(stream, reply);
            }
            catch (Exception ex)
            {
                Console.WriteLine("web: " + ex.Message);
            }
        }
    }

    static string Fail(string message) => new JObject(new JProperty("status", "FAIL"), new JProperty("message", message)).ToString(Formatting.None);

    static string Handle(string[] items)
    {
        switch (items[0])
        {
            case "CRESOTI_CODE":
                return IssuePharmacyCode(JObject.Parse(items[1]));
            case "CRESOTI_INSU_LIST":
                if (!IsPharmacy(items[1]))
                    return "<error>unknown pharmacy code</error>";
                return new XElement("insurers", Rows("insurers.txt").Select(r => new XElement("insurer",
                    new XElement("code", r[0]), new XElement("name", r[1]), new XElement("vfax", r[2]), new XElement("datayn", r[3])))).ToString();
            case "CRESOTI_INSU_CHECK":
                string rrn = Decrypt(items[3]);
                int total = Rows("members.txt").Count(r => Digits(r[0]) == rrn && r[1] == items[2]);
                XNamespace fhir = "http://hl7.org/fhir";
                return new XElement(fhir + "Bundle", new XElement(fhir + "total", new XAttribute("value", total))).ToString();
            case "CRESOTI_CUSTOMER_INFO":
                string wanted = Digits((string)JObject.Parse(items[1])["rrn"]);
                string[] customer = Rows("customers.txt").FirstOrDefault(r => Digits(r[0]) == wanted);
                if (customer == null)
                    return Fail("customer not found");
                return new JObject(new JProperty("status", "OK"), new JProperty("name", customer[1]), new JProperty("phone", customer[2]),
                    new JProperty("bank", customer[3]), new JProperty("account", customer[4])).ToString(Formatting.None);
            case "SEND_PHARM_RECEIPT":
                return StoreClaim("MANUAL", items[1], JObject.Parse(items[2]), items[3], null);
            case "SEND_PHARM_RECEIPT_AUTO":
                return StoreClaim("AUTO", items[1], JObject.Parse(items[2]), items[3], items[4]);
            case "SEND_BIT_ALIM":
                string[] plain = items.Skip(1).Select(Decrypt).ToArray();
                if (plain.Length != 4 || plain.Any(p => p.Trim() == ""))
                    return Fail("notification needs name, contact, business number and pharmacy name");
                Append("notifications.txt", new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }.Concat(plain).ToArray());
                return new JObject(new JProperty("status", "OK")).ToString(Formatting.None);
            case "PUSH":
                return Push(items[1], items[2], string.Join("|", items.Skip(3)));
            case "DROP":
                if (Connections.TryGetValue(items[1], out PushConnection dropped))
                    dropped.Client.Close();
                return dropped == null ? "NO-CONNECTION" : "DROPPED";
            default:
                return Fail("unknown command " + items[0]);
        }
    }

    static bool IsPharmacy(string code) => Rows("pharmacies.txt").Any(r => r[1] == code);

    /// <summary>A pharmacy code per business number: the one issued before, or the next free one.</summary>
    static string IssuePharmacyCode(JObject pharmacy)
    {
        string bizno = (string)pharmacy["bizno"];
        if (string.IsNullOrWhiteSpace(bizno) || string.IsNullOrWhiteSpace((string)pharmacy["name"]))
            throw new Exception("pharmacy name and business number are required");
        lock (FileLock)
        {
            List<string[]> pharmacies = Rows("pharmacies.txt");
            string code = pharmacies.FirstOrDefault(r => r[0] == bizno)?[1];
            if (code == null)
            {
                code = (90000001 + pharmacies.Count).ToString();
                Append("pharmacies.txt", bizno, code, (string)pharmacy["name"], (string)pharmacy["address"]);
            }
            return new JObject(new JProperty("code", code)).ToString(Formatting.None);
        }
    }

    /// <summary>Checks a claim (parameters and the encrypted claim info), stores it and answers its key.</summary>
    static string StoreClaim(string kind, string code, JObject parameters, string encryptedClaim, string messageId)
    {
        JObject claim = JObject.Parse(Decrypt(encryptedClaim));
        string rrn = Digits(Decrypt((string)parameters["rrn"] ?? throw new Exception("rrn is missing")));
        string insurer = kind == "AUTO" ? (string)claim["patient"]?["insurer"] : (string)parameters["insurer"];
        JArray prescriptions = claim["prescriptions"] as JArray;

        if (!IsPharmacy(code) || (string)parameters["oid"] != code)
            return Fail("unknown pharmacy code " + code);
        if (rrn.Length != 13)
            return Fail("invalid rrn");
        if (!Rows("insurers.txt").Any(r => r[0] == insurer))
            return Fail("unknown insurer " + insurer);
        if (string.IsNullOrWhiteSpace((string)claim["patient"]?["name"]))
            return Fail("patient name is missing");
        if (prescriptions == null || prescriptions.Count == 0 || prescriptions.Any(p => string.IsNullOrWhiteSpace((string)p["prescriptionNumber"])))
            return Fail("prescriptions are missing");
        if (kind == "AUTO" && string.IsNullOrWhiteSpace(messageId))
            return Fail("message id is missing");

        lock (FileLock)
        {
            string key = "C" + (Rows("claims.txt").Count + 1).ToString("D6");
            string comp = (string)parameters["comp"];
            Append("claims.txt", key, comp == null ? kind : kind + ":" + comp, code, rrn, insurer, messageId ?? "", claim.ToString(Formatting.None));
            return new JObject(new JProperty("status", "OK"), new JProperty("key", key)).ToString(Formatting.None);
        }
    }

    // ---- push port -----------------------------------------------------------------------------

    static void ServePush(TcpClient client)
    {
        var connection = new PushConnection { Client = client, Stream = client.GetStream() };
        string code = "";
        try
        {
            string hello = Read(connection.Stream);
            if (hello == null)
                return;
            code = hello.Split('-')[0];
            Append("connections.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), hello);
            Console.WriteLine("push: connected " + hello);
            Connections[code] = connection;
            lastConnection = connection;
            string reply;
            while ((reply = Read(connection.Stream)) != null)
            {
                Append("replies.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), code, reply.Replace("\r", "").Replace("\n", " "));
                connection.Replies.Add(reply);
            }
        }
        catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
        {
        }
        finally
        {
            ((IDictionary<string, PushConnection>)Connections).Remove(new KeyValuePair<string, PushConnection>(code, connection));
            client.Close();
            Console.WriteLine("push: closed " + code);
        }
    }

    /// <summary>Sends one telegram to the pharmacy's connection and answers the reply (empty when none came).</summary>
    static string Push(string code, string type, string body)
    {
        PushConnection connection = null;
        for (int i = 0; i < 100 && connection == null; i++)
        {
            connection = code == "*" ? lastConnection : Connections.TryGetValue(code, out PushConnection c) ? c : null;
            if (connection == null || !connection.Client.Connected)
            {
                connection = null;
                Thread.Sleep(100);
            }
        }
        if (connection == null)
            return "NO-CONNECTION";

        string key = "K" + Interlocked.Increment(ref telegramCount);
        string telegram;
        switch (type)
        {
            case "ISALIVE":
                telegram = "ISALIVE";
                break;
            case "RAW":
                telegram = body;
                break;
            case "HA2": // the envelope is encrypted, its bodyData (the payment) once more
                JObject envelope = JObject.Parse(body);
                envelope["bodyData"] = EncryptUrl(envelope["bodyData"].ToString(Formatting.None));
                telegram = $"{key}|{type}|{Encrypt64(envelope.ToString(Formatting.None))}";
                break;
            case "PA1":
            case "HP1":
                telegram = $"{key}|{type}|{EncryptUrl(body)}";
                break;
            default:
                telegram = $"{key}|{type}|{body}";
                break;
        }

        while (connection.Replies.TryTake(out _)) { }
        lock (connection)
            Write(connection.Stream, telegram);
        Console.WriteLine("push: sent " + type + " " + key);
        return connection.Replies.TryTake(out string reply, type == "ISALIVE" ? 3000 : 30000) ? reply : "";
    }
}
