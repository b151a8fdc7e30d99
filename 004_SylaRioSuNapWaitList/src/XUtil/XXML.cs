using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;


namespace SylaRioSuNapWaitList.XUtil
{
    /// <summary>
    /// File관련된 xml
    /// </summary>
    public class XXML
    {
        /// <summary>
        /// xml 속성정보
        /// </summary>
        private Dictionary<string, string> dic_XmlAttribute = new Dictionary<string, string>();

        /// <summary>
        /// xml파일 경로
        /// </summary>
        private string m_xmlFileName = string.Empty;

        /// <summary>
        /// XmlReader
        /// </summary>
        private XmlReader m_xml_Reader = null;

        /// <summary>
        /// XmlDocument
        /// </summary>
        private XmlDocument m_xml_Document = null;


        /// <summary>
        /// 생성자 인자값은 xml파일명
        /// </summary>
        /// <param name="_xmlFileName"></param>
        public XXML(string _xmlFileName)
        {
            try
            {
                // The path is kept even when the file already exists, so ExecuteDataTable always
                // reads from it.
                this.m_xmlFileName = _xmlFileName;

                // A missing file is created with an empty root, so later reads find no tables
                // instead of failing on a missing file.
                if (XFile.IsFileExists(_xmlFileName) == false)
                {
                    this.CreateXml(_xmlFileName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 소멸자
        /// </summary>
        ~XXML()
        {
            this.m_xml_Reader = null;
            this.m_xml_Document = null;
            this.dic_XmlAttribute = null;
        }


        /// <summary>
        /// 전달받은 파일위치에 xml파일을 생성한다
        /// </summary>
        /// <param name="_xmlFileName"></param>
        private void CreateXml(string _xmlFileName)
        {
            /*
             * 
             * 파일명으로부터 디렉토리명 가져온다
             * 
             */

            string tmpXmlFileName = string.Empty;

            tmpXmlFileName = _xmlFileName.Substring(_xmlFileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

            // The directory is the path without its last part, the file name.
            DirectoryInfo dirInfo = new DirectoryInfo(_xmlFileName.Substring(0, _xmlFileName.Length - tmpXmlFileName.Length));

            /*
             * 
             * 해당경로의 디렉토리가 없다면 경로생성
             * 
             */
            if (dirInfo.Exists == false)
            {
                // XmlWriter.Create does not create folders, so the directory has to exist before
                // the file is written.
                dirInfo.Create();
            }

            /*
             * 
             * xml파일 생성
             * 
             */
            try
            {
                XmlWriter xw = XmlWriter.Create(_xmlFileName);

                xw.WriteStartDocument();

                // The root element is written with no children, so a new file holds no settings
                // rows.
                xw.WriteStartElement("ZENDAZO");
                xw.WriteEndElement();

                xw.WriteEndDocument();

                xw.Flush();
                xw.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dirInfo = null;
            }
        }


        /// <summary>
        /// XML파일된 xml headNode 감싸고 있는 테이터 반환
        /// </summary>
        /// <param name="_headNode"></param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string _headNode)
        {
            DataSet ds = null;
            DataTable dt = new DataTable();

            XmlReaderSettings setting = new XmlReaderSettings();

            try
            {
                m_xml_Reader = XmlReader.Create(m_xmlFileName, setting);

                ds = new DataSet();
                // The DataSet parses the file itself, so the XmlReader opened just before takes no
                // part in the parse.
                ds.ReadXml(this.m_xmlFileName);
                // The table is looked up by element name; an unknown name gives null, not an
                // exception.
                dt = ds.Tables[_headNode];

                this.m_xml_Reader.Close();

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The reader is closed on failure too; closing it twice does nothing.
                if (this.m_xml_Reader != null)
                {
                    this.m_xml_Reader.Close();
                }
                // Clearing the locals does not affect the table already returned to the caller.
                dt = null;
                ds = null;
            }
        }

    }
}
