using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;


namespace SylaRioSuNapWaitList.XDataBase
{
    /// <summary>
    /// SQL
    /// </summary>
    public class XSQL : IDisposable
    {
        /// <summary>
        /// The transaction belongs to this XSQL, while the connection under it is shared.
        /// </summary>
        IDbTransaction dbTrans = null;
        protected IDbCommand idbCommand = null;
        private bool isDisposed = false;
        private bool beTransStart = false;

        public bool M_BeTransStart
        {
            get { return beTransStart; }
        }

        /// <summary>
        /// XSQL 생성자
        /// </summary>
        public XSQL()
        {
            try
            {
                idbCommand = new SqlCommand();
                // Uses whatever shared connection exists at this moment, which may be null if none
                // was opened yet.
                idbCommand.Connection = XDBConnection.GetDbConn();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// XSQL 생성자
        /// </summary>
        /// <param name="_idbConnection"></param>
        public XSQL(IDbConnection _idbConnection, int _timeout = 30)
        {
            try
            {
                idbCommand = new SqlCommand();
                // The timeout is in seconds; the default of 30 matches the login timeout used by
                // ConstM.
                idbCommand.CommandTimeout = _timeout;
                //타임아웃 설정 추가 (HIS 본건과 동일하게 설정됨)
                
                idbCommand.Connection = _idbConnection;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 소멸자
        /// </summary>
        ~XSQL()
        {
            if (isDisposed == false)
                Dispose();
        }

        public void Dispose()
        {
            isDisposed = true;

            try
            {
                if (idbCommand != null)
                {
                    // A transaction still begun is rolled back, then the transaction and the command
                    // are released; the connection under them is left open.
                    Rollback();
                    if (dbTrans != null) dbTrans.Dispose();
                    idbCommand.Dispose();
                    idbCommand = null;
                }

                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region 파라미터 설정등 공통 함수

        /// <summary>
        /// 넘안 파라미터 모두 삭제
        /// </summary>
        public void ClearParam()
        {
            idbCommand.Parameters.Clear();
        }

        /// <summary>
        /// 넘겨받은 파라미터 추가
        /// </summary>
        /// <param name="_paramName"></param>
        /// <param name="_paramValue"></param>
        public void AddParam(string _paramName, object _paramValue)
        {
            try
            {
                if (_paramValue == null)
                {
                    // A null value is sent as an empty string, not DBNull, so the column gets ''
                    // instead of NULL.
                    _paramValue = "";
                }

                ((SqlCommand)idbCommand).Parameters.AddWithValue(_paramName, _paramValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 트랜잭션을 시작함
        /// </summary>
        public void Begin()
        {
            // Begin does nothing when this object's connection is not open or a transaction is
            // already running, so nested calls share one transaction.
            if (idbCommand.Connection != null && idbCommand.Connection.State == ConnectionState.Open)
            {
                if (beTransStart == false)
                {
                    dbTrans = idbCommand.Connection.BeginTransaction();
                    idbCommand.Transaction = dbTrans;
                    beTransStart = true;
                }
            }
        }

        /// <summary>
        /// 커밋함
        /// </summary>
        public void Commit()
        {
            // Commit and Rollback do nothing unless this object began the transaction and the
            // connection is still open.
            if (dbTrans != null)
            {
                if (idbCommand.Connection.State == ConnectionState.Open)
                {
                    if (beTransStart == true)
                    {
                        dbTrans.Commit();
                        beTransStart = false;
                    }
                }
            }
        }

        /// <summary>
        /// 롤백함
        /// </summary>
        public void Rollback()
        {
            if (dbTrans != null)
            {
                if (idbCommand.Connection.State == ConnectionState.Open)
                {
                    if (beTransStart == true)
                    {
                        dbTrans.Rollback();
                        beTransStart = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 데이터베이스 명령을 실행해서 데이터를 가져올 때는 다음의 Execute 메서드를 이용
        /// - 반환 값이 없는 쿼리는 Insert, Update, Delete 문을 이용해서 Execute 메서드 호출
        /// - 만약 다른 형식의 DB를 사용할 경우 상속받아 override한다.
        /// </summary>
        /// <param name="_sqltext">SQL</param>
        /// <returns>반환값</returns>
        public virtual int Execute(string _sqltext)
        {
            try
            {
                if (idbCommand != null)
                {
                    idbCommand.CommandText = _sqltext;
                    // Returns the number of rows affected; the same parameters stay on the command
                    // until ClearParam is called.
                    return idbCommand.ExecuteNonQuery();
                }
                else
                    throw new Exception("dbCommand의 값이 null입니다");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ExecuteReader는 액세스되는 테이블, 쿼리에서 수집되는 데이터, 추출기준에 따라 변동이 있고 어떤 결과를 보여줄 지 
        /// 확신할 수 없을 때 사용한다. Execute에서 건수를 확인하고 ExecuteReader를 사용하면 안전하게 사용할 수 있다
        /// 데이터를 가져오기 위해서 SQLDataReader를 반환하고 while문을 이용해서 Read를 하는데 사용하며
        /// 읽기 전용이기 때문에 데이터를 수정할 수는 없다. 만약 다른 형식의 DB를 사용할 경우 상속받아 override한다.
        /// </summary>
        /// <param name="_sqltext">SQL</param>
        /// <returns>반환값</returns>
        public virtual IDataReader ExecuteReader(string _sqltext)
        {
            try
            {
                // This checks the connection, not the command, unlike the other Execute methods.
                if (idbCommand.Connection != null)
                {
                    idbCommand.CommandText = _sqltext;
                    // The caller has to close the reader; with MultipleActiveResultSets on, other
                    // commands can still run while it is open.
                    return idbCommand.ExecuteReader();
                }
                else
                    throw new Exception("dbCommand의 값이 null입니다");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// SQL 문을 실행해 첫 행의 첫 컬럼 값을 가져옴
        /// </summary>
        /// <param name="_sqltext">SQL</param>
        /// <returns>반환값</returns>
        public virtual object ExecuteScalar(string _sqltext)
        {
            try
            {
                if (idbCommand != null)
                {
                    idbCommand.CommandText = _sqltext;
                    return idbCommand.ExecuteScalar();
                    
                }
                else
                    throw new Exception("dbCommand의 값이 null입니다");
            }
            catch (Exception ex)
            {
                // The SQL text goes into the message to help tracing, but the original stack trace
                // and exception type are lost.
                throw new Exception(ex.Message + "\r\n\r\nSQLText = " + _sqltext + "\r\n");
            }
        }

        /// <summary>
        /// SQL 문을 실행해 데이터를 가져옴
        /// </summary>
        /// <param name="_sqltext">SQL</param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string _sqltext)
        {
            DataSet ds = null;
            IDataAdapter adt = null;
            try
            {
                if (idbCommand != null)
                {
                    idbCommand.CommandText = _sqltext;
                    // The adapter uses this command with its current parameters and transaction.
                    adt = this.GetDataAdapter(idbCommand);
                    ds = new DataSet();

                    adt.Fill(ds);

                    return ds;

                }
                else
                    throw new Exception("dbCommand의 값이 null입니다");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\n\r\nSQLText = " + _sqltext + "\r\n");
            }
        }

        /// <summary>
        /// IDataAdapter객체를 반환 IDataAdapter는 접속되어있는 Database 종류에 관계없이 DataSet에 data를 Load하고 Database에 Update할 수 있도록
        /// Command를 return 시켜주며 update,delete,select 기능을 하는 DbDataAdapter를 상속하고 있다 즉 IDataAdapter는
        /// 데이터베이스 종류에 관계없이 데이터를 다루는 표준 방식이라고 볼 수 있다
        /// </summary>
        /// <param name="_command">IDbCommand</param>
        /// <returns></returns>
        private IDataAdapter GetDataAdapter(IDbCommand _command)
        {
            return new SqlDataAdapter((SqlCommand)_command);
        }

        /// <summary>
        /// SQL 문을 실행해 데이터 테이블을 가져옴
        /// </summary>
        /// <param name="_sqltext"></param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string _sqltext)
        {
            DataTable dt = null;
            SqlDataAdapter adt = null;
            try
            {
                if (idbCommand != null)
                {

                    idbCommand.CommandText = _sqltext;
                    dt = new DataTable();

                    // The adapter is made with the shared connection, but the next line replaces
                    // its select command with this object's command.
                    adt = new SqlDataAdapter(_sqltext, (SqlConnection)XDBConnection.GetDbConn()); // SqlConnection으로 형변환 한다.
                    adt.SelectCommand = (SqlCommand)idbCommand;
                    adt.Fill(dt);

                    return dt;
                }
                else
                    throw new Exception("dbCommand의 값이 null입니다");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\n\r\nSQLText = " + _sqltext + "\r\n");
            }
            finally
            {
                // If an exception comes before the adapter is created, adt is still null here.
                if (adt != null) adt.Dispose();
            }

        }


        /// <summary>
        /// 파일의 SQL 문을 실행
        /// </summary>
        /// <param name="_filePath"></param>
        public virtual void SqlFileExecute(string _filePath)
        {
            String sqlText = String.Empty;
            try
            {
                if (idbCommand != null)
                {
                    // Reads with the system ANSI code page, so a file saved in another encoding
                    // may be misread.
                    sqlText = File.ReadAllText(_filePath, System.Text.Encoding.Default);

                    idbCommand.Parameters.Clear();

                    // \r\n이후 GO\r\n 에 해당되는 것만 구분한다.
                    Regex regex = new Regex(@"\r{0,1}\nGO\r{0,1}\n");

                    // 정규식에 의해 분리된 쿼리문을 순차적으로 실행한다.
                    String[] arrSQLText = regex.Split(sqlText);
                    for (int i = 0; i < arrSQLText.Length; i++)
                    {
                        // Empty pieces, as from a GO at the very end, are skipped so no empty
                        // command is sent.
                        if (arrSQLText[i] != String.Empty)
                        {
                            idbCommand.CommandText = arrSQLText[i];
                            idbCommand.ExecuteNonQuery();
                        }
                    }
                }
                else
                    throw new Exception("dbCommand의 값이 null입니다");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\n\r\nSQLText = " + sqlText + "\r\n");
            }
        }

        /// <summary>
        /// 데이터베이스 커넥션을 다시 맺음(최악의 상황을 대비한 극약 처방용 코드)
        /// </summary>
        public void Reconnection()
        {
            if (idbCommand != null)
            {
                /*
                 * 
                 * 연결이 끊어졌다면..
                 * 
                 */
               
                if (idbCommand.Connection.State == ConnectionState.Closed)
                {
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(1000);


                    /*
                     * 3번 실행한다
                     */
                    for (int i = 0; i < 3; i++)
                    {
                        /*
                         * 하나더체크
                         */
                        if (idbCommand.Connection.State == ConnectionState.Closed)
                        {
                            strBuilder.Append(i+1);
                            strBuilder.Append("번째시도 : ");

                            try
                            {
                                strBuilder.Append("try to Open?");
                                strBuilder.Append(Environment.NewLine);

                                idbCommand.Connection.Open();
                                
                                strBuilder.Append("Open!!");
                                strBuilder.Append(Environment.NewLine);
                            }
                            catch (Exception ex)
                            {
                                strBuilder.Append(ex.Message);
                                strBuilder.Append(Environment.NewLine);

                                strBuilder.Append(ex.ToString());
                                strBuilder.Append(Environment.NewLine);
                            }

                           
                            //타임아웃에 걸리지 않도록.. 페이스 메이스를 조금 
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                            return;//연결된 상태면 그냥 나간다
                    }

                    // Only when all three tries left the connection closed; the message holds the
                    // log of each try.
                    if (idbCommand.Connection.State == ConnectionState.Closed)
                        throw new Exception(strBuilder.ToString());
                }
            }
            else
                throw new Exception("dbCommand의 값이 null입니다");
        }
    }
}
