/*
 * Drives one MultiLaser window. On load it opens an RS-232 or a USB connection, depending on
 * whether it was given a port name or a board, and closes itself if the open fails. Once
 * connected, a 100 ms timer sends the next entry of a query cycle on each tick, closes the
 * retrieving-info form after the first full pass, and repaints two grids bound to the MultiLaser
 * and Laser objects that the connections fill in. The terminal line sends typed commands with
 * TermMode set, and closing the window stops the timer and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LibUsbDotNet.LibUsb;

namespace ValreVo
{
    /// <summary>
    /// The window of one MultiLaser: it opens the connection, runs the query cycle, shows what the
    /// parser fills in and offers a terminal line.
    /// </summary>
    public class MainWin : Form
    {
        private System.ComponentModel.IContainer components = null;
        private DataGridView multiLaserGrid;
        private DataGridView laserGrid;
        private TextBox rxText;
        private TextBox termLine;
        private Timer queryTimer;

        /// <summary>
        /// Moves from START_UP to INITIALIZE when the connection opens, and to PERIODIC_QUERIES
        /// when the first pass of queryCycle wraps.
        /// </summary>
        public volatile serialState _STATE_0 = serialState.START_UP;
        public Laser LaserA, LaserB, LaserC, LaserD, LaserE, LaserF, LaserG, LaserH;
        public MultiLaser MyMultiLaser;
        /// <summary>
        /// Shown while the first pass of the query cycle retrieves the MultiLaser's information.
        /// </summary>
        public Form MyRetrievingInfo;

        private readonly AppForm myAppForm;
        private readonly string myComPort;
        private readonly LibUsbRegistry myUsbDevice;
        private serialConnection connectionType = serialConnection.UNDEFINED;
        private RS232Connection myRS232;
        private USBConnection myUSB;

        /// <summary>
        /// Three whole-device queries come first; the constructor appends four queries for each
        /// laser, and nextQuery is the index of the one to send next.
        /// </summary>
        private readonly List<string> queryCycle = new List<string> { "?gui1", "?gui2", "?bpt" };
        private int nextQuery;

        public MainWin(AppForm appForm, string comPort, LibUsbRegistry usbDevice)
        {
            myAppForm = appForm;
            myComPort = comPort;
            myUsbDevice = usbDevice;
            LaserA = new Laser();
            LaserB = new Laser();
            LaserC = new Laser();
            LaserD = new Laser();
            LaserE = new Laser();
            LaserF = new Laser();
            LaserG = new Laser();
            LaserH = new Laser();
            MyMultiLaser = new MultiLaser();
            foreach (Lasers laser in Enum.GetValues(typeof(Lasers)))
            {
                int n = (int)laser;
                // The prefix is the enum's numeric value: a Lasers value of 1 adds 1.?li, 1.?op2,
                // 1.?op3 and 1.?op4.
                queryCycle.AddRange(new[] { n + ".?li", n + ".?op2", n + ".?op3", n + ".?op4" });
            }
            // This must follow the object creation, since InitializeComponent binds the grids to
            // these instances; if it ran earlier, the grids would be given nulls.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.multiLaserGrid = new System.Windows.Forms.DataGridView();
            this.laserGrid = new System.Windows.Forms.DataGridView();
            this.rxText = new System.Windows.Forms.TextBox();
            this.termLine = new System.Windows.Forms.TextBox();
            this.queryTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // multiLaserGrid
            // 
            this.multiLaserGrid.AllowUserToAddRows = false;
            this.multiLaserGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.multiLaserGrid.DataSource = new[] { this.MyMultiLaser };
            this.multiLaserGrid.Dock = System.Windows.Forms.DockStyle.Top;
            this.multiLaserGrid.Name = "multiLaserGrid";
            this.multiLaserGrid.ReadOnly = true;
            this.multiLaserGrid.RowHeadersVisible = false;
            this.multiLaserGrid.Size = new System.Drawing.Size(1000, 70);
            // 
            // laserGrid
            // 
            this.laserGrid.AllowUserToAddRows = false;
            this.laserGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.laserGrid.DataSource = new[] { this.LaserA, this.LaserB, this.LaserC, this.LaserD, this.LaserE, this.LaserF, this.LaserG, this.LaserH };
            this.laserGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.laserGrid.Name = "laserGrid";
            this.laserGrid.ReadOnly = true;
            this.laserGrid.RowHeadersWidth = 30;
            // 
            // rxText
            // 
            this.rxText.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.rxText.Multiline = true;
            this.rxText.Name = "rxText";
            this.rxText.ReadOnly = true;
            this.rxText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.rxText.Size = new System.Drawing.Size(1000, 150);
            // 
            // termLine
            // 
            this.termLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.termLine.Name = "termLine";
            this.termLine.KeyDown += new System.Windows.Forms.KeyEventHandler(this.termLine_KeyDown);
            // 
            // queryTimer
            // 
            this.queryTimer.Interval = 100;
            this.queryTimer.Tick += new System.EventHandler(this.queryTimer_Tick);
            // 
            // MainWin
            // 
            this.ClientSize = new System.Drawing.Size(1000, 560);
            this.Controls.Add(this.laserGrid);
            this.Controls.Add(this.multiLaserGrid);
            this.Controls.Add(this.rxText);
            this.Controls.Add(this.termLine);
            this.Name = "MainWin";
            this.Text = "ValreVo - MultiLaser on " + (this.myComPort ?? "USB");
            this.Load += new System.EventHandler(this.MainWin_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainWin_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void MainWin_Load(object sender, EventArgs e)
        {
            bool status;
            if (myComPort != null)
            {
                connectionType = serialConnection.RS_232;
                myRS232 = new RS232Connection(myComPort, this);
                status = myRS232.Status;
            }
            else
            {
                connectionType = serialConnection.USB;
                myUSB = new USBConnection(myAppForm, this, myUsbDevice);
                status = myUSB.Status;
            }
            // A failed open closes the window before the timer starts, so no query is ever sent.
            if (!status)
            {
                Close();
                return;
            }
            _STATE_0 = serialState.INITIALIZE;
            MyRetrievingInfo = new Form();
            MyRetrievingInfo.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MyRetrievingInfo.ClientSize = new Size(320, 60);
            MyRetrievingInfo.StartPosition = FormStartPosition.CenterParent;
            MyRetrievingInfo.Text = Text;
            MyRetrievingInfo.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Retrieving the MultiLaser's information..." });
            MyRetrievingInfo.Show(this);
            queryTimer.Start();
        }

        /// <summary>
        /// Sends through the open connection; RS232Connection sends what it is given, so the
        /// carriage return is added for it, while USBConnection adds its own.
        /// </summary>
        private int sendString(string command)
        {
            if (connectionType == serialConnection.RS_232)
            {
                return myRS232.sendString(command + "\r");
            }
            return myUSB.sendString(command);
        }

        private void queryTimer_Tick(object sender, EventArgs e)
        {
            // Only a result of 1 advances the cycle; any other result leaves nextQuery as it is,
            // so the same query is tried again on the next tick.
            if (sendString(queryCycle[nextQuery]) == 1)
            {
                // The index wraps to 0 after the last laser's op4 query, and the first wrap during
                // INITIALIZE ends the info phase.
                nextQuery = (nextQuery + 1) % queryCycle.Count;
                if (nextQuery == 0 && _STATE_0 == serialState.INITIALIZE)
                {
                    MyRetrievingInfo.Close();
                    _STATE_0 = serialState.PERIODIC_QUERIES;
                }
            }
            multiLaserGrid.Invalidate();
            foreach (DataGridViewRow row in laserGrid.Rows)
            {
                // Rows are lettered by position: row 0 gets A, row 7 gets H.
                row.HeaderCell.Value = ((char)('A' + row.Index)).ToString();
                Color colour = Util.getColorFromWaveLength(((Laser)row.DataBoundItem).Wavelength);
                row.DefaultCellStyle.BackColor = colour;
                // Dark backgrounds, below 0.4 brightness, get white text so the values stay
                // readable.
                row.DefaultCellStyle.ForeColor = colour.GetBrightness() < 0.4 ? Color.White : Color.Black;
            }
            laserGrid.Invalidate();
        }

        /// <summary>
        /// A typed command goes out with Enter, in terminal mode, so it is sent even while a
        /// query's reply is pending.
        /// </summary>
        private void termLine_KeyDown(object sender, KeyEventArgs e)
        {
            // Before the load has opened a connection, connectionType is still UNDEFINED and Enter
            // does nothing.
            if (e.KeyCode != Keys.Enter || termLine.Text.Length == 0 || connectionType == serialConnection.UNDEFINED)
            {
                return;
            }
            e.SuppressKeyPress = true;
            if (connectionType == serialConnection.RS_232)
            {
                // TermMode is set only for this one send and is cleared straight after.
                myRS232.TermMode = true;
                sendString(termLine.Text);
                myRS232.TermMode = false;
            }
            else
            {
                myUSB.TermMode = true;
                sendString(termLine.Text);
                myUSB.TermMode = false;
            }
            termLine.Clear();
        }

        /// <summary>
        /// Shows the raw received text; the connections call this from their own threads.
        /// </summary>
        public void updateRXText(string text)
        {
            try
            {
                // BeginInvoke moves the append onto the window's thread; carriage returns become
                // line breaks in the box.
                BeginInvoke((MethodInvoker)delegate
                {
                    rxText.AppendText(text.Replace("\r", Environment.NewLine));
                });
            }
            catch (InvalidOperationException)
            {
                // The window is closing.
            }
        }

        private void MainWin_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer is stopped first so that no tick sends through a connection that is being
            // closed.
            queryTimer.Stop();
            if (myRS232 != null)
            {
                myRS232.disconnect();
            }
            if (myUSB != null)
            {
                myUSB.disconnect();
            }
        }
    }
}
