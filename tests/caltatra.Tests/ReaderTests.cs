using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using caltatra.DemoSoft_iID_Stick;
using Xunit;
using Jobs = caltatra.DemoSoft_iID_Stick.SM4200Interface.ThreadFunctions;
using DataPacket = caltatra.DemoSoft_iID_Stick.SM4200Interface.DataPacket;

namespace caltatra.Tests
{
    /// <summary>
    /// A socat null-modem pair with the reader stand-in at one end, playing a tag file of the
    /// test's own. The program's end is ProgramPort; the stand-in's printout is kept in Output.
    /// </summary>
    public class ReaderPair : IDisposable
    {
        /// <summary>
        /// Holds the pty links and the tag file, and is deleted last in Dispose, after both
        /// processes are gone.
        /// </summary>
        public readonly TemporaryFolder Folder = new TemporaryFolder();
        public readonly string ProgramPort;
        public readonly List<string> Output = new List<string>();
        private readonly Process socat;
        private readonly Process standIn;

        public ReaderPair(string tagFile)
        {
            // socat creates both links as symlinks under these names, so the test only needs to
            // know the paths.
            string readerPort = Path.Combine(Folder.Path, "reader");
            ProgramPort = Path.Combine(Folder.Path, "program");
            File.WriteAllText(Path.Combine(Folder.Path, "tags.txt"), tagFile);

            // Starts raw, non-echoing ptys, so bytes pass through unchanged in both directions.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + readerPort + " pty,raw,echo=0,link=" + ProgramPort) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(readerPort) && File.Exists(ProgramPort)); i++)
                Thread.Sleep(100);

            ManualResetEvent ready = new ManualResetEvent(false);
            standIn = new Process();
            standIn.StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReaderStandIn.exe") + "\" \"" + readerPort + "\" \"" + Path.Combine(Folder.Path, "tags.txt") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            standIn.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                // A null Data marks the end of the redirected stream and carries no line.
                if (e.Data == null)
                    return;
                lock (Output)
                    Output.Add(e.Data);
                if (e.Data.StartsWith("Reader stand-in on"))
                    ready.Set();
            };
            standIn.Start();
            // Output lines arrive only after asynchronous reading starts, so this must follow
            // Start and come before the wait.
            standIn.BeginOutputReadLine();
            Assert.True(ready.WaitOne(20000), "the reader stand-in did not start");
        }

