using System;
using System.Xml.Linq;

namespace Quavoria.IO
{
    /// <summary>
    /// Reads the XML file named by FileName.
    /// </summary>
    public class XmlFileReader
    {
        private FileName m_fileName;

        public FileName FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public XmlFileReader(string instanceName)
        {
            m_fileName = new FileName(instanceName);
        }

        /// <summary>
        /// Gives the root element, or null when the file is missing or not well-formed.
        /// </summary>
        public XElement Read()
        {
            try
            {
                return XDocument.Load(m_fileName.Name).Root;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
