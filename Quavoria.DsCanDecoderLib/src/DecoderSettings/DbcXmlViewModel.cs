/*
 * Holds the activation XML in memory and the flat list of signal entries built from it, and keeps
 * the file name for reading and writing it back. Content arrives through ReadDbcFile or
 * SetDbcXmlContent; AnalyzeDbcFile must then run to rebuild SignalEntries. Each SignalEntry points
 * into the same XElement tree, so edits made through it change m_dbcContent directly and are what
 * WriteDbcFile saves.
 */
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;

using Quavoria.Project;
using Quavoria.IO;

namespace Quavoria.DsCanDecoderLib.DecoderSettings
{  
    public class DbcXmlViewModel
    {
        private string m_instanceName;
        private XmlFileReader m_dbcFile;
        /// <summary>
        /// Root element; null until a read or parse succeeds, and null again after a read that
        /// returns nothing.
        /// </summary>
        private XElement m_dbcContent;

        /// <summary>
        /// True only while the content came from a successful file read.
        /// </summary>
        private bool m_isFileBased;
        private bool m_autoSaveFile;

        private List<AppSignal> m_applicationSignals = null;

        public delegate void ErrorMessageHandler(string message, int type);
        private ErrorMessageHandler m_errorMessageHandler;

        public XElement XmlDbcContent
        {
            get
            {
                return m_dbcContent;
            }
        }

        public List<AppSignal> ApplicationSignals
        {
            get 
            {
                return m_applicationSignals;
            }
            set
            {
                // The converter is static and shared, so the last view model to set signals
                // defines the names every binding shows.
                m_applicationSignals = value;
                Converters.AppSignalIdNameConverter.BaseTable = value;
            }
        }
        

        public ObservableCollection<SignalEntry> SignalEntries
        {
            get;
            set;
        }

        public string DbcFileName
        {
            get 
            {
                return m_dbcFile.FileName.Name;
            }
        }

        public bool IsFileBased
        {
            get 
            {
                return m_isFileBased; 
            }
        }

        public bool AutoSaveFile
        {
            get
            {
                return m_autoSaveFile;
            }
            set 
            {
                m_autoSaveFile = value;
            }
        }

        public void AttachErrorMessageHandler(ErrorMessageHandler handler)
        {
            m_errorMessageHandler = handler;
        }
        
        public DbcXmlViewModel(string instanceName)
        {
            m_instanceName = instanceName;
            SignalEntries = new ObservableCollection<SignalEntry>();
            
            m_dbcFile = new XmlFileReader(m_instanceName + "FileReader");
            m_dbcFile.FileName.Filter = "Dbc Activation Xml file (*.xml)|*.xml";

            m_isFileBased = false;

            // Auto-save starts on; the dialog reads and changes it.
            m_autoSaveFile = true;
        }

        public bool AskForDbcFile()
        {
            return m_dbcFile.FileName.Browse();
        }

        /// <summary>
        /// Returns whether the file could be read; it does not analyse.
        /// </summary>
        public bool SetFileName(string fileName)
        {
            m_dbcFile.FileName.Name = fileName;
            return ReadDbcFile();
        }

        public string GetFileName()
        {
            return DbcFileName;
        }

        public bool SetDbcXmlContent(string content)
        {
            // Cleared before parsing, so even a failed parse leaves the content treated as not
            // file-based; the previous root is kept on failure.
            m_isFileBased = false;
            try
            {
                XDocument doc = XDocument.Parse(content);
                m_dbcContent = doc.Root;
            }
            catch (Exception e)
            {
                if (m_errorMessageHandler != null)
                {
                    m_errorMessageHandler("SetDbcXmlContent has incorrect content: " + e.ToString(), (int)UiMessage.eType.Alert);
                }
                else
                {
                    UiMessage.Display("SetDbcXmlContent has incorrect content: " + e.ToString(), UiMessage.eType.Alert);
                }
                return false;
            }
            return true;
        }

        public string GetDbcXmlContent()
        {
            // Null when nothing was loaded, rather than an empty string.
            if (m_dbcContent == null)
            {
                return null;
            }
            return m_dbcContent.ToString();
        }

