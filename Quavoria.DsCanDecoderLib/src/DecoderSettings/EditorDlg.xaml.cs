/*
 * Modal editor dialog around a DbcXmlViewModel shared with DbcXmlController. Bind must run before
 * the window is shown, since activation refreshes the status from the view model. OK and Apply
 * save to file when auto-save is checked and then ask the controller to apply settings to the
 * decoder; Cancel reloads from file and asks for a revert; Browse and Revert reload the file in
 * place.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Quavoria.DsCanDecoderLib.DecoderSettings
{
    public partial class ActivationEditorDlg : Window
    {
        DbcXmlViewModel m_activationVm;
        DbcXmlController.OnControlActionDelegate m_onControlAction;

        public ActivationEditorDlg()
        {
            InitializeComponent();

                       

        }

        public void Bind(DbcXmlViewModel activationVm, DbcXmlController.OnControlActionDelegate onControlAction)
        {
            m_activationVm = activationVm;
            m_onControlAction = onControlAction;
            this.EditActivationList.Bind(activationVm);
            
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DisplayStatus();
        }
        private void DisplayStatus()
        {
            // Revert and Cancel are only usable when both a file name and loaded content exist.
            if (!String.IsNullOrEmpty(m_activationVm.DbcFileName) && m_activationVm.XmlDbcContent != null)
            {
                ActivationFileName.Text = m_activationVm.DbcFileName;
                RevertBtn.IsEnabled = true;
                CancelBtn.IsEnabled = true;
            }
            else
            {
                ActivationFileName.Text = "↑ Select DBC/XML file";
                RevertBtn.IsEnabled = false;
                CancelBtn.IsEnabled = false;
            }
            AutoSaveCheck.IsChecked = m_activationVm.AutoSaveFile;
            // Auto-save is only offered for content read from a file.
            AutoSaveCheck.IsEnabled = m_activationVm.IsFileBased;
        }


        //   OK button
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The check box value is written back to the view model before deciding whether to
            // save.
            m_activationVm.AutoSaveFile = (bool)AutoSaveCheck.IsChecked;
            if (m_activationVm.AutoSaveFile)
            {
                m_activationVm.SaveSettings();
            }            
            if (m_onControlAction != null)
            {
                m_onControlAction(DbcXmlController.eControlAction.ApplySettingsToDecoder);
            }
            Close();
        }

        //   Apply button
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            m_activationVm.AutoSaveFile = (bool)AutoSaveCheck.IsChecked;
            if (m_activationVm.AutoSaveFile)
            {
                m_activationVm.SaveSettings();
            }
            
            // Apply keeps the dialog open, so the status is refreshed here.
            DisplayStatus();
            if (m_onControlAction != null)
            {
                m_onControlAction(DbcXmlController.eControlAction.ApplySettingsToDecoder);
            }
        }

        //   Cancel button
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Rereading discards edits made to the in-memory tree through the signal entries.
            if (m_activationVm.IsFileBased)
            {
                m_activationVm.ReadDbcFile();
                m_activationVm.AnalyzeDbcFile();
            }
            if (m_onControlAction != null)
            {
                // The controller then rebuilds its own view model from the file as well.
                m_onControlAction(DbcXmlController.eControlAction.RevertBack);
            }
            Close();
        }

        private void ActivationFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            if (!m_activationVm.AskForDbcFile())
            {
                return;
            }
            // A failed read leaves the content null; the status is refreshed on the next
            // activation.
            if (!m_activationVm.ReadDbcFile())
            {
                return;
            }
            m_activationVm.AnalyzeDbcFile();

            DisplayStatus();
        }
        private void RevertBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the file over any unsaved edits.
            if (!m_activationVm.ReadDbcFile())
            {
                return;
            }
            m_activationVm.AnalyzeDbcFile();

            DisplayStatus();
        }
    }
}
