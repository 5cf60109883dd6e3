/*
 * Links two pseudo-terminals with socat and runs SendAndReceiveData on one end while a helper
 * thread plays the meter on the other. The helper checks the request bytes and writes back a
 * chosen reply. The tests cover an acknowledgement, short and long frames, bytes before the frame,
 * structure and checksum errors, timeouts in both languages and a closed port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace JALLETEC.Tests
{
    public class SerialTests : IDisposable
    {
        private readonly Process socat;
        private readonly SerialPort device;
        private readonly SerialPort port;

        /// <summary>
        /// A pty pair: the program's side is an M-Bus port, and the test answers on the other.
        /// </summary>
        public SerialTests()
        {
            string name = Ui.NewPortName();
            string other = Ui.NewPortName();
            File.Delete(name);
            File.Delete(other);
            socat = Process.Start("socat", "pty,link=" + name + ",raw,echo=0 pty,link=" + other + ",raw,echo=0");
            while (!File.Exists(name) || !File.Exists(other)) Thread.Sleep(20);
            // Both ends use 2400 baud, even parity, 8 data bits and one stop bit; the program's
            // side also gets a 500 ms read timeout.
            device = new SerialPort(other, 2400, Parity.Even, 8, StopBits.One);
            device.Open();
            port = new SerialPort(name, 2400, Parity.Even, 8, StopBits.One);
            port.ReadTimeout = 500;
            port.Open();
        }

        public void Dispose()
        {
            port.Dispose();
            device.Dispose();
            // socat is stopped with SIGTERM and awaited, so the links are gone before the next
            // test makes new ones.
            Process.Start("kill", "-TERM " + socat.Id).WaitForExit();
            socat.WaitForExit();
        }

        /// <summary>
        /// Sends REQ_UD2 to address 1 while the device side reads it and answers with reply.
        /// </summary>
        private byte[] Exchange(params byte[] reply)
        {
            Thread answer = new Thread(() =>
            {
                byte[] request = new byte[5];
                for (int i = 0; i < 5; i++) request[i] = (byte)device.ReadByte();
                Assert.Equal(new byte[] { 0x10, 0x7B, 0x01, 0x7C, 0x16 }, request);
                device.Write(reply, 0, reply.Length);
            });
            answer.Start();
            try
            {
                return new SerialCommunication().SendAndReceiveData(port, MBusFrameBuilder.CreateShortFrame(0x7B, 0x01));
            }
            finally
            {
                // Joined in finally so that the helper thread has ended, or 2 seconds have passed,
                // even when the exchange throws.
                answer.Join(2000);
            }
        }

        /// <summary>
        /// L is 3 in both length bytes, and the checksum 7B is the sum 08 + 01 + 72 of the three
        /// bytes it covers.
        /// </summary>
        private static byte[] LongFrame = { 0x68, 0x03, 0x03, 0x68, 0x08, 0x01, 0x72, 0x7B, 0x16 };

        [Fact]
        public void AcknowledgementShortAndLongFrames()
        {
            Assert.Equal(new byte[] { 0xE5 }, Exchange(0xE5));
            Assert.Equal(new byte[] { 0x10, 0x08, 0x01, 0x09, 0x16 }, Exchange(0x10, 0x08, 0x01, 0x09, 0x16));
            // The two bytes before the start byte are skipped, and only the frame itself is
            // returned.
            Assert.Equal(LongFrame, Exchange(new byte[] { 0x00, 0xFF }.Concat(LongFrame).ToArray()));
        }

        [Fact]
        public void BadStructureBadChecksumAndTimeoutThrowInTheCurrentLanguage()
        {
            Settings.Default.language = 1;
            Assert.Equal("Invalid M-Bus packet structure (L fields or second start byte do not match)",
                Assert.Throws<Exception>(() => Exchange(0x68, 0x03, 0x04, 0x68)).Message);
            byte[] corrupted = (byte[])LongFrame.Clone();
            // Raising the checksum byte from 7B to 7C makes it disagree with the sum.
            corrupted[7]++;
            Assert.StartsWith("Checksum verification", Assert.Throws<Exception>(() => Exchange(corrupted)).Message);
            Assert.Equal("No response received from the meter. Timeout.", Assert.Throws<Exception>(() => Exchange()).Message);
            // Language 0 gives the Turkish text; language 1 is set again at the end so that later
            // tests get English.
            Settings.Default.language = 0;
            Assert.Equal("Sayaçtan yanıt alınamadı. Zaman aşımı (Timeout).", Assert.Throws<Exception>(() => Exchange()).Message);
            port.Close();
            // A closed port gives InvalidOperationException without any reply thread.
            Assert.Throws<InvalidOperationException>(() => new SerialCommunication().SendAndReceiveData(port, new byte[1]));
            Settings.Default.language = 1;
        }
    }
}
