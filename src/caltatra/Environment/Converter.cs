/*
 * Static helpers that build device port names, convert text to and from ASCII bytes, and format
 * bytes as two-digit hex text or parse them back.
 */
using System;
using System.Collections.Generic;

namespace caltatra.Environment
{
    public static class Converter
    {
        /// <summary>
        /// Converts a Portname and Number into a Portname
        /// Example: ConvertPortName("COM", 1)=COM1:
        /// </summary>
        /// <param name="prefix">portprefix example: COM</param>
        /// <param name="number">portnumer example: 1</param>
        /// <returns></returns>
        public static String ConvertPortName(String prefix, Int32 number)
        {
            return prefix + Convert.ToString(number) + ":";
        }

        /// <summary>
        /// ASCII encoding maps every character above 127 to '?', so such text does not round-trip
        /// through ByteArrayToString.
        /// </summary>
        public static Byte[] StringToByteArray(String str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        public static String ByteArrayToString(Byte[] arr)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetString(arr, 0, arr.Length);
        }

        public static String BytesToHexString(Byte[] bytes, String spacer)
        {
            return Converter.BytesToHexString(bytes, 0, bytes.Length, spacer);
        }

        /// <summary>
        /// The loop stops at whichever comes first, the end of the array or startIndex + length, so
        /// an overlong length is clipped. The spacer follows every byte including the last, e.g.
        /// {0x0A, 0xFF} with " " gives "0A FF ".
        /// </summary>
        public static String BytesToHexString(Byte[] bytes, Int32 startIndex, int length, String spacer)
        {
            if (bytes == null)
                return "";
            String hexString = "";
            for (int i = startIndex; i < bytes.Length && i < length + startIndex; i++)
            {
                hexString += String.Format("{0:X2}{1}", bytes[i], spacer);
            }
            return hexString;
        }

        /// <summary>
        /// Spaces are removed before pairing, so "A 0" reads as A0. A trailing odd digit is dropped
        /// by the halving, and a pair that fails to parse is skipped, e.g. "0A ZZ FF" gives {0x0A,
        /// 0xFF}.
        /// </summary>
        public static Byte[] HexStringToBytes(String hexString)
        {
            String hex = "";
            for (int i = 0; i < hexString.Length; i++)
            {
                if (hexString[i] != ' ')
                    hex += hexString[i];
            }

            List<Byte> bytes = new List<Byte>();

            for (int i = 0; i < hex.Length / 2; i++)
            {
                try
                {
                    bytes.Add(Byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
                }
                catch { }
            }
            return bytes.ToArray();
        }

    }
}
