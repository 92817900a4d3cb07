/*
 * Exercises DbcXmlController and DbcXmlViewModel against activation files written to a fresh
 * temporary folder, which Dispose deletes. Each test instance gets its own random instance name.
 * That way, a file name saved by a view model is found by a controller built later under the same
 * name, and tests do not see each other's saved names. Errors are collected by type; the failures
 * here report type 3, the value of UiMessage.eType.Alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

using Quavoria.DsCanDecoderLib.DecoderSettings;

namespace Quavoria.Tests
{
    public class DbcXmlControllerTests : IDisposable
    {
        private const string cPlain =
            "<DbcXml><Message Name=\"Motor\" CanId=\"291\"><Signal Name=\"Speed\" AppSignalId=\"1\" Active=\"True\" /></Message></DbcXml>";

        /// <summary>
        /// Four messages: NoId has no CanId, ZeroId has CanId 0, and Battery has a mux switch with
        /// one multiplexed signal.
        /// </summary>
        private const string cActivation =
            "<DbcXml>" +
            "<Message Name=\"MotorStatus\" CanId=\"291\">" +
            "<Signal Name=\"Speed\" StartBit=\"0\" SignalSize=\"16\" />" +
            "<Signal Name=\"AnswerType\" StartBit=\"16\" SignalSize=\"8\" />" +
            "<Signal Name=\"ByteCount\" StartBit=\"24\" SignalSize=\"8\" />" +
            "</Message>" +
            "<Message Name=\"NoId\"><Signal Name=\"Lost\" /></Message>" +
            "<Message Name=\"ZeroId\" CanId=\"0\"><Signal Name=\"Lost\" /></Message>" +
            "<Message Name=\"Battery\" CanId=\"512\">" +
            "<Signal Name=\"Page\" MuxType=\"MuxSwitch\" />" +
            "<Signal Name=\"Voltage\" MuxType=\"Multiplexed\" MuxValue=\"1\" Active=\"True\" AppSignalId=\"4\" />" +
            "</Message>" +
            "</DbcXml>";

        private string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string m_instanceName = "QuavoriaTest" + Guid.NewGuid().ToString("N");
        private List<int> m_errorTypes = new List<int>();

        public DbcXmlControllerTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private void HandleError(string message, int type)
        {
            m_errorTypes.Add(type);
        }

        private string WriteActivationFile(string content)
        {
            string fileName = Path.Combine(m_folder, "activation.xml");
            File.WriteAllText(fileName, content);
            return fileName;
        }

        [Fact]
        public void SetFileNameLoadsTheFile()
        {
            string fileName = WriteActivationFile(cPlain);
            DbcXmlController controller = new DbcXmlController(m_instanceName, null, HandleError);

            // On success the loaded root is the DbcXml element, so Message is its direct child.
            Assert.True(controller.SetFileName(fileName));
            Assert.Equal(fileName, controller.GetFileName());
            Assert.Equal("Motor", (string)controller.XmlDbcContent.Element("Message").Attribute("Name"));

            // A missing file gives false.
            Assert.False(controller.SetFileName(Path.Combine(m_folder, "missing.xml")));
        }

        [Fact]
        public void ContentAsStringRoundTrips()
        {
            DbcXmlController controller = new DbcXmlController(m_instanceName, null, HandleError);
            // Nothing is loaded yet, so the content string is null.
            Assert.Null(controller.GetDbcXmlContent());

            Assert.True(controller.SetDbcXmlContent(cPlain));
            // The string comes back in XElement.ToString form, not as it was given.
            Assert.Equal(XElement.Parse(cPlain).ToString(), controller.GetDbcXmlContent());

            // Unclosed XML gives false and one error of type 3.
            Assert.False(controller.SetDbcXmlContent("<DbcXml><Message>"));
            Assert.Equal(new[] { 3 }, m_errorTypes);
        }

        [Fact]
        public void AnalyzeListsEditableSignalsAndSaveWritesThem()
        {
            string fileName = WriteActivationFile(cActivation);
            DbcXmlViewModel viewModel = new DbcXmlViewModel(m_instanceName);
            viewModel.AttachErrorMessageHandler(HandleError);
            Assert.True(viewModel.SetFileName(fileName));

            // Analysis returns false with two type-3 errors, yet still lists Speed and Voltage as
            // editable entries; AnswerType, ByteCount, the Page switch and both Lost signals are
            // not listed.
            Assert.False(viewModel.AnalyzeDbcFile());
            Assert.Equal(new[] { 3, 3 }, m_errorTypes);
            Assert.Equal(new[] { "Speed", "Voltage" }, viewModel.SignalEntries.Select(entry => entry.SignalName));
            // Analysis writes defaults into the XML: Speed, which had neither attribute, now
            // carries Active False and AppSignalId -1.
            XElement speed = viewModel.XmlDbcContent.Element("Message").Element("Signal");
            Assert.Equal("False", (string)speed.Attribute("Active"));
            Assert.Equal("-1", (string)speed.Attribute("AppSignalId"));

            // Editing the first entry changes the XML that SaveSettings then writes back to the
            // activation file.
            viewModel.SignalEntries[0].Active = true;
            viewModel.SignalEntries[0].AppSignalId = 7;
            viewModel.SaveSettings();

            XElement saved = XElement.Load(fileName).Element("Message").Element("Signal");
            Assert.Equal("True", (string)saved.Attribute("Active"));
            Assert.Equal("7", (string)saved.Attribute("AppSignalId"));
        }

        [Fact]
        public void ControllerStartsWithSavedFileAndHandlesControlActions()
        {
            string fileName = WriteActivationFile(cActivation);
            DbcXmlViewModel viewModel = new DbcXmlViewModel(m_instanceName);
            viewModel.SetFileName(fileName);
            // Saving stores the file name under m_instanceName, and the controller below picks it
            // up when it is constructed.
            viewModel.SaveSettings();

            List<int> decoderActions = new List<int>();
            DbcXmlController controller = new DbcXmlController(m_instanceName, decoderActions.Add, HandleError);
            Assert.Equal(fileName, controller.GetFileName());
            // All four messages stay in the content, including the two without a usable CanId.
            Assert.Equal(4, controller.XmlDbcContent.Elements("Message").Count());

            // Removing the messages in place shows that RevertBack reloads them rather than
            // keeping the edited tree.
            controller.XmlDbcContent.Elements("Message").Remove();
            controller.OnControlAction(DbcXmlController.eControlAction.RevertBack);
            Assert.Equal(4, controller.XmlDbcContent.Elements("Message").Count());
            // The view model is private, so reflection reads m_dbcViewModel to check that revert
            // also rebuilt its entry list.
            DbcXmlViewModel reverted = (DbcXmlViewModel)typeof(DbcXmlController)
                .GetField("m_dbcViewModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
            Assert.Equal(new[] { "Speed", "Voltage" }, reverted.SignalEntries.Select(entry => entry.SignalName));

            // Apply calls the decoder callback once, with 1.
            controller.OnControlAction(DbcXmlController.eControlAction.ApplySettingsToDecoder);
            Assert.Equal(new[] { 1 }, decoderActions);
        }
    }
}
