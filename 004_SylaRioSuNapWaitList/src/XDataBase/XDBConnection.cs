using System.Data;
using System.Data.SqlClient;


namespace SylaRioSuNapWaitList.XDataBase
{
    /// <summary>
    /// DB 연결용 클래스
    /// </summary>
    public class XDBConnection
    {
        /// <summary>
        /// The connection is static, so every XDBConnection and every XSQL made without an argument
        /// shares this one connection.
        /// </summary>
        private static IDbConnection iDbConn = null;
        private static bool bDisposed = false;

        /// <summary>
        /// db를 연결할 수 있도록 IDbConnection 객체를 인자로 받는 생성자
        /// </summary>
        /// <param name="_iDbConn"></param> IDbConnection 객체
        public XDBConnection(IDbConnection _iDbConn)
        {
            iDbConn = _iDbConn;
            bDisposed = false;
        }


        /// <summary>
        /// DB 연결 테스트
        /// </summary>
        /// <returns></returns>
        public static bool XDBConnectionTest(string _dbServerIp, string _db_Database, string _db_UserId, string _db_PassWord)
        {
            SqlConnection v_conn = new SqlConnection();
            try
            {
                // A 3-second timeout keeps the test short; the values go straight into the string,
                // so a ';' in any of them would break it apart.
                v_conn.ConnectionString = "Data source = " + _dbServerIp + ";MultipleActiveResultSets=True;Initial Catalog=" + _db_Database + ";User ID=" + _db_UserId + ";Password=" + _db_PassWord + ";Connection Timeout=3;";

                if (v_conn.ConnectionString != "")
                {
                    v_conn.Open();
                }

                // Reaching this line means Open did not throw; any failure at all is returned as
                // false.
                return true;

            }
            catch
            {
                return false;
            }
            finally
            {
                // The test connection is always closed and disposed, so it never takes the place
                // of the shared one.
                if (v_conn.State != ConnectionState.Closed)
                {
                    v_conn.Close();
                }
                v_conn.Dispose();
            }
        }

        /// <summary>
        /// DB 연결에 필요한 정보를 인자로 받는 생성자
        /// </summary>
        /// <param name="_dbServerIp"></param> 서버 IP
        /// <param name="_db_Database"></param> Database 명
        /// <param name="_db_UserId"></param> DB 사용자 ID
        /// <param name="_db_PassWord"></param> DB 사용자의 비밀번호
        /// <param name="_db_LoginTime"></param> 로그인 타임
        public XDBConnection(string _dbServerIp, string _db_Database, string _db_UserId, string _db_PassWord, string _db_LoginTime)
        {
            // Only the first instance opens a connection; later calls ignore their arguments while
            // the static one is still set.
            if (iDbConn == null)
                Open(_dbServerIp, _db_Database, _db_UserId, _db_PassWord, _db_LoginTime);
        }

        /// <summary>
        /// 소멸자
        /// </summary>
        ~XDBConnection()
        {
            // The finalizer only closes when Shutdown has already set the flag, which then makes
            // the second close a no-op.
            if (bDisposed == true)
            {
                XDBConnection.Shutdown();
            }
        }

        public static void Shutdown()
        {
            // The flag is static, so once it is set, the finalizer of any later instance also runs
            // Shutdown, until a new connection is set and clears it.
            bDisposed = true;
            if (iDbConn != null)
            {
                iDbConn.Close();
                iDbConn = null;
            }
        }

        /// <summary>
        /// DB에 연결하는 Magic 메소드.
        /// </summary>
        /// <param name="_dbServerIp"></param> 서버 IP
        /// <param name="_db_Database"></param> Database 명
        /// <param name="_db_UserId"></param> DB 사용자 ID
        /// <param name="_db_PassWord"></param> DB 사용자의 비밀번호
        /// <param name="_db_LoginTime"></param> 로그인 타임
        private void Open(string _dbServerIp, string _db_Database, string _db_UserId, string _db_PassWord, string _db_LoginTime)
        {
            iDbConn = new SqlConnection();
            bDisposed = false;

            iDbConn.ConnectionString = "Data source = " + _dbServerIp + ";MultipleActiveResultSets=True;Initial Catalog=" + _db_Database + ";User ID=" + _db_UserId + ";Password=" + _db_PassWord + ";Connection Timeout=" + _db_LoginTime + ";";
            if (iDbConn.ConnectionString != "")
            {
                iDbConn.Open();
            }
        }

        /// <summary>
        /// 연결 열기
        /// </summary>
        public static void Open()
        {
            // This throws if Shutdown has already cleared the connection.
            if (iDbConn.ConnectionString != "")
            {
                iDbConn.Open();
            }
        }

        /// <summary>
        /// 연결사용
        /// </summary>
        /// <returns></returns>
        public static IDbConnection GetDbConn()
        {
            return iDbConn;
        }

        /// <summary>
        /// 연결 상태 확인
        /// </summary>
        /// <returns></returns>
        public static bool IsOpened()
        {
            // Returns false both when there is no connection and when it is open but not ready.
            if (iDbConn != null && iDbConn.State == ConnectionState.Open)
                return true;
            else
                return false;
        }
    }
}
