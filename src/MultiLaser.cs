/*
 * Holds the settings of a multi-laser unit as plain values: a BPTemp reading, two pairs of
 * firmware protocol and version strings, several integer mode flags and a type code for each of
 * eight laser slots, A through H. Every property reads or writes its backing field directly, with
 * no checks. The constructor calls stuff_MultiLaser to load defaults, and that method can be
 * called again later to reset the object.
 */
using System.Net.Sockets;
using System.IO.Ports;

namespace ValreVo
{
       public class MultiLaser
    {
        #region Variables

        /// <summary>
        /// Stored as a double and set to 30 by stuff_MultiLaser; no unit or range is enforced.
        /// </summary>
        double _BPTemp;
        string _SysFirmwareProtocol;
        string _SysFirmwareVersion;
        /// <summary>
        /// The second firmware pair is not assigned by stuff_MultiLaser, so both strings stay null
        /// until a caller sets them.
        /// </summary>
        string _SysFirmwareProtocol2;
        string _SysFirmwareVersion2;
        int _CompCtrl;
        int _Interlock;
        int _CDRHDelay;
        /// <summary>
        /// TECOn is also left out of stuff_MultiLaser, so it starts at 0 while the other flags
        /// start at 1.
        /// </summary>
        int _TECOn;
        int _Echo;
        int _Prompt;

        int _LaserAType;
        int _LaserBType;
        int _LaserCType;
        int _LaserDType;
        int _LaserEType;
        int _LaserFType;
        int _LaserGType;
        int _LaserHType;

        #endregion

        #region _Functions and Sub
        /// <summary>
        /// Defaults come only from stuff_MultiLaser; any field it does not assign keeps the C#
        /// default for its type.
        /// </summary>
        public MultiLaser()
        {
            stuff_MultiLaser();
        }
        #endregion

        #region properties

        public double BPTemp { get { return _BPTemp; } set { _BPTemp = value; } }

        public string SysFirmwareProtocol
        {
            get { return _SysFirmwareProtocol; }
            set { _SysFirmwareProtocol = value; }
        }
        public string SysFirmwareVersion
        {
            get { return _SysFirmwareVersion; }
            set { _SysFirmwareVersion = value; }
        }

        public string SysFirmwareProtocol2
        {
            get { return _SysFirmwareProtocol2; }
            set { _SysFirmwareProtocol2 = value; }
        }
        public string SysFirmwareVersion2
        {
            get { return _SysFirmwareVersion2; }
            set { _SysFirmwareVersion2 = value; }
        }

        public int CompCtrl
        {
            get { return _CompCtrl; }
            set { _CompCtrl = value; }
        }
        public int Interlock
        {
            get { return _Interlock; }
            set { _Interlock = value; }
        }
        public int CDRHDelay
        {
            get { return _CDRHDelay; }
            set { _CDRHDelay = value; }
        }
        public int TECOn
        {
            get { return _TECOn; }
            set { _TECOn = value; }
        }
        public int Echo
        {
            get { return _Echo; }
            set { _Echo = value; }
        }
        public int Prompt
        {
            get { return _Prompt; }
            set { _Prompt = value; }
        }

        public int LaserAType
        {
            get { return _LaserAType; }
            set { _LaserAType = value; }
        }

        public int LaserBType
        {
            get { return _LaserBType; }
            set { _LaserBType = value; }
        }

        public int LaserCType
        {
            get { return _LaserCType; }
            set { _LaserCType = value; }
        }

        public int LaserDType
        {
            get { return _LaserDType; }
            set { _LaserDType = value; }
        }

        public int LaserEType
        {
            get { return _LaserEType; }
            set { _LaserEType = value; }
        }

        public int LaserFType
        {
            get { return _LaserFType; }
            set { _LaserFType = value; }
        }

        public int LaserGType
        {
            get { return _LaserGType; }
            set { _LaserGType = value; }
        }

        public int LaserHType
        {
            get { return _LaserHType; }
            set { _LaserHType = value; }
        }

        #endregion

        #region Public Subroutines

        /// <summary>
        /// Writes through the public setters, so calling it on a filled-in object overwrites every
        /// value it assigns. Fields it skips keep whatever they hold.
        /// </summary>
        public void stuff_MultiLaser()
        {
            BPTemp = 30;

            // Both strings in the first firmware pair start as "0.00.00" rather than null.
            SysFirmwareProtocol = "0.00.00";
            SysFirmwareVersion = "0.00.00";

            // The setters accept any int, so these flags are not limited to 0 and 1.
            CompCtrl = 1;
            Interlock = 1;
            CDRHDelay = 1;
            Echo = 1;
            Prompt = 1;

            // All eight slot types start at 0, the same value each field would already hold.
            LaserAType = 0;
            LaserBType = 0;
            LaserCType = 0;
            LaserDType = 0;
            LaserEType = 0;
            LaserFType = 0;
            LaserGType = 0;
            LaserHType = 0;
        }

        #endregion
    }
}
