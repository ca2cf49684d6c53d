/*
 * Turns reply text from the laser system into property updates on the Laser modules and the shared
 * MultiLaser. ParseReply splits the text into CR/LF-separated lines, sends lines starting with a
 * digit 1 to 8 and a dot to ApplyIndividual for the matching module, and sends keyed system lines
 * to ApplyToLaser. Both split a line into parameter and value, treat a '?' in the expected spot as
 * a query reply and anything else as a command echo, and dispatch on the upper-cased parameter.
 * OP1 to OP4 and GUI1/GUI2 go to helpers that unpack packed fields. The current module, parameter,
 * value and split result live in instance fields that each call overwrites.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using LibUsbDotNet;

namespace ValreVo
{
    /// <summary> Breaks the reply up into key-value pairs
    ///   <para> Parses the parameters and determines what variables will be updated </para></summary>
    class StringParser
    {
        private RS232Connection myRS232;
        private USBConnection myUsbDevice;
        /// <summary>
        /// Module the last per-module line was routed to; parseLaserID, the OP helpers and
        /// getInterlockStatus all act on it, so they only make sense after ApplyIndividual.
        /// </summary>
        private Laser myLaser;
        private MainWin AppWin;
        /// <summary>
        /// Captured from MainWin at construction and re-read before each system line.
        /// </summary>
        private MultiLaser TheMultiLaser;

        private string[] statusReply;
        private int ReplyType;

        private char[] querDelimiters = { '?', '=' };
        /// <summary>
        /// Splitting command echoes at '.' also cuts decimal values: 3.LP=12.5 gives parts 3, LP,
        /// 12 and 5, so the value seen is 12.
        /// </summary>
        private char[] cmdDelimiters = { '=', '.' };

        private string Param;
        private string Value;
        private string ValidResponse;

        private string[] firstDelims = { "\r", "\n" };
        private string[] Elements = new string[60];

        /// <summary>
        /// Counts parsers built through the USB constructor; parseGUI1 and parseGUI2 switch to
        /// modules E to H when myID is 2.
        /// </summary>
        private static int instanceCount = 0;
        private int myID;

        /// <summary>
        /// The second USB parser created gets myID 2.
        /// </summary>
        public StringParser(USBConnection USBConn, MainWin APPWIN) {
            myUsbDevice = USBConn;
            AppWin = APPWIN;
            TheMultiLaser = APPWIN.MyMultiLaser;
            instanceCount++;
            myID = instanceCount;
        }

        /// <summary>
        /// Does not touch instanceCount, so a parser built here keeps myID 0.
        /// </summary>
        public StringParser(RS232Connection RS232Conn, MainWin APPWIN)
        {
            AppWin = APPWIN;
            TheMultiLaser = APPWIN.MyMultiLaser;
            myRS232 = RS232Conn;
        }

        /// <summary>
        /// Each line is handled on its own, so one reply can update several modules and the system
        /// object; lines matching neither pattern are dropped.
        /// </summary>
        public void ParseReply(string Reply)
        {
            // Splits reply into different responses
            // CR LF characters separate commands
            Elements = Reply.Split(firstDelims, StringSplitOptions.RemoveEmptyEntries);

            // Parse each element of the reply separately
            foreach (string element in Elements)
            {
                // Match only laser commands
                if (Regex.IsMatch(element, "^[1-8][.]"))
                {
                    ValidResponse = element;
                    // The regex guarantees element[0] is a digit 1 to 8, mapping 1 to LaserA
                    // through 8 to LaserH.
                    switch (element[0])
                    {
                        case ('1'):
                            myLaser = AppWin.LaserA;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('2'):
                            myLaser = AppWin.LaserB;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('3'):
                            myLaser = AppWin.LaserC;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('4'):
                            myLaser = AppWin.LaserD;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('5'):
                            myLaser = AppWin.LaserE;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('6'):
                            myLaser = AppWin.LaserF;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('7'):
                            myLaser = AppWin.LaserG;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        case ('8'):
                            myLaser = AppWin.LaserH;
                            ApplyIndividual(ValidResponse, myLaser);
                            break;

                        default:
                            break;
                    }
                    continue;
                }
                /*Match only system commands*/
                else if (Regex.IsMatch(element, "[\\?A-Z][\\=A-Z][\\=A-Z0-9]")
                    && element.Contains("=") && !element.Contains("#") && !element.Contains("[")) {
                    // System lines need, somewhere in them, an uppercase letter or '?' followed by
                    // two more uppercase, '=' or digit characters, plus an '=' and no '#' or '['.
                    // ?SFV=1.0 passes through ?SF; lowercase ?sfv=1 does not.
                    ValidResponse = element;
                    // Re-reads MainWin's MultiLaser so system lines go to its current object.
                    TheMultiLaser = AppWin.MyMultiLaser;
                    ApplyToLaser(ValidResponse, TheMultiLaser);
                }
            }
        }

        /// <summary>
        /// Splits the stored LI line on spaces, commas, "nm" and '='. For 1.?LI=S,P,488nm,50mW,C
        /// the parts are 1.?LI, S, P, 488, 50mW and C, so six fields put serial, part, wavelength
        /// and shape at 1, 2, 3 and 5. Any other count leaves those properties unchanged.
        /// </summary>
        public void parseLaserID()
        {
            string[] delim;
            string[] LaserIDElements;
            delim = new string[] { " ", ",", "nm", "=" };
            LaserIDElements = myLaser.LaserID.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (LaserIDElements.Length == 6)
            {
                myLaser.SerialNum = LaserIDElements[1];
                myLaser.PartNum = LaserIDElements[2];
                myLaser.NominalWavelength = LaserIDElements[3];
                myLaser.Shape = LaserIDElements[5];
            }
        }

        /// <summary>
        /// Handles one module line whose first two characters are the digit and dot, and stores
        /// MYLASER in myLaser so the helpers called below act on the same module.
        /// </summary>
        public void ApplyIndividual(string ValidResponse, Laser MYLASER)
        {
            myLaser = MYLASER;
            Console.WriteLine("Individual Laser Cmd Parsed/Processed...");
            Console.WriteLine(ValidResponse);
            // A '?' right after the two-character prefix marks a query reply; anything else is
            // treated as a command echo.
            ReplyType = 0;

            // set query/cmd type;
            if (ValidResponse[2] == '?')
            {
                ReplyType = 1;
            }
            else
            {
                ReplyType = 2;
            }

            switch (ReplyType)
            {
                case 0:
                    break;

                case 1:
                    // Example: 2.?LP=12.5 splits into 2., LP and 12.5, so LaserB.LaserPower
                    // becomes 12.5. Fewer than three parts means no value, and nothing changes.
                    statusReply = ValidResponse.Split(querDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (statusReply.Length < 3)
                    {
                        break;
                    }
                    Param = statusReply[1];
                    Value = statusReply[2];
                    if (statusReply[2] == "")
                    {
                        break;
                    }
                    if (Regex.IsMatch(statusReply[1], "[\\?\\=a-z][\\?\\=]"))
                    {
                        break;
                    }
                    try
                    {
                        // Parameter names match case-insensitively. Text that Convert cannot parse
                        // raises FormatException, swallowed below, so the property keeps its old
                        // value; in the OP helpers, fields assigned before the bad one keep their
                        // new values.
                        switch (Param.ToUpper())
                        {
                            /*OP'x'*/
                            case ("OP1"):
                                parseOP1(Value);
                                break;
                            case ("OP2"):
                                parseOP2(Value);
                                break;
                            case ("OP3"):
                                parseOP3(Value);
                                break;
                            case ("OP4"):
                                parseOP4(Value);
                                break;

                            case ("LP"):
                                myLaser.LaserPower = Convert.ToDouble(Value);
                                break;

                            case ("LC"):
                                myLaser.LaserCurr = Convert.ToDouble(Value);
                                break;

                            case ("DELAY"):
                                // DELAY, TEC and IL update the shared system object rather than
                                // the module.
                                TheMultiLaser.CDRHDelay = Convert.ToInt32(Value);
                                break;

                            case ("EPC"):
                                myLaser.ExternPwrCtrl = Convert.ToInt32(Value);
                                break;

                            case ("TEC"):
                                TheMultiLaser.TECOn = Convert.ToInt32(Value);
                                break;

                            case ("IL"):
                                TheMultiLaser.Interlock = Convert.ToInt32(Value);
                                break;

                            case ("LE"):
                                myLaser.EmissionStatus = Convert.ToInt32(Value);
                                break;

                            case ("LPS"):
                                myLaser.LaserSetPower = Convert.ToDouble(Value);
                                break;

                            case ("OBT"):
                                myLaser.OBTemp = Convert.ToDouble(Value);
                                break;

                            case ("CT"):
                                myLaser.CtrlTemp = Convert.ToDouble(Value);
                                break;

                            case ("FC"):
                                myLaser.FaultStatus = Convert.ToInt32(Value);
                                break;

                            case ("FD"):
                                myLaser.FaultDesc = Value;
                                break;

                            case ("LH"):
                                myLaser.LaserHours = Convert.ToDouble(Value);
                                break;

                            case ("LI"):
                                // Stores the full line rather than Value, because Value stops at
                                // the next '?' or '='; parseLaserID then reads myLaser, which was
                                // set above.
                                myLaser.LaserID = ValidResponse;
                                parseLaserID();
                                break;

                            case ("FV"):
                                myLaser.FirmwareVersion = Value;
                                break;

                            case ("FP"):
                                myLaser.FirmwareProtocol = Value;
                                break;

                            case ("MAXP"):
                                myLaser.MaxLaserPower = Convert.ToDouble(Value);
                                break;
                            case ("RP"):
                                // Parsed as an integer, so fractional rated power text fails with
                                // FormatException.
                                myLaser.RatedPower = Convert.ToInt32(Value);
                                break;
                            case ("LW"):
                                myLaser.Wavelength = Convert.ToInt32(Value);
                                break;
                            default:
                                Console.WriteLine("Parsing Error: Unknown Command");
                                break;
                        }
                    }
                    catch (FormatException) { }
                    break;

                case 2:
                    // Example: 3.LE=1 splits into 3, LE and 1, setting LaserC.EmissionStatus to 1.
                    statusReply = ValidResponse.Split(cmdDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (statusReply.Length < 3)
                    {
                        break;
                    }
                    Param = statusReply[1];
                    Value = statusReply[2];
                    if (statusReply[1] == "")
                    {
                        break;
                    }
                    if (Regex.IsMatch(statusReply[1], "[\\?\\=a-z][\\?\\=]"))
                    {
                        break;
                    }
                    try
                    {
                        switch (Param.ToUpper())
                        {
                            case ("LP"):
                                break;

                            case ("EPC"):
                                myLaser.ExternPwrCtrl = Convert.ToInt32(Value);
                                break;

                            case ("DELAY"):
                                TheMultiLaser.CDRHDelay = Convert.ToInt32(Value);
                                break;

                            case ("TEC"):
                                TheMultiLaser.TECOn = Convert.ToInt32(Value);
                                break;

                            case ("ECHO"):
                                myLaser.Echo = Convert.ToInt32(Value);
                                break;

                            case ("PUL"):
                                myLaser.DigitalMod = Convert.ToInt32(Value);
                                break;

                            case ("PROMPT"):
                                myLaser.Prompt = Convert.ToInt32(Value);
                                break;

                            case ("LE"):
                                myLaser.EmissionStatus = Convert.ToInt32(Value);
                                break;

                            default:
                                break;
                        }
                    }
                    catch (FormatException) { }
                    break;

                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Handles system lines, which carry no module prefix, so the parameter is part 0 and the
        /// value part 1 rather than parts 1 and 2.
        /// </summary>
        public void ApplyToLaser(string ValidResponse, MultiLaser MYMULTILASER)
        {
            TheMultiLaser = MYMULTILASER;
            ReplyType = 0;

            if (ValidResponse[0] == '?')
            {
                ReplyType = 1;
            }
            else
            {
                ReplyType = 2;
            }

            switch (ReplyType)
            {
                case 0:
                    break;

                case 1:
                    // Example: ?BPT=25.3 splits into BPT and 25.3, setting MultiLaser.BPTemp to
                    // 25.3.
                    statusReply = ValidResponse.Split(querDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (statusReply.Length < 2)
                    {
                        break;
                    }
                    Param = statusReply[0];
                    Value = statusReply[1];
                    if (statusReply[1] == "")
                    {
                        break;
                    }
                    if (Regex.IsMatch(statusReply[1], "[\\?\\=a-z][\\?\\=]"))
                    {
                        break;
                    }
                    try
                    {
                        switch (Param.ToUpper())
                        {

                            case ("SFV"):
                                TheMultiLaser.SysFirmwareVersion = Value;
                                break;

                            case ("SPV"):
                                TheMultiLaser.SysFirmwareProtocol = Value;
                                break;

                            case ("BPT"):
                                TheMultiLaser.BPTemp = Convert.ToDouble(Value);
                                break;

                            case ("IL"):
                                TheMultiLaser.Interlock = Convert.ToInt32(Value);
                                break;

                            case ("ECHO"):
                                TheMultiLaser.Echo = Convert.ToInt32(Value);
                                break;

                            case ("PROMPT"):
                                TheMultiLaser.Prompt = Convert.ToInt32(Value);
                                break;

                            /*GUIx - determine the models associated w/ ttl system*/
                            case ("GUI1"):
                                Console.WriteLine(Value);
                                parseGUI1(Value);
                                break;
                            case ("GUI2"):
                                Console.WriteLine(Value);
                                parseGUI2(Value);
                                break;

                            default:
                                Console.WriteLine("Parsing Error: Unknown Command");
                                break;
                        }
                    }
                    catch (FormatException) { }
                    break;

                case 2:
                    // Command echoes are split here, but only ECHO and PROMPT are matched, and
                    // neither changes state.
                    statusReply = ValidResponse.Split(cmdDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (statusReply.Length < 2)
                    {
                        break;
                    }
                    Param = statusReply[0];
                    Value = statusReply[1];
                    if (statusReply[1] == "")
                    {
                        break;
                    }
                    if (Regex.IsMatch(statusReply[1], "[\\?\\=a-z][\\?\\=]"))
                    {
                        break;
                    }
                    try
                    {
                        switch (Param.ToUpper())
                        {
                            case ("ECHO"):
                                break;

                            case ("PROMPT"):
                                break;

                            default:
                                break;
                        }
                    }
                    catch (FormatException) { }
                    break;

                default:
                    break;
            }
            return;
        }
        /// <summary>
        /// Expects six fields split on '*' and spaces: four module type codes in reverse order,
        /// then firmware version and protocol. For 4*3*2*1*1.0*2, when myID is not 2, LaserAType
        /// gets 1, B 2, C 3, D 4, and the firmware fields get 1.0 and 2. When myID is 2, the same
        /// codes go to E through H and firmware is not stored. Other field counts change nothing.
        /// </summary>
        public void parseGUI1(string input) {
            string[] inputsplit, delim;
            delim = new string[] { "*", " ", };
            inputsplit = input.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (inputsplit.Length == 6) {
                if (myID == 2)
                {
                    TheMultiLaser.LaserEType = Convert.ToInt32(inputsplit[3]);
                    TheMultiLaser.LaserFType = Convert.ToInt32(inputsplit[2]);
                    TheMultiLaser.LaserGType = Convert.ToInt32(inputsplit[1]);
                    TheMultiLaser.LaserHType = Convert.ToInt32(inputsplit[0]);
                }
                else
                {
                    TheMultiLaser.LaserAType = Convert.ToInt32(inputsplit[3]);
                    TheMultiLaser.LaserBType = Convert.ToInt32(inputsplit[2]);
                    TheMultiLaser.LaserCType = Convert.ToInt32(inputsplit[1]);
                    TheMultiLaser.LaserDType = Convert.ToInt32(inputsplit[0]);
                    TheMultiLaser.SysFirmwareVersion = inputsplit[4];
                    TheMultiLaser.SysFirmwareProtocol = inputsplit[5];
                }
            }
        }
        /// <summary>
        /// Also expects six fields, but maps the first four in forward order to LaserEType through
        /// LaserHType in both branches; only a parser whose myID is not 2 stores the second
        /// firmware version and protocol.
        /// </summary>
        public void parseGUI2(string input) {
            string[] inputsplit, delim;
            delim = new string[] { "*", " ", };
            inputsplit = input.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (inputsplit.Length == 6) {
                if (myID == 2)
                {
                    TheMultiLaser.LaserEType = Convert.ToInt32(inputsplit[0]);
                    TheMultiLaser.LaserFType = Convert.ToInt32(inputsplit[1]);
                    TheMultiLaser.LaserGType = Convert.ToInt32(inputsplit[2]);
                    TheMultiLaser.LaserHType = Convert.ToInt32(inputsplit[3]);
                }
                else
                {
                    TheMultiLaser.LaserEType = Convert.ToInt32(inputsplit[0]);
                    TheMultiLaser.LaserFType = Convert.ToInt32(inputsplit[1]);
                    TheMultiLaser.LaserGType = Convert.ToInt32(inputsplit[2]);
                    TheMultiLaser.LaserHType = Convert.ToInt32(inputsplit[3]);
                    TheMultiLaser.SysFirmwareVersion2 = inputsplit[4];
                    TheMultiLaser.SysFirmwareProtocol2 = inputsplit[5];
                }

            }
        }

        /// <summary>
        /// Reads FaultStatus of the last routed module and breaks it into sixteen bits from the top
        /// down by subtracting powers of two. Returns 0 when bit 4 (value 16) is set and 1
        /// otherwise. For 20, bits 4 and 2 are set and the result is 0; for 0 or 12 the result is
        /// 1.
        /// </summary>
        public int getInterlockStatus() {
            int value = myLaser.FaultStatus;
            int i;
            
             byte[] bits = new byte[16];

            for (i = 15; i >= 0; i--) {

                if (Math.Pow(2, i) <= value && Math.Pow(2, i + 1) >= value) {
                    value -= (int)Math.Pow(2, i);
                    bits[i] = 1;
                }
                else {
                    bits[i] = 0;
                }
            }
            if (bits[4] == 1) {
                    return (0);
            }
            else {
                return (1);
            }
        }

        /// <summary>
        /// Treats Input as text made of '0' and '1' characters and rebuilds its integer value. It
        /// then unpacks single flags from bits 0 to 5 and OpMode from bits 10 to 15, ignoring bits
        /// 6 to 9. Any character other than '1' counts as 0.
        /// </summary>
        public void parseOP1(string Input)
        {
            int binaryValue = 0;
            byte[] bytearray;

            //convert the string to an array of bytes
            bytearray = System.Text.Encoding.ASCII.GetBytes(Input);
            //reverse it so that the rightmost bits are the LSBs
            bytearray = Util.ReverseBytes(bytearray);

            // Example: a 1 followed by ten 0s gives 1024, so every flag is 0 and OpMode is 1.
            for (int k = 0; k < Input.Length; ++k)
            {
                //if the kth bit is a 1 add 2^k to binaryValue
                if (bytearray[k] == '1')
                    binaryValue += (int)Math.Pow(2, k);
            }

            //ex: if binaryValue was 211 XX11010011 now has the following variables
            myLaser.EmissionStatus = (1 & binaryValue);             //=1
            myLaser.LaserDriveMode = (2 & binaryValue) >> 1;        //=1
            myLaser.ExternPwrCtrl = (4 & binaryValue) >> 2;         //=0
            myLaser.DigitalMod = (8 & binaryValue) >> 3;            //=0
            myLaser.TECOn = (16 & binaryValue) >> 4;                //=1
            myLaser.Delay = (32 & binaryValue) >> 5;                //=0
            myLaser.OpMode = (0b1111110000000000 & binaryValue) >> 10; //=0
        }
        /// <summary>
        /// Splits on '*' and spaces. Five fields update set power, power, set current, current and
        /// pulse power; seven fields also update the two temperatures. Any other count changes
        /// nothing.
        /// </summary>
        public void parseOP2(string Input)
        {

            string[] OP2elems;
            string[] delim;
            delim = new string[] { "*", " ", };
            OP2elems = Input.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (OP2elems.Length == 5)
            {
                myLaser.LaserSetPower = Convert.ToDouble(Util.stripDecimal(OP2elems[0]));
                myLaser.LaserPower = Convert.ToDouble(Util.stripDecimal(OP2elems[1]));
                myLaser.LaserSetCurr = Convert.ToDouble(Util.stripDecimal(OP2elems[2]));
                myLaser.LaserCurr = Convert.ToDouble(Util.stripDecimal(OP2elems[3]));
                myLaser.PulsePower = Convert.ToDouble(OP2elems[4]);
                return;
            }

            if (OP2elems.Length == 7)
            {
                myLaser.LaserSetPower = Convert.ToDouble(Util.stripDecimal(OP2elems[0]));
                myLaser.LaserPower = Convert.ToDouble(Util.stripDecimal(OP2elems[1]));
                myLaser.LaserSetCurr = Convert.ToDouble(Util.stripDecimal(OP2elems[2]));
                myLaser.LaserCurr = Convert.ToDouble(Util.stripDecimal(OP2elems[3]));
                myLaser.PulsePower = Convert.ToDouble(OP2elems[4]);
                myLaser.OBTemp = Convert.ToDouble(Util.stripDecimal(OP2elems[5]));
                myLaser.BPTemp = Convert.ToDouble(Util.stripDecimal(OP2elems[6]));
            }
        }
        /// <summary>
        /// Splits on '*' only, so spaces stay inside fields. Exactly five fields give firmware
        /// version, maximum power, rated power, wavelength and firmware protocol. Rated power and
        /// wavelength must be integer text, or FormatException stops the update after the first two
        /// fields.
        /// </summary>
        public void parseOP3(string Input)
        {
            string[] OP3elems;
            string[] delim;
            delim = new string[] { "*" };
            OP3elems = Input.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (OP3elems.Length == 5)
            {
                myLaser.FirmwareVersion = OP3elems[0];
                myLaser.MaxLaserPower = Convert.ToDouble(Util.stripDecimal(OP3elems[1]));
                myLaser.RatedPower = Convert.ToInt32(OP3elems[2]);
                myLaser.Wavelength = Convert.ToInt32(OP3elems[3]);
                myLaser.FirmwareProtocol = OP3elems[4];
            }
        }

        /// <summary>
        /// Expects three '*'-separated fields: a bit string, a fault code and hours. The fault code
        /// and hours are stored before the bit string is decoded with the same layout as parseOP1,
        /// so a bad number in either of them leaves the flags untouched.
        /// </summary>
        public void parseOP4(string Input)
        {
            int binaryValue = 0;
            byte[] bytearray;
            string[] OP4elems;
            string[] delim;

            delim = new string[] { "*" };
            OP4elems = Input.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (OP4elems.Length == 3)
            {
                myLaser.FaultStatus = Convert.ToInt32(OP4elems[1]);
                myLaser.LaserHours = Convert.ToDouble(Util.stripDecimal(OP4elems[2]));

                //convert the string to an array of bytes
                bytearray = System.Text.Encoding.ASCII.GetBytes(OP4elems[0]);
                //reverse it so that the rightmost bits are the LSBs
                bytearray = Util.ReverseBytes(bytearray);

                for (int k = 0; k < OP4elems[0].Length; ++k)
                {
                    //if the kth bit is a 1 add 2^k to binaryValue
                    if (bytearray[k] == '1')
                        binaryValue += (int)Math.Pow(2, k);
                }

                //ex: if binaryValue was 211 XX11010011 now has the following variables
                myLaser.EmissionStatus = (1 & binaryValue);
                myLaser.LaserDriveMode = (2 & binaryValue) >> 1;
                myLaser.ExternPwrCtrl = (4 & binaryValue) >> 2;
                myLaser.DigitalMod = (8 & binaryValue) >> 3;
                myLaser.TECOn = (16 & binaryValue) >> 4;
                myLaser.Delay = (32 & binaryValue) >> 5;
                myLaser.OpMode = (0b1111110000000000 & binaryValue) >> 10;
            }
        }
    }
}
