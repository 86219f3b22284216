/*
 * Checks that a device-control command keeps the operation in the bits above its parameter and
 * that both can be read back.
 */
using Xunit;
using DC = Cvb.Driver.IDeviceControl;

namespace Evtetix.Tests
{
    public class ClassicDriverTests
    {
        [Fact]
        public void DeviceControlCommandsPackOperationAboveParameter()
        {
            int cmd = DC.DeviceCtrlCmd(0x5, DC.DC_OPERATION.SET);
            Assert.Equal(0x10000005, cmd);
            Assert.Equal(DC.DC_OPERATION.SET, DC.DeviceCtrlOperation(cmd));
            Assert.Equal(5, DC.DeviceCtrlParam(cmd));
            // Parameter 0x70000007 with GETMIN gives 0x20000007, so the parameter's upper bits are
            // replaced by the operation.
            Assert.Equal(0x20000007, DC.DeviceCtrlCmd(0x70000007, DC.DC_OPERATION.GETMIN));
        }
    }
}
