// Stand-in for the LibUsbDotNet library together with a USB bus whose devices are MultiLaser
// boards (VID 0x201A, PID 3). These machines have no USB device, so each board is a stand-in
// MultiLaser reached over a loopback TCP connection. The environment variable USB_STANDIN_DEVICES
// lists the boards, comma-separated host:port (for example 127.0.0.1:5201). Only the members
// that ValreVo calls are here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Sockets;
using LibUsbDotNet.Info;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>
    /// A board on the stand-in bus. Open connects to the board, ControlTransfer carries its
    /// vendor requests over that connection.
    /// </summary>
    public abstract class UsbDevice
    {
        public const int MultiLaserVid = 0x201A;
        public const int MultiLaserPid = 3;

        public static event EventHandler<UsbError> UsbErrorEvent;

        private readonly string host;
        private readonly int port;
        private TcpClient client;

        protected UsbDevice(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// One registry for each board listed in USB_STANDIN_DEVICES, read anew on each call.
        /// </summary>
        public static UsbRegDeviceList AllDevices
        {
            get
            {
                UsbRegDeviceList list = new UsbRegDeviceList();
                string setting = Environment.GetEnvironmentVariable("USB_STANDIN_DEVICES") ?? "";
                foreach (string board in setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] hostPort = board.Trim().Split(':');
                    list.Add(new LibUsbRegistry(hostPort[0], int.Parse(hostPort[1])));
                }
                return list;
            }
        }

        public UsbDeviceInfo Info
        {
            get { return new UsbDeviceInfo(host + ":" + port); }
        }

        public ReadOnlyCollection<UsbConfigInfo> Configs
        {
            get { return new List<UsbConfigInfo>().AsReadOnly(); }
        }

        public bool IsOpen
        {
            get { return client != null && client.Connected; }
        }

        public bool Open()
        {
            try
            {
                client = new TcpClient();
                client.Connect(host, port);
            }
            catch (SocketException e)
            {
                client = null;
                RaiseError(e);
            }
            return IsOpen;
        }

        public bool Close()
        {
            if (client == null)
            {
                return false;
            }
            client.Close();
            client = null;
            return true;
        }

        /// <summary>
        /// Set_Command (OUT 0xA0) writes the buffer to the board; Get_ResponsePending (IN 0xA2)
        /// answers 1 when the board has sent bytes not yet read, else 0; Get_Response (IN 0xA1)
        /// hands over up to length of those bytes; Set_ResponseReceived (OUT 0xA3) is
        /// acknowledged. A closed or failed connection moves nothing and raises UsbErrorEvent.
        /// </summary>
        public bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            try
            {
                if (!IsOpen)
                {
                    throw new IOException("The board is not open");
                }
                Socket socket = client.Client;
                switch (setupPacket.Request)
                {
                    case 0xA0:
                        lengthTransferred = socket.Send(buffer, bufferLength, SocketFlags.None);
                        break;
                    case 0xA1:
                        if (BytesPending(socket) > 0)
                        {
                            lengthTransferred = socket.Receive(buffer, Math.Min(bufferLength, socket.Available), SocketFlags.None);
                        }
                        break;
                    case 0xA2:
                        buffer[0] = (byte)(BytesPending(socket) > 0 ? 1 : 0);
                        lengthTransferred = 1;
                        break;
                    case 0xA3:
                        lengthTransferred = bufferLength;
                        break;
                    default:
                        throw new IOException("Unknown vendor request 0x" + setupPacket.Request.ToString("X2"));
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                RaiseError(e);
                return false;
            }
        }

        private static int BytesPending(Socket socket)
        {
            // A socket that polls readable with nothing to read has been closed by the board.
            if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
            {
                throw new IOException("The board closed its connection");
            }
            return socket.Available;
        }

        private void RaiseError(Exception e)
        {
            EventHandler<UsbError> handler = UsbErrorEvent;
            if (handler != null)
            {
                handler(this, new UsbError(ErrorCode.IoError, e.Message));
            }
        }
    }

    /// <summary>
    /// Where a board is found on the bus.
    /// </summary>
    public abstract class UsbRegistry
    {
        public abstract int Vid { get; }
        public abstract int Pid { get; }
        public abstract bool Open(out UsbDevice usbDevice);
    }

    public class UsbError : EventArgs
    {
        public UsbError(ErrorCode errorCode, string win32ErrorString)
        {
            ErrorCode = errorCode;
            Win32ErrorString = win32ErrorString;
        }

        public ErrorCode ErrorCode { get; private set; }
        public string Win32ErrorString { get; private set; }
    }
}

namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        Success = 0,
        IoError = -1
    }

    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; private set; }
        public int Pid { get; private set; }
    }

    public class UsbRegDeviceList : List<UsbRegistry>
    {
        public UsbRegDeviceList FindAll(UsbDeviceFinder finder)
        {
            UsbRegDeviceList found = new UsbRegDeviceList();
            found.AddRange(FindAll(registry => registry.Vid == finder.Vid && registry.Pid == finder.Pid));
            return found;
        }
    }

    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(byte requestType, byte request, short value, short index, short length)
        {
            RequestType = requestType;
            Request = request;
            Value = value;
            Index = index;
            Length = length;
        }
    }
}

namespace LibUsbDotNet.Info
{
    public class UsbDeviceInfo
    {
        private readonly string where;

        public UsbDeviceInfo(string where)
        {
            this.where = where;
        }

        public override string ToString()
        {
            return "MultiLaser stand-in board at " + where;
        }
    }

    public class UsbConfigInfo
    {
        public ReadOnlyCollection<UsbInterfaceInfo> InterfaceInfoList
        {
            get { return new List<UsbInterfaceInfo>().AsReadOnly(); }
        }
    }

    public class UsbInterfaceInfo
    {
        public ReadOnlyCollection<UsbEndpointInfo> EndpointInfoList
        {
            get { return new List<UsbEndpointInfo>().AsReadOnly(); }
        }
    }

    public class UsbEndpointInfo
    {
    }
}

namespace LibUsbDotNet.LibUsb
{
    public class LibUsbDevice : UsbDevice
    {
        public LibUsbDevice(string host, int port) : base(host, port)
        {
        }
    }

    public class LibUsbRegistry : UsbRegistry
    {
        private readonly LibUsbDevice device;

        public LibUsbRegistry(string host, int port)
        {
            device = new LibUsbDevice(host, port);
        }

        public override int Vid { get { return UsbDevice.MultiLaserVid; } }
        public override int Pid { get { return UsbDevice.MultiLaserPid; } }

        public LibUsbDevice Device { get { return device; } }

        public override bool Open(out UsbDevice usbDevice)
        {
            usbDevice = device;
            return device.IsOpen || device.Open();
        }
    }
}
