using System;
using System.Text;

namespace SylaRioSuNapWaitList.XDataBase
{
    /// <summary>
    /// CellBlock SQL문을 동적으로 생성하기 쉽게 해줌
    /// </summary>
    public class XCSQL
    {
        StringBuilder stbSql = null;

        /// <summary>
        /// XCSQL 생성자
        /// </summary>
        public XCSQL()
        {
            this.stbSql = new StringBuilder();
        }

        /// <summary>
        /// 동적으로 SQL문을 생성한 하나의 string으로 만들어주는 객체의 초기화
        /// </summary>
        public void Init()
        {
            // Creating a new builder drops all text added before, so one XCSQL can be reused for
            // several statements.
            this.stbSql = null;
            this.stbSql = new StringBuilder();
        }

        /// <summary>
        /// 동적 생성문
        /// </summary>
        /// <param name="_strSQL"></param>
        public void Add(string _strSQL)
        {
            // A newline is added after each piece, so fragments never run together even without
            // trailing spaces.
            this.stbSql.Append(_strSQL + System.Environment.NewLine);
        }

        /// <summary>
        /// 문자열을 반환해주는 get셋만 있는 Property
        /// </summary>
        public string GetSql
        {
            get
            {
                return this.stbSql.ToString();
            }
        }
    }
}
