/*
 * Unit tests that read a firmware version from a hex file and build two RS485 commands. Each
 * command is marked acknowledged, then its checksum is computed, its bytes are produced and the
 * checksum is checked. Each test passes when every call completes without throwing.
 */
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Daldemex.WTN.Rs485;

namespace Daldemex.WTN.Utility 
{
    [TestClass]
    public class UtilityTests
    {
        [TestMethod]
        public void runFimwareInfoTest()
        {
            string version = FirmwareInfo.GetFirmwareVersion(@"R:\git\projects\companies\daldemex-timing\sjs_tools\startjudge_application\bin\Debug\daldemex_wtn.hex");
            string.IsNullOrEmpty(version);
        }

        [TestMethod]
        public void generateLeaveRs485Mode()
        {
            OptiLeaveRs485ModeCommand testCmd = new OptiLeaveRs485ModeCommand(2);
            testCmd.SetAcknowledged(true);
            testCmd.CalculateChecksum();
            testCmd.GetBytes();
            testCmd.HasValidChecksum();
        }

        [TestMethod]
        public void generateRfPower()
        {
            var testCmd = new RFPowerCommand(0, RFPower.Power3dBm);
            testCmd.SetAcknowledged(true);
            testCmd.CalculateChecksum();
            testCmd.GetBytes();
            testCmd.HasValidChecksum();
        }
    }

}
