/*
 * Holds fixed local paths and a key. It builds a database connection from a table whose server,
 * database, login and password columns are decrypted with that key through XSeed.Decrypt.
 */
using System;
using System.Data;
using SylaRioSuNapWaitList.XUtil;

namespace SylaRioSuNapWaitList.XDataBase
{
    public class ConstM
    {
        public string M_Path
        {
            get { return this.EpharmPath; }
        }
        public string M_SeedKey
        {
            get { return this.SeedKey; }
        }

        public string M_XmlPath
        {
            get { return this.XmlPath; }
        }

        private string EpharmPath = string.Empty;
        private string SeedKey = string.Empty;
        private string XmlPath = string.Empty;

        public ConstM()
        {
            //생성자
            INITInfo();
        }

        private void INITInfo()
        {
            //seedkey 설정
            SeedKey = "SEED_KEY_HERE_16";
            EpharmPath = @"C:\New_E_pharm";
            XmlPath = @"C:\New_E_pharm\config\edbcon.xml";
        }



        public XDBConnection SetDbConnection(DataTable _dt)
        {
            XDBConnection PXDBConnection = null;

            string dbServerIp = string.Empty;
            string db_Database = string.Empty;
            string db_UserId = string.Empty;
            string db_PassWord = string.Empty;

            try
            {
                // Each row overwrites the four values, so with several rows the last one is used;
                // an empty table leaves all four empty.
                foreach (DataRow dr in _dt.Rows)
                {
                    dbServerIp = XSeed.Decrypt(dr["SERVERIP"].ToString(), SeedKey);
                    db_Database = XSeed.Decrypt(dr["DBNAME"].ToString(), SeedKey);
                    db_UserId = XSeed.Decrypt(dr["LOGINID"].ToString(), SeedKey);
                    db_PassWord = XSeed.Decrypt(dr["PASSWORD"].ToString(), SeedKey);
                }

                // The 30 is passed as the connect timeout; XDBConnection opens a connection only
                // if none is held statically yet.
                PXDBConnection = new XDBConnection(dbServerIp, db_Database, db_UserId, db_PassWord, "30");
                return PXDBConnection;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs after the return value is taken, so the caller still gets the created
                // object.
                PXDBConnection = null;
            }
        }
    }
}
