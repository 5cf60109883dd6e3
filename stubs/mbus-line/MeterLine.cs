// Stand-in for M-Bus meters on a serial line. It reads the meters from a file, takes the frames
// that the program sends on standard input (socat joins it to the line's pty) and writes each
// meter's answer to standard output, as the meters on a real M-Bus line would answer.
//
// Meters file, one meter a line, '#' starts a comment:
//   primary id manufacturer version medium [energy=N] [volume=N] [flow=N] [storage1=N] [bcd=N]
// primary is 0-250, id 8 digits, manufacturer three letters, version a number, medium hex
// (07 water). Every meter also reports its clock as a date and time record.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

class Meter
{
    public int Primary;
    public string Id;
    public string Manufacturer;
    public byte Version;
    public byte Medium;
    public byte AccessNo;
    public bool Selected;
    public List<KeyValuePair<string, long>> Values = new List<KeyValuePair<string, long>>();
}

static class MeterLine
{
    static List<Meter> meters = new List<Meter>();
    static Stream input;
    static Stream output;

    static void Main(string[] args)
    {
        foreach (string raw in File.ReadAllLines(args[0]))
        {
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            Meter m = new Meter
            {
                Primary = int.Parse(f[0]),
                Id = f[1].PadLeft(8, '0'),
                Manufacturer = f[2].ToUpperInvariant(),
                Version = byte.Parse(f[3]),
                Medium = byte.Parse(f[4], NumberStyles.HexNumber)
            };
            foreach (string pair in f.Skip(5))
            {
                string[] kv = pair.Split('=');
                m.Values.Add(new KeyValuePair<string, long>(kv[0], long.Parse(kv[1])));
            }
            meters.Add(m);
        }

        input = Console.OpenStandardInput();
        output = Console.OpenStandardOutput();
        while (true)
        {
            int start = input.ReadByte();
            if (start < 0) return;
            if (start == 0x10)
            {
                byte[] frame = ReadBytes(4);
                if (frame[3] == 0x16 && frame[2] == (byte)(frame[0] + frame[1])) ShortFrame(frame[0], frame[1]);
            }
            else if (start == 0x68)
            {
                byte[] head = ReadBytes(3);
                if (head[0] != head[1] || head[2] != 0x68) continue;
                byte[] body = ReadBytes(head[0] + 2);
                byte sum = 0;
                for (int i = 0; i < head[0]; i++) sum += body[i];
                if (head[0] >= 3 && body[head[0]] == sum && body[head[0] + 1] == 0x16) LongFrame(body, head[0]);
            }
        }
    }

    static byte[] ReadBytes(int count)
    {
        byte[] buffer = new byte[count];
        for (int i = 0; i < count; i++)
        {
            int b = input.ReadByte();
            if (b < 0) Environment.Exit(0);
            buffer[i] = (byte)b;
        }
        return buffer;
    }

    static void Send(params byte[] bytes)
    {
        output.Write(bytes, 0, bytes.Length);
        output.Flush();
    }

    // FD reaches the selected meters, any other address the meters with that primary address.
    static List<Meter> Targets(byte address)
    {
        return meters.Where(m => address == 0xFD ? m.Selected : m.Primary == address).ToList();
    }

    static void ShortFrame(byte control, byte address)
    {
        if ((control & 0x4F) == 0x4B)
        {
            List<Meter> targets = Targets(address);
            if (targets.Count == 0) return;
            byte[] reply = Response(targets[0]);
            // Two meters answering at once garble each other, so the reply fails its checksum.
            if (targets.Count > 1) reply[reply.Length - 2]++;
            Send(reply);
        }
        else if (control == 0x40)
        {
            if (address == 0xFF)
            {
                meters.ForEach(m => m.Selected = false);
                return;
            }
            List<Meter> targets = Targets(address);
            if (targets.Count == 0) return;
            if (address == 0xFD) targets.ForEach(m => m.Selected = false);
            Send(0xE5);
        }
    }