        public void Dispose()
        {
            foreach (Process process in new Process[] { standIn, socat })
            {
                // Kill throws InvalidOperationException when the process has already exited, which
                // counts as stopped here.
                try { process.Kill(); process.WaitForExit(5000); }
                catch (InvalidOperationException) { }
            }
            Folder.Dispose();
        }
    }

    /// <summary>
    /// Each test joins SM4200Interface to the stand-in as the main window does, and notes each
    /// event and callback as a line that Expect waits for.
    /// </summary>
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// Ten payload bytes in segment 1 give a DataLen of 10, and eight in segment 3 give 8, as
        /// ListsTheSegments expects.
        /// </summary>
        private const string PlainTag = "reader 4660\ntag 0 04A1B2C3 0\nsegment 1 40 2 0102030405060708090A\nsegment 3 40 1 AABBCCDDEEFF0011\n";
        private const string TwoStandards = "tag 0 04A1B2C3 0\ntag 2 11223344 0\n";

        private ReaderPair pair;
        private SM4200Interface reader;
        /// <summary>
        /// Event handlers run on the reader's own thread, so lines cross to the test thread through
        /// this thread-safe queue.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// Every line Expect took, matching or not. It feeds failure messages and the
        /// DoesNotContain checks.
        /// </summary>
        private readonly List<string> seen = new List<string>();

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards. The interface is
        /// closed before its pty pair goes away.
        /// </summary>
        public void Dispose()
        {
            if (reader != null)
                reader.Dispose();
            if (pair != null)
                pair.Dispose();
        }

        private void Open(string tagFile, int portType = 0)
        {
            pair = new ReaderPair(tagFile);
            reader = new SM4200Interface(portType);
            // Codes are printed as two hex digits, so 0x3F shows as "State 3F".
            reader.StateChanged += delegate(object s, SM4200Interface.StateChangedEventArgs e) { events.Add(string.Format("State {0:X2}", e.ErrorCode)); };
            reader.UIDReceived += delegate(object s, SM4200Interface.UIDReceivedEventArgs e)
            {
                foreach (SM4200Interface.TXPData txp in e.TXPs)
                    events.Add("UID " + txp.sUID + SM4200Interface.sRFSTD[txp.RFStd]);
            };
            reader.SegmentsRead += delegate(object s, SM4200Interface.SegmentsReadEventArgs e)
            {
                string line = "Segments";
                foreach (SM4200Interface.SegmentData segment in e.Segments)
                    line += string.Format(" {0}:{1:X2}:{2}:{3}", segment.SegmentNumber, segment.SegmentType, segment.FunctionLevel, segment.DataLen);
                events.Add(line);
            };
            reader.AccessSegment += delegate(object s, SM4200Interface.DataReceivedEventArgs e) { events.Add("Accessed " + Hex(e)); };
            reader.DataReceived += delegate(object s, SM4200Interface.DataReceivedEventArgs e) { events.Add("Read " + Hex(e)); };
            reader.DataWritten += delegate(object s, SM4200Interface.DataReceivedEventArgs e) { events.Add("Written " + Hex(e)); };
            reader.LaunchStarted += delegate(object s, SM4200Interface.StateChangedEventArgs e) { events.Add(string.Format("LaunchStarted {0:X2}", e.ErrorCode)); };
            reader.LaunchPerformed += delegate(object s, SM4200Interface.StateChangedEventArgs e) { events.Add(string.Format("LaunchPerformed {0:X2}", e.ErrorCode)); };
            // Fails the test at once if the port cannot be opened, before any job is started.
            Assert.True(reader.Connect(pair.ProgramPort));
        }

        private static string Hex(SM4200Interface.DataReceivedEventArgs e)
        {
            // A null Data shows a failed transfer as "failed". Otherwise each byte is followed by
            // a space, so lines end with a trailing space.
            return e.Data == null ? "failed" : caltatra.Environment.Converter.BytesToHexString(e.Data.ToArray(), " ");
        }

        private bool Start(Jobs job)
        {
            // The completion callback adds "Ended <job>" to the queue. StartThread's result tells
            // whether the job was accepted.
            return reader.StartThread(job, delegate(object s, Jobs ended, SM4200Interface.AsyncCompleteEventArgs info) { events.Add("Ended " + ended); });
        }

        /// <summary>
        /// Waits for the next line that starts with the text, and returns it.
        /// </summary>
        private string Expect(string start)
        {
            // One deadline covers the whole wait, so lines that do not match do not extend it.
            DateTime end = DateTime.Now.AddSeconds(20);
            string line;
            // Math.Max keeps the timeout at zero or above, because a negative value other than -1
            // is not allowed. Lines that do not match are dropped, so a later Expect never sees
            // them.
            while (events.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                seen.Add(line);
                if (line.StartsWith(start))
                    return line;
            }
            throw new Xunit.Sdk.XunitException("No \"" + start + "\" within 20 s; seen: " + string.Join(" | ", seen));
        }

        private void StopAndWait(string ended)
        {
            reader.StopThread();
            // Passing null skips waiting for the callback, for jobs that have already reported
            // their end or whose callback the test does not check.
            if (ended != null)
                Expect("Ended " + ended);
            // The end callback can come before the thread exits, so this polls up to 200 × 25 ms =
            // 5 s until the next job can start.
            for (int i = 0; i < 200 && reader.ThreadIsRunning; i++)
                Thread.Sleep(25);
            Assert.False(reader.ThreadIsRunning);
        }

        /// <summary>
        /// The read and write jobs use the tag that an earlier job selected, as in the window.
        /// </summary>
        private void SelectByListingSegments()
        {
            Assert.True(Start(Jobs.SegmentAnalyzing));
            Expect("Ended SegmentAnalyzing");
            StopAndWait(null);
        }

        [Fact]
        public void ConnectsToTheReaderAndFailsOnAPortThatDoesNotExist()
        {
            Open(PlainTag);
            Assert.True(reader.IsConnected);

            SM4200Interface other = new SM4200Interface(0);
            // A separate instance shows that a path with nothing behind it makes Connect return
            // false.
            Assert.False(other.Connect(Path.Combine(pair.Folder.Path, "missing")));
            other.Dispose();
        }

        [Fact]
        public void ReadsTheReaderIdWithItsThirdByte()
        {
            // 74565 is 0x12345, which only fits if the id is read with three bytes.
            Open("reader 74565\n");
            Assert.Equal(74565, reader.ReaderId);
        }

        [Fact]
        public void ScansTheTagsUntilStopped()
        {
            Open(TwoStandards);
            Assert.True(Start(Jobs.Scanning));
            // Both standards are reported within one scan, and the scan keeps going until it is
            // stopped.
            Expect("UID 04 A1 B2 C3 LEGIC RF");
            Expect("UID 11 22 33 44 ISO14443-A");
            StopAndWait("Scanning");
        }

        [Fact]
        public void AccessesTheFirstEightBytes()
        {
            Open(PlainTag);
            Assert.True(Start(Jobs.AccessSegment));
            // Only the first eight of segment 1's ten bytes come back.
            Assert.Equal("Accessed 01 02 03 04 05 06 07 08 ", Expect("Accessed"));
        }

        [Fact]
        public void ListsTheSegments()
        {
            Open(PlainTag);
            Assert.True(Start(Jobs.SegmentAnalyzing));
            Assert.Equal("Segments 1:40:2:10 3:40:1:8", Expect("Segments"));
            Expect("Ended SegmentAnalyzing");
        }

        [Fact]
        public void ATagWithoutSegmentsListsNone()
        {
            Open("tag 0 04A1B2C3 0\n");
            Assert.True(Start(Jobs.SegmentAnalyzing));
            Assert.Equal("Segments", Expect("Segments"));
            Expect("Ended SegmentAnalyzing");
        }

        [Fact]
        public void AnUnansweredSegmentSearchListsNoSegment()
        {
            Open(PlainTag + "silent 03\n");
            Assert.True(Start(Jobs.SegmentAnalyzing));
            Assert.Equal("Segments", Expect("Segments"));
            StopAndWait("SegmentAnalyzing");
        }

        [Fact]
        public void AnUnansweredSelectSearchesNoSegment()
        {
            Open(PlainTag + "silent 02\n");
            Assert.True(Start(Jobs.SegmentAnalyzing));
            // The select's own report, then the job's.
            Expect("State 3F");
            Expect("State 3F");
            StopAndWait("SegmentAnalyzing");
            // The job stops at the failed select, so no segment list is reported.
            Assert.DoesNotContain(seen, line => line.StartsWith("Segments"));
            lock (pair.Output)
                Assert.DoesNotContain(pair.Output, line => line.StartsWith("-> 06 03 "));
        }

        [Fact]
        public void ReadsBytesOfASegment()
        {
            Open(PlainTag);
            SelectByListingSegments();
            // Reads segment 3 from offset 2 for 4 bytes. In AABBCCDDEEFF0011 those are CC DD EE
            // FF.
            reader.RWInfo.Set(3, 2, 4);
            Assert.True(Start(Jobs.SegmentReading));
            Assert.Equal("Read CC DD EE FF ", Expect("Read"));
        }

        [Fact]
        public void WritesBytesThatAReadShowsBack()
        {
            Open(PlainTag);
            SelectByListingSegments();
            // Writes three bytes at offset 4 of segment 1. Reading all 8 bytes afterwards shows
            // bytes 4 to 6 replaced and the rest left as they were.
            reader.RWInfo.Set(1, 4, 3);
            reader.RWInfo.SetData(new List<byte> { 0xAA, 0xBB, 0xCC });
            Assert.True(Start(Jobs.SegmentWriting));
            Assert.Equal("Written AA BB CC ", Expect("Written"));
            StopAndWait(null);

            reader.RWInfo.Set(1, 0, 8);
            Assert.True(Start(Jobs.SegmentReading));
            Assert.Equal("Read 01 02 03 04 AA BB CC 08 ", Expect("Read"));
        }

        [Fact]
        public void StartsALaunch()
        {
            // The tag's last field is returned as the launch status, so 83 comes back as
            // "LaunchStarted 83".
            Open("tag 2 11223344 83\n");
            Assert.True(Start(Jobs.LaunchStarting));
            Expect("LaunchStarted 83");
            Expect("Ended LaunchStarting");
        }

        [Fact]
        public void PerformsALaunch()
        {
            Open("tag 2 11223344 82\n");
            Assert.True(Start(Jobs.LaunchPerforming));
            Expect("LaunchPerformed 82");
            Expect("Ended LaunchPerforming");
        }

        [Fact]
        public void AccessReachesACallerThatListensToNothingElse()
        {
            // Only AccessSegment is subscribed, so the access job must still report when no other
            // event has a handler.
            pair = new ReaderPair(PlainTag);
            reader = new SM4200Interface(0);
            reader.AccessSegment += delegate(object s, SM4200Interface.DataReceivedEventArgs e) { events.Add("Accessed " + Hex(e)); };
            Assert.True(reader.Connect(pair.ProgramPort));
            Assert.True(Start(Jobs.AccessSegment));
            Assert.Equal("Accessed 01 02 03 04 05 06 07 08 ", Expect("Accessed"));
        }

        [Fact]
        public void AccessesASegmentOverWrappedFrames()
        {
            // Port type 1 uses the wrapped frame format. Reading the reader id checks that form
            // before the access runs.
            Open(PlainTag, 1);
            Assert.Equal(4660, reader.ReaderId);
            Assert.True(Start(Jobs.AccessSegment));
            Assert.Equal("Accessed 01 02 03 04 05 06 07 08 ", Expect("Accessed"));
        }

        [Fact]
        public void RefusesASecondJobWhileOneRuns()
        {
            Open(PlainTag);
            Assert.True(Start(Jobs.Scanning));
            // While a job runs, StartThread refuses another. After stopping, the same request is
            // accepted.
            Assert.False(Start(Jobs.AccessSegment));
            StopAndWait("Scanning");
            Assert.True(Start(Jobs.AccessSegment));
        }

        [Fact]
        public void SearchesNoDeactivatedStandard()
        {
            Open(TwoStandards);
            // Turns off standard 0, which tag lines with a 0 first field show as LEGIC RF.
            reader.Activate_RFStandard(0, false);
            Assert.True(Start(Jobs.Scanning));
            Expect("UID 11 22 33 44 ISO14443-A");
            // A second ISO14443-A line shows the scan looped again and still skipped the
            // turned-off standard.
            Expect("UID 11 22 33 44 ISO14443-A");
            StopAndWait("Scanning");
            Assert.DoesNotContain(seen, line => line.Contains("LEGIC RF"));
            lock (pair.Output)
                Assert.DoesNotContain(pair.Output, line => line.StartsWith("-> 04 01 00 "));
        }

        [Fact]
        public void TwoTagsOnOneStandardAreTooManyTags()
        {
            Open("tag 0 04A1B2C3 0\ntag 0 04D5E6F7 0\n");
            Assert.True(Start(Jobs.AccessSegment));
            // Two tags on the same standard give status 0x50, shown as TOO MANY TAGS.
            Expect("State 50");
            StopAndWait(null);
        }

        [Fact]
        public void LaunchJobsTakeOnlyTheirSelectStatuses()
        {
            Open("tag 2 11223344 83\n");
            Assert.True(Start(Jobs.LaunchPerforming));
            // A launch-start tag given to the perform job gives State 51 and no LaunchPerformed
            // event, so the job has to be stopped.
            Expect("State 51");
            StopAndWait("LaunchPerforming");
        }

        [Fact]
        public void AWriteOfNoDataOrPastTheSegmentFails()
        {
            Open(PlainTag);
            SelectByListingSegments();
            // An empty write fails, and so does a write at offset 8, which is past the end of the
            // tag's 10-byte segment 1 once its 3 bytes are added.
            reader.RWInfo.Set(1, 0, 0);
            reader.RWInfo.SetData(new List<byte>());
            Assert.True(Start(Jobs.SegmentWriting));
            Assert.Equal("Written failed", Expect("Written"));
            StopAndWait(null);

            reader.RWInfo.Set(1, 8, 3);
            reader.RWInfo.SetData(new List<byte> { 1, 2, 3 });
            Assert.True(Start(Jobs.SegmentWriting));
            Assert.Equal("Written failed", Expect("Written"));
        }

        [Fact]
        public void ACorruptedFrameFailsTheCrcChecks()
        {
            // Builds a plain packet and checks its length fields and CRC. Flipping one bit in byte
            // 3 must then fail both the static check and the CRCValid of a packet parsed from
            // those bytes.
            byte[] inner = new DataPacket(0x05, new byte[] { 0x01, 0x00, 0x08 }, true, 0).RAWData;
            Assert.Equal(7, inner.Length);
            Assert.Equal(6, inner[0]);
            Assert.True(DataPacket.CheckCRC(inner));
            Assert.True(new DataPacket(inner, true, 0).CRCValid);
            inner[3] ^= 0x10;
            Assert.False(DataPacket.CheckCRC(inner));
            Assert.False(new DataPacket(inner, true, 0).CRCValid);

            // The same kind of check for a wrapped frame (mode 1), using its own iID CRC. Flipping
            // one bit in byte 9 breaks it.
            byte[] wrapped = new DataPacket(0x00, 0x01, null, true, 1).RAWData;
            Assert.Equal(0x02, wrapped[0]);
            Assert.Equal(new byte[] { 0x00, 0x0B, 0x70, 0xD0, 0xFF, 0x00, 0x04, 0x00, 0x01 }, new List<byte>(wrapped).GetRange(2, 9).ToArray());
            Assert.True(DataPacket.CheckiIDCRC(wrapped));
            wrapped[9] ^= 0x01;
            Assert.False(DataPacket.CheckiIDCRC(wrapped));
        }

        [Fact]
        public void SegmentDataParsesItsReply()
        {
            // The reply gives segment 5, type 0x40, level 3 and a two-byte length 0x0120 = 288.
            SM4200Interface.SegmentData segment = new SM4200Interface.SegmentData(new byte[] { 0x0E, 0x03, 0x00, 0x05, 0x40, 0x00, 0x02, 0xAA, 0xBB, 0x03, 0x01, 0x20 });
            Assert.Equal(5, segment.SegmentNumber);
            Assert.Equal(0x40, segment.SegmentType);
            Assert.Equal(3, segment.FunctionLevel);
            Assert.Equal(288, segment.DataLen);

            // A null reply leaves the fields at zero, and a reply cut short keeps the parsed
            // header but gives a DataLen of 0.
            Assert.Equal(0, new SM4200Interface.SegmentData(null).SegmentNumber);
            SM4200Interface.SegmentData cut = new SM4200Interface.SegmentData(new byte[] { 0x0E, 0x03, 0x00, 0x05, 0x40, 0x00, 0x02 });
            Assert.Equal(5, cut.SegmentNumber);
            Assert.Equal(0, cut.DataLen);
        }

        [Fact]
        public void StateCodesHaveTheirTexts()
        {
            // Known codes get a name after the hex value. Code 0x81 gets a different, generic
            // text.
            Assert.Equal("State 0x0 / READY", new SM4200Interface.StateChangedEventArgs(0x00).sErrorCode);
            Assert.Equal("State 0x50 / TOO MANY TAGS", new SM4200Interface.StateChangedEventArgs(0x50).sErrorCode);
            Assert.Equal("State 81 detected...", new SM4200Interface.StateChangedEventArgs(0x81).sErrorCode);
        }
    }
}
