using System;
using System.IO;

using Quavoria.Project;

namespace Quavoria.IO
{
    /// <summary>
    /// The name of a file with its dialog filter. Serialize stores the name under InstanceName,
    /// and the constructor reads it back, so the choice outlives the program.
    /// </summary>
    public class FileName : ISerializableObject
    {
        private string m_instanceName;
        private string m_name = "";
        private string m_filter = "";

        public string InstanceName
        {
            get
            {
                return m_instanceName;
            }
            set
            {
                m_instanceName = value;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public string Filter
        {
            get
            {
                return m_filter;
            }
            set
            {
                m_filter = value;
            }
        }

        public FileName(string instanceName)
        {
            m_instanceName = instanceName;
            if (File.Exists(SettingsFile))
            {
                m_name = File.ReadAllText(SettingsFile);
            }
        }

        /// <summary>
        /// One small file per instance in the "Quavoria" folder of the application data.
        /// </summary>
        private string SettingsFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Quavoria", m_instanceName);
            }
        }

        public void Serialize()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, m_name);
        }

        /// <summary>
        /// Lets the user pick a file; false when the dialog is cancelled and the name stays.
        /// </summary>
        public bool Browse()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = m_filter;
            dlg.FileName = m_name;
            if (dlg.ShowDialog() != true)
            {
                return false;
            }
            m_name = dlg.FileName;
            return true;
        }
    }
}
