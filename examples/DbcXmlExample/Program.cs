/*
 * Runs a console host for the DBC activation libraries: Main reads the file path given after /f,
 * builds a DbcXmlController under the instance name "DbcXmlExample" with that file, then sends it
 * the apply action. The controller's decoder callback, OnDecoderAction, runs a DbcXmlAnalyse over
 * the same controller. The analysis calls OnAddDbcMessage and OnAddDbcSignal for each message and
 * signal it passes on, and both print a line and accept it. Errors from the controller and the
 * analysis go to PrintError. The controller sits in a static field because OnDecoderAction
 * receives only an action number and still needs it.
 */
using System;

using Quavoria.Project.CmdLineArgs;
using Quavoria.DsCanDecoderLib.DbcXml;
using Quavoria.DsCanDecoderLib.DecoderSettings;

namespace Quavoria.DbcXmlExample
{
    /// <summary>
    /// Plays the host of both libraries: loads an activation file and, on "apply", prints each
    /// message and signal that a decoder would be handed.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Holds the /f switch and its help text; ParseArguments fills Data, and FullHelp becomes
        /// the usage text when no file is given.
        /// </summary>
        private static DataCommandLineArgument m_fileArgument = new DataCommandLineArgument("/f", "<file>  the DBC activation XML file");
        private static DbcXmlController m_dbcController;

        public static int Main(string[] args)
        {
            try
            {
                ParseArguments(args);
            }
            catch (CommandlineException e)
            {
                Console.WriteLine("Usage: DbcXmlExample " + e.Message);
                return 1;
            }

            // Assigned before any action is sent, since OnDecoderAction reads m_dbcController when
            // the apply step calls it.
            m_dbcController = new DbcXmlController("DbcXmlExample", OnDecoderAction, PrintError);
            // Exit code 1 when SetFileName returns false, so the apply step never runs.
            if (!m_dbcController.SetFileName(m_fileArgument.Data))
            {
                Console.WriteLine(String.Format("In {0}: {1} could not be loaded", "DbcXmlExample", m_fileArgument.Data));
                return 1;
            }
            // As the editor's OK button does.
            m_dbcController.OnControlAction(DbcXmlController.eControlAction.ApplySettingsToDecoder);
            // 0 is returned once the apply action has been sent; OnDecoderAction drops the Boolean
            // from Analyze, so the analysis result does not change the exit code.
            return 0;
        }

        private static void ParseArguments(string[] args)
        {
            // Stopping at i + 1 < args.Length keeps args[i + 1] in range, so a trailing /f with no
            // value is ignored; a repeated /f lets the later value win, e.g. { "/f", "a.xml",
            // "/f", "b.xml" } leaves Data as "b.xml".
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == m_fileArgument.CmdArgument)
                {
                    m_fileArgument.Data = args[i + 1];
                }
            }
            if (!m_fileArgument.HasData)
            {
                // Caught in Main, which prints this help after "Usage: DbcXmlExample " and returns
                // 1.
                throw new CommandlineException(m_fileArgument.FullHelp);
            }
        }

        private static void PrintError(string message, int type)
        {
            Console.WriteLine(String.Format("Error (type {0}): {1}", type, message));
        }

        /// <summary>
        /// The action number is not used; each call builds a fresh DbcXmlAnalyse over the
        /// controller.
        /// </summary>
        private static void OnDecoderAction(int action)
        {
            DbcXmlAnalyse analyse = new DbcXmlAnalyse(m_dbcController, OnAddDbcMessage, OnAddDbcSignal);
            analyse.AttachErrorMessageHandler(PrintError);
            analyse.Analyze();
        }

        private static bool OnAddDbcMessage(int canId, string name, int length, bool isMultiplexed,
            int startBitForMuxSwitch, int nrBitsOfMuxSwitch, bool isLittleEndian,
            uint muxStartByte, uint muxNrBytes, uint maskFirstByte, uint finalShiftRight)
        {
            Console.WriteLine(String.Format(
                "Message 0x{0:X} {1}: multiplexed {2}, mux start byte {3}, bytes {4}, mask 0x{5:X}, shift {6}",
                canId, name, isMultiplexed, muxStartByte, muxNrBytes, maskFirstByte, finalShiftRight));
            // Returning true accepts the message; DbcXmlAnalyseTests expects a false return, as
            // for "Refused", to count as a failed message.
            return true;
        }

        private static bool OnAddDbcSignal(int canId, int muxNr, string name, bool isMultiplexed,
            int startBit, int signalSize, bool isLittleEndian, bool isSigned,
            double factor, double offset, double minimum, double maximum, string unit,
            uint startByte, uint nrBytes, uint maskFirstByte, uint finalShiftRight,
            bool active, int dataId, int appSignalId)
        {
            Console.WriteLine(String.Format(
                "  Signal 0x{0:X} {1}: mux {2}, start byte {3}, bytes {4}, mask 0x{5:X}, shift {6}, factor {7}, offset {8}, unit \"{9}\", dataId {10}, AppSignalId {11}",
                canId, name, muxNr, startByte, nrBytes, maskFirstByte, finalShiftRight, factor, offset, unit, dataId, appSignalId));
            return true;
        }
    }
}