    static void LongFrame(byte[] body, int length)
    {
        byte address = body[1];
        byte ci = body[2];
        if (ci == 0x52 && address == 0xFD && length == 11)
        {
            bool any = false;
            foreach (Meter m in meters)
            {
                m.Selected = Matches(m, body);
                any |= m.Selected;
            }
            if (any) Send(0xE5);
            return;
        }
        if (address == 0xFF) return;

        List<Meter> targets = Targets(address);
        if (targets.Count == 0) return;
        if (ci == 0x50)
        {
            foreach (Meter m in targets) m.AccessNo = 0;
            Send(0xE5);
        }
        else if (ci == 0x51 && length == 6 && body[3] == 0x01 && body[4] == 0x7A)
        {
            foreach (Meter m in targets) m.Primary = body[5];
            Send(0xE5);
        }
        else if (ci == 0x51 && length == 13 && body[3] == 0x07 && body[4] == 0x79)
        {
            string id = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", body[8], body[7], body[6], body[5]);
            foreach (Meter m in targets) m.Id = id;
            Send(0xE5);
        }
    }

    // Selection data: ID (4 BCD bytes, least significant first), manufacturer (2), version,
    // medium. An F nibble of the ID and an FF byte of the other fields match anything.
    static bool Matches(Meter m, byte[] body)
    {
        string mask = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", body[6], body[5], body[4], body[3]);
        for (int i = 0; i < 8; i++)
        {
            if (mask[i] != 'F' && mask[i] != m.Id[i]) return false;
        }
        int man = ManufacturerCode(m.Manufacturer);
        if (body[7] != 0xFF && body[7] != (byte)man) return false;
        if (body[8] != 0xFF && body[8] != (byte)(man >> 8)) return false;
        if (body[9] != 0xFF && body[9] != m.Version) return false;
        if (body[10] != 0xFF && body[10] != m.Medium) return false;
        return true;
    }

    static int ManufacturerCode(string letters)
    {
        return ((letters[0] - 64) << 10) | ((letters[1] - 64) << 5) | (letters[2] - 64);
    }

    // RSP_UD: 68 L L 68 08 A 72, the fixed header, the data records, checksum, 16.
    static byte[] Response(Meter m)
    {
        List<byte> data = new List<byte> { 0x08, (byte)m.Primary, 0x72 };
        for (int i = 3; i >= 0; i--) data.Add(Convert.ToByte(m.Id.Substring(2 * i, 2), 16));
        int man = ManufacturerCode(m.Manufacturer);
        data.AddRange(new byte[] { (byte)man, (byte)(man >> 8), m.Version, m.Medium, m.AccessNo++, 0x00, 0x00, 0x00 });
        foreach (KeyValuePair<string, long> value in m.Values)
        {
            switch (value.Key)
            {
                case "energy": Record(data, 0x04, 0x06, value.Value, 4); break;
                case "volume": Record(data, 0x04, 0x13, value.Value, 4); break;
                case "flow": Record(data, 0x02, 0x5A, value.Value, 2); break;
                case "storage1": Record(data, 0x44, 0x13, value.Value, 4); break;
                case "bcd":
                    data.AddRange(new byte[] { 0x0C, 0x13 });
                    string digits = value.Value.ToString("D8");
                    for (int i = 3; i >= 0; i--) data.Add(Convert.ToByte(digits.Substring(2 * i, 2), 16));
                    break;
            }
        }
        DateTime now = DateTime.Now;
        int year = now.Year % 100;
        data.AddRange(new byte[] { 0x04, 0x6D, (byte)now.Minute, (byte)now.Hour,
            (byte)(now.Day | ((year & 0x07) << 5)), (byte)(now.Month | ((year >> 3) << 4)) });

        byte sum = 0;
        foreach (byte b in data) sum += b;
        List<byte> frame = new List<byte> { 0x68, (byte)data.Count, (byte)data.Count, 0x68 };
        frame.AddRange(data);
        frame.Add(sum);
        frame.Add(0x16);
        return frame.ToArray();
    }

    static void Record(List<byte> data, byte dif, byte vif, long value, int size)
    {
        data.Add(dif);
        data.Add(vif);
        for (int i = 0; i < size; i++) data.Add((byte)(value >> (8 * i)));
    }
}
