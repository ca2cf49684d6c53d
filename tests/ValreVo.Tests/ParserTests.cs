/*
 * Feeds reply strings, several joined by carriage returns, through a StringParser and checks the
 * values it writes into the Laser models LaserA to LaserH and the MultiLaser that a MainWin holds.
 * In a module reply a leading number picks the laser, 1 for A through 8 for H, while system
 * replies start with the field name. xUnit builds a new class instance for each test, so every
 * test starts from a fresh window and parser at their defaults. One test sets a private static
 * counter by reflection to get a parser that writes GUI replies to lasers E to H.
 */
using System.Reflection;
using Xunit;

namespace ValreVo.Tests
{
    /// <summary>
    /// The parser writes into the models that the window holds, as the connections join them.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// Built with null arguments; the tests only read its LaserA to LaserH and MyMultiLaser
        /// models, which the parser fills.
        /// </summary>
        private readonly MainWin win = new MainWin(null, null, null);
        private readonly StringParser parser;

        public ParserTests()
        {
            // The cast selects the serial-connection constructor; the tests pass null for the
            // connection and call only ParseReply and getInterlockStatus.
            parser = new StringParser((RS232Connection)null, win);
        }

        [Fact]
        public void ModuleQueryRepliesFillTheirLaser()
        {
            // The ?LI reply is a comma list: serial and part number are expected as given, the
            // wavelength without its unit (488nm gives "488") and the last field as the shape,
            // while the power field is not asserted.
            parser.ParseReply("1.?LP=12.5\r2.?LI=VL48800001, 48810, 488nm, 50mW, E");
            Assert.Equal(12.5, win.LaserA.LaserPower);
            Assert.Equal("VL48800001", win.LaserB.SerialNum);
            Assert.Equal("48810", win.LaserB.PartNum);
            Assert.Equal("488", win.LaserB.NominalWavelength);
            Assert.Equal("E", win.LaserB.Shape);

            // OP3 is split on asterisks into firmware, max power, rated power, wavelength and
            // protocol; 110.9 is expected as 110, so the fraction is cut, not rounded.
            parser.ParseReply("3.?OP3=1.02.07*110.9*100*405*1.1.0");
            Assert.Equal("1.02.07", win.LaserC.FirmwareVersion);
            Assert.Equal(110, win.LaserC.MaxLaserPower);
            Assert.Equal(100, win.LaserC.RatedPower);
            Assert.Equal(405, win.LaserC.Wavelength);
            Assert.Equal("1.1.0", win.LaserC.FirmwareProtocol);
        }

        [Fact]
        public void Op1AndOp4DecodeTheirBits()
        {
            // The twelve characters of OP1 carry flags and a mode; this string should turn
            // emission, drive mode and TEC on, leave external control and delay off and give
            // OpMode 3.
            parser.ParseReply("1.?OP1=110000010011");
            Assert.Equal(1, win.LaserA.EmissionStatus);
            Assert.Equal(1, win.LaserA.LaserDriveMode);
            Assert.Equal(0, win.LaserA.ExternPwrCtrl);
            Assert.Equal(1, win.LaserA.TECOn);
            Assert.Equal(0, win.LaserA.Delay);
            Assert.Equal(3, win.LaserA.OpMode);

            // OP4 has a six-character flag field followed by fault status and hours; 12.7 hours is
            // expected as 12.
            parser.ParseReply("8.?OP4=100101*16*12.7");
            Assert.Equal(16, win.LaserH.FaultStatus);
            Assert.Equal(12, win.LaserH.LaserHours);
            Assert.Equal(1, win.LaserH.EmissionStatus);
            Assert.Equal(1, win.LaserH.ExternPwrCtrl);
            Assert.Equal(1, win.LaserH.Delay);
            Assert.Equal(0, win.LaserH.TECOn);
        }

        [Fact]
        public void Op2TakesFiveOrSevenFields()
        {
            // Five fields are set power, power, set current, current and pulse power. Powers and
            // currents are truncated (10.5 gives 10) but PulsePower keeps 2.5, and OBTemp stays 0
            // because no temperatures were sent.
            parser.ParseReply("1.?OP2=10.5*10.2*100.7*99.1*2.5");
            Assert.Equal(10, win.LaserA.LaserSetPower);
            Assert.Equal(10, win.LaserA.LaserPower);
            Assert.Equal(100, win.LaserA.LaserSetCurr);
            Assert.Equal(99, win.LaserA.LaserCurr);
            Assert.Equal(2.5, win.LaserA.PulsePower);
            Assert.Equal(0, win.LaserA.OBTemp);

            // Seven fields add the two temperatures, which are also cut to whole numbers.
            parser.ParseReply("1.?OP2=20*19*200*198*0*25.3*31.8");
            Assert.Equal(19, win.LaserA.LaserPower);
            Assert.Equal(25, win.LaserA.OBTemp);
            Assert.Equal(31, win.LaserA.BPTemp);

            // A four-field reply matches neither length, so LaserPower must still hold 19 from the
            // reply before.
            parser.ParseReply("1.?OP2=30*29*300*298");
            Assert.Equal(19, win.LaserA.LaserPower);
        }

