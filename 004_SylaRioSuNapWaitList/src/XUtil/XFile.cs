using System;
using System.Collections.Generic;
using System.IO;

namespace SylaRioSuNapWaitList.XUtil
{
    /// <summary>
    /// 파일, 폴더 관련
    /// </summary>
    public static class XFile
    {
        /// <summary>
        /// 폴더 경로(끝이 '\')와 그 하위에 있는 파일 목록
        /// 경로를 담은 폴더부터 찾아 전체경로가 폴더 경로로 시작하는 파일만 이름순(Windows 목록 순서)으로 돌려준다.
        /// ('\'가 구분자가 아닌 곳에서는 C:\EPharmSylaRio\ 가 작업폴더 안의 이름 앞부분이 된다.)
        /// </summary>
        /// <param name="_dirPath">폴더 경로</param>
        /// <returns></returns>
        public static FileInfo[] DirectoryListFileInfo(string _dirPath)
        {
            string m_fullPath = Path.GetFullPath(_dirPath);
            DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(m_fullPath));
            List<FileInfo> m_files = new List<FileInfo>();

            foreach (FileInfo file in dirInfo.GetFiles("*", SearchOption.AllDirectories))
            {
                if (file.FullName.StartsWith(m_fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    m_files.Add(file);
                }
            }
            m_files.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            return m_files.ToArray();
        }

        /// <summary>
        /// 폴더가 없으면 생성
        /// </summary>
        /// <param name="_dirPath">폴더 경로</param>
        public static void DirectoryIsExists_Create(string _dirPath)
        {
            if (Directory.Exists(_dirPath) == false)
            {
                Directory.CreateDirectory(_dirPath);
            }
        }

        /// <summary>
        /// 파일 존재여부
        /// </summary>
        /// <param name="_filePath">파일 경로</param>
        /// <returns></returns>
        public static bool IsFileExists(string _filePath)
        {
            return File.Exists(_filePath);
        }
    }
}
