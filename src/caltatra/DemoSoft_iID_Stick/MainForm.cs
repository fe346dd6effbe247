/*
 * Builds a window with controls at fixed pixel positions and drives one SM4200Interface held in
 * the reader field, which is null whenever nothing is connected. Connect first disposes any
 * earlier reader. It then builds a new one for the chosen port type, copies the checked RF
 * standards into it and hooks its events before opening the port. The job buttons hand a job to
 * the reader's worker through Start; Read and Write fill RWInfo first. Results come back through
 * events and the job-end callback, and reach the list through Show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using caltatra.DemoSoft_iID_Stick.Properties;
using caltatra.Environment;

namespace caltatra.DemoSoft_iID_Stick
{
    /// <summary>
    /// The main window: connects an SM4200Interface to a port, starts its jobs and shows what its
    /// events and callbacks report.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Every handler checks this for null first; Connect replaces it, and Disconnect disposes
        /// it and sets it back to null.
        /// </summary>
        private SM4200Interface reader = null;

        private readonly ComboBox portBox = new ComboBox();
        private readonly ComboBox portTypeBox = new ComboBox();
        private readonly PictureBox connectionPicture = new PictureBox();
        private readonly Label readerIdLabel = new Label();
        private readonly CheckedListBox standardsList = new CheckedListBox();
        private readonly NumericUpDown segmentBox = new NumericUpDown();
        private readonly NumericUpDown addressBox = new NumericUpDown();
        private readonly NumericUpDown lengthBox = new NumericUpDown();
        private readonly TextBox dataBox = new TextBox();
        private readonly ListBox resultsList = new ListBox();
        private readonly Label statusLabel = new Label();

        public MainForm()
        {
            Text = "DemoSoft iID Stick";
            ClientSize = new Size(760, 520);

            AddLabel("Port", 10, 14);
            portBox.SetBounds(80, 10, 200, 24);
            // The port names are read once, when the window is built; the box stays editable, so a
            // typed name also reaches Connect through portBox.Text.
            portBox.Items.AddRange(SerialPort.GetPortNames());
            if (portBox.Items.Count > 0)
                portBox.SelectedIndex = 0;
            AddLabel("Port type", 10, 44);
            portTypeBox.SetBounds(80, 40, 200, 24);
            portTypeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The item order is the port type: Connect passes SelectedIndex, 0 to 2, straight to
            // the SM4200Interface constructor, so the items must keep this order.
            portTypeBox.Items.AddRange(new object[] { "0 bare frames", "1 wrapped frames", "2 wrapped over Bluetooth" });
            portTypeBox.SelectedIndex = 0;
            AddButton("Connect", null, 290, 10, Connect);
            AddButton("Disconnect", null, 290, 40, Disconnect);
            connectionPicture.SetBounds(400, 10, 64, 64);
            connectionPicture.SizeMode = PictureBoxSizeMode.Zoom;
            connectionPicture.Image = Resources.driver150___BW;
            readerIdLabel.SetBounds(480, 14, 270, 20);
            readerIdLabel.Text = "Reader ID: -";
            Controls.AddRange(new Control[] { portBox, portTypeBox, connectionPicture, readerIdLabel });

            AddLabel("RF standards", 10, 84);
            standardsList.SetBounds(10, 104, 180, 110);
            standardsList.CheckOnClick = true;
            // One item per sRFSTD entry, all checked, so a list index is the same number as the
            // standard index that Activate_RFStandard and the UID lines use.
            foreach (string standard in SM4200Interface.sRFSTD)
                standardsList.Items.Add(standard, true);
            // ItemCheck fires before the box changes its state, so the new state comes from
            // e.NewValue; GetItemChecked here would still give the old one.
            standardsList.ItemCheck += delegate(object sender, ItemCheckEventArgs e)
            {
                if (reader != null)
                    reader.Activate_RFStandard(e.Index, e.NewValue == CheckState.Checked);
            };
            Controls.Add(standardsList);

            // Each job button goes through Start, which answers "Not connected" instead of
            // touching a null reader.
            AddButton("Scan", Resources._1304320847_Play1Normal, 200, 84, delegate { Start(SM4200Interface.ThreadFunctions.Scanning); });
            AddButton("Access segment", null, 310, 84, delegate { Start(SM4200Interface.ThreadFunctions.AccessSegment); });
            AddButton("List segments", null, 420, 84, delegate { Start(SM4200Interface.ThreadFunctions.SegmentAnalyzing); });
            AddButton("Start launch", null, 530, 84, delegate { Start(SM4200Interface.ThreadFunctions.LaunchStarting); });
            AddButton("Perform launch", null, 640, 84, delegate { Start(SM4200Interface.ThreadFunctions.LaunchPerforming); });
            AddButton("Stop", Resources._1304320864_Stop1NormalRed, 200, 114, delegate { if (reader != null) reader.StopThread(); });

            AddLabel("Segment", 200, 154);
            segmentBox.SetBounds(260, 150, 65, 24);
            // These maxima keep the casts in Read and Write in range: a segment up to 255 and an
            // address up to short.MaxValue fit a short, and a length up to 255 fits a byte.
            segmentBox.Maximum = 255;
            AddLabel("Address", 330, 154);
            addressBox.SetBounds(390, 150, 75, 24);
            addressBox.Maximum = short.MaxValue;
            AddLabel("Length", 470, 154);
            lengthBox.SetBounds(520, 150, 65, 24);
            lengthBox.Maximum = 255;
            lengthBox.Value = 8;
            AddButton("Read", null, 590, 150, Read);
            AddLabel("Data (hex)", 200, 188);
            dataBox.SetBounds(270, 184, 310, 24);
            AddButton("Write", null, 590, 184, Write);
            Controls.AddRange(new Control[] { segmentBox, addressBox, lengthBox, dataBox });

            resultsList.SetBounds(10, 224, 740, 260);
            statusLabel.SetBounds(10, 492, 740, 20);
            statusLabel.Text = "Not connected";
            Controls.AddRange(new Control[] { resultsList, statusLabel });

            // Closing the window disposes any reader through the same path as the Disconnect
            // button; Disconnect ignores its sender, so null is fine.
            FormClosing += delegate { Disconnect(null, EventArgs.Empty); };
        }

        private void AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Location = new Point(x, y);
            Controls.Add(label);
        }

        /// <summary>
        /// Every button gets the same 105 by 26 size; with a null image only the text shows.
        /// </summary>
        private void AddButton(string text, Image image, int x, int y, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Image = image;
            button.ImageAlign = ContentAlignment.MiddleLeft;
            button.SetBounds(x, y, 105, 26);
            button.Click += click;
            Controls.Add(button);
        }

        /// <summary>
        /// Adds a line to the results; events come on the worker's thread, so it hands over.
        /// </summary>
        private void Show(string line)
        {
            // Off the UI thread the call is queued on it with BeginInvoke, which does not wait,
            // and this call returns; the queued call then runs with InvokeRequired false.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Show), line);
                return;
            }
            resultsList.Items.Add(line);
            resultsList.TopIndex = resultsList.Items.Count - 1;
        }

        private void Connect(object sender, EventArgs e)
        {
            // Disposing first means a second Connect never leaves an earlier reader running next
            // to the new one.
            Disconnect(sender, e);
            reader = new SM4200Interface(portTypeBox.SelectedIndex);
            // The new reader gets the list's current checks before it connects, because the
            // ItemCheck handler only reaches a reader that already exists.
            for (int i = 0; i < standardsList.Items.Count; i++)
                reader.Activate_RFStandard(i, standardsList.GetItemChecked(i));
            reader.StateChanged += delegate(object s, SM4200Interface.StateChangedEventArgs args)
            {
                // This handler writes the label itself instead of going through Show, so it
                // marshals with BeginInvoke on its own.
                BeginInvoke(new Action(delegate { statusLabel.Text = args.sErrorCode; }));
            };
            reader.UIDReceived += delegate(object s, SM4200Interface.UIDReceivedEventArgs args)
            {
                foreach (SM4200Interface.TXPData txp in args.TXPs)
                    Show("UID " + txp.sUID + "(" + SM4200Interface.sRFSTD[txp.RFStd] + ")");
            };
            reader.SegmentsRead += delegate(object s, SM4200Interface.SegmentsReadEventArgs args)
            {
                Show("Segments found: " + args.Segments.Count);
                foreach (SM4200Interface.SegmentData segment in args.Segments)
                    Show(string.Format("Segment {0}: type 0x{1:X2}, function level {2}, data length {3}", segment.SegmentNumber, segment.SegmentType, segment.FunctionLevel, segment.DataLen));
            };
            // The three data events share ShowData, which reports a null Data as a failure.
            reader.AccessSegment += delegate(object s, SM4200Interface.DataReceivedEventArgs args) { ShowData("Segment accessed", args); };
            reader.DataReceived += delegate(object s, SM4200Interface.DataReceivedEventArgs args) { ShowData("Data read", args); };
            reader.DataWritten += delegate(object s, SM4200Interface.DataReceivedEventArgs args) { ShowData("Data written", args); };
            // The status prints as two hex digits, for example 5 as 0x05.
            reader.LaunchStarted += delegate(object s, SM4200Interface.StateChangedEventArgs args) { Show(string.Format("Launch started, status 0x{0:X2}", args.ErrorCode)); };
            reader.LaunchPerformed += delegate(object s, SM4200Interface.StateChangedEventArgs args) { Show(string.Format("Launch performed, status 0x{0:X2}", args.ErrorCode)); };

            string port = portBox.Text;
            // On failure Disconnect disposes the reader just built, so reader is null again and
            // later buttons report "Not connected".
            if (!reader.Connect(port))
            {
                Show("Connect to " + port + " failed");
                Disconnect(sender, e);
                return;
            }
            connectionPicture.Image = Resources.driver150;
            Show("Connected to " + port);
            readerIdLabel.Text = "Reader ID: " + reader.ReaderId;
        }

        private void Disconnect(object sender, EventArgs e)
        {
            // With nothing connected this returns at once, so repeated calls from Connect, its
            // failure path and FormClosing do nothing.
            if (reader == null)
                return;
            reader.Dispose();
            reader = null;
            connectionPicture.Image = Resources.driver150___BW;
            readerIdLabel.Text = "Reader ID: -";
            statusLabel.Text = "Not connected";
        }

        private void ShowData(string what, SM4200Interface.DataReceivedEventArgs args)
        {
            if (args.Data == null)
                Show(what + ": failed");
            else
                Show(what + ": " + Converter.BytesToHexString(args.Data.ToArray(), " "));
        }

        private void Start(SM4200Interface.ThreadFunctions job)
        {
            if (reader == null)
            {
                Show("Not connected");
                return;
            }
            // The callback logs the job name when the job ends; a false answer means the job was
            // not started, and nothing else happens.
            if (!reader.StartThread(job, delegate(object s, SM4200Interface.ThreadFunctions ended, SM4200Interface.AsyncCompleteEventArgs info) { Show(ended + " ended"); }))
                Show(job + " not started: a job still runs");
        }

        private void Read(object sender, EventArgs e)
        {
            if (reader != null)
                reader.RWInfo.Set((short)segmentBox.Value, (short)addressBox.Value, (byte)lengthBox.Value);
            Start(SM4200Interface.ThreadFunctions.SegmentReading);
        }

        private void Write(object sender, EventArgs e)
        {
            if (reader != null)
            {
                // The length comes from the parsed bytes, not from lengthBox: "0A ZZ 1B" gives two
                // bytes, since pairs that are not hex are skipped.
                byte[] data = Converter.HexStringToBytes(dataBox.Text);
                reader.RWInfo.Set((short)segmentBox.Value, (short)addressBox.Value, (byte)data.Length);
                reader.RWInfo.SetData(new List<byte>(data));
            }
            Start(SM4200Interface.ThreadFunctions.SegmentWriting);
        }
    }
}
