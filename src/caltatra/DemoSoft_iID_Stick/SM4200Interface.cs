using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO.Ports;
using StopWatcher;

namespace caltatra.DemoSoft_iID_Stick
{
    /// <summary>
    /// The parameterless constructor leaves Port, RF_Standards and both wait events null, so
    /// StartThread cannot succeed on such an instance and Connect must create the port before any
    /// exchange; the port-type constructor prepares a usable object.
    /// </summary>
    class SM4200Interface
    {
        #region >> Events

        #region >> UIDReceived

        /// <summary>
        /// Carries the whole list of transponders from one SEARCH_TXP exchange; the field holds the
        /// caller's list reference, not a copy.
        /// </summary>
        public class UIDReceivedEventArgs : EventArgs
        {
            public List<TXPData> TXPs = null;

            public UIDReceivedEventArgs(List<TXPData> _txps)
            {
                this.TXPs = _txps;
            }
        }

        public delegate void UIDReceivedEventHandler(object sender, UIDReceivedEventArgs e);

        /// <summary>
        /// Raised only by the scanning thread, on that worker thread, once per transponder entry
        /// and each time with the complete list from that search.
        /// </summary>
        public event UIDReceivedEventHandler UIDReceived;
        #endregion

        #region >> DataReceivedEventArgs

        public class DataReceivedEventArgs : EventArgs
        {
            public List<byte> Data;

            /// <summary>
            /// A null array leaves Data null, which the write and access threads use to signal a
            /// failed operation; otherwise the bytes are copied into a new list, so later changes
            /// to the source array do not reach handlers.
            /// </summary>
            public DataReceivedEventArgs(byte[] data)
            {
                if (data == null)
                {
                    Data = null;
                    return;
                }

                Data = new List<byte>(data);
            }
        }
        #endregion

        #region >> AccessSegment

        public delegate void AccessSegmentEventHandler(object sender, DataReceivedEventArgs e);

        /// <summary>
        /// Raised by the AccessSegment thread with the 8 bytes read from address 0 after a segment
        /// search that starts at segment 0, or with null Data when that read failed.
        /// </summary>
        public event AccessSegmentEventHandler AccessSegment;
        #endregion

        #region >> DataWritten

        public delegate void DataWrittenEventHandler(object sender, DataReceivedEventArgs e);

        /// <summary>
        /// Raised by the write thread with a copy of RWInfo.Data after a write reported status 0,
        /// or with null Data when the write ended with ERROR_GENERAL.
        /// </summary>
        public event DataWrittenEventHandler DataWritten;
        #endregion

        #region >> DataReceived

        public delegate void DataReadEventHandler(object sender, DataReceivedEventArgs e);

        /// <summary>
        /// Raised by the read thread only when the final READ status is 0 and bytes came back; a
        /// READ that reports a zero length yields null and no event.
        /// </summary>
        public event DataReadEventHandler DataReceived;
        #endregion

        #region >> SegmentFound

        public class SegmentsReadEventArgs : EventArgs
        {
            public List<SegmentData> Segments;

            public SegmentsReadEventArgs(List<SegmentData> _segments)
            {
                // The list is copied, so the segment thread can keep or rebuild its own list
                // without changing what handlers received.
                Segments = new List<SegmentData>(_segments);
            }
        }

        public delegate void SegmentsReadEventHandler(object sender, SegmentsReadEventArgs e);

        /// <summary>
        /// Raised by the segment-analyzing thread after each successful selection, either with the
        /// segments found or with an empty list when the tag has none or the listing stopped on an
        /// unexpected status.
        /// </summary>
        public event SegmentsReadEventHandler SegmentsRead;
        #endregion

        #region >> StateChanged

        public class StateChangedEventArgs : EventArgs
        {
            public int ErrorCode = 0;

