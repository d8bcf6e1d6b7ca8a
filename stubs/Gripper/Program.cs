// A plain stand-in for the gripper's servo controller, a device that no machine here has: Modbus
// RTU unit 9 at 115200 baud 8N1. It serves the "write multiple registers" requests (function
// 0x10) that JMotor sends, on the serial port named by its first argument, until it is stopped.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Gripper
{
    public static class Program
    {
        private static readonly Dictionary<int, int> registers = new Dictionary<int, int>();

        public static void Main(string[] args)
        {
            SerialPort port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
            port.Open();
            while (true)
            {
                // A request is the bytes that arrive before a few milliseconds of silence.
                List<byte> request = new List<byte>();
                do
                {
                    while (port.BytesToRead > 0)
                    {
                        request.Add((byte)port.ReadByte());
                    }
                    Thread.Sleep(3);
                }
                while (request.Count == 0 || port.BytesToRead > 0);
                string did;
                byte[] reply = Serve(request.ToArray(), out did);
                if (reply != null)
                {
                    port.Write(reply, 0, reply.Length);
                    did += ", answered " + Hex(reply);
                }
                Console.WriteLine("gripper: " + Hex(request.ToArray()) + ": " + did);
            }
        }

        private static byte[] Serve(byte[] request, out string did)
        {
            int n = request.Length - 2;
            if (n < 2 || Crc(request, n) != (request[n] | request[n + 1] << 8))
            {
                did = "CRC does not match, no answer";
                return null;
            }
            if (n < 7 || request[6] != 2 * (request[4] << 8 | request[5]) || n != 7 + request[6])
            {
                did = "lengths do not agree";
                return WithCrc(new byte[] { request[0], 0x90, 0x03 });
            }
            int start = request[2] << 8 | request[3];
            int count = request[6] / 2;
            List<string> written = new List<string>();
            for (int i = 0; i < count; i++)
            {
                registers[start + i] = request[7 + 2 * i] << 8 | request[8 + 2 * i];
                written.Add(string.Format("0x{0:X4} = 0x{1:X4}", start + i, registers[start + i]));
            }
            did = "wrote " + string.Join(", ", written);
            return WithCrc(request.Take(6).ToArray());
        }

        // CRC-16/MODBUS: reflected polynomial 0xA001, starting from 0xFFFF.
        private static int Crc(byte[] bytes, int count)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        private static byte[] WithCrc(byte[] frame)
        {
            int crc = Crc(frame, frame.Length);
            return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }
    }
}
