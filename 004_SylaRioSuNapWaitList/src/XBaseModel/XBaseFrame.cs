using System;
using SylaRioSuNapWaitList.XDataBase;




namespace SylaRioSuNapWaitList.XBaseModel
{
    /// <summary>
    /// 여러 모델들에 공통적으로 사용되는 변수들과 메소드를 선언해놨습니다.
    /// 재정의가 필요한 메소드는 virtual 또는 abstract로 선언해서 하위 모듈에서 재정의하도록 가능
    /// </summary>
    public abstract class XBaseFrame : System.IDisposable
    {
        protected XSQL xsql = null;

        public XSQL XSQL
        {
            get { return xsql; }
            set { xsql = value; }
        }

        public abstract bool SaveItem();
        public abstract bool DeleteItem();

        /// <summary>
        /// Does nothing, so the XSQL passed in stays owned by the caller.
        /// </summary>
        public void Dispose()
        {
        }

        public virtual int ExecuteSql(string sqlText)
        {
            try
            {
                // Parameters left from earlier calls are cleared, so the SQL given here must not
                // use any.
                xsql.ClearParam();
                return xsql.Execute(sqlText);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\n\r\nSQLText = " + sqlText + "\r\n");
            }
        }
    }
}
