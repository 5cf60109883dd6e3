/*
 * Opens an M-Bus serial port and carries one request and its response over it. OpenPort replaces
 * any port already held, and ClosePort and Dispose release it. SendAndReceiveData works on
 * whichever port it is given: it writes the request and waits for one of three reply start bytes.
 * It then reads a single 0xE5, a 5-byte short frame or a long frame whose checksum it tests.
 * Errors throw, with Turkish text when Settings.Default.language is 0 and English otherwise.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace JALLETEC
{
    public class SerialCommunication : IDisposable
    {
        /// <summary>
        /// The port opened by OpenPort, or null before it and after ClosePort.
        /// </summary>
        public SerialPort CurrentPort { get; private set; }

        /// <summary>
        /// Opens an M-Bus port with 8 data bits, even parity, one stop bit and 2500 ms timeouts.
        /// Returns false when the port cannot be opened.
        /// </summary>
        public bool OpenPort(string portName, int baudRate)
        {
            // Closing first lets OpenPort be called again without leaving the previous port open.
            ClosePort();
            SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One);
            port.ReadTimeout = 2500;
            port.WriteTimeout = 2500;
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                // A port that fails to open is disposed, and CurrentPort stays null because
                // ClosePort cleared it.
                port.Dispose();
                return false;
            }
            CurrentPort = port;
            return true;
        }

        public void ClosePort()
        {
            if (CurrentPort == null) return;
            if (CurrentPort.IsOpen) CurrentPort.Close();
            CurrentPort.Dispose();
            CurrentPort = null;
        }

        public void Dispose()
        {
            ClosePort();
        }

        public byte[] SendAndReceiveData(SerialPort port, byte[] txBuffer)
        {
            if (port == null || !port.IsOpen)
            {
                if (Settings.Default.language == 0) throw new InvalidOperationException("Seri port açık değil veya başlatılmadı.");
                else throw new InvalidOperationException("The serial port is not open or has not been initialised.");
            }
            // Clears stale bytes so that the reply read next belongs to this request.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();

            port.Write(txBuffer, 0, txBuffer.Length);

            // A fixed pause before reading. Each ReadByte below still waits up to ReadTimeout.
            Thread.Sleep(40);

            byte responseHeader = 0;
            // Bytes other than 0xE5, 0x10 or 0x68 are dropped while waiting, and only a read
            // timeout ends the wait with an error.
            while (true)
            {
                try
                {
                    responseHeader = (byte)port.ReadByte();
                    if (responseHeader == 0xE5 || responseHeader == 0x10 || responseHeader == 0x68)
                        break;
                }
                catch (TimeoutException)
                {
                    if (Settings.Default.language == 0) throw new Exception("Sayaçtan yanıt alınamadı. Zaman aşımı (Timeout).");
                    else throw new Exception("No response received from the meter. Timeout.");
                }
            }

            if (responseHeader == 0xE5)
            {
                return new byte[] { 0xE5 };
            }
            else if (responseHeader == 0x10)
            {
                // A short frame is 0x10 plus four more bytes, and it is returned as read without a
                // checksum test. A timeout in Read here propagates as a TimeoutException.
                byte[] rxBuffer = new byte[5];
                rxBuffer[0] = 0x10;

                int bytesRead = 1;
                while (bytesRead < 5)
                {
                    int currentRead = port.Read(rxBuffer, bytesRead, 5 - bytesRead);
                    bytesRead += currentRead;
                }
                return rxBuffer;
            }
            else if (responseHeader == 0x68)
            {
                byte L1 = (byte)port.ReadByte();
                byte L2 = (byte)port.ReadByte();
                byte HStart = (byte)port.ReadByte();

                if (L1 != L2 || HStart != 0x68)
                {
                    if (Settings.Default.language == 0) throw new Exception("Hatalı M-Bus paket yapısı (L alanları veya ikinci start byte eşleşmiyor)");
                    else throw new Exception("Invalid M-Bus packet structure (L fields or second start byte do not match)");
                }

                // A long frame is 4 start bytes, then L bytes of C, A, CI and data, then the
                // checksum and stop byte: 6 + L bytes in all, of which L + 2 are still to be read.
                int totalFrameLength = 6 + L1;
                byte[] rxBuffer = new byte[totalFrameLength];

                rxBuffer[0] = 0x68;
                rxBuffer[1] = L1;
                rxBuffer[2] = L2;
                rxBuffer[3] = HStart;

                int remainingBytes = L1 + 2;
                int index = 4;

                while (remainingBytes > 0)
                {
                    int readCount = port.Read(rxBuffer, index, remainingBytes);
                    if (readCount == 0)
                    {
                        if (Settings.Default.language == 0) throw new Exception("Sayaç veri gönderirken hat kesildi.");
                        else throw new Exception("The meter disconnected while sending data.");
                    }
                    index += readCount;
                    remainingBytes -= readCount;
                }

                int calculatedChecksum = 0;
                // The checksum is the low byte of the sum from C through the last data byte,
                // indexes 4 to Length - 3. For example, L = 3 with bytes 08 01 72 sums to 0x7B.
                // The stop byte is not checked.
                for (int i = 4; i < rxBuffer.Length - 2; i++)
                {
                    calculatedChecksum += rxBuffer[i];
                }

                byte receivedChecksum = rxBuffer[rxBuffer.Length - 2];

                if ((byte)(calculatedChecksum & 0xFF) != receivedChecksum)
                {
                    if (Settings.Default.language == 0) throw new Exception("Sayaçtan gelen paketin Checksum doğrulaması başarısız! Veri bozuk gelmiş olabilir.");
                    else throw new Exception("Checksum verification of the packet received from the meter failed! The data may be corrupted.");
                }

                return rxBuffer;
            }
            else
            {
                if (Settings.Default.language == 0) throw new Exception("Bilinmeyen veri formatı algılandı.");
                else throw new Exception("Unknown data format detected.");
            }
        }
    }
}
