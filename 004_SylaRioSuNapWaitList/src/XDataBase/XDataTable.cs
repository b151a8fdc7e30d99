using System;
using System.Data;

namespace SylaRioSuNapWaitList.XDataBase
{
    /// <summary>
    /// DataTable에 대한 유틸성 기능을 모아놨음
    /// </summary>
    public static class XDataTable
    {
        /// <summary>
        /// dataTable의 컬럼 정보의 읽기모드를 끔
        /// </summary>
        /// <param name="_dt"></param>
        public static void DataTableReadOnlyOff(DataTable _dt)
        {
            // Columns filled from a query can be read-only, and edits to them throw until this
            // flag is cleared.
            try
            {
                //테이블의 컬럼마다 읽기모드를 끔
                foreach (DataColumn dc in _dt.Columns)
                    dc.ReadOnly = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
