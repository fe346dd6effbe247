/*
 * Checks the environment library with xUnit: Converter's conversions and edge cases, Folders,
 * Platform detection and beeps, StopWatch's indexed timers, SaveSettings and the XML serializer.
 * Each class that writes files holds a TemporaryFolder field. xUnit builds a new test class
 * instance for each test and disposes it afterwards, so every test gets a fresh folder that is
 * deleted when it ends. The StopWatch tests call Reset first because the timers are shared static
 * state. The settings tests rely on the redirected data folders for where Settings.xml lands.
 */
using System;
using System.IO;
using System.Threading;
using caltatra.Environment;
using caltatra.Environment.XML;
using Xunit;

// StopWatch (both classes) and SM4200Interface keep static state, so no tests run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace caltatra.Tests
{
    /// <summary>
    /// Gives each test a temporary folder, and points the application data folders there
    /// (Mono reads XDG_CONFIG_HOME and XDG_DATA_HOME at every call).
    /// </summary>
    public class TemporaryFolder : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each instance gets its own folder
        /// name.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "caltatra.Tests." + Guid.NewGuid().ToString("N"));

        public TemporaryFolder()
        {
            Directory.CreateDirectory(Path);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);
        }

        public void Dispose()
        {
            // The recursive delete removes everything the test wrote below the folder.
            Directory.Delete(Path, true);
        }
    }

    public class ConverterTests
    {
        [Fact]
        public void ConvertsPortNamesTextAndHex()
        {
            // The port name gets a colon appended: "COM" and 1 give "COM1:".
            Assert.Equal("COM1:", Converter.ConvertPortName("COM", 1));
            byte[] bytes = Converter.StringToByteArray("iID");
            // Each byte is followed by the separator, the last one included, hence the trailing
            // space.
            Assert.Equal("69 49 44 ", Converter.BytesToHexString(bytes, " "));
            Assert.Equal("iID", Converter.ByteArrayToString(Converter.HexStringToBytes("694944")));
        }

        [Fact]
        public void HexStringToBytesSkipsBadPairsAndTrailingDigit()
        {
            // The pair "ZZ" is skipped and the lone trailing "F" is dropped, leaving two bytes.
            Assert.Equal(new byte[] { 0x0A, 0x1B }, Converter.HexStringToBytes("0A ZZ 1B F"));
        }

        [Fact]
        public void BytesToHexStringClipsTheRangeAndTakesNull()
        {
            // The range starting at 1 runs past the three-byte array and is clipped to the two
            // bytes that exist; a null array gives an empty string.
            Assert.Equal("FF 01 ", Converter.BytesToHexString(new byte[] { 0x0A, 0xFF, 0x01 }, 1, 5, " "));
            Assert.Equal("", Converter.BytesToHexString(null, 0, 2, " "));
        }

        [Fact]
        public void NonAsciiBecomesQuestionMark()
        {
            // Characters outside ASCII turn into 0x3F, and a byte above 0x7F decodes to "?".
            Assert.Equal(new byte[] { 0x3F }, Converter.StringToByteArray("\u00e9"));
            Assert.Equal("?", Converter.ByteArrayToString(new byte[] { 0x80 }));
        }
    }

    public class FoldersTests : IDisposable
    {
        /// <summary>
        /// Built again for each test, since xUnit creates a new instance per test; Dispose below
        /// deletes it.
        /// </summary>
        private readonly TemporaryFolder temp = new TemporaryFolder();

        public void Dispose() { temp.Dispose(); }

        [Fact]
        public void CreatesAndFindsFolders()
        {
            string folder = Path.Combine(temp.Path, "a", "b");
            Assert.False(Folders.ExistFolder(folder));
            Folders.CreateFolder(folder);
            Assert.True(Folders.ExistFolder(folder));
            // The settings directory ends with a backslash on this platform too.
            Assert.EndsWith(@"\", Folders.GetUserApplicationSettingsDirectory());
        }

        [Fact]
        public void CreateFolderUnderAFileThrowsAPlainException()
        {
            string file = Path.Combine(temp.Path, "file");
            File.WriteAllText(file, "x");
            Exception e = Assert.ThrowsAny<Exception>(() => Folders.CreateFolder(Path.Combine(file, "sub")));
            // The exact type must be Exception, not a subclass such as IOException.
            Assert.Equal(typeof(Exception), e.GetType());
        }
    }

    public class PlatformTests
    {
        [Fact]
        public void TellsThisMachineIsADesktopWithoutTheHandheldLibrary()
        {
            Assert.True(Platform.IsDesktopWindows);
            Assert.False(Platform.IsWindowsCE);
            Assert.False(Platform.IsCASIO);
            // These ask the CE native library only on CE, so here they answer false without it.
            Assert.False(Platform.IsWindowsMobileStandard || Platform.IsWindowsMobileClassic || Platform.IsWindowsMobileProfessional || Platform.IsEmulator);
            // Any recognised version passes; only NONE fails.
            Assert.NotEqual(Platform.WindowsVersion.NONE, Platform.GetWindowsVersion());
        }

        [Fact]
        public void BeepsThroughMessageBeepOnTheDesktop()
        {
            // Passes as long as neither call throws.
            BeepFunctions.SuccessBeep();
            BeepFunctions.FailBeep();
        }
    }

    public class StopWatchTests
    {
        [Fact]
        public void TimesSeveralStepsByIndex()
        {
            // Reset empties the static timer list, so the indices below start at 0.
            StopWatch.Reset();
            int first = StopWatch.Start(true);
            Thread.Sleep(30);
            int second = StopWatch.Start(true);
            // Each Start(true) appends a timer, so the second index is one past the first.
            Assert.Equal(first + 1, second);
            Assert.True(StopWatch.Duration(second) < 0, "a timer not yet stopped has a negative duration");
            Thread.Sleep(30);
            StopWatch.Stop(first);
            StopWatch.Stop(second);
            // The first timer spans both 30 ms sleeps, about 60 ms, and the 0.055 floor leaves
            // room for clock granularity; the second spans only the second sleep, so it cannot
            // exceed the first.
            Assert.InRange(StopWatch.Duration(first), 0.055, 5.0);
            Assert.InRange(StopWatch.Duration(second), 0.025, StopWatch.Duration(first));
            Assert.True(StopWatch.ActualDuration(first) > StopWatch.Duration(first));
        }

        [Fact]
        public void StartWithoutMultiClockRestartsSlotZero()
        {
            StopWatch.Reset();
            // Start(false) always restarts slot 0, while Start(true) appends at index 1.
            Assert.Equal(0, StopWatch.Start(false));
            Assert.Equal(1, StopWatch.Start(true));
            Assert.Equal(0, StopWatch.Start(false));
        }

        [Fact]
        public void StopAndShowRemovesItsTimer()
        {
            StopWatch.Reset();
            StopWatch.Start(true);
            int last = StopWatch.Start(true);
            // Removing slot 0 leaves one timer at index 0, so index 1 is out of range; StopAndLog
            // then removes that last one, so index 0 fails too.
            StopWatch.StopAndShow(0, " s");
            Assert.Throws<ArgumentOutOfRangeException>(() => StopWatch.Duration(last));
            StopWatch.StopAndLog("done", "test");
            Assert.Throws<ArgumentOutOfRangeException>(() => StopWatch.Duration(0));
        }
    }

    public class SaveSettingsTests : IDisposable
    {
        private readonly TemporaryFolder temp = new TemporaryFolder();

        public void Dispose() { temp.Dispose(); }

        [Fact]
        public void SavesAndLoadsBackInANewInstance()
        {
            SaveSettings settings = new SaveSettings();
            settings.AddSettingsParameter(new string[] { "Port", "Note", "Type", "Beep" }, new object[] { "COM3", "", 1, true });
            Assert.True(settings.SaveSettingsToXML("App"));
            // The file lands at CALTATRA/App/Settings.xml below the redirected folder.
            Assert.True(File.Exists(Path.Combine(temp.Path, "CALTATRA", "App", "Settings.xml")));

            SaveSettings loaded = new SaveSettings();
            Assert.True(loaded.LoadSettingsFromXML("App"));
            Assert.Equal(new[] { "Port", "Note", "Type", "Beep" }, loaded.GetSettingsParameterNames());
            // Loaded values come back as text: 1 becomes "1" and true becomes "True", and the
            // typed getters parse them.
            Assert.Equal(new object[] { "COM3", "", "1", "True" }, loaded.GetSettingsParameterValues());
            Assert.Equal(1, loaded.GetSettingValueAsInteger("Type"));
            // The index overload takes positions: 2 is "Type" and 3 is "Beep".
            Assert.Equal(1, loaded.GetSettingValueAsInteger(2));
            Assert.True(loaded.GetSettingsValueAsBool("Beep"));
            Assert.True(loaded.GetSettingsValueAsBool(3));
        }

        [Fact]
        public void TypedGettersAnswerZeroOrFalseForMissingOrWrongValues()
        {
            SaveSettings settings = new SaveSettings();
            settings.AddSettingsParameter(new string[] { "Port" }, new object[] { "COM3" });
            // "COM3" is no integer and "Missing" does not exist, so both give 0; index 5 is past
            // the one entry, so the bool getter gives false.
            Assert.Equal(0, settings.GetSettingValueAsInteger("Port"));
            Assert.Equal(0, settings.GetSettingValueAsInteger("Missing"));
            Assert.False(settings.GetSettingsValueAsBool("Port"));
            Assert.False(settings.GetSettingsValueAsBool(5));
        }

        [Fact]
        public void ValuesGoToTheirNamesAndAnUnknownNameDropsTheValue()
        {
            SaveSettings settings = new SaveSettings();
            settings.AddSettingsParameterName("A");
            settings.AddSettingsParameterNames(new string[] { "B", "C" });
            // Each value goes to the position of its name, whatever the call order; "D" has no
            // name and is dropped, and the second "A" value replaces 1 with 5, giving 5, 2, 3.
            settings.AddSettingsParameterValue(3, "C");
            settings.AddSettingsParameterValue(1, "A");
            settings.AddSettingsParameterValue(4, "D");
            settings.AddSettingsParameterValue(2, "B");
            settings.AddSettingsParameterValue(5, "A");
            Assert.Equal(new object[] { 5, 2, 3 }, settings.GetSettingsParameterValues());
        }

        [Fact]
        public void ANameThatIsNoXmlNameFailsTheSaveAndKeepsTheOldFile()
        {
            SaveSettings good = new SaveSettings();
            good.AddSettingsParameter(new string[] { "Port" }, new object[] { "COM1" });
            Assert.True(good.SaveSettingsToXML("App"));

            SaveSettings bad = new SaveSettings();
            // "1 bad name" starts with a digit and holds spaces, so it is no valid XML element
            // name; the save returns false and the earlier file still holds COM1.
            bad.AddSettingsParameter(new string[] { "Port", "1 bad name" }, new object[] { "COM2", 2 });
            Assert.False(bad.SaveSettingsToXML("App"));

            SaveSettings loaded = new SaveSettings();
            Assert.True(loaded.LoadSettingsFromXML("App"));
            Assert.Equal("COM1", loaded.GetSettingsParameterValues()[0]);
        }

        [Fact]
        public void LoadOfAMissingApplicationFailsAndLeavesTheCallersValues()
        {
            string[] names = { "kept" };
            object[] values = { 1 };
            int count = 7;
            // On failure the ref overload leaves the caller's names, values and count as they
            // were.
            Assert.False(new SaveSettings().LoadSettingsFromXML("Missing", ref names, ref values, ref count));
            Assert.Equal(new[] { "kept" }, names);
            Assert.Equal(7, count);
        }
    }

    public class XmlSerializerTests : IDisposable
    {
        private readonly TemporaryFolder temp = new TemporaryFolder();

        public void Dispose() { temp.Dispose(); }

        public class Reader
        {
            public string Port;
            public int Type;
        }

        [Fact]
        public void SerializesAnObjectAndBack()
        {
            string file = Path.Combine(temp.Path, "reader.xml");
            string error = null;
            Assert.True(lorrevexXMLSerializer.SaveToXML(file, new Reader { Port = "/dev/ttyS0", Type = 2 }, ref error));
            Assert.Equal("", error);

            // The ref target starts null, and the load replaces it with a new object.
            Reader back = null;
            // Another reader holds the file open and lets others only read it.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(lorrevexXMLSerializer.LoadFromXML(file, ref back, ref error), error);
            // The load succeeded while the file was held open with FileShare.Read, so it opened
            // the file in a way that share allows.
            Assert.Equal("/dev/ttyS0", back.Port);
            Assert.Equal(2, back.Type);
        }

        [Fact]
        public void LoadOfAMissingFileReportsItsMessageAndLeavesTheValue()
        {
            Reader kept = new Reader { Port = "kept" };
            Reader value = kept;
            string error = "";
            // A missing file gives false with a message, and value still refers to the same
            // object.
            Assert.False(lorrevexXMLSerializer.LoadFromXML(Path.Combine(temp.Path, "missing.xml"), ref value, ref error));
            Assert.NotEqual("", error);
            Assert.Same(kept, value);
        }

        [Fact]
        public void SaveToAMissingFolderFailsWithItsMessage()
        {
            string error = "";
            // The folder "no" does not exist and is not created, so the save fails with a message.
            Assert.False(lorrevexXMLSerializer.SaveToXML(Path.Combine(temp.Path, "no", "reader.xml"), new Reader(), ref error));
            Assert.NotEqual("", error);
        }
    }
}
