/*
 * Runs a one-shot update when the form's timer first fires. It reads the install folder from the
 * current user's registry, stops the running program's processes, moves a patch executable from
 * the launcher's folder into the install folder and starts it, waits for it to exit, and then
 * relaunches the main program. tmrUpdate_Tick drives these steps as a state machine. Each step
 * method returns a bool that picks the next state, and any failure jumps to the relaunch step.
 * m_strPath, set by LoadPath, is joined to file names with no separator added, so the stored value
 * must end with one.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace EvbeZo
{
    public partial class FrmPatcher : Form
    {
        /// <summary>
        /// Reads one key from an INI file into strRetVal, giving strDef when the key is absent;
        /// here it reads the patch version file.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, StringBuilder strRetVal, int iSize, string strFilePath);
        /// <summary>
        /// Stays empty if LoadPath fails, so later paths become bare file names resolved against
        /// the working directory.
        /// </summary>
        private string m_strPath = "";
        private const int WM_CLOSE = 0x0010;

        public FrmPatcher()
        {
            InitializeComponent();
        }

        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // The timer is enabled in the designer, so stopping it here makes the whole sequence
            // run once.
            tmrUpdate.Stop();

            bool bResult = true;

            // States: 1 reads the path, 2 stops processes, 3 patches, 4 verifies, 5 relaunches,
            // then 0 closes on success or 9 reports failure, and -1 ends the loop. For example, a
            // missing registry key goes 1 to 5 with bResult false, then 9, then -1.
            int iProcessStep = 1;

            while (iProcessStep >= 0)
            {
                switch (iProcessStep)
                {
                    case 1:
                        // The assignment inside the condition keeps the outcome, so step 5 can
                        // choose between closing and reporting failure.
                        if (bResult = LoadPath())
                            iProcessStep = 2;
                        else
                            iProcessStep = 5;
                        break;

                    case 2:
                        if (bResult = ExitProgram())
                            iProcessStep = 3;
                        else
                            iProcessStep = 5;
                        break;

                    case 3:
                        if (bResult = PatchProgram())
                            iProcessStep = 4;
                        else
                            iProcessStep = 5;
                        break;

                    case 4:                        
                        // Step 4 moves on to relaunch whatever IsSuccessPatch returns.
                        bResult = IsSuccessPatch();    
                        iProcessStep = 5;
                        break;

                    case 5:
                        ExecuteProgram();
                      
                        // On success the form closes by itself; on failure it stays open showing
                        // the OK button.
                        if (bResult)                        	
                            iProcessStep = 0;                     	
                        else                 
                            iProcessStep = 9;
                        
                        break;

                    case 9:
                        iProcessStep = -1;
                        FailedPatch();
                        break;

                    case 0:
                        iProcessStep = -1;
                        Close();
                        break;
                }

                // Pauses 300 ms on the UI thread between every transition, including after the
                // last state.
                Thread.Sleep(300);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region 기본 메소드

        /// <summary>
        /// Returns false when the key or its Path value is missing, because ToString on a missing
        /// value throws and the catch turns that into false.
        /// </summary>
        private bool LoadPath()
        {
            lblMsg.Text = "설치경로 확인 중";
            lblMsg.Refresh();

            progressBar.Value = 2;

            RegistryKey rkUserReg = Registry.CurrentUser;
            rkUserReg = rkUserReg.OpenSubKey("Software\\Evnotec\\Gateway", true);

            if (rkUserReg != null)
            {
                try
                {
                    m_strPath = rkUserReg.GetValue("Path").ToString().Trim();
                    return true;
                }

                catch { return false; }
                finally { rkUserReg.Close(); }
            }
            else
                return false;
        }

        /// <summary>
        /// Asks the server process to stop through its own -stop switch and kills the first
        /// instance of the other two. The step fails if any of the three is still running
        /// afterwards.
        /// </summary>
        private bool ExitProgram()
        {
            Process[] processList = Process.GetProcessesByName("Bradalio_CatSvr");
            if (processList.Length != 0)
            {
                Process procSvrStop;
                procSvrStop = System.Diagnostics.Process.Start(m_strPath + "Bradalio_CatSvr.exe", "-stop");
                try
                {
                    // WaitForInputIdle throws for a process without a message loop; the catch
                    // ignores that and carries on.
                    procSvrStop.WaitForInputIdle();
                }
                catch { }
             }

            Thread.Sleep(1000);



            lblMsg.Text = "팜페이 게이트웨이 프로그램 종료시작";
            lblMsg.Refresh();
            progressBar.Value = 1;
            Thread.Sleep(1000);



            lblMsg.Text = "팜페이 게이트웨이 Bradalio_CatSvr 서비스종료중";
            lblMsg.Refresh();

            processList = Process.GetProcessesByName("PharmUtil");
            // Only the first matching instance is killed, so a second instance makes the check
            // below fail.
            if (processList.Length != 0)
                processList[0].Kill();

            Thread.Sleep(1000);


            lblMsg.Text = "팜페이 게이트웨이 PharmUtil 서비스종료중";
            lblMsg.Refresh();

            Thread.Sleep(1000);

            processList = Process.GetProcessesByName("PharmNavi");
            if (processList.Length != 0)
                processList[0].Kill();

            Thread.Sleep(1000);

            lblMsg.Text = "팜페이 게이트웨이 PharmNavi 서비스종료중";
            lblMsg.Refresh();

            
            // Checks the stop request took effect; the one-second sleeps above are its only grace
            // period.
            processList = Process.GetProcessesByName("Bradalio_CatSvr");
            if (processList.Length != 0)
            {
               return false;

            }


            processList = Process.GetProcessesByName("PharmUtil");
            if (processList.Length != 0)
            {
                return false;

            }

            processList = Process.GetProcessesByName("PharmNavi");
            if (processList.Length != 0)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// Removes any old copy in the install folder, then moves the patch executable there and
        /// starts it without waiting. Returns false when the launcher folder has no patch file.
        /// </summary>
        private bool PatchProgram()
        {
            lblMsg.Text = "팜페이 업데이트 중";
            lblMsg.Refresh();

            progressBar.Value = 3;

            string strFromPath = Path.Combine(Application.StartupPath, "Bradalio_PatchFiles.exe");
            string strToPath = m_strPath + "Bradalio_PatchFiles.exe";

            FileInfo fi;

            fi = new FileInfo(strToPath);
            if (fi.Exists)
                fi.Delete();
                
            
            fi = new FileInfo(strFromPath);
            if (!fi.Exists)
                return false;

            // 파일 읽기/쓰기 허용
            fi.Attributes = FileAttributes.Normal;

            // 파일 이동
            fi.MoveTo(strToPath);

            // A fresh FileInfo confirms the file now exists at the destination.
            fi = new FileInfo(strToPath);
            if (!fi.Exists)
                return false;

            // 패치 프로그램 실행
            Process.Start(strToPath);

            return true;
        }

        /// <summary>
        /// Polls every 300 ms with no timeout until no patch process remains, then deletes the
        /// patch executable and the version INI. It returns true once these steps finish.
        /// </summary>
        private bool IsSuccessPatch()
        {
            lblMsg.Text = "업데이트 확인 중";
            lblMsg.Refresh();

            progressBar.Value = 4;
            // 패치 완료 여부 대기
            while (true)
            {
                Process[] processList = Process.GetProcessesByName("Bradalio_PatchFiles");
                if (processList.Length == 0)
                    break;

                Thread.Sleep(300);
            }

            FileInfo fiPatch = new FileInfo(m_strPath + "Bradalio_PatchFiles.exe");
            fiPatch.Delete();

            StringBuilder sbPatchVer = new StringBuilder(512);
            // A 512-character buffer with an empty default, so a missing key gives an empty
            // version.
            GetPrivateProfileString("게이트웨이", "버전", "", sbPatchVer, 512, m_strPath + "Bradalio_PatchVersion.ini");

            string strPatchVer = sbPatchVer.ToString().Trim();
            FileInfo fiPatchVer = new FileInfo(m_strPath + "Bradalio_PatchVersion.ini");
            fiPatchVer.Delete();


            string strPosVer = Assembly.LoadFrom(m_strPath + "PharmNavi.exe").GetName().Version.ToString();

            return true;
        }

        private void ExecuteProgram()
        {
            lblMsg.Text = "팜페이 실행 중";
            lblMsg.Refresh();
            progressBar.Value = 5;
            // This runs at step 5 on both success and failure. A start that fails (no install
            // path read) is skipped, so the form still reports the outcome.
            try
            {
                Process.Start(m_strPath + "PharmNavi.exe");
            }
            catch { }
        }

        /// <summary>
        /// Because the designer sets ControlBox to false, this button is the way to close the form
        /// after a failure.
        /// </summary>
        private void FailedPatch()
        {
            lblMsg.Text = "[업데이트실패] 다음에 다시 시도해주세요.";
            lblMsg.Refresh();
            btnOk.Visible = true;
        }

        #endregion
    }
}
