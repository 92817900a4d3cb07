/*
 * Wraps a DbcXmlViewModel for the decoder: it loads activation XML from a file or a string,
 * analyses it into signal entries against a list of application signals, and opens the editor
 * dialog on the same view model. The dialog reports back through OnControlAction, which either
 * rebuilds the view model from the file or passes the apply action on to the decoder callback.
 * Error text goes to the optional handler given at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Quavoria.Project;
using Quavoria.DsCanDecoderLib.Utils;
using System.Xml.Linq;

namespace Quavoria.DsCanDecoderLib.DecoderSettings
{
    public class DbcXmlController
    {
        /// <summary>
        /// Replaced by each InitViewModel call, including a revert, so references to the previous
        /// instance go stale.
        /// </summary>
        private DbcXmlViewModel m_dbcViewModel;
        private string m_instanceName;

        public enum eControlAction { RevertBack, ApplySettingsToDecoder };
        private const int cApplySettingsToDecoder = 1;
        private const int cRevertBack = 0;

        public delegate void OnControlActionDelegate( eControlAction action);

        public delegate void OnDecoderActionDelegate(int action);
        protected OnDecoderActionDelegate m_decoderAction;

        public delegate void ErrorMessageHandler(string message, int type);
        private ErrorMessageHandler m_errorMessageHandler;

        public XElement XmlDbcContent
        {
            get
            {
                return m_dbcViewModel.XmlDbcContent;
            }
        }

        protected void HandleViewModelErrorMessage(string message, int type)
        {
            if (m_errorMessageHandler != null)
            {
                m_errorMessageHandler(message, type);
            }
        }

        /// <summary>
        /// Without a message handler, view-model errors are shown by the view model itself.
        /// </summary>
        public DbcXmlController(string instanceName, OnDecoderActionDelegate decoderAction)
        {
            m_instanceName = instanceName;
            m_decoderAction = decoderAction;
            InitViewModel();
        }

        public DbcXmlController(string instanceName, OnDecoderActionDelegate decoderAction, ErrorMessageHandler messageHandler)
        {
            m_instanceName = instanceName;
            m_decoderAction = decoderAction;
            m_errorMessageHandler = messageHandler;
            InitViewModel();

        }

        /// <summary>
        /// Builds a fresh view model and reads the file but does not analyse, so callers run
        /// AnalyzeDbcFile afterwards; AutoSaveFile starts again at true.
        /// </summary>
        private void InitViewModel()
        {
            m_dbcViewModel = new DbcXmlViewModel(m_instanceName);
            if (m_errorMessageHandler != null)
            {
                m_dbcViewModel.AttachErrorMessageHandler(HandleViewModelErrorMessage);
            }
            m_dbcViewModel.ReadDbcFile();
        }


        public bool AutoSaveFile
        {
            get
            {
                return m_dbcViewModel.AutoSaveFile;
            }
            set 
            {
                m_dbcViewModel.AutoSaveFile = value;
            }
        }

        /// <summary>
        /// Returns false if the file cannot be read, otherwise whether every message analysed
        /// without error.
        /// </summary>
        public bool SetFileName(string fileName)
        {
            if (!m_dbcViewModel.SetFileName(fileName))
            {
                return false;
            }
            return m_dbcViewModel.AnalyzeDbcFile();
        }

        public string GetFileName()
        {
            return m_dbcViewModel.GetFileName();
           
        }

        /// <summary>
        /// Same as SetFileName but parses the string; content from a string is not file-based, so
        /// the dialog disables its auto-save check box.
        /// </summary>
        public bool SetDbcXmlContent(string content)
        {
            if (!m_dbcViewModel.SetDbcXmlContent(content))
            {
                return false;
            }
            return m_dbcViewModel.AnalyzeDbcFile();
        }

        public String GetDbcXmlContent()
        {
            return m_dbcViewModel.GetDbcXmlContent();
        }


        /// <summary>
        /// Mutates the caller's list by putting a (-1, "-") placeholder at index 0, matching the
        /// converter's -1 case; passing the same list again adds a second placeholder. The list
        /// also becomes the shared converter's table.
        /// </summary>
        public void SetApplicationSignals(List<AppSignal> appSignalList)
        {
            appSignalList.Insert(0, new AppSignal(-1, "-", ""));
            m_dbcViewModel.ApplicationSignals = appSignalList;
            m_dbcViewModel.AnalyzeDbcFile();
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes; its buttons call OnControlAction in the
        /// meantime.
        /// </summary>
        public void ChangeSettings()
        {
            ActivationEditorDlg dlg = new ActivationEditorDlg();

            dlg.Bind(m_dbcViewModel, OnControlAction);
            dlg.ShowDialog();


        }

        /// <summary>
        /// RevertBack reloads from the file through a new view model, which keeps the application
        /// signals and is analysed again; ApplySettingsToDecoder forwards the value 1 to the
        /// decoder callback.
        /// </summary>
        public void OnControlAction(eControlAction action)
        {
            switch (action)
            {
                case eControlAction.RevertBack:
                    // Kept across the rebuild, because the new view model starts without
                    // application signals.
                    List<AppSignal> appSignals = m_dbcViewModel.ApplicationSignals;
                    InitViewModel();
                    if (appSignals != null)
                    {
                        m_dbcViewModel.ApplicationSignals = appSignals;
                    }
                    m_dbcViewModel.AnalyzeDbcFile();
                    break;
                case eControlAction.ApplySettingsToDecoder:
                    if (m_decoderAction != null)
                    {
                        m_decoderAction(cApplySettingsToDecoder);
                    }
                    break;
            }            
        }
    }
}
