/*
 * Finds the MultiLaser boards on USB by vendor and product ID, and the serial port names, when the
 * form loads, then opens a MainWin for the board or port the user picks. A USB board counts as
 * open once its window is created, and a second window for it is refused until removeDevice takes
 * it off the list. Serial ports are not tracked, so one port can be opened more than once.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using LibUsbDotNet;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;

namespace ValreVo
{
    /// <summary>
    /// Lists the MultiLasers that can be reached, over USB and over the serial ports, and opens a
    /// MainWin for the one chosen.
    /// </summary>
    public class AppForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label usbLabel;
        private ListBox usbList;
        private Button usbOpenButton;
        private Label portLabel;
        private ComboBox portBox;
        private Button portOpenButton;

        /// <summary>
        /// Filled in the same order as usbList's items, so the list's selected index is also the
        /// index of its board here.
        /// </summary>
        private readonly List<LibUsbRegistry> usbBoards = new List<LibUsbRegistry>();
        /// <summary>
        /// The boards that have a MainWin open, so that one board is not opened twice.
        /// </summary>
        private readonly List<LibUsbRegistry> openBoards = new List<LibUsbRegistry>();

        public AppForm()
        {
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
            this.usbLabel = new System.Windows.Forms.Label();
            this.usbList = new System.Windows.Forms.ListBox();
            this.usbOpenButton = new System.Windows.Forms.Button();
            this.portLabel = new System.Windows.Forms.Label();
            this.portBox = new System.Windows.Forms.ComboBox();
            this.portOpenButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // usbLabel
            // 
            this.usbLabel.AutoSize = true;
            this.usbLabel.Location = new System.Drawing.Point(12, 12);
            this.usbLabel.Name = "usbLabel";
            this.usbLabel.Text = "USB MultiLasers:";
            // 
            // usbList
            // 
            this.usbList.Location = new System.Drawing.Point(12, 32);
            this.usbList.Name = "usbList";
            this.usbList.Size = new System.Drawing.Size(300, 95);
            this.usbList.DoubleClick += new System.EventHandler(this.usbOpenButton_Click);
            // 
            // usbOpenButton
            // 
            this.usbOpenButton.Location = new System.Drawing.Point(322, 32);
            this.usbOpenButton.Name = "usbOpenButton";
            this.usbOpenButton.Size = new System.Drawing.Size(90, 25);
            this.usbOpenButton.Text = "Open USB";
            this.usbOpenButton.Click += new System.EventHandler(this.usbOpenButton_Click);
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(12, 140);
            this.portLabel.Name = "portLabel";
            this.portLabel.Text = "Serial port (RS-232):";
            // 
            // portBox
            // 
            this.portBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.portBox.Location = new System.Drawing.Point(12, 160);
            this.portBox.Name = "portBox";
            this.portBox.Size = new System.Drawing.Size(300, 21);
            // 
            // portOpenButton
            // 
            this.portOpenButton.Location = new System.Drawing.Point(322, 158);
            this.portOpenButton.Name = "portOpenButton";
            this.portOpenButton.Size = new System.Drawing.Size(90, 25);
            this.portOpenButton.Text = "Open port";
            this.portOpenButton.Click += new System.EventHandler(this.portOpenButton_Click);
            // 
            // AppForm
            // 
            this.ClientSize = new System.Drawing.Size(424, 200);
            this.Controls.Add(this.usbLabel);
            this.Controls.Add(this.usbList);
            this.Controls.Add(this.usbOpenButton);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.portBox);
            this.Controls.Add(this.portOpenButton);
            this.Name = "AppForm";
            this.Text = "ValreVo - MultiLasers";
            this.Load += new System.EventHandler(this.AppForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void AppForm_Load(object sender, EventArgs e)
        {
            // Vendor ID 0x201A, Product ID 3, as in USBConnection.GetUSBDevices
            foreach (UsbRegistry registry in UsbDevice.AllDevices.FindAll(new UsbDeviceFinder(0x201A, 3)))
            {
                // Registries of another type are skipped before either list grows, which keeps
                // both lists aligned.
                LibUsbRegistry board = registry as LibUsbRegistry;
                if (board != null)
                {
                    usbBoards.Add(board);
                    // The number shown is the count after adding, so the first board reads
                    // MultiLaser 1.
                    usbList.Items.Add(String.Format("MultiLaser {0} (VID {1:X4}, PID {2})", usbBoards.Count, board.Vid, board.Pid));
                }
            }
            // portBox is a DropDown combo, so a port name missing from this list can still be
            // typed.
            portBox.Items.AddRange(SerialPort.GetPortNames());
        }

        private void usbOpenButton_Click(object sender, EventArgs e)
        {
            if (usbList.SelectedIndex < 0)
            {
                return;
            }
            LibUsbRegistry board = usbBoards[usbList.SelectedIndex];
            // A board already in openBoards is ignored; the button and a double-click on the list
            // both end here.
            if (openBoards.Contains(board))
            {
                return;
            }
            openBoards.Add(board);
            new MainWin(this, null, board).Show();
        }

        private void portOpenButton_Click(object sender, EventArgs e)
        {
            string portName = portBox.Text.Trim();
            if (portName.Length == 0)
            {
                return;
            }
            new MainWin(this, portName, null).Show();
        }

        /// <summary>
        /// Takes a board off the list of open boards, so that it can be opened again.
        /// </summary>
        public void removeDevice(LibUsbRegistry usbDevice)
        {
            openBoards.Remove(usbDevice);
        }
    }
}
