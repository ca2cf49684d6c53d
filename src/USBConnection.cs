/*
 * Sends text commands to a USB device and reads its replies through vendor control requests.
 * Commands go out under one request code. A background thread polls another code for a
 * pending-reply flag, reads the reply, acknowledges it and raises DataReceived. The constructor
 * subscribes USB_DataReceived and opens the device, so each reply is fed byte by byte into a
 * three-state machine that builds "command=data" sentences and passes each one to a StringParser.
 * RdyForCmd is shared by sendString, the thread's timeout and the state machine, and closing stops
 * the thread before the device is released.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using LibUsbDotNet.LibUsb;
using System.Windows.Forms;
using log4net;

namespace ValreVo
{
    //=========================================================================================//

    public class USBConnection
    {
        public const string uiVersion = "1.0.1d";

        #region USB connection variables
        /// <summary>
        /// Number of bytes requested on each Get_Response read; it also sizes the RXBytes and
        /// TXBytes buffers.
        /// </summary>
        const int READ_SIZE = 256;
        private AppForm MyAppForm;

        private StringParser stringParser;
        private MainWin MyAppWin;
        private LibUsbRegistry usbDevice;
        /// <summary>
        /// Holds the last complete sentence as COMMAND + "=" + DATA; the state machine writes it
        /// just before parseHandler hands it to the parser.
        /// </summary>
        private volatile string RXString;
        private string TXString;
        private bool _Status;
        /// <summary>
        /// Counts polling passes while a command awaits its reply; only the read thread touches it,
        /// and it resets when it reaches 120.
        /// </summary>
        private int TIMEOUTCOUNTER;
        /// <summary>
        /// When true, sendString writes even while a previous command is still waiting for its
        /// reply.
        /// </summary>
        public volatile bool TermMode = false;

        private Thread readThread;
        private volatile bool reading;
        /// <summary>
        /// States of the reply parser; MAX_STATES is not entered by the parser and falls to the
        /// default branch, which restarts the sentence.
        /// </summary>
        public enum rxState { WAIT_FOR_BEG_SENTENCE, RX_CMD_BYTES_WAIT_FOR_EQUAL_CHAR, RX_DATA_WAIT_FOR_END_OF_MSG, MAX_STATES };
        /// <summary>
        /// Kept between reads, so one sentence may span several Get_Response transfers.
        /// </summary>
        private rxState RXSTATE;
        public bool Status
        {
            set { _Status = value; }
            get { return _Status; }
        }
        /// <summary>
        /// Cleared by sendString and set again by a complete sentence, a reset marker in the
        /// command text, the poll timeout or a write that moves nothing.
        /// </summary>
        public volatile bool RdyForCmd = true;
        private String[] Delims = new string[] { "\r", "\n"};
        private String[] Elements = new String[60];
        private byte[] RXBytes = new byte[READ_SIZE];
        private byte[] TXBytes = new byte[READ_SIZE];
        /// <summary>
        /// Accumulators for the text after and before the '=' of the sentence being received; they
        /// are emptied after each sentence, reset or timeout.
        /// </summary>
        private string DATA = string.Empty;
        private string COMMAND = string.Empty;
        /// <summary>
        /// Static, so thread names keep counting across instances: USBRead_0, USBRead_1 and so on.
        /// </summary>
        private static int readThreadCount = 0;
        private static readonly ILog log = LogManager.GetLogger(typeof(USBConnection));
        #endregion // USB connection

        #region events
        /// <summary>
        /// Raised on the read thread for each Get_Response read.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public class DataReceivedEventArgs : EventArgs
        {
            public byte VR;
            public byte[] data;
            public DataReceivedEventArgs(byte vr, byte[] data)
            {
                this.VR = vr;
                this.data = data;
            }
        }
        #endregion // events
        //=========================================================================================//
        public enum UsbDirection
        {
            /// <summary>
            /// Bit 7 of bmRequestType: IN (0x80) is device-to-host and OUT (0) is host-to-device.
            /// </summary>
            IN = 128,
            OUT = 0,
        }
        public enum UsbType
        {
            STANDARD = 0,
            CLASS = 0x20,
            VENDOR = 0x40,
            RESERVED = 0x60,
        }
        /// <summary>
        /// Recipient values for the low bits of bmRequestType; SendVendorRequest leaves those bits
        /// zero, which selects the device.
        /// </summary>
        public enum UsbRecip
        {
            DEVICE = 0,
            INTERFACE = 1,
            ENDPOINT = 2,
            OTHER = 3,
        }
        /// <summary>
        /// bRequest codes: Set_Command carries command text, Get_ResponsePending returns a one-byte
        /// flag, Get_Response returns reply bytes and Set_ResponseReceived acknowledges a reply.
        /// </summary>
        public enum VRParams
        {
            Set_Command = 0xA0,
            Get_Response = 0xA1,
            Get_ResponsePending = 0xA2,
            Set_ResponseReceived = 0xA3,
        }
        //================================CONSTRUCTOR================================//
        public USBConnection(AppForm MYAPPFORM,MainWin myAppWin ,LibUsbRegistry USBDEVICE)
        {
            // Both handlers are attached before init_USB starts the read thread, so the first
            // reply already has a DataReceived subscriber.
            this.MyAppForm = MYAPPFORM;
            this.MyAppWin = myAppWin;
            this.usbDevice = USBDEVICE;

            // UsbErrorEvent is static on UsbDevice; close_USB detaches this handler again.
            UsbDevice.UsbErrorEvent += usbErrorHandler;
            this.DataReceived += new EventHandler<DataReceivedEventArgs>(this.USB_DataReceived);

            //Initilize the USB device initally 
            init_USB();
        }



        //====================================================================================//
        //Method for public clients to call
        public int sendString(string StringToSend)
        {
            // Returns 1 when at least one byte went out and 0 otherwise; when Status is false it
            // closes the main window instead of sending.
            if(Status == true)
            {
                if(RdyForCmd == true || TermMode == true)
                {
                    // Cleared before writing so the poller's timeout covers this command until a
                    // reply or the timeout sets it back. A write that moves nothing sets it back at
                    // once.
                    RdyForCmd = false;
                   
                // The command is lower-cased before writeString appends "\r", so "VER" goes out as
                // the four bytes "ver\r".
                this.TXString = StringToSend.ToLower();
                    if (writeString(TXString) <= 0)
                    {
                        RdyForCmd = true;
                        return 0;
                    }
                return 1;
                }
            }
             else
            {
                MyAppWin.Close();
            }
            return 0;
           
        }
        //Disconnect the client from the device
        public void disconnect()
        {
            // The owning form drops the device before the read thread is stopped and the device
            // closed.
            this.MyAppForm.removeDevice(usbDevice);
            close_USB();
        }

        /// <summary>
        /// Opens each device the library lists and writes its info, configs, interfaces and
        /// endpoints to the console.
        /// </summary>
        private void usbInfoDisplay()
        {
            // Iterate on all devices and display info.
            foreach (UsbRegistry deviceReg in UsbDevice.AllDevices)
            {
                // Open the device. This will open the device and display it's info.  
                UsbDevice device;
                if (deviceReg.Open(out device))
                {
                    Console.WriteLine(device.Info.ToString());
                    // Iterate on all configs.
                    for (int iConfig = 0; iConfig < device.Configs.Count; iConfig++)
                    {
                        UsbConfigInfo configInfo = device.Configs[iConfig];
                        Console.WriteLine(configInfo.ToString());

                        ReadOnlyCollection<UsbInterfaceInfo> interfaceList = configInfo.InterfaceInfoList;

                        // Iterate on all interfaces of a config.
                        for (int iInterface = 0; iInterface < interfaceList.Count; iInterface++)
                        {
                            UsbInterfaceInfo interfaceInfo = interfaceList[iInterface];
                            Console.WriteLine(interfaceInfo.ToString());

                            ReadOnlyCollection<UsbEndpointInfo> endpointList = interfaceInfo.EndpointInfoList;

                            // Iterate on all endpoints on a interface.
                            for (int iEndpoint = 0; iEndpoint < endpointList.Count; iEndpoint++)
                            {
                                Console.WriteLine(endpointList[iEndpoint].ToString());

                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Builds a finder for vendor 8218 (0x201A) and product 3 and runs FindAll over all devices
        /// with it.
        /// </summary>
        private void GetUSBDevices()
        {
            //Vendor ID = 0x201A
            //Product ID = 3
            int intVendorID = 8218;
            int intProductID = 3;
            UsbDeviceFinder usbFinder = new UsbDeviceFinder(intVendorID, intProductID);
            UsbDevice.AllDevices.FindAll(usbFinder);

        }
        //====================================================================================//
        //Initialise the usb device including any event handlers
        private void init_USB()
        {
            // Opens the device passed to the constructor; on success it creates the parser, starts
            // polling and sets Status; with a null registry Status keeps its default of false.
            GetUSBDevices();
            if (usbDevice != null)
            {
                this.usbDevice.Device.Open();
                if (usbDevice.Device.IsOpen)
                {
                    // The parser is created before BeginRead so the first completed sentence has
                    // somewhere to go.
                    stringParser = new StringParser(this, this.MyAppWin);
                    BeginRead();

                    this._Status = true;

                }
                else
                {
                    this._Status = false;

                }
            }

            
        }
        //====================================================================================//

        private void parseHandler()
        {
        
               // Runs on the read thread, inside the state machine, once per completed sentence.
               stringParser.ParseReply(RXString); //Works on a copy

        }


        //====================================================================================//
        //Close the usb device and remove any event handlers from the callback
        private void close_USB()
        {
            // The polling thread is stopped first so it does not issue requests against a device
            // being closed.
            EndRead();
            UsbDevice.UsbErrorEvent -= usbErrorHandler;
            if (usbDevice != null)
            {
                if (usbDevice.Device != null)
                {
                    if (usbDevice.Device.IsOpen == true)
                    {
                        // Status becomes false only when Close reports success; otherwise it keeps
                        // its value.
                        if (this.usbDevice.Device.Close() == true)
                        {
                            Status = false;
                        }
                    }
                    else
                    {
                        Status = false;
                    }
                }
                else
                {
                    Status = false;
                }

            }
        }

        //====================================================================================//
        //method to handle the usb error event
        private void usbErrorHandler(object sender, UsbError e)
        {
            Console.WriteLine("USB BUS ERROR!!!{0}, \r\n{1}", e.ErrorCode, e.Win32ErrorString);
        }

        //====================================================================================//
        //Method to read from the device
        private void readDevice(VRParams vr)
        {
            // Asks for up to READ_SIZE bytes; VendorRequestIn returns null when no device is open,
            // and the result goes unchanged to the event.
            byte[] recieve_data = VendorRequestIn((byte)vr, READ_SIZE);
            
            OnDataReceived(new DataReceivedEventArgs((byte)vr, recieve_data));

        }

        //Helper functions to parse the data coming back from the device
        private String parseString(byte[] data)
        {
            // A null array yields the literal text "NULL" rather than an empty string.
            if (data == null)
                return "NULL";

            return System.Text.Encoding.Default.GetString(data);
        }

        private float parseFloat(byte[] data)
        {
            // Fewer than four bytes yields 0; otherwise the first four bytes are read as a float
            // in machine byte order.
            if (data == null || data.Length < 4)
                return 0;
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// NUL-terminated variant that takes any request code; the string is encoded with the
        /// system default code page.
        /// </summary>
        private int writeString(int vendorRequest, String str)
        {
            str = str + "\0";
            byte[] theBytes = System.Text.Encoding.Default.GetBytes(str);
            return VendorRequestOut(vendorRequest, ref theBytes);

        }

        /// <summary>
        /// Command variant: appends a carriage return and always sends under Set_Command.
        /// </summary>
        private int writeString(string str)
        {
            str = str + "\r";
            byte[] theBytes = System.Text.Encoding.Default.GetBytes(str);
            return VendorRequestOut((int)VRParams.Set_Command, ref theBytes);

        }
        /*
        While the IN and OUT terms may refer to the side of the endpoint, they can also refer to actual direction of data, depending on your perspective. From the host point of view, OUT refers to sending data to the device from the host, and IN refers to receiving data from the device. Think of it as from the host's point of view (which is OUR point of view).
         */
        //====================================================================================//
        //Method call a vendor request on the connected device
        public int VendorRequestOut(int request, ref byte[] buffer)
        {
            // Returns -1 when the device is missing or closed; otherwise the count
            // SendVendorRequest reports, where 0 means nothing moved.
            if (usbDevice.Device == null)
            {
                return -1;
            }

            if (!usbDevice.Device.IsOpen)
            {
                return -1;
            }

            return SendVendorRequest(UsbDirection.OUT, request, ref buffer);


        }

        /// <summary>
        /// Returns null when no open device exists; otherwise an array trimmed to the bytes
        /// actually received, so a request for 256 that gets 10 bytes returns a 10-byte array, and
        /// one that gets nothing returns an empty array.
        /// </summary>
        public byte[] VendorRequestIn(int request, int maxResponseSize)
        {
            if (usbDevice == null)
            {
                return null;
            }

            if (usbDevice.Device == null)
            {
                return null;
            }

            if (!usbDevice.Device.IsOpen)
            {
                return null;
            }

            byte[] buffer = new byte[maxResponseSize];
            int transferred = SendVendorRequest(UsbDirection.IN, request, ref buffer);
            if (transferred < 0)
            {
                return null;
            }

            if (transferred < buffer.Length)
            {
                byte[] shrink = new byte[transferred];
                Buffer.BlockCopy(buffer, 0, shrink, 0, transferred);
                buffer = shrink;
            }

            return buffer;
        }

        /// <summary>
        /// Convenience overload with a timeout argument of 1000.
        /// </summary>
        public int SendVendorRequest(
            UsbDirection direction,
            int request,
            ref byte[] buffer)
        {
            return SendVendorRequest(direction, request, ref buffer, 1000);
        }

        public int SendVendorRequest(
            UsbDirection direction,
            int request,
            ref byte[] buffer,
            int timeout)
        {
            // VENDOR (0x40) combined with IN (0x80) gives 0xC0 and with OUT gives 0x40; the
            // recipient bits stay zero.
            int bmRequestType = (int)UsbType.VENDOR | (int)direction;

            // wValue, wIndex and the packet's length field are all zero; the transfer length comes
            // from buffer.Length in ControlTransfer.
            UsbSetupPacket packet = new UsbSetupPacket(
                (byte)bmRequestType,
                (byte)request,
                0,
                0,
                0);

            if (usbDevice.Device != null)
            {
                int transferred;
                usbDevice.Device.ControlTransfer(ref packet, buffer, buffer.Length, out transferred);
                // Only a positive count is returned; a failed transfer and an empty one both give
                // 0.
                if (transferred > 0)
                {
                    return transferred;
                }
            }
            return 0;
        }

        #region Read thread

        /// <summary>
        /// Background thread, so it does not keep the process alive when the windows close.
        /// </summary>
        private void BeginRead()
        {
            this.readThread = new Thread(UsbRead);
            this.readThread.Name = "USBRead_" + (readThreadCount ++);
            this.readThread.IsBackground = true;
            reading = true;

            this.readThread.Start();
        }

        private void EndRead()
        {
            // Clears the loop flag and waits up to 500 ms for the thread to finish; if it is still
            // alive after that, the failure is only logged.
            this.reading = false;
            if (this.readThread != null &&
                this.readThread.IsAlive &&
                !this.readThread.Join(500))
            {
                log.Error("Failed to stop usb read thread");
            }
        }

        private void UsbRead()
        {
            // Holds the pending flag from the last Get_ResponsePending reply; any nonzero value
            // means a reply is waiting.
            byte tog;
            // One zero byte sent as the payload of the Set_ResponseReceived acknowledgement.
            byte[] clr = { 0 };
            tog = 0;

            // Exits at once when the device is not open, so no polling happens before a successful
            // init_USB.
            if (this.usbDevice == null || !this.usbDevice.Device.IsOpen)
            {
                log.Error("Usb read attempted while disconnected");
                return;
            }

            while (reading)
            {
                Thread.Sleep(25);                

                // The command timeout only counts in these two window states; in any other state
                // the counter stays at zero.
                if (MyAppWin._STATE_0 == serialState.PERIODIC_QUERIES || MyAppWin._STATE_0 == serialState.SCRIPT_RUNNING)
                {
                    if (RdyForCmd == false)
                    {
                        // After 120 counted passes the pending command is given up: the parser
                        // state and buffers reset and RdyForCmd becomes true. A busy pass sleeps
                        // 25 ms and an idle pass about 125 ms, so this takes roughly 3 to 15
                        // seconds.
                        if (TIMEOUTCOUNTER >= 120) //command timeout
                        {
                            TIMEOUTCOUNTER = 0;//reset all char buffers, state and set ready to true
                            RXSTATE = rxState.WAIT_FOR_BEG_SENTENCE;
                            RdyForCmd = true;
                            DATA = "";
                            COMMAND = "";
                        }
                        else
                        {
                            TIMEOUTCOUNTER++;
                        }
                    }
                    else
                    {
                        TIMEOUTCOUNTER = 0;
                    }
                }
                else
                {
                    TIMEOUTCOUNTER = 0;
                }

                try
                {
                    // this call will poll the IN endpoint on the device for response pending
                    // if response is not pending it will return a 0
                    byte[] response = VendorRequestIn((byte)VRParams.Get_ResponsePending, 1);

                    // A null or empty reply is taken as lost contact: reading is cleared, so the
                    // continue below ends the loop after both windows are closed.
                    if (response != null && response.Length > 0)
                    {
                        tog = response[0];
                    }
                    else
                    {
                        // We failed to talk with the device
                        reading = false;
                        if (MyAppWin.MyRetrievingInfo != null)
                        {
                            try
                            {
                                // Invoke runs the close on the UI thread; it throws
                                // InvalidOperationException when the window handle no longer
                                // exists.
                                MyAppWin.Invoke((MethodInvoker) delegate
                                {
                                    MyAppWin.MyRetrievingInfo.Close();
                                });
                            }
                            catch (InvalidOperationException)
                            {
                                // Don't care - we're trying to close.
                            }
                        }

                        if (MyAppWin != null)
                        {
                            try
                            {
                                MyAppWin.Invoke((MethodInvoker)delegate
                                {
                                    MyAppWin.Close();
                                });
                            }
                            catch (InvalidOperationException)
                            {
                                // Don't care - we're trying to close.
                            }
                        }

                        continue;
                    }
                    // With nothing pending the thread sleeps another 100 ms before polling again.
                    if (tog == 0)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    // a response is pending, so read it
                    readDevice(VRParams.Get_Response);
                    // if the PC decides it has recieved the data then
                    // it must send this command to clear the FW request for PC recieve ack
                    VendorRequestOut((int)VRParams.Set_ResponseReceived, ref clr);
                    tog = 0;
                }
                catch (Exception e)
                {
                    log.Error("Usb read failed", e);
                }
            }
            log.Info("Usb read thread exiting normally");
        }

        #endregion // Read thread

        #region Data reception

        private void OnDataReceived(DataReceivedEventArgs e)
        {
            // Copied to a local so a handler removed after the null check is not called through a
            // null reference.
            EventHandler<DataReceivedEventArgs> handler = this.DataReceived;
            if (handler != null)
            {
                handler(this, e);
            }
            else
            {
                log.Warn("Attempted to call a null DataReceived event handler.  (This is probably NOT OK)");
            }
        }

        /// <summary>
        /// Runs on the read thread; only Get_Response data drives the state machine, and other
        /// request codes are ignored.
        /// </summary>
        private void USB_DataReceived(object sender, DataReceivedEventArgs e)
        {
            String dataRx;
            char RXByteAsChar;
            
            {
                dataRx = Util.bytes2string(e.data);

               
                        if (e.VR == (byte)VRParams.Get_Response)
                        {
                            if (e.data.Length > 0)
                            {
                                // reply state machine
                                MyAppWin.updateRXText(dataRx);//update gui
                                for (int i = 0; i < e.data.Length; i++)
                                {
                                    RXByteAsChar = (char)e.data[i];
                                    
                                        switch (RXSTATE)
                                        {
                                            // A sentence starts only after a carriage return, and
                                            // bytes before it are dropped. For "\rver=1.2\r": the
                                            // CR opens a command, "ver" collects, '=' switches to
                                            // data, "1.2" collects, and the final CR parses
                                            // "ver=1.2".
                                            case rxState.WAIT_FOR_BEG_SENTENCE:
                                                if (RXByteAsChar == '\r')
                                                {
                                                    RXSTATE = rxState.RX_CMD_BYTES_WAIT_FOR_EQUAL_CHAR;
                                                }
                                                else
                                                {
                                                    RXSTATE = rxState.WAIT_FOR_BEG_SENTENCE;
                                                }
                                                break;

                                            case rxState.RX_CMD_BYTES_WAIT_FOR_EQUAL_CHAR:
                                                if (RXByteAsChar == '=')
                                                {
                                                    RXSTATE = rxState.RX_DATA_WAIT_FOR_END_OF_MSG;
                                                }
                                                else
                                                {
                                                    // Every byte other than '=' is added here, including
                                                    // '\n', so a line feed becomes part of the command
                                                    // text.
                                                    COMMAND += RXByteAsChar;
                                                    RXSTATE = rxState.RX_CMD_BYTES_WAIT_FOR_EQUAL_CHAR;
                                                    // When the collected command text contains
                                                    // "Jalrilia", the parser resets and is marked ready
                                                    // for a command, without passing anything to the
                                                    // parser.
                                                    if (COMMAND.Contains("Jalrilia"))
                                                    {
                                                        DATA = "";
                                                        COMMAND = "";
                                                        RXSTATE = rxState.WAIT_FOR_BEG_SENTENCE;
                                                        RdyForCmd = true;
                                                    }

                                                }
                                                break;

                                            case rxState.RX_DATA_WAIT_FOR_END_OF_MSG:
                                                if (RXByteAsChar == '\r')
                                                {
                                                    // The closing CR returns the machine to waiting, so
                                                    // the next sentence needs its own leading CR.
                                                    RXSTATE = rxState.WAIT_FOR_BEG_SENTENCE;
                                                    //Update USB buffer
                                                    RXString = COMMAND + "=" + DATA;
                                                    // The flag is set before parseHandler runs, so it is
                                                    // already true while the parser handles this
                                                    // sentence.
                                                    RdyForCmd = true;//set the ready for command flag
                                                    //do the parsing
                                                    parseHandler();
                                                    //reset all char buffers
                                                    DATA = "";
                                                    COMMAND = "";


                                                }
                                                else
                                                {

                                                    DATA += RXByteAsChar;
                                                    RXSTATE = rxState.RX_DATA_WAIT_FOR_END_OF_MSG;

                                                }

                                                break;


                                            default:
                                                // Reached only by an unlisted state value such as
                                                // MAX_STATES; the machine restarts at sentence
                                                // start.
                                                RXSTATE = rxState.WAIT_FOR_BEG_SENTENCE;
                                                break;

                                        }

                            }
                        }
                    }

                }
        }

        #endregion // Data reception
     }
    //=========================================================================================//
}
