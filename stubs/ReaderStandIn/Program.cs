// Stand-in for the contactless card reader that SM4200Interface drives. No reader is on these
// machines, so this console program plays one at the far end of a null-modem pair made by socat:
//   ReaderStandIn <port> <tag file> [reader id]
// It answers APPL_STATE, SEARCH_TXP, SELECT_TXP, SEARCH_SEGMENT, READ, WRITE and GET_IDB from the
// tag table that the file holds (its format is described at the top of tags.txt), in the form the
// request came in: bare inner frames (port type 0) or wrapped frames (port types 1 and 2). A
// request whose CRC is wrong, or whose command the file names as silent, gets no answer. Each
// request and reply is printed in hex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace ReaderStandIn
{
    class Segment
    {
        public byte Number;
        public byte Type;
        public byte FunctionLevel;
        public byte[] Data;
    }

    class Tag
    {
        public byte Standard;
        public byte[] Uid;
        public byte SelectStatus;
        public List<Segment> Segments = new List<Segment>();
    }

    class Program
    {
        const byte StartOfFrame = 0x02;
        const byte StatusNone = 0x00;
        const byte StatusGeneral = 0x01;
        const byte StatusWrongApplicationState = 0x04;

        static List<Tag> tags = new List<Tag>();
        static List<byte> silentCommands = new List<byte>();
        static int readerId = 0;
        static byte applicationState = 0;
        static Tag selectedTag = null;
        static Segment currentSegment = null;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ReaderStandIn <port> <tag file> [reader id]");
                return 2;
            }
            LoadTags(args[1]);
            if (args.Length > 2)
                readerId = int.Parse(args[2]);

            SerialPort port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
            port.ReadTimeout = 100;
            port.Open();
            Console.WriteLine("Reader stand-in on {0}: {1} tags, reader ID {2}", args[0], tags.Count, readerId);

            List<byte> request = new List<byte>();
            while (true)
            {
                try
                {
                    request.Add((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                    // A frame that stops short is dropped, so the next one starts clean.
                    request.Clear();
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Port closed: " + e.Message);
                    return 0;
                }

                bool wrapped = request[0] == StartOfFrame;
                if (request.Count < (wrapped ? 4 : 1))
                    continue;
                // A wrapped frame counts 4 bytes before its length byte's count and its 2-byte CRC;
                // an inner frame's length byte counts everything after itself.
                int frameLength = wrapped ? request[3] + 4 : request[0] + 1;
                if (request.Count < frameLength)
                    continue;

                byte[] frame = request.ToArray();
                request.Clear();
                Console.WriteLine("-> " + Hex(frame));
                byte[] reply = Answer(frame, wrapped);
                if (reply == null)
                {
                    Console.WriteLine("   no answer");
                    continue;
                }
                Console.WriteLine("<- " + Hex(reply));
                port.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>
        /// The reply to one request frame, or null when a CRC is wrong or the command is unknown or
        /// silent.
        /// </summary>
        static byte[] Answer(byte[] frame, bool wrapped)
        {
            byte[] inner = frame;
            if (wrapped)
            {
                if (!CrcFits(frame, true))
                    return null;
                inner = new byte[frame.Length - 10];
                Array.Copy(frame, 8, inner, 0, inner.Length);
            }
            if (inner.Length < 4 || !CrcFits(inner, false))
                return null;

            byte[] payload = Command(inner);
            if (payload == null)
                return null;

            List<byte> reply = new List<byte>();
            reply.Add((byte)(payload.Length + 3));
            reply.Add(inner[1]);
            reply.AddRange(payload);
            AddCrc(reply, false);
            if (!wrapped)
                return reply.ToArray();

            // The wrapped reply echoes the request's command number in a 5-byte header.
            reply.InsertRange(0, new byte[] { StartOfFrame, frame[1], 0x00, (byte)reply.Count, 0x00 });
            AddCrc(reply, true);
            return reply.ToArray();
        }

        /// <summary>
        /// What follows the command byte in the reply: the status, then the command's own bytes.
        /// </summary>
        static byte[] Command(byte[] inner)
        {
            if (silentCommands.Contains(inner[1]))
                return null;
            switch (inner[1])
            {
                case 0x00: // APPL_STATE
                    {
                        byte parameter = inner[2];
                        byte status = StatusNone;
                        if (parameter == 0x05 || parameter == 0x06)
                            status = applicationState == 0x03 ? StatusNone : StatusWrongApplicationState;
                        else if (parameter != 0x00)
                            applicationState = parameter;
                        return new byte[] { status, applicationState };
                    }
                case 0x01: // SEARCH_TXP
                    {
                        List<byte> payload = new List<byte> { StatusNone, 0 };
                        foreach (Tag tag in TagsOf(inner[2]))
                        {
                            payload[1]++;
                            payload.Add((byte)tag.Uid.Length);
                            payload.AddRange(tag.Uid);
                        }
                        return payload.ToArray();
                    }
                case 0x02: // SELECT_TXP: standard, tag number, mode, speed
                    {
                        List<Tag> found = TagsOf(inner[2]);
                        currentSegment = null;
                        selectedTag = inner[3] < found.Count ? found[inner[3]] : null;
                        if (selectedTag == null)
                            return new byte[] { StatusGeneral, 0x00 };
                        if (selectedTag.SelectStatus >= 0x81 && selectedTag.SelectStatus <= 0x83)
                            applicationState = 0x03;
                        return new byte[] { selectedTag.SelectStatus, 0x00 };
                    }
                case 0x03: // SEARCH_SEGMENT: first number, type, count of stamps
                    {
                        currentSegment = null;
                        if (selectedTag != null)
                            foreach (Segment segment in selectedTag.Segments)
                                if (segment.Number >= inner[2] && (currentSegment == null || segment.Number < currentSegment.Number))
                                    currentSegment = segment;
                        if (currentSegment == null)
                            return new byte[9] { StatusGeneral, 0, 0, 0, 0, 0, 0, 0, 0 };
                        // Number, type, one spare byte, no variable block, function level, length.
                        return new byte[] { StatusNone, currentSegment.Number, currentSegment.Type, 0x00, 0x00,
                            currentSegment.FunctionLevel, (byte)(currentSegment.Data.Length >> 8), (byte)currentSegment.Data.Length };
                    }
                case 0x05: // READ: start address (low byte first), length
                    {
                        int address = inner[2] + inner[3] * 256;
                        int length = inner[4];
                        if (currentSegment == null || address + length > currentSegment.Data.Length)
                            return new byte[] { StatusGeneral, 0 };
                        byte[] payload = new byte[2 + length];
                        payload[1] = (byte)length;
                        Array.Copy(currentSegment.Data, address, payload, 2, length);
                        return payload;
                    }
                case 0x04: // WRITE: start address (low byte first), length, data
                    {
                        int address = inner[2] + inner[3] * 256;
                        int length = inner[4];
                        if (currentSegment == null || address + length > currentSegment.Data.Length || inner.Length < length + 7)
                            return new byte[] { StatusGeneral };
                        Array.Copy(inner, 5, currentSegment.Data, address, length);
                        return new byte[] { StatusNone };
                    }
                case 0x0A: // GET_IDB: version
                    {
                        byte[] payload = new byte[11];
                        payload[1] = inner[2];
                        payload[3] = (byte)readerId;
                        payload[4] = (byte)(readerId >> 8);
                        payload[5] = (byte)(readerId >> 16);
                        // Bits 7 and 6 of this byte set to 2 say that the ID has a third byte.
                        payload[10] = (byte)(readerId > 0xFFFF ? 0x80 : 0x00);
                        return payload;
                    }
                default:
                    return null;
            }
        }

        static List<Tag> TagsOf(byte standard)
        {
            return tags.FindAll(delegate(Tag tag) { return tag.Standard == standard; });
        }

        static void LoadTags(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                switch (words[0])
                {
                    case "reader":
                        readerId = int.Parse(words[1]);
                        break;
                    case "tag":
                        tags.Add(new Tag { Standard = byte.Parse(words[1]), Uid = Bytes(words[2]), SelectStatus = HexByte(words[3]) });
                        break;
                    case "segment":
                        tags[tags.Count - 1].Segments.Add(new Segment { Number = byte.Parse(words[1]), Type = HexByte(words[2]),
                            FunctionLevel = byte.Parse(words[3]), Data = words.Length > 4 ? Bytes(words[4]) : new byte[0] });
                        break;
                    case "silent":
                        silentCommands.Add(HexByte(words[1]));
                        break;
                    default:
                        throw new FormatException("Unknown line in the tag file: " + line);
                }
            }
        }

        static byte HexByte(string hex)
        {
            return byte.Parse(hex, NumberStyles.AllowHexSpecifier);
        }

        static byte[] Bytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = HexByte(hex.Substring(i * 2, 2));
            return bytes;
        }

        static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        /// <summary>
        /// CRC-16 with the reflected polynomial 0x8408 and preset 0xFFFF, from the low bit.
        /// </summary>
        static int Crc(List<byte> bytes)
        {
            int crc = 0xFFFF;
            foreach (byte value in bytes)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            return crc;
        }

        /// <summary>
        /// An inner frame ends with the CRC's high byte then its low byte; a wrapped frame the
        /// other way round.
        /// </summary>
        static void AddCrc(List<byte> frame, bool wrapper)
        {
            int crc = Crc(frame);
            frame.Add((byte)(wrapper ? crc : crc >> 8));
            frame.Add((byte)(wrapper ? crc >> 8 : crc));
        }

        static bool CrcFits(byte[] frame, bool wrapper)
        {
            List<byte> check = new List<byte>(frame);
            check.RemoveRange(frame.Length - 2, 2);
            AddCrc(check, wrapper);
            return check[check.Count - 2] == frame[frame.Length - 2] && check[check.Count - 1] == frame[frame.Length - 1];
        }
    }
}
