using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using TorneNix.Common;

namespace TorneNix
{
    /// <summary>
    /// The "TorneNix" service: polls the folder where the card terminal leaves its files every
    /// clsFunc.WAIT_QUEUE_TIME ms and hands each file, in name order, to its job by its name.
    /// </summary>
    public class Service1 : ServiceBase
    {
        private const string CAT_PATH = "C:\\Sylario\\CAT";        // 단말기 파일 폴더
        private const string APPROVAL_FILE = "APPR";                // APPR* : 승인 파일
        private const string CANCEL_FILE = "CANCEL";                // CANCEL* : 취소 파일
        private const string BRIDGE_FILE = "BRIDGE_SAVE";           // 약품/재고 클라우드 전송
        private const string MASTER_FILE = "MASTER_SAVE";           // 약품 마스터 엑셀 저장

        private Thread m_Thread = null;
        private ManualResetEvent m_StopEvent = new ManualResetEvent(false);

        public Service1()
        {
            ServiceName = "TorneNix";
        }

        protected override void OnStart(string[] args)
        {
            Directory.CreateDirectory(CAT_PATH);
            clsCommon.bizno_Load();

            m_StopEvent.Reset();
            m_Thread = new Thread(queue_Run);
            m_Thread.Start();
        }

        protected override void OnStop()
        {
            m_StopEvent.Set();
            m_Thread.Join();
        }

        private void queue_Run()
        {
            while (!m_StopEvent.WaitOne(clsFunc.WAIT_QUEUE_TIME))
            {
                foreach (string strFile in Directory.GetFiles(CAT_PATH).OrderBy(f => f, StringComparer.Ordinal))
                {
                    try
                    {
                        file_Run(strFile);
                    }
                    catch (Exception ex)
                    {
                        clsCommon.errlog_Write(ex.Message);
                    }
                }
            }
        }

        private void file_Run(string strFile)
        {
            string strName = Path.GetFileName(strFile);
            string apprdt = DateTime.Now.ToString("yyyyMMddHHmmss");
            string[] strLines = null;

            if (strName.Equals(BRIDGE_FILE))
            {
                clsBridgeSave.DB_Bacode_to_Bridge_Save(strFile);
            }
            else if (strName.Equals(MASTER_FILE))
            {
                master_Save(strFile);
            }
            else if (strName.StartsWith(CANCEL_FILE))
            {
                clsApproval.cancel_PM2000(strFile, apprdt, ref strLines);
            }
            else if (strName.StartsWith(APPROVAL_FILE))
            {
                clsApproval.approval_PM2000(strFile, apprdt, ref strLines);
            }
        }

        /// <summary>
        /// Saves the drug master to Master.xls (or the day's backup) in the Excel folder of Pharmpay.ini.
        /// </summary>
        private void master_Save(string strFile)
        {
            File.Delete(strFile);

            DataTable dt;
            if (new clsTrans().BarcodeItemList_Load(out dt))
            {
                clsINI clsINICls = new clsINI(clsCommon.ini_Path());
                string strPath = "C:\\SYLARIO\\EXCEL";
                if (clsINICls.KeyExists("엑셀방식경로", "캣포스 설정"))
                {
                    strPath = clsINICls.Read("엑셀방식경로", "캣포스 설정");
                }
                clsExcel.ExcelBacodeSaveCreateEx(ref strPath, ref dt);
            }
        }
    }
}
