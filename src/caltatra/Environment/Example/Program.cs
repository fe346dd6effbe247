/*
 * Runs a chain of library calls in order and prints each result: text and hex conversion, a timed
 * hex round trip, settings saved and read back under one application name, and an object written
 * to and read from an XML file in the temp folder. It ends with platform checks and two beeps.
 */
using System;
using System.IO;
using System.Threading;
using caltatra.Environment;
using caltatra.Environment.XML;

namespace caltatra.Environment.Example
{
    /// <summary>
    /// Calls the library's jobs as a caller would and prints what came back.
    /// Arguments: [text] [hex string], for example: "iID Stick" "0A 1B 2C".
    /// </summary>
    public class Program
    {
        public class Record
        {
            public string Text;
            public byte[] Bytes;
        }

        public static void Main(string[] args)
        {
            // Without arguments the text and hex fall back to the values in the summary.
            string text = args.Length > 0 ? args[0] : "iID Stick";
            string hex = args.Length > 1 ? args[1] : "0A 1B 2C";

            Console.WriteLine("Port name: " + Converter.ConvertPortName("COM", 3));
            byte[] textBytes = Converter.StringToByteArray(text);
            Console.WriteLine("\"" + text + "\" as hex: " + Converter.BytesToHexString(textBytes, " "));
            byte[] hexBytes = Converter.HexStringToBytes(hex);
            Console.WriteLine("\"" + hex + "\" as bytes: " + Converter.BytesToHexString(hexBytes, " ") + "(" + hexBytes.Length + " bytes)");

            int timer = StopWatch.Start(true);
            // Text to bytes, bytes to hex with no separator, hex back to bytes and bytes back to
            // text, so an ASCII text comes out unchanged.
            string roundTrip = Converter.ByteArrayToString(Converter.HexStringToBytes(Converter.BytesToHexString(textBytes, "")));
            Thread.Sleep(50);
            // The timer spans the round trip and the 50 ms sleep, so the printed duration includes
            // that pause.
            StopWatch.Stop(timer);
            Console.WriteLine("Hex round trip \"" + roundTrip + "\" timed with a 50 ms pause: " + StopWatch.Duration(timer).ToString("F3") + " s");

            SaveSettings settings = new SaveSettings();
            settings.AddSettingsParameter(new string[] { "Text", "Length" }, new object[] { text, text.Length });
            Console.WriteLine("Settings saved: " + settings.SaveSettingsToXML("caltatra.Environment.Example"));
            // A fresh instance shows that the values come from the saved file, not from memory;
            // Length is read through the integer getter.
            SaveSettings loaded = new SaveSettings();
            Console.WriteLine("Settings loaded: " + loaded.LoadSettingsFromXML("caltatra.Environment.Example")
                + ", Text = " + loaded.GetSettingsParameterValues()[0] + ", Length = " + loaded.GetSettingValueAsInteger("Length"));

            string file = Path.Combine(Path.GetTempPath(), "caltatra.Environment.Example.xml");
            string error = "";
            Record record = new Record { Text = text, Bytes = hexBytes };
            // The error text is printed right after the result.
            Console.WriteLine("Serialized to " + file + ": " + lorrevexXMLSerializer.SaveToXML(file, record, ref error) + error);
            Record back = null;
            Console.WriteLine("Deserialized: " + lorrevexXMLSerializer.LoadFromXML(file, ref back, ref error) + error
                + ", Text = " + back.Text + ", Bytes = " + Converter.BytesToHexString(back.Bytes, " "));

            Console.WriteLine("Platform: desktop " + Platform.IsDesktopWindows + ", CE " + Platform.IsWindowsCE
                + ", CASIO " + Platform.IsCASIO + ", version " + Platform.GetWindowsVersion());
            Console.WriteLine("User settings folder: " + Folders.GetUserApplicationSettingsDirectory() + Folders.GetAssemblyFolderString());

            BeepFunctions.SuccessBeep();
            BeepFunctions.FailBeep();
            Console.WriteLine("Beeped for success and for failure");
        }
    }
}