            /// <summary>
            /// Maps the code to a display label; device status bytes and the codes from 0x3F up
            /// that this class raises itself share one numbering.
            /// </summary>
            public string sErrorCode
            {
                get
                {
                    switch (ErrorCode)
                    {
                        case (int)ErrorCodes.ERROR_NONE: return string.Format("State 0x{0:X} / READY", ErrorCode);
                        case (int)ErrorCodes.ERROR_GENERAL: return string.Format("State 0x{0:X} / GENERAL ERROR", ErrorCode);
                        case (int)ErrorCodes.ERROR_WRONG_COMMAND_LENGTH: return string.Format("State 0x{0:X} / WRONG COMMAND LENGTH", ErrorCode);
                        case (int)ErrorCodes.ERROR_WRONG_PARAMETER_VALUE: return string.Format("State 0x{0:X} / WROG PARAMETER VALUE", ErrorCode);
                        case (int)ErrorCodes.ERROR_WRONG_APPLICATION_STATE: return string.Format("State 0x{0:X} / WRONG APPLICATION STATE", ErrorCode);
                        case (int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR: return string.Format("State 0x{0:X} / COMMUNICATION ERROR", ErrorCode);
                        case (int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR: return string.Format("State 0x{0:X} / WIRE CRC ERROR", ErrorCode);
                        case (int)ErrorCodes.LORREVEX_ERROR_WIRELESS_CRC_ERROR: return string.Format("State 0x{0:X} / WIRELESS CRC ERROR", ErrorCode);
                        case (int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED: return string.Format("State 0x{0:X} / FUNCTION NOT SUPPORTED", ErrorCode);
                        case (int)ErrorCodes.LORREVEX_ERROR_TOO_MANY_TAGS: return string.Format("State 0x{0:X} / TOO MANY TAGS", ErrorCode);
                        case (int)ErrorCodes.LORREVEX_ERROR_NO_MASTER_TOKEN_SAM: return string.Format("State 0x{0:X} / NO MASTER TOKEN SAM", ErrorCode);

                        // Codes outside ErrorCodes land here and are printed without a 0x prefix,
                        // so a status of 0x81 reads as "State 81 detected...".
                        default: return string.Format("State {0:X} detected...", ErrorCode);
                    }
                }
            }
            public StateChangedEventArgs(int _errorcode)
            {
                this.ErrorCode = _errorcode;
            }
        }

        public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);

        /// <summary>
        /// Raised by the exchange methods on their failure and success paths, and again by the
        /// worker threads after many steps. It always runs synchronously on the thread doing the
        /// exchange, so while a worker is active its handlers run off the caller's thread.
        /// </summary>
        public event StateChangedEventHandler StateChanged;
        #endregion

        #region >> LaunchStarted

        public delegate void LauchStartedEventHandler(object sender, StateChangedEventArgs e);

        /// <summary>
        /// Raised by the launch-start thread once the sequence succeeded; ErrorCode carries the
        /// accepted SELECT_TXP status (0x81, 0x82 or 0x83), not an error.
        /// </summary>
        public event LauchStartedEventHandler LaunchStarted;
        #endregion

        #region >> LaunchPerformed

        public delegate void LauchPerformedEventHandler(object sender, StateChangedEventArgs e);

        /// <summary>
        /// Raised by the launch-perform thread after parameters 0x05 and 0x06 both returned status
        /// 0; ErrorCode carries the accepted SELECT_TXP status (0x81 or 0x82).
        /// </summary>
        public event LauchPerformedEventHandler LaunchPerformed;
        #endregion

        #region >> AsyncFunctionComplete

        /// <summary>
        /// Signature of the callback given to StartThread. The scanning, segment-analyzing and
        /// launch functions call it on the worker thread once their loop ends; the read, write and
        /// access functions do not call it.
        /// </summary>
        public delegate void AsyncFunctionCompleteCallback(object sender, ThreadFunctions _threadtype, AsyncCompleteEventArgs info);
        #endregion

        #endregion

        #region >> Fields

        /// <summary>
        /// First byte of every wrapped frame in both directions; Receive drops any wrapped reply
        /// that does not start with it.
        /// </summary>
        const byte SOF_iID_IntProt_V4 = 0x02;

        /// <summary>
        /// Static, so every instance and every DataPacket share one counter. It holds the number of
        /// the most recently built wrapped request, and Receive accepts only replies that echo that
        /// number in their second byte.
        /// </summary>
        static byte BluetoothCommandNumber = 0;

        /// <summary>
        /// Set by Dispose and polled by every worker loop next to cancelEvent, so disposal also
        /// stops a running thread at its next check; it is never cleared again.
        /// </summary>
        private bool _disposing = false;

        /// <summary>
        /// IsEmpty is true exactly when Info is null, whichever constructor is used.
        /// </summary>
        public class AsyncCompleteEventArgs : EventArgs
        {
            public bool IsEmpty = false;
            public object Info = null;

            public AsyncCompleteEventArgs()
            {
                IsEmpty = true;
                Info = null;
            }

            public AsyncCompleteEventArgs(object info)
            {
                IsEmpty = (info == null);
                Info = info;
            }
        }
        /// <summary>
        /// Parameters for the read and write threads. RWInfo is a field holding this struct, so
        /// calling Set or SetData on RWInfo changes the stored values; calling them on a copy would
        /// leave RWInfo unchanged.
        /// </summary>
        public struct ReadWriteInformation
        {
            public short SegmentNumber;
            public short StartAddress;
            public byte DataLength;
            public List<byte> Data;

            /// <summary>
            /// Creates the list on first use and replaces its contents with the elements of _data;
            /// a null _data makes AddRange throw ArgumentNullException after the list has already
            /// been cleared.
            /// </summary>
            public void SetData(List<byte> _data)
            {
                if (Data == null)
                    Data = new List<byte>();
                Data.Clear();
                Data.AddRange(_data);
            }

            /// <summary>
            /// Changes only SegmentNumber, StartAddress and DataLength and leaves Data as it was.
            /// The threads pass SegmentNumber through Convert.ToByte, so only 0 to 255 work there.
            /// </summary>
            public void Set(short _SegmentNumber, short _StartAddress, byte _DataLength)
            {
                SegmentNumber = _SegmentNumber;
                StartAddress = _StartAddress;
                DataLength = _DataLength;
            }
        }
        /// <summary>
        /// One transponder from SEARCH_TXP: its UID bytes copied from the reply, the standard
        /// number the search used, and sUID, hex text built with a single-space spacer.
        /// </summary>
        public struct TXPData
        {
            public readonly List<byte> UID;
            public readonly string sUID;
            public readonly byte RFStd;

            public TXPData(byte[] _uid, byte _rfstd)
            {
                UID = new List<byte>(_uid);
                RFStd = _rfstd;
                sUID = caltatra.Environment.Converter.BytesToHexString(_uid, " ");
            }
        }
        public struct SegmentData
        {
            public readonly byte SegmentNumber;
            public readonly byte SegmentType;
            public readonly byte FunctionLevel;
            public readonly int DataLen;

            /// <summary>
            /// Decodes a SEARCH_SEGMENT reply given as the whole inner frame. Byte 3 is the segment
            /// number and byte 4 its type; byte 6 is an offset L, FunctionLevel sits at L+7, and
            /// DataLen is the big-endian pair at L+8 and L+9. A null array yields all zeros.
            /// </summary>
            public SegmentData(byte[] _data)
            {
                SegmentNumber = 0;
                SegmentType = 0;
                FunctionLevel = 0;
                DataLen = 0;

                if (_data == null)
                    return;

                try
                {
                    SegmentNumber = _data[3];
                    SegmentType = _data[4];
                    // Example: with byte 6 = 2, FunctionLevel is byte 9 and DataLen = byte 10 ×
                    // 256 + byte 11, so 0x01 0x2C gives 300. A reply too short for these offsets
                    // throws; the catch keeps the fields already set and leaves the rest at 0.
                    FunctionLevel = _data[_data[6] + 7];
                    DataLen = (_data[_data[6] + 8] * 256) + _data[_data[6] + 9];
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// One entry of RF_Standards: the standard number sent in SEARCH_TXP and SELECT_TXP, and
        /// whether the worker loops poll it. Set changes the struct it is called on, which is the
        /// array element itself when called through RF_Standards[i].
        /// </summary>
        public struct RFStds
        {
            public int RFStd;
            public bool Activated;

            public RFStds(int _standard, bool _activated)
            {
                RFStd = _standard;
                Activated = _activated;
            }

            public void Set(bool _activated)
            {
                Activated = _activated;
            }
        }
        /// <summary>
        /// Holds one frame as bytes. The command constructors build an inner frame of length,
        /// command, optional subcommand, data and a CRC (high byte, then low), where the length
        /// byte counts every byte after itself. Unless the port type is LegicDirect, they then wrap
        /// it via Generate_iID_DataPacket. A default DataPacket has RAWData null.
        /// </summary>
        public struct DataPacket
        {
            private byte[] rawData;
            private byte bCommandNumber;

            #region >> Construction of data

            /// <summary>
            /// Wraps an inner frame: start byte, command number, 0x00, length, the four fixed bytes
            /// 0x70 0xD0 0xFF 0x00, the inner frame, then a CRC over all of that with the
            /// register's low byte first. Example: a 5-byte APPL_STATE frame becomes 15 bytes with
            /// length byte 0x0B.
            /// </summary>
            private byte[] Generate_iID_DataPacket(byte[] _lLegicData, int _iPortType)
            {
                List<byte> iPacket = new List<byte>();

                iPacket.Add(SOF_iID_IntProt_V4);
                // CreateCommandNumber advances the shared counter, so every wrapped packet that is
                // built uses up one number, whether or not it is sent.
                if (_iPortType != (int)PortTypes.LegicDirect)
                    iPacket.Add(CreateCommandNumber());
                iPacket.Add(0x00);
                // Inner length plus 6; Convert.ToByte throws OverflowException for an inner frame
                // longer than 249 bytes.
                iPacket.Add(Convert.ToByte(_lLegicData.Length + 6));
                iPacket.Add(0x70);
                iPacket.Add(0xD0);
                iPacket.Add(0xFF);
                iPacket.Add(0x00);
                iPacket.AddRange(_lLegicData);

                iPacket = AddCRC_iIDProt(0, iPacket);

                return iPacket.ToArray();
            }

            /// <summary>
            /// Builds a command that has a subcommand byte. With null _data the frame is 0x04,
            /// command, subcommand and two CRC bytes, the 5-byte frame APPL_STATE and SEARCH_TXP
            /// send.
            /// </summary>
            public DataPacket(byte _command, byte _subcommand, byte[] _data, bool addCRC, int _iPortType)
            {
                bCommandNumber = 0;

                if (_data != null)
                {
                    rawData = new byte[3 + _data.Length];   // length of packet
                    // The length byte is data length + 4, covering command, subcommand, data and
                    // the two CRC bytes; Convert.ToByte throws for more than 251 data bytes.
                    rawData[0] = Convert.ToByte(_data.Length + 4);
                }
                else
                {
                    rawData = new byte[3];   // length of packet
                    rawData[0] = 0x04;
                }

                rawData[1] = _command;

                rawData[2] = _subcommand;

                if (_data != null)
                {
                    for (int i = 3; i < _data.Length + 3 && i < rawData.Length; i++)
                    {
                        rawData[i] = _data[i - 3];
                    }
                }

                // The CRC covers the length byte through the last data byte. AddCRC appends the
                // register's high byte and then its low byte, which is the order CRCValid expects
                // on replies.
                if (addCRC)
                    rawData = AddCRC(0, rawData);

                // Direct ports send the inner frame as it is; every other port type gets the outer
                // wrapper.
                if (_iPortType == (int)PortTypes.LegicDirect)
                    return;

                rawData = Generate_iID_DataPacket(rawData, _iPortType);
            }

            /// <summary>
            /// Builds a command with no subcommand byte; the payload follows the command directly.
            /// </summary>
            public DataPacket(byte _command, byte[] _data, bool addCRC, int _iPortType)
            {

                bCommandNumber = 0;

                if (_data != null)
                    rawData = new byte[2 + _data.Length];   // length of packet
                else
                    rawData = new byte[2];                  // length of packet

                // With a CRC, the length byte is the array length minus the length byte itself
                // plus the two CRC bytes. Example: READ with 3 payload bytes gives a 5-byte array,
                // length byte 6 and a 7-byte frame after the CRC is appended.
                if (addCRC)
                    rawData[0] = Convert.ToByte(((rawData.Length - 1) + 2)); // minus first and plus LEN CRC
                else
                    rawData[0] = Convert.ToByte((rawData.Length - 1));

                rawData[1] = _command;

                if (_data != null)
                {
                    for (int i = 2; i < _data.Length + 2 && i < rawData.Length; i++)
                    {
                        rawData[i] = _data[i - 2];
                    }
                }

                if (addCRC)
                    rawData = AddCRC(0, rawData);

                if (_iPortType == (int)PortTypes.LegicDirect)
                    return;

                rawData = Generate_iID_DataPacket(rawData, _iPortType);
            }



            /// <summary>
            /// Used for bytes that arrived from the port: the assignment to this resets every
            /// field, then the given bytes are stored unchanged as RAWData with the command number
            /// at 0.
            /// </summary>
            public DataPacket(byte[] _data, bool addCRC, int _iPortType)
            {
                this = new DataPacket();

                bCommandNumber = 0;
                RAWData = _data;
            }
            #endregion

            /// <summary>
            /// Advances the shared counter and records the new value in this packet. The counter
            /// runs from 1 to 255 and never yields 0: after 0xFE comes 0xFF, and from 0xFF it wraps
            /// to 0x00 and is incremented to 0x01.
            /// </summary>
            public byte CreateCommandNumber()
            {
                if (SM4200Interface.BluetoothCommandNumber == 0xFF)
                    SM4200Interface.BluetoothCommandNumber = 0x00;
                SM4200Interface.BluetoothCommandNumber++;
                bCommandNumber = SM4200Interface.BluetoothCommandNumber;

                return SM4200Interface.BluetoothCommandNumber;
            }

            public byte CommandNumber
            {
                get { return bCommandNumber; }
            }

            public byte[] RAWData
            {
                get { return rawData; }

                set { rawData = value; }
            }

            #region >> CRC

            private struct Constants
            {
                /// <summary>
                /// Reflected polynomial and all-ones preset, shared by both CRC routines; no final
                /// XOR is applied.
                /// </summary>
                public const int CRC_POLYNOMIAL = 0x08408;
                public const int CRC_PRESET = 0xFFFF;
            }

            /// <summary>
            /// Shifts the register one bit at a time, least significant bit first, then returns it
            /// with its two bytes swapped. The Int16 cast can make the value negative, which the
            /// &amp; 0xFF masks in the callers absorb.
            /// </summary>
            private static Int16 GetCRC16(List<byte> byteArray)
            {
                Int32 Crc;
                Crc = Constants.CRC_PRESET; // preset the CRC algorithm

                for (int pntr = 0; pntr < byteArray.Count; pntr++)
                {
                    Crc ^= byteArray[pntr]; // xor a byte (8bit) from the array against the CRC

                    for (int n = 0; n < 8; n++)
                    {
                        if ((Crc & 1) > 0)
                            Crc = (Crc >> 1) ^ Constants.CRC_POLYNOMIAL;
                        else
                            Crc >>= 1;
                    }
                }


                // Example: a register value of 0x1234 is returned as 0x3412.
                return (Int16)(((Crc & 0xff) << 8) | ((Crc >> 8) & 0xff));
            }

            /// <summary>
            /// Checks an outer frame: the CRC of all but the last two bytes must appear low byte
            /// first, the order AddCRC_iIDProt writes. A frame shorter than two bytes makes the
            /// index lookups throw.
            /// </summary>
            public static bool CheckiIDCRC(byte[] dataToCheck)
            {
                // calculate CRC of raw data without crc itself

                List<byte> rawData = new List<byte>();

                for (int i = 0; i < dataToCheck.Length - 2; i++)
                {
                    rawData.Add(dataToCheck[i]);
                }

                byte[] calcCrc = GetCRC(rawData);

                if ((calcCrc[0] == dataToCheck[dataToCheck.Length - 1]) &&
                    (calcCrc[1] == dataToCheck[dataToCheck.Length - 2]))
                    return true;

                return false;
            }

            /// <summary>
            /// The same check for inner frames, expecting the high byte first, as AddCRC writes it.
            /// </summary>
            public static bool CheckCRC(byte[] dataToCheck)
            {
                // calculate CRC of raw data without crc itself

                List<byte> rawData = new List<byte>();

                for (int i = 0; i < dataToCheck.Length - 2; i++)
                {
                    rawData.Add(dataToCheck[i]);
                }

                byte[] calcCrc = GetCRC(rawData);

                if ((calcCrc[1] == dataToCheck[dataToCheck.Length - 1]) &&
                    (calcCrc[0] == dataToCheck[dataToCheck.Length - 2]))
                    return true;

                return false;
            }

            /// <summary>
            /// Returns the register as [high, low] without the swap that GetCRC16 applies.
            /// </summary>
            public static byte[] GetCRC(List<byte> byteArray)
            {
                Int32 Crc;
                Crc = Constants.CRC_PRESET; // preset the CRC algorithm

                for (int pntr = 0; pntr < byteArray.Count; pntr++)
                {
                    Crc ^= byteArray[pntr]; // xor a byte (8bit) from the array against the CRC

                    for (int n = 0; n < 8; n++)
                    {
                        if ((Crc & 1) > 0)
                            Crc = (Crc >> 1) ^ Constants.CRC_POLYNOMIAL;
                        else
                            Crc >>= 1;
                    }
                }

                byte[] crcBytes = new byte[2];

                crcBytes[0] = (byte)((Crc >> 8) & 0xff);
                crcBytes[1] = (byte)((Crc) & 0xFF);

                return crcBytes;
            }

            /// <summary>
            /// Appends the CRC of the bytes from offset onward; because GetCRC16 swaps, this writes
            /// the register's low byte first. The passed list is modified and returned.
            /// </summary>
            private List<byte> AddCRC_iIDProt(int offset, List<byte> byteArray)
            {
                short crc = GetCRC16(byteArray.GetRange(offset, byteArray.Count - offset));

                byteArray.Add((byte)((crc >> 8) & 0xff));
                byteArray.Add((byte)((crc) & 0xFF));

                return byteArray;
            }

            private byte[] AddCRC_iIDProt(int offset, byte[] data)
            {
                List<byte> tempList = new List<byte>();
                tempList.AddRange(data);

                return AddCRC(offset, tempList).ToArray();
            }

            /// <summary>
            /// Appends the register's high byte first, then the low byte; the passed list is
            /// modified and returned.
            /// </summary>
            private List<byte> AddCRC(int offset, List<byte> byteArray)
            {
                short crc = GetCRC16(byteArray.GetRange(offset, byteArray.Count - offset));

                byteArray.Add((byte)((crc) & 0xFF));
                byteArray.Add((byte)((crc >> 8) & 0xff));

                return byteArray;
            }

            /// <summary>
            /// Copies the array into a new list, so the caller's array stays unchanged, and returns
            /// a new array two bytes longer.
            /// </summary>
            private byte[] AddCRC(int offset, byte[] data)
            {
                List<byte> tempList = new List<byte>();
                tempList.AddRange(data);

                return AddCRC(offset, tempList).ToArray();
            }

            /// <summary>
            /// Recomputes the inner CRC over all but the last two bytes and compares the result
            /// with the stored pair. On a default packet RAWData is null and this throws, so
            /// callers test the received byte count before they read it.
            /// </summary>
            public bool CRCValid
            {
                get
                {
                    List<byte> rawData = new List<byte>();

                    for (int i = 0; i < RAWData.Length - 2; i++)
                    {
                        rawData.Add(RAWData[i]);
                    }

                    rawData = AddCRC(0, rawData);

                    if ((rawData[rawData.Count - 2] == RAWData[RAWData.Length - 2]) &&
                        (rawData[rawData.Count - 1] == RAWData[RAWData.Length - 1]))
                        return true;

                    return false;
                }
            }
            #endregion
        }

        #region >> Helpers

        private static string BytesToHexString(byte[] bytes, string spacer)
        {
            return BytesToHexString(bytes, 0, bytes.Length, spacer);
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits followed by spacer, including after the
        /// last byte, and stops at the array end even if length reaches further. Example: {0x0A,
        /// 0xFF} with a space gives "0A FF ".
        /// </summary>
        private static string BytesToHexString(byte[] bytes, int startIndex, int length, string spacer)
        {
            if (bytes == null) return "";

            string sresult = "";
            for (int i = startIndex; i < bytes.Length && i < (length + startIndex); i++)
            {
                sresult += string.Format("{0:X2}{1}", bytes[i], spacer);
            }

            return sresult;
        }

        /// <summary>
        /// Removes spaces, then parses two characters at a time; a trailing odd character is
        /// dropped, and any pair that is not hex is skipped without error. Example: "0A F" becomes
        /// "0AF" and yields the single byte 0x0A.
        /// </summary>
        private static byte[] HexStringToBytes(string hexString)
        {
            string sbuffer = "";

            // delete blanks
            for (int i = 0; i < hexString.Length; i++)
            {
                if (hexString[i] != ' ')
                    sbuffer += hexString[i];
            }

            List<byte> byteList = new List<byte>();
            for (int i = 0; i < (sbuffer.Length / 2); i++)
            {
                try
                {
                    byteList.Add(byte.Parse(sbuffer.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
                }
                catch { }
            }

            return byteList.ToArray();
        }
        #endregion

        private string m_PortName = string.Empty;
        /// <summary>
        /// The last value from GetReaderId, -1 until a reader answered; ReaderId returns it
        /// unchanged while a worker is Working.
        /// </summary>
        private int m_readerId = -1;
        #endregion

        #region >> Public Properties

        /// <summary>
        /// True from a successful StartThread until the worker function sets the state back to None
        /// on its way out.
        /// </summary>
        public bool ThreadIsRunning
        {
            get { return (_mThreadState != ThreadStates.None); }
        }

        public int PortType
        {
            get { return iportType; }
        }

        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }
        /// <summary>
        /// While a worker is Working, no command is sent and the cached id is returned, so this
        /// getter never interleaves an exchange with the worker's on the shared port. Otherwise
        /// each read runs a full GetReaderId sequence with at least 600 ms of sleeps.
        /// </summary>
        public int ReaderId
        {
            get
            {
                if (this._mThreadState != ThreadStates.Working)
                    m_readerId = GetReaderId();

                return m_readerId;
            }
        }
        #endregion

        #region >> Threading

        #region >> Members

        /// <summary>
        /// Display names in the same order as the RF_Standards entries and the RFSTD values 0 to 5,
        /// so one index serves all three.
        /// </summary>
        public static string[] sRFSTD = new string[] { "LEGIC RF", "ISO15693", "ISO14443-A", "ISO14443-B", "INSIDE", "SONY FELICA" };

        /// <summary>
        /// The one serial connection. Every exchange, from worker threads or direct callers, goes
        /// through it, and Send clears its input buffer before each write.
        /// </summary>
        private SerialPort Port = null;
        /// <summary>
        /// Six entries created by the port-type constructor, all active at first; the worker loops
        /// visit them in index order and skip inactive ones.
        /// </summary>
        public RFStds[] RF_Standards = null;
        public enum ThreadFunctions
        {
            Scanning = 0,
            AccessSegment = 1,
            SegmentAnalyzing = 2,
            SegmentReading = 3,
            SegmentWriting = 4,
            LaunchStarting = 5,
            LaunchPerforming = 6,
        }
        public enum ThreadStates
        {
            None = 0,
            Working = 1,
            Stopping = 2,
        }

        /// <summary>
        /// Segment number, start address, length and payload for the read and write threads; set it
        /// before StartThread, because those threads read it while they run.
        /// </summary>
        public ReadWriteInformation RWInfo = new ReadWriteInformation();

        private Thread ScannerThread;
        private Thread ReadSegmentThread;
        private Thread WriteSegmentThread;
        private object lockobj;
        private System.Threading.ManualResetEvent portBusy;
        /// <summary>
        /// Reset by StartThread and set by StopThread. Every worker loop polls it with a zero
        /// timeout between exchanges, so a stop takes effect only after the current exchange
        /// returns.
        /// </summary>
        private System.Threading.ManualResetEvent cancelEvent;
        /// <summary>
        /// None means no worker is registered; StartThread refuses to start another one until the
        /// running function has set this back to None on exit.
        /// </summary>
        private ThreadStates _mThreadState = ThreadStates.None;
        /// <summary>
        /// Stored by StartThread for the function it starts; the scanning, segment-analyzing and
        /// launch functions call it once when their loop ends.
        /// </summary>
        private AsyncFunctionCompleteCallback asyncCallback = null;
        #endregion

        #region >> Control
        /// <summary>
        /// Starts one worker function on a new thread. It returns false when a worker is still
        /// registered, when the function value is unknown, or when creating or starting the thread
        /// throws; on an instance from the parameterless constructor the null cancelEvent throws
        /// here, so the result is false.
        /// </summary>
        public bool StartThread(ThreadFunctions _function, AsyncFunctionCompleteCallback callback)
        {
            if (_mThreadState != ThreadStates.None)
                return false;

            try
            {
                switch (_function)
                {
                    case ThreadFunctions.Scanning:
                        {
                            // Every case stores its thread in ScannerThread; since only one worker
                            // can be registered, the field refers to the latest one.
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_Scan));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            // The state becomes Working only after Start succeeded, so a failed
                            // start leaves the object free for another attempt.
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    case ThreadFunctions.AccessSegment:
                        {
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_AccessSegment));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    case ThreadFunctions.SegmentAnalyzing:
                        {
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_ReadSegmentInformation));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    case ThreadFunctions.SegmentReading:
                        {
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_ReadSegment));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    case ThreadFunctions.SegmentWriting:
                        {
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_WriteSegment));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    case ThreadFunctions.LaunchStarting:
                        {
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_Launch));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    case ThreadFunctions.LaunchPerforming:
                        {
                            this.ScannerThread = new Thread(new ThreadStart(ThreadFunction_PerformLaunch));
                            this.ScannerThread.Priority = ThreadPriority.Normal;
                            // set cancel event
                            this.cancelEvent.Reset();
                            // set callback
                            asyncCallback = callback;
                            // start the actual thread
                            try { this.ScannerThread.Start(); }
                            catch { return false; }
                            this._mThreadState = ThreadStates.Working;
                            return true;
                        }
                    default: return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only signals the event and does not wait. The worker sees it at its next check and
        /// clears _mThreadState itself, so poll ThreadIsRunning to learn when the worker has
        /// finished.
        /// </summary>
        public void StopThread()
        {
            this.cancelEvent.Set();
        }
        #endregion

        #region >> Thread Functions

        #region >> Scanning

        /// <summary>
        /// Cycles through the RF standards and sends SEARCH_TXP for each active one until
        /// StopThread or Dispose. Found transponders are reported through UIDReceived with a
        /// success beep, and an exception from an exchange ends the loop after a fail beep. This
        /// loop never selects a transponder.
        /// </summary>
        private void ThreadFunction_Scan()
        {
            string[] sCounterResult = null;
            int activeStd = 0;
            byte STAT = 0x00;
            byte APPL_STATE = 0x00;
            portBusy.Set();
            // Parameters 0x01 and then 0x02, with pauses between them, the same preamble that the
            // other search loops and GetReaderId send before searching.
            LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
            Thread.Sleep(250);
            LEGIC_APPL_STATE(0x02, ref APPL_STATE, ref STAT);
            Thread.Sleep(100);
            try
            {
                // Checked once per standard visited, so a stop request ends the scan after at most
                // one search exchange and the 50 ms pause.
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    // An inactive standard costs only this 10 ms pause plus the 50 ms pause below;
                    // with every standard inactive, the loop just idles.
                    if (!RF_Standards[activeStd].Activated)
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        try
                        {
                            if (sCounterResult != null)
                                sCounterResult = null;

                            List<TXPData> TXP = null;
                            byte fsSTAT = 0xFF;
                            byte txpcount = 0x00;
                            // A search that failed, found nothing or got a non-zero status returns
                            // null, which counts the same as no transponder.
                            try { TXP = LEGIC_SEARCH_TXP((byte)RF_Standards[activeStd].RFStd, ref fsSTAT, ref txpcount); }
                            catch (Exception)
                            {
                                caltatra.Environment.BeepFunctions.FailBeep();
                                break;
                            }

                            if (TXP != null)
                            {
                                // UIDReceived is raised once per entry, each time with the whole
                                // list, so two transponders in one reply give two beeps and two
                                // events carrying the same list.
                                for (int i = 0; i < TXP.Count; i++)
                                {
                                    caltatra.Environment.BeepFunctions.SuccessBeep();
                                    if (UIDReceived != null)
                                        this.UIDReceived(this, new SM4200Interface.UIDReceivedEventArgs(TXP));
                                }
                            }

                            byte applState = 0x00;
                            // Parameter 0x02 is sent again after every search on an active
                            // standard; the reply values are not used afterwards.
                            LEGIC_APPL_STATE(0x02, ref fsSTAT, ref applState);
                        }
                        catch (Exception)
                        {
                            caltatra.Environment.BeepFunctions.FailBeep();
                            break;
                        }
                    }

                    // Round robin: with 6 entries the index runs from 0 to 5 and then wraps to 0.
                    if (activeStd < (RF_Standards.GetLength(0) - 1))
                        activeStd++;
                    else
                        activeStd = 0;

                    Thread.Sleep(50);
                }
                // Runs only when the loop ended through its condition or a break; an exception
                // that escapes the try skips this and the callback, but the state is still reset
                // below.
                portBusy.Reset();
                if (this.asyncCallback != null)
                    this.asyncCallback(this, ThreadFunctions.Scanning, new AsyncCompleteEventArgs(sCounterResult != null && sCounterResult.Length > 0 ? sCounterResult[sCounterResult.Length - 1] : null));
            }
            catch { }

            _mThreadState = ThreadStates.None;
        }

        /// <summary>
        /// Thread function to interchange a transponder with a launch secret segment
        /// </summary>
        private void ThreadFunction_Launch()
        {
            // Each outer pass sends the preamble, waits for exactly one transponder, selects it
            // and requires status 0x81, 0x82 or 0x83. It then sends parameter 0x00 and reports
            // whether byte 3 is 0x03, and sends parameter 0x01 whatever that check gave. A
            // non-zero status from that last step is reported and starts another pass; status 0
            // beeps, raises LaunchStarted and ends the thread.
            string[] sCounterResult = null;
            int activeStd = 0;
            byte fsSTAT = 0xFF;
            byte txpcount = 0x00;
            byte APPL_STATE = 0x00;
            portBusy.Set();
            try
            {
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    byte STAT = 0x00;
                    APPL_STATE = 0x00;
                    LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
                    Thread.Sleep(250);
                    LEGIC_APPL_STATE(0x02, ref APPL_STATE, ref STAT);
                    Thread.Sleep(100);

                    List<TXPData> TXP = null;
                    // The inner search loop leaves as soon as a search returns a list. The break
                    // comes before the index advance, so activeStd still names the standard that
                    // found the transponder when SELECT_TXP uses it below.
                    while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        if (!RF_Standards[activeStd].Activated)
                        {
                            Thread.Sleep(10);
                        }
                        else
                        {
                            try
                            {
                                if (sCounterResult != null)
                                    sCounterResult = null;

                                #region >> Search Transponder
                                try { TXP = LEGIC_SEARCH_TXP((byte)RF_Standards[activeStd].RFStd, ref fsSTAT, ref txpcount); }
                                catch (Exception)
                                {
                                    caltatra.Environment.BeepFunctions.FailBeep();
                                    break;
                                }

                                if (TXP != null)
                                    break;
                                #endregion
                            }
                            catch (Exception)
                            {
                                caltatra.Environment.BeepFunctions.FailBeep();
                                break;
                            }
                        }

                        if (activeStd < (RF_Standards.GetLength(0) - 1))
                            activeStd++;
                        else
                            activeStd = 0;

                        Thread.Sleep(50);
                    }

                    // TXP is null here when the inner loop ended through cancellation or a search
                    // exception; FUNCTION_NOT_SUPPORTED is reported, and the outer condition then
                    // decides whether another pass runs.
                    if (TXP == null)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                    }
                    else if (TXP.Count != 1)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_TOO_MANY_TAGS));
                    }
                    else
                    {
                        byte TXPType = 0;
                        // Transponder number, mode and speed are all 0. SELECT_TXP presets fsSTAT
                        // to 0x3F, so a failed exchange falls into the rejection branch below.
                        LEGIC_SELECT_TXP((byte)RF_Standards[activeStd].RFStd, 0, 0, 0, ref fsSTAT, ref TXPType);

                        // Only these three status bytes let the launch start; every other status,
                        // including 0 and 0x3F, is reported as NO_MASTER_TOKEN_SAM.
                        if ((fsSTAT != 0x81) && (fsSTAT != 0x82) && (fsSTAT != 0x83))
                        {
                            if (StateChanged != null)
                                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_NO_MASTER_TOKEN_SAM));
                        }
                        else
                        {
                            // Kept because the next exchanges overwrite fsSTAT, while
                            // LaunchStarted reports this selection status.
                            byte stateReady = fsSTAT;

                            STAT = 0x00;
                            APPL_STATE = 0x00;
                            // The locals are passed in swapped positions: APPL_STATE receives the
                            // reply's status byte, and STAT receives byte 3, which is the value
                            // tested against 0x03.
                            LEGIC_APPL_STATE(0x00, ref APPL_STATE, ref STAT);
                            Thread.Sleep(250);
                            if (STAT != 0x03)
                            {
                                if (StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_WRONG_APPLICATION_STATE));
                            }
                            else if (StateChanged != null)
                                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));

                            STAT = 0x00;
                            APPL_STATE = 0x00;
                            // Here fsSTAT receives the status byte, which the call presets to
                            // 0x3F, so a failed exchange is reported and the outer loop runs
                            // another pass.
                            LEGIC_APPL_STATE(0x01, ref fsSTAT, ref STAT);
                            Thread.Sleep(250);
                            if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                            {
                                if (StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs(fsSTAT));
                            }
                            else
                            {
                                caltatra.Environment.BeepFunctions.SuccessBeep();

                                if (LaunchStarted != null)
                                    this.LaunchStarted(this, new StateChangedEventArgs(stateReady));
                                break;
                            }
                        }
                    }
                }
                // Reached after the success break or once cancellation ends the outer loop.
                portBusy.Reset();

                if (asyncCallback != null)
                    this.asyncCallback(this, ThreadFunctions.LaunchStarting, new AsyncCompleteEventArgs(sCounterResult != null && sCounterResult.Length > 0 ? sCounterResult[sCounterResult.Length - 1] : null));
            }
            catch { }

            this._mThreadState = ThreadStates.None;
        }
        /// <summary>
        /// Uses the same search, single-tag and select steps as the launch-start thread, but
        /// accepts only status 0x81 or 0x82, and a byte 3 other than 0x03 from parameter 0x00
        /// restarts the pass. After that, parameters 0x05 and then 0x06 must each return status 0;
        /// success beeps, raises LaunchPerformed and ends the thread.
        /// </summary>
        private void ThreadFunction_PerformLaunch()
        {
            string[] sCounterResult = null;
            int activeStd = 0;
            byte fsSTAT = 0xFF;
            byte txpcount = 0x00;
            byte APPL_STATE = 0x00;
            portBusy.Set();
            try
            {
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    byte STAT = 0x00;
                    APPL_STATE = 0x00;
                    LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
                    Thread.Sleep(250);
                    LEGIC_APPL_STATE(0x02, ref APPL_STATE, ref STAT);
                    Thread.Sleep(100);

                    List<TXPData> TXP = null;
                    while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        if (!RF_Standards[activeStd].Activated)
                        {
                            Thread.Sleep(10);
                        }
                        else
                        {
                            try
                            {
                                if (sCounterResult != null)
                                    sCounterResult = null;

                                #region >> Search Transponder
                                try { TXP = LEGIC_SEARCH_TXP((byte)RF_Standards[activeStd].RFStd, ref fsSTAT, ref txpcount); }
                                catch (Exception)
                                {
                                    caltatra.Environment.BeepFunctions.FailBeep();
                                    break;
                                }

                                if (TXP != null)
                                    break;
                                #endregion
                            }
                            catch (Exception)
                            {
                                caltatra.Environment.BeepFunctions.FailBeep();
                                break;
                            }
                        }

                        if (activeStd < (RF_Standards.GetLength(0) - 1))
                            activeStd++;
                        else
                            activeStd = 0;

                        Thread.Sleep(50);
                    }

                    if (TXP == null)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                    }
                    else if (TXP.Count != 1)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_TOO_MANY_TAGS));
                    }
                    else
                    {
                        byte TXPType = 0;
                        LEGIC_SELECT_TXP((byte)RF_Standards[activeStd].RFStd, 0, 0, 0, ref fsSTAT, ref TXPType);

                        // Unlike the launch-start thread, this one rejects 0x83.
                        if ((fsSTAT != 0x81) && (fsSTAT != 0x82))
                        {
                            if (StateChanged != null)
                                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_NO_MASTER_TOKEN_SAM));
                        }
                        else
                        {
                            byte stateReady = fsSTAT;

                            STAT = 0x00;
                            APPL_STATE = 0x00;
                            // Swapped positions again: STAT holds byte 3 of the reply, and the
                            // remaining steps run only when it is 0x03.
                            LEGIC_APPL_STATE(0x00, ref APPL_STATE, ref STAT);
                            Thread.Sleep(250);
                            if (STAT != 0x03)
                            {
                                if (StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_WRONG_APPLICATION_STATE));
                            }
                            else
                            {
                                if (StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));

                                STAT = 0x00;
                                APPL_STATE = 0x00;
                                // Parameter 0x05 must succeed before parameter 0x06 is sent; a
                                // non-zero status from either one is reported, and a new pass
                                // begins with the preamble and search.
                                LEGIC_APPL_STATE(0x05, ref fsSTAT, ref STAT);
                                Thread.Sleep(250);
                                if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                                {
                                    if (StateChanged != null)
                                        this.StateChanged(this, new StateChangedEventArgs(fsSTAT));
                                }
                                else
                                {
                                    // perform launch
                                    STAT = 0x00;
                                    APPL_STATE = 0x00;
                                    LEGIC_APPL_STATE(0x06, ref fsSTAT, ref STAT);
                                    Thread.Sleep(250);
                                    if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                                    {
                                        if (StateChanged != null)
                                            this.StateChanged(this, new StateChangedEventArgs(fsSTAT));
                                    }
                                    else
                                    {
                                        caltatra.Environment.BeepFunctions.SuccessBeep();
                                        if (LaunchPerformed != null)
                                            LaunchPerformed(this, new StateChangedEventArgs(stateReady));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                portBusy.Reset();

                if (asyncCallback != null)
                    this.asyncCallback(this, ThreadFunctions.LaunchPerforming, new AsyncCompleteEventArgs(sCounterResult != null && sCounterResult.Length > 0 ? sCounterResult[sCounterResult.Length - 1] : null));
            }
            catch { }

            this._mThreadState = ThreadStates.None;
        }
        #endregion
        #region >> Segment reading

        /// <summary>
        /// Finds one transponder, selects it and requires status 0, then lists its segments with
        /// repeated SEARCH_SEGMENT calls until the reader answers ERROR_GENERAL. The result goes
        /// out through SegmentsRead. A complete listing ends the thread, while any other stop in
        /// the listing reports an empty list and restarts the pass.
        /// </summary>
        private void ThreadFunction_ReadSegmentInformation()
        {
            string[] sCounterResult = null;
            int activeStd = 0;
            byte fsSTAT = 0xFF;
            byte txpcount = 0x00;
            byte APPL_STATE = 0x00;
            portBusy.Set();
            try
            {
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    byte STAT = 0x00;
                    APPL_STATE = 0x00;
                    LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
                    Thread.Sleep(250);
                    LEGIC_APPL_STATE(0x02, ref APPL_STATE, ref STAT);
                    Thread.Sleep(100);

                    List<TXPData> TXP = null;
                    while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        if (!RF_Standards[activeStd].Activated)
                        {
                            Thread.Sleep(10);
                        }
                        else
                        {
                            try
                            {
                                if (sCounterResult != null)
                                    sCounterResult = null;

                                #region >> Search Transponder
                                try { TXP = LEGIC_SEARCH_TXP((byte)RF_Standards[activeStd].RFStd, ref fsSTAT, ref txpcount); }
                                catch (Exception)
                                {
                                    caltatra.Environment.BeepFunctions.FailBeep();
                                    break;
                                }

                                if (TXP != null)
                                    break;
                                #endregion
                            }
                            catch (Exception)
                            {
                                caltatra.Environment.BeepFunctions.FailBeep();
                                break;
                            }
                        }

                        if (activeStd < (RF_Standards.GetLength(0) - 1))
                            activeStd++;
                        else
                            activeStd = 0;

                        Thread.Sleep(50);
                    }

                    if (TXP == null)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                    }
                    else if (TXP.Count != 1)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_TOO_MANY_TAGS));
                    }
                    else
                    {
                        byte TXPType = 0;
                        LEGIC_SELECT_TXP((byte)RF_Standards[activeStd].RFStd, 0, 0, 0, ref fsSTAT, ref TXPType);

                        // Segment listing needs status 0 from the selection, unlike the launch
                        // threads, which accept the 0x8x statuses.
                        if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                        {
                            if (StateChanged != null)
                                this.StateChanged(this, new StateChangedEventArgs(fsSTAT));
                        }
                        else
                        {
                            List<SegmentData> retValue = null;
                            // fsSTAT is 0 on entry. Status 0 adds a segment, ERROR_GENERAL (0x01)
                            // ends the listing, and any other status empties the list and leaves;
                            // cancellation also leaves, keeping what was found so far.
                            while (fsSTAT != (byte)ErrorCodes.ERROR_GENERAL && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                            {
                                SegmentData data;

                                // The first search starts at segment 0, and later ones start just
                                // after the last segment stored; for example, if the first reply
                                // names segment 2, the next search starts at 3.
                                if (retValue == null)
                                    data = LEGIC_SEARCH_SEGMENT(0x00, 0x40, ref fsSTAT, null);
                                else
                                {
                                    byte startSegment = 0xFF;
                                    // Segment 255 plus 1 overflows Convert.ToByte; the catch then
                                    // starts the next search at 0xFF.
                                    try { startSegment = Convert.ToByte(retValue[retValue.Count - 1].SegmentNumber + 1); }
                                    catch (Exception) { startSegment = 0xFF; }

                                    data = LEGIC_SEARCH_SEGMENT(startSegment, 0x40, ref fsSTAT, null);
                                }
                                if (StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs(fsSTAT));

                                if (fsSTAT == (byte)ErrorCodes.ERROR_NONE)
                                {
                                    if (retValue == null)
                                        retValue = new List<SegmentData>();

                                    // A segment number already in the list is not added again, so
                                    // each number appears at most once.
                                    bool alreadyListed = false;
                                    for (int i = 0; i < retValue.Count; i++)
                                    {
                                        if (retValue[i].SegmentNumber == data.SegmentNumber)
                                            alreadyListed = true;
                                    }

                                    if (alreadyListed == false)
                                        retValue.Add(data);

                                    caltatra.Environment.BeepFunctions.SuccessBeep();
                                }

                                // An unexpected status, such as 0x3F after a failed exchange,
                                // discards the partial list, so handlers see an empty one.
                                if (fsSTAT != (byte)ErrorCodes.ERROR_GENERAL)
                                    if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                                    {
                                        retValue = new List<SegmentData>();
                                        break;
                                    }
                            }

                            // A tag without segments answers the first search with 0x01 and is
                            // reported with an empty list.
                            if (retValue == null)
                                retValue = new List<SegmentData>();
                            if (SegmentsRead != null)
                                this.SegmentsRead(this, new SegmentsReadEventArgs(retValue));

                            // Only a listing that ended with ERROR_GENERAL stops the thread;
                            // otherwise the outer loop searches and selects again.
                            if (fsSTAT == (byte)ErrorCodes.ERROR_GENERAL)
                                break;
                        }
                    }
                }
                portBusy.Reset();

                if (asyncCallback != null)
                    this.asyncCallback(this, ThreadFunctions.SegmentAnalyzing, new AsyncCompleteEventArgs(sCounterResult != null && sCounterResult.Length > 0 ? sCounterResult[sCounterResult.Length - 1] : null));
            }
            catch { }

            _mThreadState = ThreadStates.None;
        }
        #endregion
        #region >> Reading

        /// <summary>
        /// Sends no search or select of its own. It repeats SEARCH_SEGMENT for RWInfo.SegmentNumber
        /// until status 0, then repeats READ at RWInfo.StartAddress for RWInfo.DataLength bytes
        /// until status 0, raising StateChanged after each try; only cancellation or Dispose ends
        /// the retries.
        /// </summary>
        private void ThreadFunction_ReadSegment()
        {
            List<byte> data = null;
            byte STAT = 0xff;
            portBusy.Set();
            try
            {
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    STAT = (byte)ErrorCodes.ERROR_GENERAL;
                    // Presetting ERROR_GENERAL makes each retry loop run at least once.
                    while (STAT != (byte)ErrorCodes.ERROR_NONE && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        // Convert.ToByte throws for a segment number outside 0 to 255; the outer
                        // catch then ends the thread without raising DataReceived.
                        LEGIC_SEARCH_SEGMENT(Convert.ToByte(RWInfo.SegmentNumber), 0x40, ref STAT, null);
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs(STAT));
                    }

                    STAT = (byte)ErrorCodes.ERROR_GENERAL;
                    while (STAT != (byte)ErrorCodes.ERROR_NONE && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        data = LEGIC_READ_SEGMENT(RWInfo.StartAddress, RWInfo.DataLength, ref STAT);
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs(STAT));
                    }

                    if (STAT == (byte)ErrorCodes.ERROR_NONE)
                    {
                        caltatra.Environment.BeepFunctions.SuccessBeep();
                        break;
                    }
                }
                portBusy.Reset();
                // data keeps the last READ result, which is null after a zero-length reply, so a
                // success with nothing read raises no event.
                if ((STAT == (int)ErrorCodes.ERROR_NONE) && (data != null) && (DataReceived != null))
                    this.DataReceived(this, new DataReceivedEventArgs(data.ToArray()));
            }
            catch { }

            _mThreadState = ThreadStates.None;
        }
        #endregion
        #region >> Writing

        /// <summary>
        /// Locates RWInfo.SegmentNumber, then writes RWInfo.Data at RWInfo.StartAddress. Other
        /// write statuses are retried; ERROR_GENERAL ends the thread as a failure, and status 0
        /// ends it as a success with DataWritten carrying the written bytes.
        /// </summary>
        private void ThreadFunction_WriteSegment()
        {
            byte STAT = 0xff;
            portBusy.Set();
            try
            {
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    STAT = (byte)ErrorCodes.ERROR_GENERAL;
                    while (STAT != (byte)ErrorCodes.ERROR_NONE && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        LEGIC_SEARCH_SEGMENT(Convert.ToByte(RWInfo.SegmentNumber), 0x40, ref STAT, null);
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs(STAT));
                    }

                    STAT = (byte)ErrorCodes.ERROR_GENERAL;
                    while (STAT != (byte)ErrorCodes.ERROR_NONE && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        // LEGIC_WRITE_SEGMENT leaves STAT untouched when it rejects the data
                        // (null, empty or over 200 bytes), so STAT keeps the preset ERROR_GENERAL
                        // and the write ends as a failure on the first try.
                        LEGIC_WRITE_SEGMENT(RWInfo.StartAddress, RWInfo.Data, ref STAT);
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs(STAT));

                        // A failure beeps and raises DataWritten with null Data here, and the
                        // check after the loop beeps a second time.
                        if (STAT == (byte)ErrorCodes.ERROR_GENERAL)
                        {
                            caltatra.Environment.BeepFunctions.FailBeep();

                            if (this.DataWritten != null)
                                this.DataWritten(this, new DataReceivedEventArgs(null));
                            break;
                        }
                    }

                    if (STAT == (byte)ErrorCodes.ERROR_NONE)
                    {
                        caltatra.Environment.BeepFunctions.SuccessBeep();
                        break;
                    }
                    else if (STAT == (byte)ErrorCodes.ERROR_GENERAL)
                    {
                        caltatra.Environment.BeepFunctions.FailBeep();
                        break;
                    }
                }
                portBusy.Reset();
                // RWInfo.Data is copied into the event, so handlers get the bytes as they were
                // after the write.
                if ((STAT == (int)ErrorCodes.ERROR_NONE) && (DataWritten != null))
                    this.DataWritten(this, new DataReceivedEventArgs(RWInfo.Data.ToArray()));
            }
            catch { }

            _mThreadState = ThreadStates.None;
        }
        #endregion
        #region >> Functional

        /// <summary>
        /// Finds and selects one transponder, searches once from segment 0 and, unless that search
        /// answered ERROR_GENERAL, reads 8 bytes from address 0 once. The outcome goes to
        /// AccessSegment and ends the thread; with no subscriber the pass repeats until cancelled.
        /// ERROR_GENERAL from the segment search ends the thread with no AccessSegment event.
        /// </summary>
        private void ThreadFunction_AccessSegment()
        {
            int activeStd = 0;
            byte fsSTAT = 0xFF;
            byte txpcount = 0x00;
            byte APPL_STATE = 0x00;
            List<byte> data = null;
            portBusy.Set();
            try
            {
                while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                {
                    byte STAT = 0x00;
                    APPL_STATE = 0x00;
                    LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
                    Thread.Sleep(250);
                    LEGIC_APPL_STATE(0x02, ref APPL_STATE, ref STAT);
                    Thread.Sleep(100);

                    List<TXPData> TXP = null;
                    while ((!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                    {
                        if (!RF_Standards[activeStd].Activated)
                        {
                            Thread.Sleep(10);
                        }
                        else
                        {
                            try
                            {
                                #region >> Search Transponder
                                try { TXP = LEGIC_SEARCH_TXP((byte)RF_Standards[activeStd].RFStd, ref fsSTAT, ref txpcount); }
                                catch (Exception)
                                {
                                    caltatra.Environment.BeepFunctions.FailBeep();
                                    break;
                                }

                                if (TXP != null)
                                    break;
                                #endregion
                            }
                            catch (Exception)
                            {
                                caltatra.Environment.BeepFunctions.FailBeep();
                                break;
                            }
                        }

                        if (activeStd < (RF_Standards.GetLength(0) - 1))
                            activeStd++;
                        else
                            activeStd = 0;

                        Thread.Sleep(50);
                    }

                    if (TXP == null)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                    }
                    else if (TXP.Count != 1)
                    {
                        if (StateChanged != null)
                            this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_TOO_MANY_TAGS));
                    }
                    else
                    {
                        byte TXPType = 0;
                        LEGIC_SELECT_TXP((byte)RF_Standards[activeStd].RFStd, 0, 0, 0, ref fsSTAT, ref TXPType);

                        if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                        {
                            if (StateChanged != null)
                                this.StateChanged(this, new StateChangedEventArgs(fsSTAT));
                        }
                        else
                        {
                            // search segment
                            SegmentData retValue = new SegmentData(null);
                            while (fsSTAT != (byte)ErrorCodes.ERROR_GENERAL && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                            {
                                retValue = LEGIC_SEARCH_SEGMENT(0x00, 0x40, ref fsSTAT, null);

                                if (this.StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs(fsSTAT));

                                if (fsSTAT == (byte)ErrorCodes.ERROR_NONE)
                                {
                                    if (retValue.DataLen == 0)
                                        retValue = new SegmentData(null);
                                    caltatra.Environment.BeepFunctions.SuccessBeep();
                                }

                                // Both branches leave, so this loop performs at most one search
                                // per pass.
                                if (fsSTAT == (byte)ErrorCodes.ERROR_GENERAL || fsSTAT == (byte)ErrorCodes.ERROR_NONE)
                                    break;
                                else
                                    break;
                            }

                            if (fsSTAT == (byte)ErrorCodes.ERROR_GENERAL)
                                break;

                            // Preset so that the read loop is entered; READ overwrites it only
                            // when a reply with a status byte arrived, so a failed exchange leaves
                            // ERROR_GENERAL and counts as a failed read.
                            fsSTAT = (byte)ErrorCodes.ERROR_GENERAL;
                            while (fsSTAT != (byte)ErrorCodes.ERROR_NONE && (!this.cancelEvent.WaitOne(0, false)) && (_disposing == false))
                            {
                                // One attempt only: the loop breaks after the first READ, whatever
                                // its status.
                                data = LEGIC_READ_SEGMENT(0x0000, 0x08, ref fsSTAT);

                                if (this.StateChanged != null)
                                    this.StateChanged(this, new StateChangedEventArgs(fsSTAT));

                                if (fsSTAT != (byte)ErrorCodes.ERROR_NONE)
                                    break;

                                caltatra.Environment.BeepFunctions.SuccessBeep();
                                break;
                            }

                            portBusy.Reset();

                            // A success with a subscriber delivers the 8 bytes and ends; a success
                            // without one continues with a new pass. A failed read with a
                            // subscriber delivers null and ends; without one, the pass also
                            // repeats.
                            if ((fsSTAT == (byte)ErrorCodes.ERROR_NONE) && (data != null))
                            {
                                if (AccessSegment != null)
                                    this.AccessSegment(this, new DataReceivedEventArgs(data.ToArray()));
                                else
                                    continue;
                                break;
                            }
                            else if (AccessSegment != null)
                            {
                                this.AccessSegment(this, new DataReceivedEventArgs(null));
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            _mThreadState = ThreadStates.None;
        }
        #endregion

        #endregion
        #endregion

        #region >> Constructing

        /// <summary>
        /// Leaves Port, RF_Standards and both wait events null and the port type at 0
        /// (LegicDirect).
        /// </summary>
        public SM4200Interface()
        {
        }

        /// <summary>
        /// _portType is compared with the PortTypes values 0, 1 and 2; any other value is handled
        /// like the wrapped non-_BT type by DataPacket, WaitFor and Receive.
        /// </summary>
        public SM4200Interface(int _portType)
        {
            iportType = _portType;

            if (Port == null)
                Port = new SerialPort();

            // Entry i gets standard number i, matching the sRFSTD order, and every entry starts
            // active.
            RF_Standards = new RFStds[6];
            portBusy = new System.Threading.ManualResetEvent(false);
            cancelEvent = new System.Threading.ManualResetEvent(false);

            // setup rf standards, all activated
            RF_Standards[0].RFStd = (int)RFSTD.LEGIC_RF;
            RF_Standards[0].Activated = true;
            RF_Standards[1].RFStd = (int)RFSTD.ISO15693;
            RF_Standards[1].Activated = true;
            RF_Standards[2].RFStd = (int)RFSTD.ISO14443A;
            RF_Standards[2].Activated = true;
            RF_Standards[3].RFStd = (int)RFSTD.ISO14443B;
            RF_Standards[3].Activated = true;
            RF_Standards[4].RFStd = (int)RFSTD.INSIDE;
            RF_Standards[4].Activated = true;
            RF_Standards[5].RFStd = (int)RFSTD.SONY_FELICA;
            RF_Standards[5].Activated = true;

            if (lockobj == null)
                lockobj = new object();
        }

        /// <summary>
        /// Sets _disposing so the worker loops stop, signals cancelEvent, and gives a running loop
        /// 250 ms to reach its next check before the port is closed and disposed. _disposing stays
        /// true afterwards, so any worker started later ends at once.
        /// </summary>
        public void Dispose()
        {
            _disposing = true;
            this.StopThread();
            System.Threading.Thread.Sleep(250);

            // IsConnected may send a probe when no worker is running; if the device does not
            // answer, the port is not closed here, and Port.Dispose below releases it.
            if (IsConnected)
                DisConnect();

            if (Port != null)
                Port.Dispose();
            Port = null;
        }
        #endregion

        #region >> Public Members

        public bool IsOpen
        {
            get
            {
                return ((Port != null) && (Port.IsOpen));
            }
        }

        /// <summary>
        /// True without any exchange while a worker is registered, so the probe never interleaves
        /// with that worker on the shared port. Otherwise it sends APPL_STATE with parameter 0x00
        /// and is true only when a well-formed reply arrived and the port is open; this takes up to
        /// 150 ms (350 ms on the _BT type) and raises StateChanged.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (Port == null)
                    return false;

                // it seems to be connected when thread is running...
                if (this.ThreadIsRunning)
                    return true;

                byte _param = 0x00;
                byte _STAT = 0;
                byte _APPL_STATE = 0;
                if (LEGIC_APPL_STATE(_param, ref _STAT, ref _APPL_STATE))
                    return Port.IsOpen;

                return false;
            }
        }

        /// <summary>
        /// Connect to iID device on com port, 
        /// if this will be used a iIDck with LEGIC protocol, directly, 
        /// comport need to correspond with check for iDck configuration
        /// </summary>
        /// <param name="_portname"></param>
        /// <returns></returns>
        public bool Connect(string _portname)
        {
            // Closes an open port first, because SerialPort refuses a PortName change while open,
            // then applies 115200 baud, 8 data bits, no parity, one stop bit, no handshake and 500
            // ms timeouts.
            this.PortName = _portname;

            if (this.IsOpen)
            {
                try
                {
                    Port.Close();
                }
                catch (Exception)
                {
                }
            }

            if (Port == null)
                Port = new SerialPort(_portname);

            // define port parameters
            Port.PortName = _portname;
            Port.DataBits = 8;
            Port.Parity = Parity.None;
            Port.StopBits = StopBits.One;
            Port.BaudRate = 115200;
            Port.ReadTimeout = 500;
            Port.WriteTimeout = 500;
            Port.RtsEnable = false;
            Port.DtrEnable = false;
            Port.Handshake = Handshake.None;

            try
            {
                Port.Open();
            }
            catch (Exception)
            {
                // When Open throws, the result is whatever IsOpen reports for the port that failed
                // to open.
                return Port.IsOpen;
            }

            if (Port.IsOpen)
                this.PortName = Port.PortName;

            // An open port is not enough: the result comes from IsConnected, which requires the
            // device to answer the APPL_STATE probe.
            return this.IsConnected;
        }

        /// <summary>
        /// Closes only when IsConnected holds, which, with no worker running, means the device must
        /// answer a probe first.
        /// </summary>
        public void DisConnect()
        {
            if (this.IsConnected)
            {
                try
                {
                    Port.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Activate / Deactivate an RF Standard for connected port
        /// </summary>
        /// <param name="_index">Just use the ItemIndex of the standards list</param>
        /// <param name="_activate"></param>
        public void Activate_RFStandard(int _index, bool _activate)
        {
            // _index is the RF_Standards position, the same as in sRFSTD and RFSTD; an index
            // outside 0 to 5 throws IndexOutOfRangeException. A running worker sees the change the
            // next time it visits that entry.
            if (RF_Standards == null)
                return;

            RF_Standards[_index].Set(_activate);
        }

        /// <summary>
        /// Request a ReaderID, return -1 if no reader detected
        /// </summary>
        /// <returns></returns>
        private int GetReaderId()
        {
            // Brackets GET_IDB with the same APPL_STATE preamble as the search loops and always
            // sends parameter 0x01 again afterwards, even when the request threw; it returns -1 on
            // failure.
            int _readerid = -1;
            byte STAT = 0x00;
            byte APPL_STATE = 0x00;
            LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
            Thread.Sleep(250);
            LEGIC_APPL_STATE(0x02, ref APPL_STATE, ref STAT);
            Thread.Sleep(100);

            try
            { _readerid = LEGIC_READER_ID(); }
            catch (Exception)
            {
                _readerid = -1;
            }
            finally
            {
                LEGIC_APPL_STATE(0x01, ref APPL_STATE, ref STAT);
                Thread.Sleep(250);
            }

            return _readerid;
        }

        /// <summary>
        /// Request a ReaderID, return -1 if no reader detected
        /// </summary>
        /// <returns></returns>
        public int LEGIC_READER_ID()
        {
            // Sends GET_IDB with the parameter byte 0x02. The reply must echo the command, report
            // status 0 in byte 2 and repeat 0x02 in byte 3; the checks raise StateChanged and
            // return -1 when a test fails.
            int iReaderId = -1;
            CommandCodes cmd = CommandCodes.GET_IDB;
            DataPacket request = new DataPacket((byte)cmd, new byte[] { 0x02 }, true, this.PortType);

            if (this.Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return -1;
            }
            // Waits for 15 inner bytes, plus 7 on wrapped ports, and then 20 ms more before taking
            // what is buffered.
            WaitFor(200, 15);
            Thread.Sleep(20);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 15)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return -1;
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return -1;
            }

            if (response.RAWData[1] != (byte)cmd)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return -1;
            }

            // Together with the byte-count test above, only replies of 15 to 26 bytes pass.
            if ((response.RAWData.GetLength(0) < 8) || (response.RAWData.GetLength(0) > 26))
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return -1;
            }

            if (response.RAWData[2] != (byte)ErrorCodes.ERROR_NONE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs(response.RAWData[2]));
                return -1;
            }

            // check version in get idb
            if (response.RAWData[3] != 0x02)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_WRONG_PARAMETER_VALUE));
                return -1;
            }

            try
            {
                // Bytes 5 and 6 form a little-endian 16-bit id; when the top two bits of byte 12
                // are 10, byte 7 adds a third byte. Example: bytes 5 to 7 = 0x34 0x12 0x01 with
                // byte 12 = 0x80 give 0x011234 = 70196, while byte 12 = 0x40 gives 0x1234 = 4660.
                iReaderId = response.RAWData[5] + (response.RAWData[6] * 256);
                if ((((response.RAWData[12]) & 0xC0) >> 6) == 0x02)
                    iReaderId += (response.RAWData[7] * 65536);
            }

            catch (Exception)
            {
                return -1;
            }

            if (StateChanged != null)
                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));

            return iReaderId;
        }

        /// <summary>
        /// The parameter goes in the subcommand slot, making a 5-byte inner frame. True only means
        /// a well-formed reply arrived; callers must check _STAT (byte 2, or the communication error
        /// code when no such reply came). _APPL_STATE receives byte 3.
        /// </summary>
        public bool LEGIC_APPL_STATE(byte _param, ref byte _STAT, ref byte _APPL_STATE)
        {
            // WaitFor allows 150 ms for 6 inner bytes; no further length test is needed, because
            // byte 3 is the highest index read.
            DataPacket request = new DataPacket((byte)CommandCodes.APPL_STATE, _param, null, true, this.PortType);
            _STAT = (byte)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR;

            if (Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }
            WaitFor(150, 6);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 6)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return false;
            }

            if (response.RAWData[1] != (byte)CommandCodes.APPL_STATE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return false;
            }

            _STAT = response.RAWData[2];
            _APPL_STATE = response.RAWData[3];

            if (StateChanged != null)
                this.StateChanged(this, new StateChangedEventArgs(_STAT));

            return true;
        }

        /// <summary>
        /// select/search transponder
        /// </summary>
        /// <param name="_rfstd"></param>
        /// <param name="_STAT"></param>
        /// <param name="_NrOfTXP"></param>
        /// <returns></returns>
        public List<TXPData> LEGIC_SEARCH_TXP(byte _rfstd, ref byte _STAT, ref byte _NrOfTXP)
        {
            // Sends the standard number in the subcommand slot. The reply holds status in byte 2,
            // a transponder count in byte 3, and then one entry per transponder, each a UID length
            // byte followed by that many UID bytes.
            DataPacket request = new DataPacket((byte)CommandCodes.SEARCH_TXP, _rfstd, null, true, this.PortType);

            if (Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return null;
            }

            // After waiting up to 200 ms for 6 inner bytes, it pauses 20 ms more, so a reply with
            // several UIDs has extra time to arrive before Receive takes what is buffered.
            WaitFor(200, 6);
            Thread.Sleep(20);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 6)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return null;
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return null;
            }

            if (response.RAWData[1] != (byte)CommandCodes.SEARCH_TXP)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return null;
            }

            if (response.RAWData.GetLength(0) < 4)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));
                return null;
            }

            // _NrOfTXP and _STAT are written only once a reply passed these checks; after earlier
            // failures the caller's values stay as they were.
            _NrOfTXP = response.RAWData[3];
            _STAT = response.RAWData[2];

            if (_STAT != (byte)ErrorCodes.ERROR_NONE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs(_STAT));
                return null;
            }

            // Stays null when the count is 0, so a search with status 0 and no transponder returns
            // null, just like a failure.
            List<TXPData> retValue = null;
            try
            {
                // Example: count 2 with entries 04 A1 A2 A3 A4 and 07 plus 7 bytes gives a 4-byte
                // UID from bytes 5 to 8, then j = 9 and a 7-byte UID from bytes 10 to 16. An entry
                // that runs past the reply throws, and the whole result becomes null.
                int j = 4;
                for (int i = 0; i < _NrOfTXP; i++)
                {
                    int len = response.RAWData[j];
                    List<byte> buffer = new List<byte>(len);

                    for (int k = 0; k < len; k++)
                    {
                        buffer.Add(response.RAWData[j + k + 1]);
                    }

                    if (retValue == null)
                        retValue = new List<TXPData>();
                    retValue.Add(new TXPData(buffer.ToArray(), _rfstd));

                    j += response.RAWData[j];
                    j++;
                }
            }
            catch (Exception)
            {
                return null;
            }

            if (StateChanged != null)
                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));

            return retValue;
        }

        /// <summary>
        /// read segment
        /// </summary>
        /// <param name="_startaddress"></param>
        /// <param name="_nrofbytestoread"></param>
        /// <param name="_STAT"></param>
        /// <returns></returns>
        public List<byte> LEGIC_READ_SEGMENT(short _startaddress, byte _nrofbytestoread, ref byte _STAT)
        {
            // The payload is the 16-bit start address in the host byte order that BitConverter
            // produces (low byte first on little-endian machines), followed by the byte count.
            // Example: address 0x0102 and 8 bytes give 02 01 08.
            byte[] data = new byte[3];
            BitConverter.GetBytes(_startaddress).CopyTo(data, 0);
            data[2] = _nrofbytestoread;

            DataPacket request = new DataPacket((byte)CommandCodes.READ, data, true, this.PortType);

            if (Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return null;
            }

            WaitFor(200, 6);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 6)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return null;
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return null;
            }

            if (response.RAWData[1] != (byte)CommandCodes.READ)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return null;
            }

            if (response.RAWData.GetLength(0) < 6)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return null;
            }


            _STAT = response.RAWData[2];
            if (_STAT != (byte)ErrorCodes.ERROR_NONE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs(_STAT));
                return null;
            }

            // Byte 3 is the number of data bytes that follow from byte 4 on; a count of zero
            // returns null even though the status was 0.
            short dataLen = response.RAWData[3];

            if (dataLen == 0)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));
                return null;
            }

            List<byte> retValue = new List<byte>(dataLen);
            try
            {
                // Copies at most 200 bytes; a count larger than the reply holds throws and yields
                // null.
                for (int i = 0; i < dataLen && i < 200; i++)
                {
                    retValue.Add(response.RAWData[i + 4]);
                }
            }
            catch (Exception)
            {
                return null;
            }

            if (StateChanged != null)
                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));

            return retValue;
        }

        /// <summary>
        /// write segment
        /// </summary>
        /// <param name="_startaddress"></param>
        /// <param name="_data"></param>
        /// <param name="_STAT"></param>
        /// <returns></returns>
        public bool LEGIC_WRITE_SEGMENT(short _startaddress, List<byte> _data, ref byte _STAT)
        {
            // Rejects null, empty or over-200-byte data with FUNCTION_NOT_SUPPORTED and leaves
            // _STAT untouched, which makes the write thread end as a failure.
            if (_data == null || _data.Count == 0 || _data.Count > 200)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return false;
            }

            // The payload is the start address in host byte order, the data count and the data;
            // 200 data bytes give a 203-byte payload, a 207-byte inner frame and an outer length
            // byte of 213, all within one byte.
            byte[] data = new byte[3 + _data.Count];
            BitConverter.GetBytes(_startaddress).CopyTo(data, 0);
            data[2] = Convert.ToByte(_data.Count);
            _data.CopyTo(data, 3);

            DataPacket request = new DataPacket((byte)CommandCodes.WRITE, data, true, this.PortType);

            if (Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            // The reply is only length, command, status and CRC, so 5 inner bytes are awaited, for
            // up to 400 ms.
            WaitFor(400, 5);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 5)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return false;
            }

            if (response.RAWData[1] != (byte)CommandCodes.WRITE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return false;
            }

            if (response.RAWData.GetLength(0) < 5)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            _STAT = response.RAWData[2];
            if (_STAT != (byte)ErrorCodes.ERROR_NONE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs(_STAT));
                return false;
            }

            if (StateChanged != null)
                this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.ERROR_NONE));

            return true;
        }

        /// <summary>
        /// set mode and speed
        /// </summary>
        /// <param name="_rfstd"></param>
        /// <param name="_TXPNr"></param>
        /// <param name="_Mode"></param>
        /// <param name="_Speed"></param>
        /// <param name="_STAT"></param>
        /// <param name="_TXPTYPE"></param>
        /// <returns></returns>
        public bool LEGIC_SELECT_TXP(byte _rfstd, byte _TXPNr, byte _Mode, byte _Speed, ref byte _STAT, ref byte _TXPTYPE)
        {
            // The payload is standard, transponder number, mode and speed; the worker threads pass
            // 0 for the last three, the value that Modes.LEGIC_FS and Speed.ISO14443_106KBPS have.
            byte[] data = new byte[] { _rfstd, _TXPNr, _Mode, _Speed };
            DataPacket request = new DataPacket((byte)CommandCodes.SELECT_TXP, data, true, this.PortType);
            // Stays unless a reply's status replaces it, so a failed exchange never reads as success.
            _STAT = (byte)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR;

            if (Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            // Selection gets 400 ms (600 ms on the _BT type) for 6 inner bytes: length, command,
            // status, transponder type and CRC.
            WaitFor(400, 6);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 6)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return false;
            }

            if (response.RAWData[1] != (byte)CommandCodes.SELECT_TXP)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return false;
            }

            if (response.RAWData.GetLength(0) < 4)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return false;
            }

            _STAT = response.RAWData[2];
            _TXPTYPE = response.RAWData[3];

            // The status is raised unchanged, so a non-zero selection status reaches StateChanged
            // even though the method returns true.
            if (StateChanged != null)
                this.StateChanged(this, new StateChangedEventArgs(_STAT));

            return true;
        }

        /// <summary>
        /// search segment
        /// </summary>
        /// <param name="NrOfStartSegment"></param>
        /// <param name="TYPE"></param>
        /// <param name="_STAT"></param>
        /// <param name="_lStamps"></param>
        /// <returns></returns>
        public SegmentData LEGIC_SEARCH_SEGMENT(byte NrOfStartSegment, byte TYPE, ref byte _STAT, List<byte> _lStamps)
        {
            // The payload is the start segment, the type byte and a count of stamp bytes followed
            // by those bytes; null stamps send a count of 0. More than 255 stamps make
            // Convert.ToByte throw before anything is sent.
            List<byte> data = new List<byte>();
            data.Add(NrOfStartSegment);
            data.Add(TYPE);
            if (_lStamps != null)
            {
                data.Add(Convert.ToByte(_lStamps.Count));
                data.AddRange(_lStamps);
            }
            else
                data.Add(0x00);

            DataPacket request = new DataPacket((byte)CommandCodes.SEARCH_SEGMENT, data.ToArray(), true, this.PortType);
            // Stays unless a reply's status replaces it, so a failed exchange never reads as success.
            _STAT = (byte)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR;

            if (Send(request) == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return new SegmentData(null);
            }

            // 11 inner bytes cover a reply whose byte 6 is 0: SegmentData then reads up to byte 9,
            // and the two CRC bytes follow.
            WaitFor(200, 11);
            int bytes = 0;
            DataPacket response = Receive(ref bytes);

            if (bytes < 11)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return new SegmentData(null);
            }

            if (response.CRCValid == false)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_WIRE_CRC_ERROR));
                return new SegmentData(null);
            }

            if (response.RAWData[1] != (byte)CommandCodes.SEARCH_SEGMENT)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED));
                return new SegmentData(null);
            }

            if (response.RAWData.GetLength(0) < 11)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs((int)ErrorCodes.LORREVEX_ERROR_COMMUNICATION_ERROR));
                return new SegmentData(null);
            }

            _STAT = response.RAWData[2];
            if (_STAT != (byte)ErrorCodes.ERROR_NONE)
            {
                if (StateChanged != null)
                    this.StateChanged(this, new StateChangedEventArgs(_STAT));
                return new SegmentData(null);
            }

            // The whole inner frame, CRC included, goes to SegmentData, which picks its fields by
            // fixed positions and by positions relative to byte 6.
            return new SegmentData(response.RAWData);
        }
        #endregion

        #region >> Private Members

        /// <summary>
        /// Polls every 5 ms until timeMS has passed or enough bytes are buffered, and returns
        /// silently either way, so the caller's byte-count check decides. Wrapped ports need 7 more
        /// bytes, the 5-byte header and 2-byte CRC that Receive strips, and the _BT type gets 200
        /// ms more. Example: WaitFor(200, 6) on the _BT type waits up to 400 ms for 13 bytes.
        /// </summary>
        private void WaitFor(int timeMS, int minCountOfBytes)
        {
            if (Port == null)
                return;

            if (this.PortType != (int)PortTypes.LegicDirect)
            {
                minCountOfBytes += 7;
            }

            if (this.PortType == (int)PortTypes.LegicViaiIDProtocol_BT)
                timeMS += 200;

            // Restarted on each call; ActualDuration is scaled by 1000 before it is compared with
            // timeMS.
            StopWatch.Start();
            try
            {
                do
                {
                    System.Threading.Thread.Sleep(5);
                }
                while ((StopWatch.ActualDuration * 1000 <= timeMS) && (Port.BytesToRead < minCountOfBytes));
            }

            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops unread input, so a late reply from an earlier exchange cannot be taken for the
        /// reply to the next request.
        /// </summary>
        private void ClearBuffer()
        {
            Port.DiscardInBuffer();
        }

        /// <summary>
        /// Takes exactly what is buffered at the moment of the call; bytes that arrive later stay
        /// in the port until the next Send discards them.
        /// </summary>
        private DataPacket Receive(ref int rawBytesRead)
        {
            return Receive(Port.BytesToRead, ref rawBytesRead);
        }

        /// <summary>
        /// Returns an empty packet with rawBytesRead 0 when the port is closed, the read throws,
        /// nothing was buffered, or a wrapped reply fails its start byte, command number or outer
        /// CRC check; callers treat that zero count as a communication error.
        /// </summary>
        private DataPacket Receive(int bytesToRead, ref int rawBytesRead)
        {
            rawBytesRead = 0;
            if (!this.Port.IsOpen)
                return new DataPacket();

            byte[] _rawData = new Byte[bytesToRead];
            try
            {
                this.Port.Read(_rawData, 0, bytesToRead);
            }
            catch
            {
                return new DataPacket();
            }
            if (_rawData.GetLength(0) == 0)
                return new DataPacket();

            if (this.PortType != (int)PortTypes.LegicDirect)
            {
                List<byte> tempData = new List<byte>(_rawData);

                // A wrapped reply must start with the start byte and echo the number of the most
                // recent request in byte 1.
                if (tempData[0] != SOF_iID_IntProt_V4)
                    return new DataPacket();

                if (tempData[1] != BluetoothCommandNumber)
                    return new DataPacket();

                if (!DataPacket.CheckiIDCRC(tempData.ToArray()))
                    return new DataPacket();

                // The reply header is 5 bytes, shorter than the 8-byte request header; removing it
                // and the trailing outer CRC leaves the inner frame.
                tempData.RemoveRange(0, 5);
                tempData.RemoveRange(tempData.Count - 2, 2);             // remove crc

                DataPacket innerPacket = new DataPacket(tempData.ToArray(), true, this.PortType);

                // rawBytesRead counts only the inner frame, which is why callers use the same
                // minimum byte counts for direct and wrapped ports.
                rawBytesRead = innerPacket.RAWData.Length;
                return innerPacket;

            }

            // Direct replies are used as they were read, with no framing check here; the callers
            // test the inner CRC.
            DataPacket packet = new DataPacket(_rawData, true, this.PortType);

            rawBytesRead = packet.RAWData.Length;
            return packet;
        }

        /// <summary>
        /// Returns false when the port is closed or the write throws; the port's 500 ms write
        /// timeout bounds how long the write can block.
        /// </summary>
        private bool Send(DataPacket packet)
        {
            if (!this.Port.IsOpen)
                return false;

            byte[] data = packet.RAWData;
            try
            {
                // The input buffer is cleared before writing, so anything left over from an
                // earlier exchange is lost at this point.
                this.ClearBuffer();
                this.Port.Write(data, 0, data.Length);
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion

        #region >> Interface Abstraction 

        /*------------- LEGIC RF commands -------------*/


        /// <summary>
        /// contains all commands for DLC 500
        /// </summary>
        private enum CommandCodes
        {
            /// <summary>
            /// The command byte at inner index 1; each reply must echo it there, or the exchange is
            /// reported as FUNCTION_NOT_SUPPORTED.
            /// </summary>
            APPL_STATE = 0,
            SEARCH_TXP = 1,
            SELECT_TXP = 2,
            SEARCH_SEGMENT = 3,
            READ = 5,
            WRITE = 4,
            GET_IDB = 10,
        }

        public enum RFSTD
        {
            /// <summary>
            /// Numbers sent as the standard byte in SEARCH_TXP and SELECT_TXP; they are also the
            /// RF_Standards indices.
            /// </summary>
            LEGIC_RF = 0,
            ISO15693 = 1,
            ISO14443A = 2,
            ISO14443B = 3,
            INSIDE = 4,
            SONY_FELICA = 5
        }

        private enum Speed
        {
            /// <summary>
            /// Values for the speed byte of SELECT_TXP.
            /// </summary>
            ISO14443_106KBPS = 0,
            ISO14443_212KBPS = 1,
            ISO14443_424KBPS = 3
        }

        private enum Modes
        {
            /// <summary>
            /// Values for the mode byte of SELECT_TXP; the worker threads always send 0.
            /// </summary>
            LEGIC_FS = 0,
            Transparent = 1,
            Transparent_NFC = 2
        }

        private enum PortTypes : int
        {
            /// <summary>
            /// LegicDirect sends and receives inner frames only; the other two types wrap them in
            /// the outer frame, and the _BT type adds 200 ms to every reply wait.
            /// </summary>
            LegicDirect = 0x00,
            LegicViaiIDProtocol = 0x01,
            LegicViaiIDProtocol_BT = 0x02,
        }

        /// <summary>
        /// Set only by the port-type constructor and read through PortType; it stays 0
        /// (LegicDirect) when the parameterless constructor is used.
        /// </summary>
        private int iportType;
        #endregion

        #region Error Codes
        private enum ErrorCodes
        {
            /// <summary>
            /// Values 0x00 to 0x04 are compared with the status byte of replies; the codes from
            /// 0x3F up are raised by this class when an exchange fails or a worker check rejects a
            /// result.
            /// </summary>
            ERROR_NONE = 0x00,
            ERROR_GENERAL = 0x01,
            ERROR_WRONG_COMMAND_LENGTH = 0x02,
            ERROR_WRONG_PARAMETER_VALUE = 0x03,
            ERROR_WRONG_APPLICATION_STATE = 0x04,

            /// <summary>
            /// Also the status that APPL_STATE, SELECT_TXP and SEARCH_SEGMENT preset, so an
            /// exchange that never got a reply cannot be mistaken for status 0.
            /// </summary>
            LORREVEX_ERROR_COMMUNICATION_ERROR = 0x3F,
            LORREVEX_ERROR_WIRE_CRC_ERROR = 0x40,
            LORREVEX_ERROR_WIRELESS_CRC_ERROR = 0x41,
            LORREVEX_ERROR_FUNCTION_NOT_SUPPORTED = 0x4F,

            LORREVEX_ERROR_TOO_MANY_TAGS = 0x50,
            LORREVEX_ERROR_NO_MASTER_TOKEN_SAM = 0x51,
        }
        #endregion

        #region >> Finish

        public bool Request(List<byte> _request)
        {
            if (Port == null)
                return false;

            return true;
        }
        #endregion
    }
}
