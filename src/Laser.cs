/*
 * Holds the state of one laser module as plain read-write properties with no validation. The
 * constructor calls stuff_Laser, which writes defaults and then derives the serial, part,
 * wavelength and shape fields from the default ID string. StringParser fills these properties from
 * device replies: bit flags from OP1 and OP4 bit strings, numeric tuples from OP2 and OP3, and
 * single keyed values such as LP or FC.
 */
using System;

namespace ValreVo
{
    /// <summary> Creates a laser and sets all properties to an initial value
    ///   <para> Represents a single laser module in the MultiLaser </para></summary>
    public class Laser
    {
        /// <summary>
        /// Runs stuff_Laser so a new module starts from its defaults; CtrlTemp, EmissionDelayOn,
        /// TECOn, Echo, Prompt and PulsePower are not set there and start at zero.
        /// </summary>
        public Laser()
        {
            stuff_Laser();
        }
        
        private int _EmissionStatus;
        /// <summary>
        /// StringParser sets this from bit 0 of an OP1 or OP4 bit string (0 or 1), or from an LE
        /// reply, where any integer is stored as given.
        /// </summary>
        public int EmissionStatus
        {
            get
            {
                return this._EmissionStatus;
            }
            set
            {
                this._EmissionStatus = value;
            }
        }

        private double _BPTemp;
        /// <summary>
        /// Filled from the seventh field of a seven-field OP2 reply; BPT replies go to the
        /// MultiLaser's own BPTemp instead.
        /// </summary>
        public double BPTemp
        {
            get
            {
                return this._BPTemp;
            }
            set
            {
                this._BPTemp = value;
            }
        }

        private double _LaserCurr;
        /// <summary>
        /// Written both by LC replies and by the fourth OP2 field, so whichever arrives last wins.
        /// </summary>
        public double LaserCurr
        {
            get
            {
                return this._LaserCurr;
            }
            set
            {

                this._LaserCurr = value;
            }
        }

        private double _LaserSetCurr;
        public double LaserSetCurr
        {
            get
            {
                return this._LaserSetCurr;
            }
            set
            {
                this._LaserSetCurr = value;
            }
        }

        private double _MaxLaserCurr;
        public double MaxLaserCurr
        {
            get
            {
                return this._MaxLaserCurr;
            }
            set
            {
                this._MaxLaserCurr = value;
            }
        }

        private double _NomLaserCurr;
        public double NomLaserCurr
        {
            get
            {
                return this._NomLaserCurr;
            }
            set
            {
                this._NomLaserCurr = value;
            }
        }

        private double _OBTemp;
        /// <summary>
        /// Set by OBT replies and by the sixth field of a seven-field OP2 reply.
        /// </summary>
        public double OBTemp
        {
            get
            {
                return this._OBTemp;
            }
            set
            {
                this._OBTemp = value;
            }
        }

        private double _CtrlTemp;
        /// <summary>
        /// Written only by CT replies and not reset by stuff_Laser, so a later stuff_Laser call
        /// leaves the last reading in place.
        /// </summary>
        public double CtrlTemp
        {
            get
            {
                return this._CtrlTemp;
            }
            set
            {
                this._CtrlTemp = value;
            }
        }

        private int _FaultStatus;
        /// <summary>
        /// Whole fault code from FC replies or the second OP4 field;
        /// StringParser.getInterlockStatus tests bit 4 (value 16) of it.
        /// </summary>
        public int FaultStatus
        {
            get
            {
                return this._FaultStatus;
            }
            set
            {
                this._FaultStatus = value;
            }
        }

        private string _FaultDesc;
        public string FaultDesc
        {
            get
            {
                return this._FaultDesc;
            }
            set
            {
                this._FaultDesc = value;
            }
        }

        private double _LaserHours;
        public double LaserHours
        {
            get
            {
                return this._LaserHours;
            }
            set
            {
                this._LaserHours = value;
            }
        }

        private string _LaserID;
        /// <summary>
        /// StringParser stores the whole LI reply line here, prefix included, which is why
        /// parseLaserID expects one more field than stuff_Laser does.
        /// </summary>
        public string LaserID
        {
            get
            {
                return this._LaserID;
            }
            set
            {
                this._LaserID = value;
            }
        }

        private string _FirmwareProtocol;
        public string FirmwareProtocol
        {
            get
            {
                return this._FirmwareProtocol;
            }
            set
            {
                this._FirmwareProtocol = value;
            }
        }

        private string _FirmwareVersion;
        public string FirmwareVersion
        {
            get
            {
                return this._FirmwareVersion;
            }
            set
            {
                this._FirmwareVersion = value;
            }
        }

        private double _LaserSetPower;
        public double LaserSetPower
        {
            get
            {
                return this._LaserSetPower;
            }
            set
            {
                this._LaserSetPower = value;
            }
        }

        private double _LaserPower;
        /// <summary>
        /// Second OP2 field or an LP query reply; LP command echoes change nothing.
        /// </summary>
        public double LaserPower
        {
            get
            {
                return this._LaserPower;
            }
            set
            {
                this._LaserPower = value;
            }
        }
        
        private int _CompCtrl;
        public int CompCtrl
        {
            get
            {
                return this._CompCtrl;
            }
            set
            {
                this._CompCtrl = value;
            }
        }

        private double _MaxLaserPower;
        public double MaxLaserPower
        {
            get
            {
                return this._MaxLaserPower;
            }
            set
            {
                this._MaxLaserPower = value;
            }
        }

