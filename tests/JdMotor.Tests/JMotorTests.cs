/*
 * Checks the exact bytes JMotor writes, using socat to join the COM7 port that JMotor opens to a
 * second pseudo-terminal that the test reads. xunit gives each test a fresh instance. The
 * constructor clears stale links, and StartLine must run before Load so that COM7 exists. Received
 * drains the device after a pause, and Dispose closes the motor, the device and socat, then
 * removes the links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Xunit;

namespace JdMotor.Tests
{
    // One class, so that xunit never runs two tests on COM7 at once.
    public class JMotorTests : IDisposable
    {
        private readonly JMotor motor = new JMotor();
        private Process socat;
        private SerialPort device;

        public JMotorTests()
        {
            // File.Delete does nothing for a missing file, so this clears links left by an earlier
            // run without failing.
            File.Delete("COM7");
            File.Delete("device");
        }

        // Joins COM7, which JMotor opens, to "device", which the test reads.
        private void StartLine()
        {
            socat = Process.Start("socat", "pty,raw,echo=0,link=COM7 pty,raw,echo=0,link=device");
            // socat makes the links after Process.Start returns, so opening "device" straight away
            // could fail.
            while (!File.Exists("COM7") || !File.Exists("device"))
            {
                Thread.Sleep(10);
            }
            device = new SerialPort("device", 115200);
            device.Open();
        }

        // Everything the device has read, in hex.
        private string Received()
        {
            // The pause lets frames cross the pty pair before BytesToRead is sampled, which is why
            // tests call Received once after Load to drop its enable frame.
            Thread.Sleep(200);
            byte[] bytes = new byte[device.BytesToRead];
            device.Read(bytes, 0, bytes.Length);
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        public void Dispose()
        {
            // Runs even when no line was started, where Close still returns 1.
            motor.Close();
            device?.Close();
            if (socat != null)
            {
                socat.Kill();
                socat.WaitForExit();
            }
            File.Delete("COM7");
            File.Delete("device");
        }

        [Fact]
        public void LoadOpensComSevenAndSendsEnable()
        {
            StartLine();
            Assert.True(motor.Load());
            Assert.Equal("09 10 03 E8 00 01 02 00 01 24 78", Received());
        }

        [Fact]
        public void LoadFailsWithoutComSeven()
        {
            Assert.False(motor.Load());
        }

        [Fact]
        public void InitSendsHomeActivateReset()
        {
            StartLine();
            motor.Load();
            Received();
            Assert.Equal(1, motor.Init());
            Assert.Equal("09 10 03 E9 00 01 02 00 00 E4 69 "
                + "09 10 03 E9 00 01 02 00 01 25 A9 "
                + "09 10 03 E8 00 01 02 00 01 24 78", Received());
        }

        [Fact]
        public void GoToSendsTargets()
        {
            StartLine();
            motor.Load();
            Received();
            motor.GoTo90();
            // Each frame writes four registers from 0x03EC: the angle (0x5A = 90), 0xFFFF, the
            // angle again and 1, followed by the CRC with its low byte first.
            Assert.Equal("09 10 03 EC 00 04 08 00 5A FF FF 00 5A 00 01 32 9C", Received());
            motor.GoTo210();
            Assert.Equal("09 10 03 EC 00 04 08 00 D2 FF FF 00 D2 00 01 BA BE", Received());
            motor.GoTo330();
            Assert.Equal("09 10 03 EC 00 04 08 01 4A FF FF 01 4A 00 01 E2 A8", Received());
        }

        [Fact]
        public void ClampThenUndo()
        {
            StartLine();
            motor.Load();
            Received();
            Assert.Equal(1, motor.SevroClamp());
            // Both clamp and undo write register 0x03E8, the same register that Load sets to 1.
            Assert.Equal("09 10 03 E8 00 01 02 04 0B A6 BF", Received());
            Assert.Equal(1, motor.SevroUndo());
            Assert.Equal("09 10 03 E8 00 01 02 03 0B A4 8F", Received());
        }

        [Fact]
        public void SetValSendsItsFrameAsWritten()
        {
            StartLine();
            motor.Load();
            Received();
            motor.SetVal();
            Assert.Equal("09 10 03 ED FF 01 D1", Received());
        }

        [Fact]
        public void CloseClosesThePortAndSwallowsErrors()
        {
            StartLine();
            motor.Load();
            motor.Close();
            // The port is shut now, so the write inside GoHome throws as SerialPort does.
            Assert.Throws<InvalidOperationException>(() => motor.GoHome());
            Assert.Equal(1, new JMotor().Close());
        }

        [Fact]
        public void Crc16IsModbusCheckValue()
        {
            // 0x4B37 is the standard CRC-16/MODBUS check value for the ASCII digits 1 to 9.
            Assert.Equal(0x4B37, motor.CRC16(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
