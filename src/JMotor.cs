/*
 * Drives a device over a serial port by writing fixed command frames, each a byte array with a
 * two-byte CRC16 appended through the same copy-to-list pattern. Load must succeed first: it
 * creates and opens the port that every send method, the receive handler and Close use, and it
 * sends the enable frame. Init then sends three frames in a fixed order with pauses, and the GoTo,
 * clamp and undo methods each send one frame. Nothing waits for a reply; incoming bytes are only
 * drained by the receive handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
namespace JdMotor
{
    public class JMotor
    {
        private SerialPort serialPort1; 
        /// <summary>
        /// Returns false if any step throws, whether in setup, Open or the first write. Even then
        /// the field keeps the new port object, so later sends on it throw because it is not open.
        /// </summary>
        public bool Load()
        {
            try
            {
                serialPort1 = new SerialPort();
                serialPort1.PortName = "COM7";
                serialPort1.BaudRate = 115200;
                serialPort1.Parity = Parity.None;
                
                serialPort1.DataBits = 8;
                serialPort1.StopBits = StopBits.One;
                serialPort1.ReceivedBytesThreshold = 1;
                // The handler is attached before Open, so it is in place for any bytes that arrive
                // once the port is open.
                serialPort1.DataReceived += new SerialDataReceivedEventHandler(serialPort1_DataReceived);
                serialPort1.Open();
                // A 10 ms pause separates opening the port from writing the enable frame.
                Thread.Sleep(10);
                SevroEnable();
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns 1 whenever the write completes; a failed write throws instead of returning
        /// another value.
        /// </summary>
        int SevroEnable()
        {
            byte[] JawXip1 = { 0x09, 0x10, 0x03, 0xE8, 0x00, 0x01, 0x02, 0x00, 0x01 };
            // The CRC covers only the nine command bytes. BitConverter uses machine byte order, so
            // on little-endian machines crc[0] is the low byte and the checksum goes out low byte
            // first.
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip1));
            List<byte> listcrc = JawXip1.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip1 = listcrc.ToArray();
            serialPort1.Write(JawXip1, 0, JawXip1.Length);
            return 1;
        }
        /// <summary>
        /// Sends the GoHome, SetrAct and SetrRAct frames in that order, with 20 ms between them and
        /// after the last, about 60 ms in all. It always returns 1.
        /// </summary>
        public int Init()
        {
          GoHome();
            Thread.Sleep(20);
            SetrAct();
            Thread.Sleep(20);
            SetrRAct();
            Thread.Sleep(20);
            return 1;
        }
        public void SetVal()
        {
            // Five command bytes plus the CRC make a seven-byte frame.
            byte[] JawZip1 = { 0x09, 0x10, 0x03, 0xED, 0xFF };
            byte[] crc = BitConverter.GetBytes(CRC16(JawZip1));
            List<byte> listcrc = JawZip1.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawZip1 = listcrc.ToArray();
            serialPort1.Write(JawZip1, 0, JawZip1.Length);
        }

        public void GoHome()
        {
            // This frame differs from the SetrAct frame only in its last data byte.
            byte[] GoHome = { 0x09, 0x10, 0x03, 0xE9, 0x00, 0x01, 0x02, 0x00, 0x00 };
            byte[] crc = BitConverter.GetBytes(CRC16(GoHome));
            List<byte> listcrc = GoHome.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            GoHome = listcrc.ToArray();
            serialPort1.Write(GoHome, 0, GoHome.Length);
        }
        private void SetrAct()
        {
            //激活
            byte[] JawZip1 = { 0x09, 0x10, 0x03, 0xE9, 0x00, 0x01, 0x02, 0x00, 0x01 };
            byte[] crc = BitConverter.GetBytes(CRC16(JawZip1));
            List<byte> listcrc = JawZip1.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawZip1 = listcrc.ToArray();
            serialPort1.Write(JawZip1, 0, JawZip1.Length);
        }
        private void SetrRAct()
        {
            // These bytes are identical to the SevroEnable frame, so this step sends that frame
            // again.
            byte[] JawXip01 = { 0x09, 0x10, 0x03, 0xE8, 0x00, 0x01, 0x02, 0x00, 0x01 };//Reset
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip01));
            List<byte> listcrc = JawXip01.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip01 = listcrc.ToArray();
            serialPort1.Write(JawXip01, 0, JawXip01.Length);
        }
        public void GoTo210()
        {
            // Fifteen bytes plus the CRC make 17 on the wire. GoTo330 and GoTo90 use the same
            // layout and differ only at indexes 7–8 and 11–12, which hold the same pair of bytes
            // as each other.
            byte[] JawXip01 = {0x09, 0x10, 0x03, 0xEC, 0x00, 0x04, 0x08, 0x00, 0xD2, 0xFF, 0xFF, 0x00, 0xD2, 0x00, 0x01
            };
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip01));
            List<byte> listcrc = JawXip01.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip01 = listcrc.ToArray();
            serialPort1.Write(JawXip01, 0, JawXip01.Length);
        }
        public void GoTo330()
        {
            byte[] JawXip01 = {0x09, 0x10, 0x03, 0xEC, 0x00, 0x04,0x08,0x01,0x4A,0xFF,0xFF,0x01,0x4A,0x00,0x01
            };
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip01));
            List<byte> listcrc = JawXip01.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip01 = listcrc.ToArray();
            serialPort1.Write(JawXip01, 0, JawXip01.Length);
        }
        public void GoTo90()
        {
            byte[] JawXip01 = {0x09, 0x10, 0x03, 0xEC, 0x00, 0x04,0x08, 0x00, 0x5A, 0xFF, 0xFF, 0x00, 0x5A, 0x00, 0x01
            };
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip01));
            List<byte> listcrc = JawXip01.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip01 = listcrc.ToArray();
            serialPort1.Write(JawXip01, 0, JawXip01.Length);
        }
        public int SevroClamp()
        {
            // This frame matches the enable frame except for the last two data bytes. SevroUndo
            // differs from it only at index 7.
            byte[] JawXip1 = { 0x09, 0x10, 0x03, 0xE8, 0x00, 0x01, 0x02, 0x04, 0x0B };
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip1));
            List<byte> listcrc = JawXip1.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip1 = listcrc.ToArray();
            serialPort1.Write(JawXip1, 0, JawXip1.Length);
            return 1;
        }
        public int SevroUndo()
        {
            byte[] JawXip1 = { 0x09, 0x10, 0x03, 0xE8, 0x00, 0x01, 0x02, 0x03, 0x0B };
            byte[] crc = BitConverter.GetBytes(CRC16(JawXip1));
            List<byte> listcrc = JawXip1.ToList();
            listcrc.Add(crc[0]);
            listcrc.Add(crc[1]);
            JawXip1 = listcrc.ToArray();
            serialPort1.Write(JawXip1, 0, JawXip1.Length);
            return 1;
        }
        /// <summary>
        /// Any exception is swallowed, including the one thrown when Load never created the port,
        /// and the method always returns 1.
        /// </summary>
        public int Close()
        {
            try
            {
                serialPort1.Close();
            }
            catch (Exception )
            {
            }
            
            return 1;
        }
        /// <summary>
        /// SerialPort raises this event on a secondary thread. The early return covers an event
        /// that fires after the buffer has already been emptied.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (serialPort1.BytesToRead == 0)
            {
                return;
            }
            // The count is read once, so the array size and the Read length match even if more
            // bytes arrive meanwhile.
            int length = serialPort1.BytesToRead;
            byte[] arReceived = new byte[length];
            serialPort1.Read(arReceived, 0, length);
            string strRec = "";
            for (int i = 0; i < length; i++)
            {

                string strTemp = Convert.ToString(arReceived[i], 16).ToUpper();
                strRec += (strTemp.Length == 1 ? ("0" + strTemp + " ") : (strTemp + " "));
            }


        }
        /// <summary>  
        /// CRC循环冗余检查sample  
        /// </summary>  
        public UInt16 CRC16(byte[] bytes)
        {
            UInt16 InReg;
            // The register starts at 0xFFFF and uses the reflected polynomial 0xA001, the Modbus
            // CRC-16 arrangement. An empty array skips the loop and returns 0xFFFF.
            UInt16 TempChecksum = 0xFFFF;
            UInt16 TempB;
            Int32 IYReg = 0;
            for (Int32 XReg = 0; XReg < bytes.Length; XReg++)
            {

                InReg = bytes[XReg];//读取数组中的每一个字节  
                TempChecksum = (UInt16)(Convert.ToInt32(InReg) ^ Convert.ToInt32(TempChecksum));//待校验的字节和待校验寄存器异或，异或后的值保存在TempChecksum，再将TempChecksum值放入ACCA  
                TempB = 0xA001;
                while (IYReg < 8)
                {
                    // Subtracting 1 and then halving is a right shift that drops the odd bit. For
                    // example, 0x0003 is odd, becomes 0x0002 and then 0x0001, and after the XOR
                    // with 0xA001 it is 0xA000.
                    if ((Convert.ToInt32(TempChecksum) % 2) == 1)//对待校验寄存器进行右移一位  
                    {
                        TempChecksum = (UInt16)(TempChecksum - 1);
                        TempChecksum = (UInt16)(Convert.ToInt32(TempChecksum) / 2);
                        IYReg = IYReg + 1;
                        TempChecksum = (UInt16)(Convert.ToInt32(TempChecksum) ^ Convert.ToInt32(TempB));//当移出位为1时，和多项式进行异或运算  
                    }//End of if (Convert.ToInt32(TempChecksum) % 2) == 1)//对待校验寄存器进行右移一位  
                    else//当移出位为0时，右移一位  
                    {
                        TempChecksum = (UInt16)(Convert.ToInt32(TempChecksum) / 2);
                        IYReg = IYReg + 1;
                    }//End of else//当移出位为0时，右移一位  
                }//End of while (IYReg < 8)  
                // The counter is reset so the next byte gets its own eight shifts; without this,
                // the while loop would skip every byte after the first.
                IYReg = 0;
            }//End of for(XReg = 0;XReg < Len;XReg++)//读取数组中的每一个字节  

            return TempChecksum;
        }
    }
}
