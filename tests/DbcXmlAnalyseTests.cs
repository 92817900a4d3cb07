/*
 * Drives DbcXmlAnalyse over inline DbcXml content and records every message and signal it hands to
 * the callbacks as space-joined strings, along with every error type it reports. Analyze builds a
 * controller under a fresh random instance name, loads the content as a string, and returns the
 * analysis result. The first test pins the byte layout computed for active signals. The second
 * checks which messages are skipped and which fail, and that the analysis then returns false.
 */
using System;
using System.Collections.Generic;
using Xunit;

using Quavoria.Project;
using Quavoria.DsCanDecoderLib.DbcXml;
using Quavoria.DsCanDecoderLib.DecoderSettings;

namespace Quavoria.Tests
{
    public class DbcXmlAnalyseTests
    {
        /// <summary>
        /// Shared signal attributes: big-endian, unsigned, factor 1, offset 0, range 0 to 1, empty
        /// unit.
        /// </summary>
        private const string cLayout = "ByteOrder=\"BigEndian\" ValueType=\"Unsigned\" Factor=\"1\" Offset=\"0\" Minimum=\"0\" Maximum=\"1\" Unit=\"\"";

        private List<string> m_messages = new List<string>();
        private List<string> m_signals = new List<string>();
        private List<int> m_errorTypes = new List<int>();

        private void HandleError(string message, int type)
        {
            m_errorTypes.Add(type);
        }

        private bool AddMessage(int canId, string name, int length, bool isMultiplexed, int startBitForMuxSwitch,
            int nrBitsOfMuxSwitch, bool isLittleEndian, uint muxStartByte, uint muxNrBytes, uint maskFirstByte, uint finalShiftRight)
        {
            m_messages.Add(String.Join(" ", canId, name, length, isMultiplexed, startBitForMuxSwitch, nrBitsOfMuxSwitch,
                isLittleEndian, muxStartByte, muxNrBytes, maskFirstByte, finalShiftRight));
            // Rejecting the message named "Refused" lets the second test see how the analysis
            // treats a refused message.
            return name != "Refused";
        }

        private bool AddSignal(int canId, int muxNr, string name, bool isMultiplexed, int startBit, int signalSize,
            bool isLittleEndian, bool isSigned, double factor, double offset, double minimum, double maximum, string unit,
            uint startByte, uint nrBytes, uint maskFirstByte, uint finalShiftRight, bool active, int dataId, int appSignalId)
        {
            // The unit sits between Booleans and numbers, so an empty unit shows as a double space
            // in the expected strings.
            m_signals.Add(String.Join(" ", canId, muxNr, name, isMultiplexed, isLittleEndian, isSigned, unit,
                startByte, nrBytes, maskFirstByte, finalShiftRight, dataId, appSignalId));
            return true;
        }

        private bool Analyze(string messages)
        {
            // No decoder callback is given; these tests never send a control action.
            DbcXmlController controller = new DbcXmlController("QuavoriaTest" + Guid.NewGuid().ToString("N"), null, HandleError);
            controller.SetDbcXmlContent("<DbcXml>" + messages + "</DbcXml>");
            DbcXmlAnalyse analyse = new DbcXmlAnalyse(controller, AddMessage, AddSignal);
            analyse.AttachErrorMessageHandler(HandleError);
            return analyse.Analyze();
        }