        private double _RatedPower;
        /// <summary>
        /// Typed double, but StringParser parses it with Convert.ToInt32, so fractional text raises
        /// FormatException and is not stored.
        /// </summary>
        public double RatedPower
        {
            get
            {
                return this._RatedPower;
            }
            set
            {
                this._RatedPower = value;
            }
        }
        
        private int _Wavelength;
        /// <summary>
        /// Numeric wavelength from LW replies and the fourth OP3 field, kept apart from the text
        /// NominalWavelength taken from the ID.
        /// </summary>
        public int Wavelength
        {
            get
            {
                return this._Wavelength;
            }
            set
            {
                this._Wavelength = value;
            }
        }

        private int _LaserDriveMode;
        public int LaserDriveMode
        {
            get
            {
                return this._LaserDriveMode;
            }
            set
            {
                this._LaserDriveMode = value;
            }
        }

        private int _EmissionDelayOn;
        public int EmissionDelayOn
        {
            get
            {
                return this._EmissionDelayOn;
            }
            set
            {
                this._EmissionDelayOn = value;
            }
        }

        private int _TECOn;
        /// <summary>
        /// Bit 4 of the OP1/OP4 bit string; TEC replies write MultiLaser.TECOn rather than this.
        /// </summary>
        public int TECOn
        {
            get
            {
                return this._TECOn;
            }
            set
            {
                this._TECOn = value;
            }
        }

        private int _ExternPwrCtrl;
        public int ExternPwrCtrl
        {
            get
            {
                return this._ExternPwrCtrl;
            }
            set
            {
                this._ExternPwrCtrl = value;
            }
        }

        private int _Delay;
        /// <summary>
        /// Bit 5 of the bit string, defaulting to 1; DELAY replies write MultiLaser.CDRHDelay
        /// rather than this.
        /// </summary>
        public int Delay
        {
            get
            {
                return this._Delay;
            }
            set
            {
                this._Delay = value;
            }
        }

        private int _Echo;
        public int Echo
        {
            get
            {
                return this._Echo;
            }
            set
            {
                this._Echo = value;
            }
        }
        private int _Prompt;
        public int Prompt
        {
            get
            {
                return this._Prompt;
            }
            set
            {
                this._Prompt = value;
            }
        }

        private double _PulsePower;
        /// <summary>
        /// Fifth OP2 field, the only OP2 field parsed without Util.stripDecimal.
        /// </summary>
        public double PulsePower
        {
            get
            {
                return this._PulsePower;
            }
            set
            {
                this._PulsePower = value;
            }
        }

        private int _DigitalMod;
        public int DigitalMod
        {
            get
            {
                return this._DigitalMod;
            }
            set
            {
                this._DigitalMod = value;
            }
        }

        private int _OpMode;
        /// <summary>
        /// Bits 10 to 15 of the bit string, giving a range of 0 to 63.
        /// </summary>
        public int OpMode
        {
            get
            {
                return this._OpMode;
            }
            set
            {
                this._OpMode = value;
            }
        }

        private string _SerialNum;
        /// <summary>
        /// SerialNum, PartNum, NominalWavelength and Shape change only when the ID splits into
        /// exactly the expected field count; otherwise they keep earlier values.
        /// </summary>
        public string SerialNum
        {
            get
            {
                return this._SerialNum;
            }
            set
            {
                this._SerialNum = value;
            }
        }

        private string _PartNum;
        public string PartNum
        {
            get
            {
                return this._PartNum;
            }
            set
            {
                this._PartNum = value;
            }
        }

        private string _NominalWavelength;
        public string NominalWavelength
        {
            get
            {
                return this._NominalWavelength;
            }
            set
            {
                this._NominalWavelength = value;
            }
        }
        private string _Shape;
        public string Shape
        {
            get
            {
                return this._Shape;
            }
            set
            {
                this._Shape = value;
            }
        }

        /// <summary>
        /// Resets most properties, then splits LaserID on spaces, commas and "nm", dropping empty
        /// entries. The default ID yields VL12345678, 12345, 000, 000mW and C: five fields, so
        /// serial, part, wavelength and shape take elements 0, 1, 2 and 4, and the power text at 3
        /// is skipped. An ID with any other field count leaves the four properties unchanged.
        /// </summary>
        public void stuff_Laser()
        {
            this.EmissionStatus = 0;
            this.BPTemp = 0.0;
            this.LaserCurr = 0.0;
            this.MaxLaserCurr = 0.0;
            this.LaserSetCurr = 0.0;
            this.NomLaserCurr = 0.0;
            this.OBTemp = 0.0;
            this.FaultStatus = 0;
            this.FaultDesc = "xxxxx";
            this.LaserHours = 0.0;
            this.LaserID = "VL12345678,12345,000nm,000mW,C";
            this.FirmwareProtocol = "0.0.0";
            this.FirmwareVersion = "0.00.00";
            this.LaserSetPower = 0.0;
            this.LaserPower = 0.0;
            this.CompCtrl = 1;
            this.MaxLaserPower = 0.0;
            this.RatedPower = 0.0;
            this.Wavelength = 0;
            this.LaserDriveMode = 0;
            this.ExternPwrCtrl = 0;
            this.Delay = 1;
            this.OpMode = 0;
            this.DigitalMod = 0;

            string[] delim;
            string[] LaserIDElements;
            
            delim = new string[] { " ", ",", "nm" };
            LaserIDElements = LaserID.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            if (LaserIDElements.Length == 5)
            {
                SerialNum = LaserIDElements[0];
                PartNum = LaserIDElements[1];
                NominalWavelength = LaserIDElements[2];
                Shape = LaserIDElements[4];
            }
        }
    }
}