        [Fact]
        public void CommandEchoesUpdateTheLaser()
        {
            // Lines without a question mark are command echoes; LE and PUL still set emission and
            // digital modulation on laser D.
            parser.ParseReply("4.LE=1\r4.PUL=1");
            Assert.Equal(1, win.LaserD.EmissionStatus);
            Assert.Equal(1, win.LaserD.DigitalMod);
        }

        [Fact]
        public void SystemRepliesFillTheMultiLaser()
        {
            parser.ParseReply("?BPT=31.5\r?SFV=2.10.05");
            Assert.Equal(31.5, win.MyMultiLaser.BPTemp);
            Assert.Equal("2.10.05", win.MyMultiLaser.SysFirmwareVersion);

            // In GUI1 the first type lands in laser D and the fourth in A, while GUI2 fills E to H
            // in order; the last two fields of each reply go to separate firmware version and
            // protocol properties.
            parser.ParseReply("?GUI1=4*3*2*1*2.11*1.5\r?GUI2=5*6*7*8*2.12*1.6");
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, LaserTypes(win.MyMultiLaser));
            Assert.Equal("2.11", win.MyMultiLaser.SysFirmwareVersion);
            Assert.Equal("1.5", win.MyMultiLaser.SysFirmwareProtocol);
            Assert.Equal("2.12", win.MyMultiLaser.SysFirmwareVersion2);
            Assert.Equal("1.6", win.MyMultiLaser.SysFirmwareProtocol2);
        }

        [Fact]
        public void TheSecondUsbParserMapsGuiRepliesOntoLasersEToH()
        {
            // Setting the private static instanceCount to 1 makes the parser built next count as
            // the second one, which sends GUI1 types to H down to E and GUI2 types to E up to H.
            typeof(StringParser).GetField("instanceCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
            StringParser second = new StringParser((USBConnection)null, win);

            second.ParseReply("?GUI1=4*3*2*1*2.11*1.5");
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 2, 3, 4 }, LaserTypes(win.MyMultiLaser));
            // Lasers A to D and SysFirmwareVersion keep their defaults, so this parser doesn't
            // store the firmware fields of GUI1.
            Assert.Equal("0.00.00", win.MyMultiLaser.SysFirmwareVersion);

            second.ParseReply("?GUI2=5*6*7*8*2.12*1.6");
            Assert.Equal(new[] { 0, 0, 0, 0, 5, 6, 7, 8 }, LaserTypes(win.MyMultiLaser));
            // SysFirmwareVersion2 stays null, so GUI2 firmware fields are not stored here either.
            Assert.Null(win.MyMultiLaser.SysFirmwareVersion2);
        }

        /// <summary>
        /// Collects the eight type fields in A to H order so that one assert compares them all.
        /// </summary>
        private static int[] LaserTypes(MultiLaser multiLaser)
        {
            return new[] { multiLaser.LaserAType, multiLaser.LaserBType, multiLaser.LaserCType, multiLaser.LaserDType,
                multiLaser.LaserEType, multiLaser.LaserFType, multiLaser.LaserGType, multiLaser.LaserHType };
        }

        [Fact]
        public void EmptyUnknownAndForeignLinesChangeNothing()
        {
            // An empty value, an unknown field, a line of no known shape, an empty system value
            // and a non-numeric value should each be skipped without an exception, leaving
            // LaserPower at 0 and BPTemp at its default 30.
            parser.ParseReply("1.?LP=\r1.?XYZ=5\rhello\r?BPT=\r1.?LP=abc");
            Assert.Equal(0, win.LaserA.LaserPower);
            Assert.Equal(30, win.MyMultiLaser.BPTemp);
        }

        [Fact]
        public void InterlockIsOpenWhenFaultBitFourIsSet()
        {
            // FC is a fault bit field: 16 has bit 4 set, so the interlock reads 0, while 8 sets
            // only bit 3 and reads 1.
            parser.ParseReply("1.?FC=16");
            Assert.Equal(0, parser.getInterlockStatus());
            parser.ParseReply("1.?FC=8");
            Assert.Equal(1, parser.getInterlockStatus());
        }

        [Fact]
        public void ModuleTecReplyBeforeAnySystemReplyReachesTheMultiLaser()
        {
            // A module-prefixed TEC reply and a DELAY echo are expected to set TECOn and CDRHDelay
            // on the MultiLaser too, with no system reply sent first.
            parser.ParseReply("1.?TEC=1\r1.DELAY=0");
            Assert.Equal(1, win.MyMultiLaser.TECOn);
            Assert.Equal(0, win.MyMultiLaser.CDRHDelay);
        }
    }
}
