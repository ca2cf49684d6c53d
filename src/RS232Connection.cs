using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Timers;

namespace ValreVo
{
    /// <summary>
    /// Enumeration type for communications state
    /// </summary>
    public enum serialConnection
    {
        UNDEFINED,
        RS_232, //Native RS232 or USB/CDC
        USB,    //USB Package protocol
        MAX_STATES
    };

    public class RS232Connection
    {
        StringParser stringParser;
        MainWin AppWin;
        String myComPortName;
        SerialPort myComPort;
        System.Timers.Timer ReadPollTimer;
        /// <summary>
        /// RXString is written on the timer thread and read by the parser; it holds one finished
        /// "command=value" reply.
        /// </summary>
        volatile String RXString;
        String TXString;
        String[] Delims = { "\r", "\n" };
        String[] Elements = new String[60];

        Boolean _Status;

        public bool burnPending;
        public bool connectionLost;
        public bool connectionLostUserInformed;
        public volatile Boolean TermMode;
        /// <summary>
        /// Ready to send the next command
        /// </summary>
        public volatile Boolean RdyForCmd = true;

        // Parser State - with implementation as NON-Deterministic Finite State Machine (NDFSM).
        int RXSTATE;
        int TIMEOUTCOUNTER;
        public int NOEQUALSSIGNCOUNT;
        String COMMAND = "";
        String DATA = "";

        byte[] RXBytes = new byte[256];
        byte[] TXBytes = new byte[256];
        int NumRXBytes;
        Char RXByteAsChar;

        String[] TXBuffer = new String[256];


        public RS232Connection(String ComPort, MainWin APPWIN)
        {
            AppWin = APPWIN; // so we don't have to make a new form"
            myComPortName = ComPort;
            init_Rs232();
        }

        public Boolean Status
        {
            get
            {
                return _Status;
            }
            set
            {

                _Status = value;
            }
        }

        /// <summary>
        /// 发送命令字符串
        /// </summary>
        public int sendString(String StringToSend)
        {
            if (myComPort.IsOpen)
            {
                // In terminal mode a command is sent even while an earlier reply is still pending.
                if (RdyForCmd || TermMode)
                {
                    RdyForCmd = false;
                    // Commands are lower-cased before sending, so every caller's text goes out in
                    // lower case.
                    TXString = StringToSend.ToLower();//发送之前转小写
                    myComPort.Write(TXString);
                    Console.Write(TXString);
                    return 1;
                }
            }
            return 0;
        }

        public void disconnect()
        {
            close_Rs232();
        }


