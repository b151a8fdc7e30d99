/*
 * Finds a string resource by name in the project's resources and reads the text of one XML element
 * from it. xml_Read calls resource_Read for the text, moves to the first element with the given
 * name and returns its content. Any exception gives false with str left null, for example from
 * malformed XML, a missing node, or an element that holds child elements.
 */
using TorneNix.Common;
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Xml;

namespace TorneNix
{
    class xmlRead
    {
        public static bool xml_Read(string name, string node, out string str)
        {
            str = null;
            try
            {
                bool readData = false;
                string readStr = "";

                // resource_Read returns true even when no entry matches, so an unknown name yields
                // empty text. Parsing that empty text throws, which gives false.
                if (resource_Read(name, out readStr))
                {
                    TextReader reader = new StringReader(readStr);
                    // create XmlReader
                    XmlReader xmlReader = XmlReader.Create(reader);

                    // XML에서 지정한 요소의 위치로 이동합니다.
                    xmlReader.ReadToFollowing(node);

                    // 문자열 데이터 읽기
                    str = xmlReader.ReadElementContentAsString();
                    readData = true;
                }
                

                
                return readData;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool resource_Read(string name, out string str)
        {
            str = null;
            try
            {
                string resourceStr = "";
                ResourceManager resourceManager = TorneNix.Properties.Resources.ResourceManager;
                ResourceSet resourceSet = resourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true);

                IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    DictionaryEntry entry = enumerator.Entry;
                    // Keys are compared with object.Equals, so the match is case-sensitive. The
                    // value is turned into text with ToString.
                    if (entry.Key.Equals(name))
                    {
                        resourceStr = enumerator.Entry.Value.ToString();
                    }
                }

                str = resourceStr;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
