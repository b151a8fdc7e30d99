// Stand-in host for SylaRioSuNapWaitList: the pharmacy program that creates the COM class
// SylaRioSuNapWaitList.SylaRioSuNapWaitList (with new, as there is no COM here) and calls its ICallClass members.
// Run it in a scratch folder holding C:\New_E_pharm, C:\New_E_pharm\config\edbcon.xml and C:\EPharmSylaRio\APPR_0001.txt
// (see README), with the SQL Server stand-in on 127.0.0.1 port 1433 as edbcon.xml says.
using System;
using System.Data.SqlClient;
using System.IO;

static class Program
{
    static void Main()
    {
        PharmacyDatabase();

        SylaRioSuNapWaitList.ICallClass call = new SylaRioSuNapWaitList.SylaRioSuNapWaitList();
        Console.WriteLine("GetEpharmSetupChk() = " + call.GetEpharmSetupChk());
        Console.WriteLine("GetEpharmCodeInfo(2000000001, true) = " + call.GetEpharmCodeInfo("2000000001", true));

        call.AccpectAndCancelDataChk();
        Console.WriteLine("AccpectAndCancelDataChk() done, GetEpharmSetupChk() = " + call.GetEpharmSetupChk());

        // The terminal's cancel of the approval in C:\EPharmSylaRio\APPR_0001.txt, handed over as text.
        string cancel = "CANL‡0002‡15000‡C‡30001234‡TERM0001‡국민카드‡9410-12**-****-1234‡00‡20240105103000‡1‡2000000001‡홍길동‡800101‡0‡15000";
        Console.WriteLine("AccpectAndCancelDataChk(CANL, ...) = " + call.AccpectAndCancelDataChk("CANL", cancel));
        Console.WriteLine("GetEpharmCodeInfo(2000000001, true) = " + call.GetEpharmCodeInfo("2000000001", true));
    }

    /// <summary>The pharmacy program's own database: on first use its tables, a customer and a prescription of today owing 15000.</summary>
    static void PharmacyDatabase()
    {
        using (SqlConnection conn = new SqlConnection("Data Source=127.0.0.1;Initial Catalog=EP_PHARM;User ID=sa;Password=epharm"))
        {
            conn.Open();
            try
            {
                new SqlCommand("SELECT COUNT(*) FROM PRESCRIPT", conn).ExecuteScalar();
                return;
            }
            catch (SqlException) { }

            new SqlCommand(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "EP_PHARM.sql"), conn).ExecuteNonQuery();
            SqlCommand cmd = new SqlCommand("INSERT INTO CUSTMAST (CM_CUSTID, CM_CUSTNAME, CM_BIRTH, CM_CASHNO) VALUES (@ID, @NAME, @BIRTH, @CASHNO);"
                + " INSERT INTO PRESCRIPT (PS_CODE, PS_CUSTID, PS_DOSDATE, PS_DOSTIME) VALUES (@CODE, @ID, @DATE, @TIME);"
                + " INSERT INTO PRSBILL (PB_CODE, PB_SUMUSER) VALUES (@CODE, @SUM)", conn);
            cmd.Parameters.AddWithValue("@ID", "C0001");
            cmd.Parameters.AddWithValue("@NAME", "홍길동");
            cmd.Parameters.AddWithValue("@BIRTH", "19800101");
            cmd.Parameters.AddWithValue("@CASHNO", "01012345678");
            cmd.Parameters.AddWithValue("@CODE", "2000000001");
            cmd.Parameters.AddWithValue("@DATE", DateTime.Now.ToString("yyyyMMdd"));
            cmd.Parameters.AddWithValue("@TIME", "093000");
            cmd.Parameters.AddWithValue("@SUM", 15000m);
            cmd.ExecuteNonQuery();
        }
    }
}
