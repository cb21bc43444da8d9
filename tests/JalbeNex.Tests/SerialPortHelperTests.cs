/*
 * Runs against the shared SerialPortHelper.Instance. It checks that empty data is refused, that a
 * port that can't be opened leaves the helper disconnected so sends fail, and that a blank port
 * name is rejected.
 */
using JalbeNex.Helpers;
using Xunit;

namespace JalbeNex.Tests
{
    public class SerialPortHelperTests
    {
        [Fact]
        public void SendBytesRefusesEmptyData()
        {
            // An empty array is refused with its own fixed message.
            Assert.False(SerialPortHelper.Instance.SendBytes(new byte[0], out string error));
            Assert.Equal("发送字节数组不能为空", error);
        }

        [Fact]
        public void APortThatCannotBeOpenedLeavesItDisconnectedAndTheSendFails()
        {
            // No device exists at this name, so opening the port must fail.
            var config = new SerialPortHelper.SerialPortConfig { PortName = "/dev/JalbeNexNoSuchPort" };

            Assert.False(SerialPortHelper.Instance.InitSerial(config));
            Assert.False(SerialPortHelper.Instance.IsConnected);
            Assert.False(SerialPortHelper.Instance.SendBytes(new byte[] { 0x6B, 0xB6, 0x01, 0x01, 0x23 }, out string error));
            Assert.Equal("串口初始化失败，无法发送数据", error);
        }

        [Fact]
        public void ABlankPortNameIsRefusedAndTheOldOneKept()
        {
            // Instance is shared with the other tests, so the current name is read rather than
            // assumed.
            string before = SerialPortHelper.Instance.CurrentConfig.PortName;

            // A name of only spaces counts as blank and is refused.
            Assert.False(SerialPortHelper.Instance.SetPortName("  "));
            Assert.Equal(before, SerialPortHelper.Instance.CurrentConfig.PortName);
        }
    }
}
