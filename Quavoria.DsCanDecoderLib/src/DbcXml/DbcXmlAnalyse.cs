/*
 * Walks an XML description of CAN messages and signals and hands each usable message and signal to
 * two callbacks given at construction. Analyze goes through the Message elements and keeps a
 * message only if at least one of its candidate signals is active. For a kept message,
 * BuildMuxMessage or BuildNonMuxMessage registers it, and then AddSignal registers each of its
 * signals. PrepareConversion turns a start bit, size and byte order into a start byte, byte count,
 * first-byte mask and right shift, and both kinds of callback receive these. Missing attributes,
 * or a callback returning false, raise exceptions that Analyze catches per message and reports;
 * the overall result becomes false while the remaining messages are still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Quavoria.DsCanDecoderLib.DecoderSettings;

namespace Quavoria.DsCanDecoderLib.DbcXml
{
    public class DbcXmlAnalyse
    {
        /// <summary>
        /// Receives the error text and the UiMessage.eType value cast to int. When a handler is
        /// attached, Analyze calls it instead of UiMessage.Display.
        /// </summary>
        public delegate void ErrorMessageHandler(string message, int type);
        private ErrorMessageHandler m_errorMessageHandler = null;

        /// <summary>
        /// Called once for each kept message, before any of its signals. Returning false makes the
        /// builder throw, and Analyze reports that as a failed message. For messages without a
        /// switch, every mux-related argument is zero and isMultiplexed is false.
        /// </summary>
        public delegate bool OnAddDbcMessage(
            int canId,
            string name,
            int length,
            bool isMultiplexed,
            int startBitForMuxSwitch,
            int nrBitsOfMuxSwitch,
            bool isLittleEndian,
            uint muxStartByte,
            uint muxNrBytes,
            uint maskFirstByte,
            uint finalShiftRight);

        /// <summary>
        /// Called once for each active signal, after its message. dataId is a running counter
        /// across one Analyze run, and muxNr is the MuxValue or, when that is absent, the signal's
        /// position among the message's selected signals.
        /// </summary>
        public delegate bool OnAddDbcSignal(
            int canId,
            int muxNr,
            string name,
            bool isMultiplexed,
            int startBit,
            int signalSize,
            bool isLittleEndian,
            bool isSigned,
            double factor,
            double offset,
            double minimum,
            double maximum,
            string unit,
            uint startByte,
            uint nrBytes,
            uint maskFirstByte,
            uint finalShiftRight,
            bool active,
            int dataId,
            int appSignalId);

        const uint e_decodeUniversal = 0;
        const uint e_decodeBytes = 1;
        const uint e_muxUniversal = 0;
        const uint e_muxBytes = 1;

        XElement m_dbcContent;
        OnAddDbcMessage m_addDbcMessage;
        OnAddDbcSignal m_addDbcSignal;
        /// <summary>
        /// Reset to 0 at the start of each Analyze and post-incremented on every signal callback,
        /// so data ids run 0, 1, 2… across all messages of one run.
        /// </summary>
        protected int m_dataIdCounter;

        public DbcXmlAnalyse(
            DbcXmlController dbcController,
            OnAddDbcMessage addDbcMessage,
            OnAddDbcSignal addDbcSignal
            )
        {

            // The XML element is taken once here; Analyze reads its Message children and returns
            // false when it is null.
            this.m_dbcContent = dbcController.XmlDbcContent;

            this.m_addDbcMessage = addDbcMessage;
            this.m_addDbcSignal = addDbcSignal;
        }

        // attach the handler to show an user message, if not
        // Quavoria.Project.UiMessage.Display is used
        public void AttachErrorMessageHandler(
            ErrorMessageHandler handler
            )
        {
            // Only one handler is held, so a later call replaces the earlier one, and passing null
            // brings back the UiMessage.Display fallback.
            m_errorMessageHandler = handler;
        }

        public bool Analyze()
        {

            if (m_dbcContent == null)
            {
                // Nothing is reported in this case; the caller only sees false.
                return false; // no file or content
            }

            m_dataIdCounter = 0;

            // Stays true unless some message fails, and a failure does not stop the remaining
            // messages.
            bool ret = true;

            //
            // the canIdNode "Message" is required, otherwise nothing happens
            // (the enumerator will be empty)
            //
            IEnumerable<XElement> nodes =
                from canIdNode
                in m_dbcContent.Elements("Message")
                select canIdNode;

            // The signal queries below are lazy LINQ, so they are evaluated again each time they
            // are iterated; selectedSignals is walked once for the active check and again when
            // signals are added.
            foreach (XElement canIdNode in nodes)
            {
                // already defined here to allow messages in
                // exception handling
                string name = "Unknown";
                try
                {
                    // Explicit XAttribute casts give null when the attribute is missing, but a
                    // malformed number or bool throws a FormatException, which reaches the catch
                    // below just like the explicit errors.
                    name = (string)canIdNode.Attribute("Name");
                    if (name == null)
                        throw new Exception(
                            String.Format(
                            "In {0}: Message [{1}]: no message name. {2}",
                            "DbcXmlAnalyse",
                            "unknown",
                            canIdNode.ToString()
                            )
                        );

                    uint? canIdE = (uint?)canIdNode.Attribute("CanId");
                    if (canIdE == null)
                        throw new Exception(
                            String.Format(
                            "In {0}: Message [{1}]: no CanId. {2}",
                            "DbcXmlAnalyse",
                            name,
                            canIdNode.ToString()
                            )
                        );

                    // Clears the top bit so the id fits a non-negative int; for example,
                    // 0x80000123 becomes 0x123.
                    int canId = (int)(canIdE & 0x7fffffff);

                    //
                    // If loop detects that a MuxSwitch element exists,
                    // we add to the message the MuxSwitch bytes
                    //
                    IEnumerable<XElement> signals =
                        from signalNode
                        in canIdNode.Elements("Signal")
                        select signalNode;

                    IEnumerable<XElement> muxSwitches =
                        from mux
                        in signals
                        where (string)mux.Attribute("MuxType") == "MuxSwitch"
                        select mux;

                    // Any() stops at the first switch; if a message carries several switches, only
                    // the first one is used further down.
                    bool hasMuxSwitches = muxSwitches.Any();

                    //
                    // Different types of signals (depending on the mux)
                    //
                    IEnumerable<XElement> selectedSignals;
                    // With a switch present, only signals marked Multiplexed are decoded, so the
                    // switch itself and any plain signals are left out. Without a switch, every
                    // Signal element is taken.
                    if (hasMuxSwitches)
                    {
                        selectedSignals =
                            from signal
                            in signals
                            where (string)signal.Attribute("MuxType") == "Multiplexed"
                            select signal;
                    }
                    else
                    {
                        selectedSignals =
                            from signal
                            in signals
                            select signal;
                    }
                    // enough if one signal is active
                    bool signalsActive = false;

                    // A signal counts as active only when Active is true and AppSignalId is
                    // something other than -1; one such signal keeps the whole message.
                    foreach (XElement signal in selectedSignals)
                    {
                        signalsActive |= IsSignalActive(signal, canId);
                        if (signalsActive)
                        {
                            break; // loop one is enough
                        }
                    }

                    // if signals are not active do not integrate this
                    // message
                    if (!signalsActive)
                    {
                        // A skipped message leaves the return value unchanged and produces no
                        // message or signal callbacks.
                        continue; // to the next message
                    }

                    //
                    // There is only one mux switch is allowed
                    //
                    if (hasMuxSwitches)
                    {
                        // The switch decides the message's mux layout, while the Multiplexed
                        // signals are added afterwards with their own MuxValue.
                        BuildMuxMessage(canId, name, muxSwitches.First()); // first: the only one
                    }
                    // no mux switches available
                    else
                    {
                        BuildNonMuxMessage(canId, name);
                    }


                    //
                    // Add the Conversions
                    // 
                    int idx = 0;
                    // The message is registered before its signals. If a signal then throws, the
                    // message and any earlier signals stay registered and Analyze marks the run as
                    // failed. idx counts every selected signal, including inactive ones that
                    // AddSignal refuses, so it is the signal's position in the list rather than
                    // the number added.
                    foreach (XElement signal in selectedSignals)
                    {
                        AddSignal(signal, canId, idx++);
                    }

                }
                catch (Exception ex)
                {

                    // check if there is a handler set
                    if (m_errorMessageHandler != null)
                    {
                        // ex.ToString includes the exception type and the stack trace, not just
                        // the message text.
                        m_errorMessageHandler(
                            "Message named " + name + " has incorrect Attributes: " +
                            ex.ToString(),
                           (int)Quavoria.Project.UiMessage.eType.ERROR);
                    }
                    else
                    {
                        Quavoria.Project.UiMessage.Display(
                            "Message named " + name + " has incorrect Attributes: " +
                            ex.ToString(),
                            Quavoria.Project.UiMessage.eType.ERROR);
                    }

                    // Marks the whole run as failed; the loop carries on with the next Message
                    // element.
                    ret = false;
                    continue;
                }

            } // for all<canIdNode>

            // error occured?
            return ret;
        }

        /// <summary>
        /// Reads StartBit, SignalSize and ByteOrder of the switch signal, converts them with
        /// PrepareConversion and registers the message as multiplexed. The switch size is passed
        /// both as the message length and as the switch bit count.
        /// </summary>
        public void BuildMuxMessage(
            int? canId,
            string messageName,
            XElement muxSwitch)
        {

            //
            // Get the start bit of the mux
            //
            int? muxStartBit = (int?)muxSwitch.Attribute("StartBit");
            if (muxStartBit == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Message [{1}]: no start bit. {2}",
                    "DbcXmlAnalyse",
                    messageName,
                    muxSwitch.ToString()
                    )
                );

            //
                    // Get the size of the mux
                    //
            int? muxSize = (int?)muxSwitch.Attribute("SignalSize");
            if (muxSize == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Message [{1}]: no signal size. {2}",
                    "DbcXmlAnalyse",
                    messageName,
                    muxSwitch.ToString()
                    )
                );

            //
            // get byte order
            //
            string byteOrderS = (string)muxSwitch.Attribute("ByteOrder");
            bool isLittleEndian;

            // "LittleEndian" calculation is different: startbit is the
            // last bit (at the end of the file, the second param muxStartBit
            // just the end position is needed
            if (byteOrderS == "LittleEndian")
            {
                // This changes the start bit passed both to PrepareConversion and to the callback.
                // For example, StartBit 4 with size 8 becomes 11, the switch's last bit.
                muxStartBit += muxSize - 1;
            }

            // A missing ByteOrder is not an error here; it is treated as big endian, like any
            // value other than LittleEndian.
            isLittleEndian = byteOrderS == "LittleEndian";

            uint
                startByte,
                nrBytes,
                maskFirstByte,
                finalShiftRight;

            // Example: little endian, StartBit 4, size 8, so the start bit is 11. That gives
            // startByte 1, mask 0x0F, finalShiftRight 4 and nrBytes 2.
            PrepareConversion(
                (uint)muxSize,
                (uint)muxStartBit,
                isLittleEndian,
                out startByte,
                out nrBytes,
                out maskFirstByte,
                out finalShiftRight
            );

            // Switch values may span at most two bytes. The check runs after the conversion, so a
            // switch whose bits straddle three bytes is refused as well: big endian StartBit 7
            // with size 10 gives endBit 16 and nrBytes 3.
            if (nrBytes > 2)
            {
                throw new Exception(
                    String.Format(
                    "In {0}: Message [{1}]: Too many mux bytes {2}",
                    "DbcXmlAnalyse",
                    messageName,
                    muxSwitch.ToString()
                    )
                );
            }

            if (!
                m_addDbcMessage(
                    (int)canId,
                    messageName,
                    (int)muxSize,
                    true, // There are multiplexed Signals
                    (int)muxStartBit,
                    (int)muxSize,
                    isLittleEndian,
                    startByte,
                    nrBytes,
                    maskFirstByte,
                    finalShiftRight
                )
               )
                throw new Exception(
                    String.Format(
                    "In {0}: Message [{1}]: Message could not be added. {2}",
                    "DbcXmlAnalyse",
                    messageName,
                    muxSwitch.ToString()
                    )
                );
        }

        /// <summary>
        /// Registers a message without a switch; all switch-related arguments are zero, including
        /// the length.
        /// </summary>
        public void BuildNonMuxMessage(
            int? canId,
            string messageName)
        {

            //
            // No mux required, we use the dummy function parameters
            //
            if (
                !m_addDbcMessage(
                    (int)canId,
                    messageName,
                    0, // 0
                    false, // no multiplex
                    0, // 0
                    0,
                    false, // lit endian
                    0, // s byte
                    0, // n bytes
                    0, // mask
                    0  // shr
                )

                )
                throw new Exception(
                    String.Format(
                    "In {0}: Message [{1}]: Message could not be added. ",
                    "DbcXmlAnalyse",
                    messageName
                    )
                );
        }

        /// <summary>
        /// check if Signal is active (avoid message too)
        /// </summary>
        public bool IsSignalActive(
                            XElement signal,
                            int canId
                            )
        {
            //
            // active Signal?
            //
            int? appSignalId = (int?)signal.Attribute("AppSignalId");
            // An explicit AppSignalId of -1 counts the same as a missing one.
            if (appSignalId == null)
                appSignalId = -1;

            bool? activeE = (bool?)signal.Attribute("Active");
            if (activeE == null)
                activeE = false;

            if ((bool)activeE)
            {
                if (appSignalId != -1)
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Returns false without any callback for inactive signals, using the same
        /// Active/AppSignalId rule as IsSignalActive. Otherwise every attribute except MuxValue is
        /// mandatory and a missing one throws, and a refused callback throws too, so true means the
        /// signal was registered.
        /// </summary>
        public bool AddSignal(
                               XElement signal,
                               int canId,
                               int idx
                               )
        {
            //
            // active Signal?
            //
            bool? activeE = (bool?)signal.Attribute("Active");
            if (activeE == null)
                activeE = false;

            //
            // task number (valid signals)
            //
            int? appSignalId = (int?)signal.Attribute("AppSignalId");
            if (appSignalId == null)
                appSignalId = -1;

            if (!(bool)activeE)
            {
                return false;
            }

            if (appSignalId == -1)
            {
                return false;
            }


            // is signal mux switch or muxed?
            bool isMultiplexed = true;

            //
            // Get signal name
            //
            string ssName = (string)signal.Attribute("Name");
            if (ssName == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: No Name. {2}",
                    "DbcXmlAnalyse",
                    "Unknown",
                    signal.ToString()
                    )
                );

            //
            // get mux value of signal
            //
            int? muxValue = (int?)signal.Attribute("MuxValue");
            if (muxValue == null)
            {
                // Without MuxValue, the signal is marked non-multiplexed and its position idx goes
                // into the mux slot instead; for example, the third signal of a plain message gets
                // muxNr 2.
                muxValue = idx;
                isMultiplexed = false; // no mux
            }

            //
            // Get start bit of signal
            //
            int? startBitE = (int?)signal.Attribute("StartBit");
            if (startBitE == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no start bit. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            //
            // Get signal size
            //
            int? signalSize = (int?)signal.Attribute("SignalSize");
            if (signalSize == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no signal size. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            //
            // get byte order, it needs to be in the file
            //
            string byteOrderS = (string)signal.Attribute("ByteOrder");
            if (byteOrderS == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no ByteOrder. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );
            
            // Any ByteOrder other than LittleEndian, including unexpected text, is treated as big
            // endian.
            bool isLittleEndian = (byteOrderS == "LittleEndian");
            //
            // get value type
            //
            string valueTypeS = (string)signal.Attribute("ValueType");
            if (valueTypeS == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no ValueType. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            // Only the exact text Signed gives a signed signal; any other value is unsigned.
            bool isSigned = (valueTypeS == "Signed");

            //
            // Get signal factor (it is a double)
            //
            double? factorE = (double?)signal.Attribute("Factor");
            if (factorE == null)
                throw new Exception(
                        String.Format(
                        "In {0}: Signal [{1}]: no Factor. {2}",
                        "DbcXmlAnalyse",
                        ssName,
                        signal.ToString()
                        )
                    );

            //
            // Offset (double)
            //
            double? offsetE = (double?)signal.Attribute("Offset");
            if (offsetE == null)
                throw new Exception(
                        String.Format(
                        "In {0}: Signal [{1}]: no Offset. {2}",
                        "DbcXmlAnalyse",
                        ssName,
                        signal.ToString()
                        )
                    );
            //
            // Minimum
            //
            double? minimumE = (double?)signal.Attribute("Minimum");
            if (minimumE == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no Minimum. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            //
            // Maximum
            //
            double? maximumE = (double?)signal.Attribute("Maximum");
            if (maximumE == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no Maximum. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            //
            // Unit
            //
            string unit = (string)signal.Attribute("Unit");
            if (unit == null)
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: no Unit. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            
            //
            // Calculate byte positions and shift
            //
            uint
                startByte,
                nrBytes,
                maskFirstByte,
                finalShiftRight;

            // Example: big endian, StartBit 10, size 16. That gives endBit 25, startByte 3, mask
            // 0x03, finalShiftRight 2 and nrBytes 3.
            PrepareConversion(
                (uint)signalSize,
                (uint)startBitE,
                isLittleEndian,
                out startByte,
                out nrBytes,
                out maskFirstByte,
                out finalShiftRight
            );

            // Arguments are evaluated before the call, so m_dataIdCounter advances even when the
            // callback returns false and the signal throws.
            if (
                !m_addDbcSignal(
                    canId,
                    (int)muxValue,
                    ssName,    
                    isMultiplexed,
                    (int)startBitE,
                    (int)signalSize,
                    isLittleEndian,
                    isSigned,
                    (double)factorE,
                    (double)offsetE,
                    (double)minimumE,
                    (double)maximumE,
                    unit,
                    startByte,
                    nrBytes,
                    maskFirstByte,
                    finalShiftRight, 
                    (bool)activeE,
                    m_dataIdCounter++,
                   (int)appSignalId
                )
                )
                throw new Exception(
                    String.Format(
                    "In {0}: Signal [{1}]: Signal can not be added. {2}",
                    "DbcXmlAnalyse",
                    ssName,
                    signal.ToString()
                    )
                );

            // Only reached after the callback accepted the signal.
            return true;
        }

        /// <summary>
        /// Computes four values. startByte is the byte holding the reference bit endBit, and
        /// maskFirstByte keeps that byte's (endBit mod 8)+1 low bits. nrBytes counts the bytes the
        /// field touches, and finalShiftRight is 8 minus the leftover bits beyond the first byte
        /// (mod 8), or 0 when there are none. The result depends only on the three inputs.
        /// </summary>
        private void PrepareConversion(
            uint signalSize,
            uint startBit,
            bool isLittleEndian,
            out uint startByte,
            out uint nrBytes,
            out uint maskFirstByte,
            out uint finalShiftRight
            )
        {
            startByte = 0;
            nrBytes = 0;
            maskFirstByte = 0;
            finalShiftRight = 0; // wenn 0, dann kein shift

            // For big endian this is the bit with the highest index. For little endian it is the
            // start bit as given, which for the mux switch has already been moved to its last bit.
            uint endBit = 0; // the first bit of interpretation

            // little endian
            if (isLittleEndian)
            {
                // For big endian, endBit is startBit + size - 1 instead; for example, 10 + 16 - 1
                // = 25. startByte is endBit / 8 and the first byte holds (endBit mod 8) + 1 bits,
                // so 25 gives byte 3 with 2 bits and mask (1<<2)-1 = 3. Because that bit count is
                // 1 to 8, the mask ranges from 0x01 to 0xFF.
                endBit = startBit;
            }
            else // big endian
            {
                // end bit seems weird, but the bytes are accessed into
                // the wrong direction!
                endBit = startBit + signalSize - 1;
            }

            // which byte contains the first position?
            startByte = endBit >> 3; // /8

            // startBit = 10 nrBits = 16 
            // 00000011 00000011 

            // how many bits in this byte?
            uint nrBitsInFirstByte = (endBit & 7) + 1; // mod 8

            // create mask for this byte
            // (1 << nrBitsInFirstByte) -1
            maskFirstByte = (uint)((1 << ((int)nrBitsInFirstByte)) - 1);

            // The subtraction is unsigned. When the first byte holds more bits than the signal it
            // wraps, but & 7 still leaves 0 to 7: big endian start 2, size 3 gives 5 bits in the
            // first byte, restBits (3-5)&7 = 6 and a shift of 2. Otherwise restBits is the bits
            // beyond the first byte that do not fill a whole byte, e.g. (16-2)&7 = 6, giving a
            // shift of 2.
            uint restBits = (signalSize - nrBitsInFirstByte) & 7;
            // after the mask the first byte is shifted right
            if (restBits > 0)
            {
                finalShiftRight = 8 - restBits;
            }
            else
            {
                finalShiftRight = 0;
            }

            // can be this byte used to measure the data?
            if (nrBitsInFirstByte >= signalSize)
            {
                // A field that fits into the first byte always uses one byte, and the early return
                // keeps the fullBytes subtraction below from wrapping.
                nrBytes = 1; // only the current one
                return; // finished
            }

            // now we have a value != 0
            if (nrBitsInFirstByte > 0)
            {
                // nrBitsInFirstByte is always 1 to 8, so the first byte is always counted. What
                // remains after restBits is a multiple of 8; for example, 16-2-6 = 8 adds one more
                // byte, for 3 in total.
                nrBytes += 1;
            }

            if (restBits > 0)
            {
                nrBytes += 1; // the last bytes
            }

            // now we only have to add the remaining bytes
            uint fullBytes = signalSize - nrBitsInFirstByte - restBits;

            // 8 bits are one byte, so the fullbytes need to be divided
            // by 8: 24 / 8 == 24 >> 3
            nrBytes += (fullBytes >> 3);

        }

    }
}