        /// <summary>
        /// （3）轮询定时器，一定的时间间隔读取串口信息
        /// </summary>
        private void ReadPollTimer_Elapsed(Object sender, EventArgs e)
        {
            if (AppWin._STATE_0 == serialState.PERIODIC_QUERIES || AppWin._STATE_0 == serialState.SCRIPT_RUNNING)
            {
                if (RdyForCmd == false)
                {
                    // The counter only advances on ticks that arrive while a reply is pending, so
                    // at 50 ms per tick about 150 ticks (roughly 7.5 s) pass before the link is
                    // marked lost and the parser is reset.
                    if (TIMEOUTCOUNTER < 150)
                    {
                        TIMEOUTCOUNTER++;
                    }
                    else
                    {
                        // The parser state and partial fields are cleared so the next reply starts
                        // fresh, and sending is allowed again.
                        TIMEOUTCOUNTER = 0;
                        RXSTATE = 0;
                        RdyForCmd = true;
                        DATA = "";
                        COMMAND = "";
                        connectionLost = true;
                    };
                };
            };
            // one time prompt after loss
            if ((connectionLost == true) && (connectionLostUserInformed == false))
            {
                connectionLostUserInformed = true;
                // The message is shown on the window's thread, so this timer callback goes on.
                AppWin.BeginInvoke((MethodInvoker)delegate
                {
                    MessageBox.Show("The RS-232 connection with a Jalrilia VersaLase has been lost, please check connections.");
                });
            }
            //
            //  Assemble Multiple byte packets
            //  Packet Contents can be found in the AzM1 Programming Manual
            //  RX Packet format = first character <cr> followed by a <COMMAND> and a "=" pair
            //  Multiple packets may come in any given timer call: the Finite State Machine must take this into account.

            if (myComPort.BytesToRead > 0)
            {
                TIMEOUTCOUNTER = 0; // reset timeout counter every time data comes
                connectionLostUserInformed = false;  // reset this on new data
                connectionLost = false;

                // A read may hold part of a reply or several replies; the state machine keeps its
                // place between calls.
                NumRXBytes = myComPort.Read(RXBytes, 0, 256);
                for (int ByteCount = 0; ByteCount < NumRXBytes; ByteCount++)
                {
                    AppWin.updateRXText(Convert.ToChar(RXBytes[ByteCount]).ToString());
                    // Line feeds are dropped, so "\r\n" and "\r" both end a field the same way.
                    if (RXBytes[ByteCount] != '\n') // we don't care about Line Feeds
                    {
                        RXByteAsChar = (Char)RXBytes[ByteCount];
                        switch (RXSTATE)
                        {
                            case 0:
                                // State 0 waits for a carriage return; any other bytes before it
                                // are thrown away.
                                if (RXByteAsChar == '\r')//判断是否收到第一个字符"\r"
                                {
                                    RXSTATE = 1;//是-转状态1
                                }
                                else
                                {
                                    RXSTATE = 0;//否-转状态0
                                };
                                break;
                            case 1:
                                if (RXByteAsChar == '=')//判断是否收到第二个字符"="
                                {
                                    RXSTATE = 2;//是-转状态2
                                }
                                else//否-转状态1：继续寻找下一个命令
                                {
                                    // State 1 gathers the command name until '='; a carriage
                                    // return in this state is added to the name.
                                    COMMAND = COMMAND + RXByteAsChar;//构建COMMAND
                                    RXSTATE = 1;//
                                    // A reply holding "Jalrilia" has no '=' and would leave the
                                    // parser stuck in state 1, so it is reset here and sending is
                                    // allowed again.
                                    if (COMMAND.Contains("Jalrilia")) //  This is really printf("Jalrilia\r"), just pritout
                                    {
                                        Console.WriteLine("Rxd Empty String");
                                        RXSTATE = 0;  // KLUDGE
                                        RdyForCmd = true;
                                        DATA = "";
                                        COMMAND = "";
                                    };
                                };
                                break;
                            case 2:
                                // The closing carriage return finishes the reply and also counts
                                // as the opening carriage return only if a new one follows, since
                                // the state goes back to 0.
                                if (RXByteAsChar == '\r')//判断是否收到结束字符"\r"
                                {
                                    RXSTATE = 0;//是-转状态0
                                    RXString = COMMAND + "=" + DATA;
                                    // RdyForCmd is set before parsing, so the parser can send the
                                    // next command at once.
                                    RdyForCmd = true;
                                    parseHandler();
                                    DATA = "";
                                    COMMAND = "";
                                }
                                else//否-转状态2：
                                {
                                    DATA = DATA + RXByteAsChar;//构建DATA
                                    RXSTATE = 2;
                                }
                                break;
                            default:
                                RXSTATE = 0;
                                break;
                        }; // end state switch
                    } // one byte has been added to String to parse.
                };// for stepping through current buffer
            };
        }

        /// <summary>
        /// （1）串口初始化
        /// </summary>
        private void init_Rs232()
        {
            myComPort = new SerialPort();
            ReadPollTimer = new System.Timers.Timer();

            myComPort.PortName = myComPortName;
            myComPort.BaudRate = 19200;
            myComPort.ReadTimeout = 500;
            myComPort.WriteTimeout = 500;
            Console.WriteLine("COM PORT USED:" + myComPortName);
            try
            {
                myComPort.Open();
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.IO.IOException)
            {
                Console.WriteLine(e.Message);
                MessageBox.Show("COM Port: " + myComPort.PortName + " is already in use or is not available");
            };
            if (myComPort.IsOpen)
            {
                myComPort.DiscardInBuffer(); // toss old data in the buffer
                ReadPollTimer.Elapsed += new ElapsedEventHandler(ReadPollTimer_Elapsed);
                // The comment limits the poll interval to 85 ms at most; the 150-tick timeout
                // scales with this interval.
                ReadPollTimer.Interval = 50.0;  //this is good for a direct wire from instrument-to-instrument; if you need to you can set it for 80 but do not go above 85ms.
                ReadPollTimer.Enabled = true;
                // The timer is stopped here and started again only after the parser exists, so no
                // tick can reach a null stringParser.
                ReadPollTimer.Stop();

                Console.WriteLine("Successfully Opened " + myComPortName + " = " + myComPort.IsOpen);
                stringParser = new StringParser(this, AppWin);
                ReadPollTimer.Start();
                _Status = true;
            }
            else
            {
                _Status = false;
            };
        }

        /// <summary>
        /// （4）解析
        /// </summary>
        private void parseHandler()
        {
            stringParser.ParseReply(RXString);
        }


        /// <summary>
        /// （5）关闭串口
        /// </summary>
        private void close_Rs232()
        {
            if (myComPort != null)
            {
                if (myComPort.IsOpen)
                {
                    ReadPollTimer.Stop();
                    myComPort.Close();
                    myComPort.Dispose();
                    _Status = false;
                }
                else
                {
                    _Status = false;
                }
            }
            
        }
    }
}
