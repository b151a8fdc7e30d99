/*
 * Gives data models a shared save path over one XSQL command. Derived classes supply the SQL text
 * fields and override the empty hooks. SelectItem and SelectItemForValidate run selectQuery and
 * set sqlMode to UPDATE when a row comes back, or SAVE when none does. SaveItem then runs
 * updateQuery in UPDATE mode and insertQuery in any other mode. All five query methods wrap
 * failures in a new exception whose message ends with selectQuery.
 */
using System;
using SylaRioSuNapWaitList.XDataBase;
using System.Data;

namespace SylaRioSuNapWaitList.XBaseModel
{
    /// <summary>
    /// 생성훨씬 유용한 Model
    /// </summary>
    public abstract class XBasemodel : XBaseFrame
    {
        /// <summary>
        /// Only UPDATE is tested by SaveItem; SAVE, DELETE and NONE all lead to an insert.
        /// </summary>
        public enum SQLMode
        {
            SAVE = 0,
            UPDATE = 1,
            DELETE = 2,
            NONE = 3,
        }

        /// <summary>
        /// These stay null unless a derived InitSQL assigns them.
        /// </summary>
        protected string selectQuery = null;
        protected string insertQuery = null;
        protected string updateQuery = null;
        protected string deleteQuery = null;
        protected string gridQuery = null;
        /// <summary>
        /// Starts as SAVE, so a model saved without a prior select inserts.
        /// </summary>
        protected SQLMode sqlMode = SQLMode.SAVE;

        public SQLMode SqlMode
        {
            get { return sqlMode; }
            set { sqlMode = value; }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public XBasemodel()
        {
            // Binds a new XSQL to whatever connection XDBConnection holds statically at this
            // moment; a connection created later is not picked up by this model.
            XSQL = new XSQL();
            // InitSQL is virtual, so this runs the derived override before the derived
            // constructor's body has run.
            InitSQL();
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_xsql"></param>
        public XBasemodel(XSQL _xsql)
        {
            // The given XSQL is shared, not copied, so parameters and transaction state set
            // through it by other models apply here too.
            xsql = _xsql;
            InitSQL();
        }

        /// <summary>
        /// 데이터가 있는지 확인
        /// </summary>
        /// <returns></returns>
        public bool SelectItemForValidate()
        {
            IDataReader idr = null;

            try
            {
                // Only whether a row exists matters; the row's values are not read.
                idr = xsql.ExecuteReader(selectQuery);

                if (idr.Read())
                {
                    sqlMode = SQLMode.UPDATE;
                    return true;
                }
                else
                {
                    sqlMode = SQLMode.SAVE;
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + selectQuery, ex);
            }
            finally
            {
                // The reader is closed on every path, including when a row was found.
                if (idr != null) idr.Close();
            }
        }

        /// <summary>
        /// 생성
        /// </summary>
        /// <returns></returns>
        public virtual bool CreateItem()
        {
            try
            {
                // Parameters are not cleared here, so the override must clear or reset any left on
                // the shared command by earlier statements.
                SetCreateParam();
                // Succeeds only when at least one row was affected; zero rows returns false rather
                // than throwing.
                if (xsql.Execute(insertQuery) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + selectQuery, ex);
            }
        }

        /// <summary>
        /// 수정
        /// </summary>
        /// <returns></returns>
        public virtual bool UpdateItem()
        {
            try
            {
                SetUpdateParam();
                if (xsql.Execute(updateQuery) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + selectQuery, ex);
            }
        }

        /// <summary>
        /// 검색
        /// </summary>
        /// <returns></returns>
        public virtual bool SelectItem()
        {
            IDataReader idr = null;

            try
            {
                // Values are reset first, so a select that finds nothing leaves the model cleared
                // rather than holding the previous row.
                InitValue();

                idr = xsql.ExecuteReader(selectQuery);

                if (idr.Read())
                {
                    sqlMode = SQLMode.UPDATE;
                    // Only the first row is passed to DoFindItem; further rows are ignored.
                    DoFindItem(idr);

                    return true;
                }

                sqlMode = SQLMode.SAVE;
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + selectQuery, ex);
            }
            finally
            {
                if (idr != null) idr.Close();
            }
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <returns></returns>
        public override bool DeleteItem()
        {
            try
            {
                SetDeleteParam();
                // The affected-row count is discarded, so true is returned even when nothing was
                // deleted.
                xsql.Execute(deleteQuery);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + selectQuery, ex);
            }
        }

        /// <summary>
        /// 저장
        /// </summary>
        /// <returns></returns>
        public override bool SaveItem()
        {
            // Insert or update is chosen from sqlMode as last set by a select or by the caller,
            // not by checking the database again.
            if (sqlMode == SQLMode.UPDATE)
            {
                return UpdateItem();
            }
            else
            {
                return CreateItem();
            }
        }

        /// <summary>
        /// 값 초기화용
        /// </summary>
        public void ValueClear()
        {
            InitValue();
        }

        #region 상속받아 필요하면 오버라이딩해서 구현
        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        protected virtual void InitSQL() { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        protected virtual void InitValue() { }
               
        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        /// <param name="dr"></param>
        public virtual void DoFindItem(IDataReader dr) { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void SetCreateParam() { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void SetUpdateParam() { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void SetDeleteParam() { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void SetSelectParam() { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void SetGrid() { }
           
        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void SaveGrid() { }

        /// <summary>
        /// 상속받아 필요하면 오버라이딩해서 구현
        /// </summary>
        public virtual void DeleteGrid() { }
        #endregion
    }
}