        public void SaveSettings()
        {
            m_dbcFile.FileName.Serialize();
            WriteDbcFile();
        }

        /// <summary>
        /// Writes the current in-memory tree, including edits made through SignalEntry, to the
        /// reader's file name via a separate writer; returns false when there is no file name.
        /// </summary>
        public bool WriteDbcFile()
        {
            if (String.IsNullOrEmpty(m_dbcFile.FileName.Name))
            {
                
                return false;

            }
            XmlFileWriter fWriter = new XmlFileWriter(m_instanceName + "FileWriter");
            fWriter.FileName.Name = m_dbcFile.FileName.Name;            
            return fWriter.Write(m_dbcContent);
        }

        public bool ReadDbcFile()
        {
            m_dbcContent = m_dbcFile.Read();
            // A null result from the reader is taken as failure.
            m_isFileBased = (m_dbcContent != null);
            return m_isFileBased;
        }

        public bool AnalyzeDbcFile()
        {
            // No content leaves SignalEntries as they were, not cleared.
            if (m_dbcContent == null)
            {
                return false;
            }

            // Cleared first so repeated analyses do not duplicate entries.
            SignalEntries.Clear();

            return ExtractMessages();
        }

        /// <summary>
        /// Each direct Message child of the root is handled on its own: a bad message is reported
        /// and makes the result false, but the loop continues with the next one. Signals added
        /// before the failure in the same message stay in SignalEntries.
        /// </summary>
        protected bool ExtractMessages()
        {
            bool ok = true;

            //Iterate over all nodes and get Activation Signals
            var messagesQuery = from nodes in m_dbcContent.Elements("Message") select nodes;

            foreach (var aMessage in messagesQuery)
            {
                string messageName = "Unknown";
                try
                {
                    messageName = (string)aMessage.Attribute("Name");
                    if (messageName == null)
                    {
                        throw new Exception(string.Format("In {0}: Message [{1}]: no message name. {2}", "ActivationVM", "unknown", aMessage.ToString()));
                    }
                    // A CanId that is not an unsigned integer makes the cast throw, which lands in
                    // the same catch.
                    uint? msgCanId = (uint?)aMessage.Attribute("CanId");
                    if (msgCanId == null)
                    {
                        throw new Exception(string.Format("In {0}: Message [{1}]: no CanId. {2}", "ActivationVM", messageName, aMessage.ToString()));
                    }
                    else if (msgCanId <= 0)
                    {
                        throw new Exception(string.Format("In {0}: Message [{1}]: CanId equal or less than 0: {2}  {3}", "ActivationVM", messageName, msgCanId, aMessage.ToString()));
                    }
                    // Bit 31 is cleared when set, e.g. 0x80000123 becomes 0x123 (291); values up
                    // to 0x7FFFFFFF pass unchanged.
                    int canId = (int)((msgCanId > 0x7FFFFFFF) ? msgCanId & 0x7FFFFFFF : msgCanId);

                    // Multiplexer switches and the AnswerType and ByteCount signals are left out
                    // of the editable list.
                    var signal = from fs in (from nodes in aMessage.Elements("Signal") select nodes)
                                 where (string)fs.Attribute("MuxType") != "MuxSwitch" && (string)fs.Attribute("Name") != "AnswerType" && (string)fs.Attribute("Name") != "ByteCount"
                                 select fs;

                    foreach (XElement aSignal in signal)
                    {
                        SignalEntry singleSignal = new SignalEntry(canId, messageName, aSignal);
                        SignalEntries.Add(singleSignal);
                    }
                }
                catch (Exception e)
                {
                    // Errors go to the attached handler if any, otherwise to UiMessage.
                    if (m_errorMessageHandler != null)
                    {
                        m_errorMessageHandler("Message named " + messageName + " has incorrect Attributes: " + e.ToString(), (int)UiMessage.eType.Alert);
                    }
                    else
                    {
                        UiMessage.Display("Message named " + messageName + " has incorrect Attributes: " + e.ToString(), UiMessage.eType.Alert);
                    }
                    ok = false;
                }
            }
            return ok;
        }

    }
}
