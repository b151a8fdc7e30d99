// Stand-in for the gateway's cloud service that 001_TorneNix's clsCloud sends to: HTTP on 127.0.0.1 (--port N).
// POST /item and POST /approval take a JSON object and answer "OK", or 400 with the reason when bizno (and the
// item's barcode / the approval's apprno) is missing. Items are kept per business number by barcode, approvals in
// arrival order; GET /items?bizno=X and GET /approvals?bizno=X give them back as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

/// <summary>
/// Serves one request at a time on a single loop: any exception from reading or parsing a request,
/// or from a missing field, becomes a 400 answer carrying the exception message, any other method
/// or path gives 404, and a later item with the same business number and barcode replaces the
/// earlier one, all held in memory only.
/// </summary>
static class Program
{
    static readonly Dictionary<string, Dictionary<string, object>> items = new Dictionary<string, Dictionary<string, object>>();
    static readonly Dictionary<string, List<object>> approvals = new Dictionary<string, List<object>>();
    static readonly JavaScriptSerializer json = new JavaScriptSerializer();

    static void Main(string[] args)
    {
        int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("cloud stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status = 200;
            string answer;
            try
            {
                answer = Handle(context.Request, ref status);
            }
            catch (Exception ex)
            {
                status = 400;
                answer = ex.Message;
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status + (status == 200 ? "" : " " + answer));
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    static string Handle(HttpListenerRequest request, ref int status)
    {
        string path = request.Url.AbsolutePath.TrimEnd('/');
        if (request.HttpMethod == "GET")
        {
            string bizno = request.QueryString["bizno"] ?? "";
            if (path == "/items")
                return json.Serialize(items.TryGetValue(bizno, out var kept) ? new List<object>(kept.Values) : new List<object>());
            if (path == "/approvals")
                return json.Serialize(approvals.TryGetValue(bizno, out var list) ? list : new List<object>());
        }
        else if (request.HttpMethod == "POST" && (path == "/item" || path == "/approval"))
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            var data = json.Deserialize<Dictionary<string, object>>(text);
            string bizno = Field(data, "bizno");
            if (path == "/item")
            {
                string barcode = Field(data, "barcode");
                if (!items.ContainsKey(bizno))
                    items[bizno] = new Dictionary<string, object>();
                items[bizno][barcode] = data;
            }
            else
            {
                Field(data, "apprno");
                if (!approvals.ContainsKey(bizno))
                    approvals[bizno] = new List<object>();
                approvals[bizno].Add(data);
            }
            return "OK";
        }
        status = 404;
        return "not found";
    }

    static string Field(Dictionary<string, object> data, string name)
    {
        if (data == null || !data.TryGetValue(name, out object value) || value == null || value.ToString().Trim().Length == 0)
            throw new ArgumentException(name + " is missing");
        return value.ToString();
    }
}