        [Fact]
        public void ActiveMessagesReachTheCallbacksWithTheirLayout()
        {
            // CanId 2147483939 is expected back as 291: 2147483939 - 2147483648 = 291, so bit 31
            // is cleared. Spare has no Active attribute and is not handed on. Plain is active but
            // has no MuxType inside a multiplexed message, and it is not handed on either.
            Assert.True(Analyze(
                "<Message Name=\"Motor\" CanId=\"2147483939\">" +
                "<Signal Name=\"Speed\" StartBit=\"10\" SignalSize=\"16\" Active=\"True\" AppSignalId=\"1\" " + cLayout + " />" +
                "<Signal Name=\"Spare\" StartBit=\"0\" SignalSize=\"8\" " + cLayout + " />" +
                "<Signal Name=\"Temp\" StartBit=\"23\" SignalSize=\"8\" ByteOrder=\"LittleEndian\" ValueType=\"Signed\" Factor=\"1\" Offset=\"-40\" Minimum=\"-40\" Maximum=\"87\" Unit=\"degC\" Active=\"True\" AppSignalId=\"2\" />" +
                "</Message>" +
                "<Message Name=\"Battery\" CanId=\"512\">" +
                "<Signal Name=\"Page\" MuxType=\"MuxSwitch\" StartBit=\"0\" SignalSize=\"8\" " + cLayout + " />" +
                "<Signal Name=\"Voltage\" MuxType=\"Multiplexed\" MuxValue=\"1\" StartBit=\"8\" SignalSize=\"12\" Active=\"True\" AppSignalId=\"3\" " + cLayout + " />" +
                "<Signal Name=\"Plain\" StartBit=\"0\" SignalSize=\"8\" Active=\"True\" AppSignalId=\"5\" " + cLayout + " />" +
                "</Message>" +
                "<Message Name=\"BatteryLe\" CanId=\"513\">" +
                "<Signal Name=\"Page\" MuxType=\"MuxSwitch\" StartBit=\"0\" SignalSize=\"8\" ByteOrder=\"LittleEndian\" />" +
                "<Signal Name=\"Voltage\" MuxType=\"Multiplexed\" MuxValue=\"1\" StartBit=\"8\" SignalSize=\"12\" Active=\"True\" AppSignalId=\"3\" " + cLayout + " />" +
                "</Message>"));

            // Here only the multiplexed messages report length 8, while Motor reports 0. Battery's
            // big-endian 8-bit switch at bit 0 gives start byte 0, 1 byte, mask 255, shift 0.
            // BatteryLe's little-endian switch at the same bit is reported with start bit 7.
            Assert.Equal(new[]
            {
                "291 Motor 0 False 0 0 False 0 0 0 0",
                "512 Battery 8 True 0 8 False 0 1 255 0",
                "513 BatteryLe 8 True 7 8 True 0 1 255 0"
            }, m_messages);
            // dataId counts the signals handed on, 0 to 3 in order, while AppSignalId comes from
            // the XML. muxNr is the MuxValue for multiplexed signals; for Motor's plain signals it
            // equals their position in the message (Speed 0, Temp 2). Speed at bit 10, 16 bits,
            // big-endian, yields start byte 3, 3 bytes, mask 3, shift 2.
            Assert.Equal(new[]
            {
                "291 0 Speed False False False  3 3 3 2 0 1",
                "291 2 Temp False True True degC 2 1 255 0 1 2",
                "512 1 Voltage True False False  2 2 15 0 2 3",
                "513 1 Voltage True False False  2 2 15 0 3 3"
            }, m_signals);
            Assert.Empty(m_errorTypes);
        }

        [Fact]
        public void InactiveMessagesAreSkippedAndBadOnesFail()
        {
            string signal = "StartBit=\"0\" SignalSize=\"8\" Active=\"True\" AppSignalId=\"1\" ";
            // Idle has no active signal, and Unassigned's active signal has no AppSignalId;
            // neither reaches AddMessage. NoFactor lacks Factor, WideMux's switch spans 16 bits
            // from bit 4, and AddMessage refuses Refused, so only Good gets a signal through.
            Assert.False(Analyze(
                "<Message Name=\"Idle\" CanId=\"1\"><Signal Name=\"A\" " + cLayout + " /></Message>" +
                "<Message Name=\"Unassigned\" CanId=\"2\"><Signal Name=\"A\" StartBit=\"0\" SignalSize=\"8\" Active=\"True\" " + cLayout + " /></Message>" +
                "<Message Name=\"NoFactor\" CanId=\"3\"><Signal Name=\"A\" " + signal + "ByteOrder=\"BigEndian\" ValueType=\"Unsigned\" Offset=\"0\" Minimum=\"0\" Maximum=\"1\" Unit=\"\" /></Message>" +
                "<Message Name=\"WideMux\" CanId=\"4\">" +
                "<Signal Name=\"Page\" MuxType=\"MuxSwitch\" StartBit=\"4\" SignalSize=\"16\" " + cLayout + " />" +
                "<Signal Name=\"A\" MuxType=\"Multiplexed\" MuxValue=\"0\" " + signal + cLayout + " />" +
                "</Message>" +
                "<Message Name=\"Refused\" CanId=\"5\"><Signal Name=\"A\" " + signal + cLayout + " /></Message>" +
                "<Message Name=\"Good\" CanId=\"6\"><Signal Name=\"A\" " + signal + cLayout + " /></Message>"));

            // NoFactor reaches AddMessage but none of its signals reaches AddSignal; WideMux
            // reaches neither.
            Assert.Equal(new[] { "NoFactor", "Refused", "Good" }, m_messages.ConvertAll(message => message.Split(' ')[1]));
            // Good's signal gets dataId 0, so no skipped or failed signal used up a number before
            // it.
            Assert.Equal(new[] { "6 0 A False False False  0 1 255 0 0 1" }, m_signals);
            int error = (int)UiMessage.eType.ERROR;
            // ERROR is 0, the first member of UiMessage.eType; exactly three such reports are
            // expected.
            Assert.Equal(new[] { error, error, error }, m_errorTypes);
        }
    }
}
