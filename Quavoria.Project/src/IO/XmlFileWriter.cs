using System;
using System.Xml.Linq;

namespace Quavoria.IO
{
    /// <summary>
    /// Writes an XML element to the file named by FileName.
    /// </summary>
    public class XmlFileWriter
    {
        private FileName m_fileName;

        public FileName FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public XmlFileWriter(string instanceName)
        {
            m_fileName = new FileName(instanceName);
        }

        /// <summary>
        /// Saves the element; false when the file can't be written.
        /// </summary>
        public bool Write(XElement content)
        {
            try
            {
                content.Save(m_fileName.Name);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
