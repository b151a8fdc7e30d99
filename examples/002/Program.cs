// Host program for 002_Solvinex, doing the pharmacy program's part only: it creates the pharmacy client and CsmClient
// (with new, as there is no COM here), prints each IPharmacyClient answer, then plays the pharmacy program's window:
// its window procedure is registered with the user32 stand-in and answers CsmClient's WM_COPYDATA messages
// (1000: prescriptions of data/prescriptions/{rrn}.json for that date, 5000: data/emr.json; 2000 and 3000 are printed).
// Usage: mono PharmacyHost.exe [SECONDS]   (runs the CSM service until Enter, or for SECONDS)
// The claim server is set by the environment variables CSM_SERVER_ADDRESS, CSM_WEB_PORT and CSM_AUTO_PORT.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json.Linq;
using Solvinex.Insurance.Pharmacy.Models;
using Solvinex.Insurance.Pharmacy.Models.Csm;
using Solvinex.Insurance.Pharmacy.Models.Marshal;

static class Program
{
    const string PharmacyName = "행복약국";
    const string BusinessNumber = "1234567890";
    const string PharmacyAddress = "서울시 중구 세종대로 1";
    const string Rrn = "850101-1234567";
    const int WindowHandle = 0x1002A;

    delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32")]
    static extern int RegisterWindowProc(IntPtr hWnd, WndProc proc);

    static readonly WndProc windowProc = WindowProc;
    static readonly string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
    static CsmClient csmClient;

    static void Main(string[] args)
    {
        IPharmacyClient pharmacyClient = new PharmacyClient();
        pharmacyClient.SetFields(PharmacyName, BusinessNumber, PharmacyAddress);
        Console.WriteLine("GetInsurers: " + pharmacyClient.GetInsurers());
        Console.WriteLine("IsInsurerMember: " + pharmacyClient.IsInsurerMember(Rrn, "1.2.410.200071.1.1.1.1.2.1"));
        Console.WriteLine("Claim: " + pharmacyClient.Claim(File.ReadAllText(Path.Combine(dataFolder, "claim.json"))));
        Console.WriteLine("Claim2: " + pharmacyClient.Claim2(File.ReadAllText(Path.Combine(dataFolder, "claim2.json"))));
        Console.WriteLine("GetCustomerInfo: " + pharmacyClient.GetCustomerInfo(Rrn));
        Console.WriteLine("GetBanks: " + pharmacyClient.GetBanks());
        pharmacyClient.Dispose();

        RegisterWindowProc(new IntPtr(WindowHandle), windowProc);
        csmClient = new CsmClient();
        csmClient.SetFields(PharmacyName, BusinessNumber, PharmacyAddress, WindowHandle);
        csmClient.Start();
        Console.WriteLine("CSM service started, waiting for telegrams" + (args.Length > 0 ? " for " + args[0] + " s" : " (Enter ends)"));
        if (args.Length > 0)
            Thread.Sleep(int.Parse(args[0]) * 1000);
        else
            Console.ReadLine();
        csmClient.Dispose();
    }

    static IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
    {
        if (msg != WindowMessage.COPYDATA)
            return IntPtr.Zero;
        CopyDataStruct data = Marshal.PtrToStructure<CopyDataStruct>(lParam);
        Console.WriteLine($"WM_COPYDATA {data.dwData}: {data.lpData}");
        switch ((int)data.dwData)
        {
            case 1000: // yyyyMMdd|rrn: that day's prescriptions of the patient
                string[] query = data.lpData.Split('|');
                string file = Path.Combine(dataFolder, "prescriptions", query[1].Replace("-", "") + ".json");
                JArray prescriptions = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
                JToken[] found = prescriptions.Where(p => (string)p["조제일"] == query[0]).ToArray();
                csmClient.SendResult(found.Length == 0 ? "not-found" : new JArray(found).ToString());
                break;
            case 5000: // the pharmacist's dispensing info
                csmClient.SendResult(File.ReadAllText(Path.Combine(dataFolder, "emr.json")));
                break;
        }
        return new IntPtr(1);
    }
}
