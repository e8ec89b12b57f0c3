// Stand-in for the poi (the LED device) on the serial port. It is written from what
// CommunicationLibrary.UARTChannelDriver sends and expects: every valid frame gets an acknowledge
// ([2][0][0], the frame the driver sends for its own) and then an answer frame holding the command
// byte and ASCII text. Pages and firmware lines are kept in memory; each command prints one line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using ChecksumLibrary;

namespace PoiDevice
{
    public class Device : IDisposable
    {
        private const int SilenceMilliseconds = 20;

        private readonly SerialPort _port;
        private readonly List<byte> _buffer = new List<byte>();
        private Thread _thread;
        private volatile bool _stop;

        public string Model { get; }

        /// <summary>Pages written to each mode, by mode and page number.</summary>
        public Dictionary<int, SortedDictionary<int, byte[]>> Pages { get; } = new Dictionary<int, SortedDictionary<int, byte[]>>();

        public List<string> FirmwareLines { get; } = new List<string>();

        /// <summary>How many acknowledges the host has sent.</summary>
        public int HostAcknowledges { get; private set; }

        /// <summary>The lines printed, one per command, in the order the commands came.</summary>
        public List<string> Log { get; } = new List<string>();

        public Device(string portName, string model)
        {
            Model = model;
            _port = new SerialPort(portName, 500000, Parity.None);
        }

        public void Start()
        {
            _port.Open();
            _thread = new Thread(Run) { IsBackground = true, Name = "PoiDevice" };
            _thread.Start();
        }

        public void Dispose()
        {
            _stop = true;
            _thread?.Join(1000);
            _port.Dispose();
        }

        private void Run()
        {
            var silence = Stopwatch.StartNew();
            var chunk = new byte[4096];
            while (!_stop)
            {
                int available = _port.IsOpen ? _port.BytesToRead : 0;
                if (available > 0)
                {
                    int read = _port.Read(chunk, 0, Math.Min(available, chunk.Length));
                    _buffer.AddRange(chunk.Take(read));
                    silence.Restart();
                }
                while (TakeFrame()) { }
                // A partial frame (such as the driver's lone wake byte) is dropped after a pause.
                if (_buffer.Count > 0 && silence.ElapsedMilliseconds > SilenceMilliseconds)
                    _buffer.Clear();
                if (available == 0)
                    Thread.Sleep(1);
            }
        }

        /// <summary>Handles the first complete frame in the buffer; false when there is none.</summary>
        private bool TakeFrame()
        {
            if (_buffer.Count < 3)
                return false;
            if (_buffer[0] == 2)
            {
                // The host's acknowledge [2][0][0] needs no answer.
                _buffer.RemoveRange(0, 3);
                HostAcknowledges++;
                return true;
            }
            if (_buffer[0] != 1)
            {
                _buffer.RemoveAt(0);
                return true;
            }
            int length = (_buffer[1] << 8) + _buffer[2];
            if (_buffer.Count < length + 5)
                return false;
            byte[] frame = _buffer.Take(length + 5).ToArray();
            _buffer.RemoveRange(0, length + 5);
            ushort crc = CRC16_CCITT.ComputeChecksum(frame, 0, length + 3);
            if (crc != (frame[length + 3] << 8) + frame[length + 4])
            {
                Print("BAD CRC frame of " + length + " bytes");
                return true;
            }
            byte[] data = frame.Skip(3).Take(length).ToArray();
            string answer = Answer(data);
            var reply = new List<byte> { 2, 0, 0 };
            if (answer != null)
                reply.AddRange(Frame(new[] { data[0] }.Concat(Encoding.ASCII.GetBytes(answer)).ToArray()));
            _port.Write(reply.ToArray(), 0, reply.Count);
            return true;
        }

        /// <summary>Carries out one command and returns the answer text, or null for none.</summary>
        protected virtual string Answer(byte[] data)
        {
            switch (data.Length == 0 ? -1 : data[0])
            {
                case 0:
                    Print("WHOIS -> " + Model);
                    return Model;
                case 1:
                    lock (Pages)
                        Pages.Remove(data[1]);
                    Print(string.Format("ERASE mode {0}: {1} sectors", data[1], data[2]));
                    return "ERASE";
                case 2:
                    int page = (data[2] << 16) + (data[3] << 8) + data[4];
                    byte[] content = data.Skip(5).ToArray();
                    lock (Pages)
                    {
                        if (!Pages.ContainsKey(data[1]))
                            Pages[data[1]] = new SortedDictionary<int, byte[]>();
                        Pages[data[1]][page] = content;
                    }
                    Print(string.Format("WRITE mode {0} page {1}: {2} bytes {3}-...", data[1], page, content.Length, BitConverter.ToString(content, 0, Math.Min(8, content.Length))));
                    return "WRITE";
                case 0xF3:
                    Print("FSTART");
                    return "FSTART";
                case 0xF1:
                    Print("FERASE");
                    return "FERASE";
                case 0xF2:
                    string line = Encoding.ASCII.GetString(data, 1, data.Length - 1).TrimEnd('\r', '\n');
                    lock (FirmwareLines)
                        FirmwareLines.Add(line);
                    Print("FWRITE " + line);
                    return "FWRITE";
                default:
                    Print("UNKNOWN command " + (data.Length == 0 ? "(empty)" : data[0].ToString("X2")));
                    return null;
            }
        }

        protected void Print(string line)
        {
            lock (Log)
                Log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>[1][length hi][length lo][data][crc hi][crc lo], CRC over type, length and data.</summary>
        private static byte[] Frame(byte[] data)
        {
            var frame = new List<byte> { 1, (byte)(data.Length >> 8), (byte)data.Length };
            frame.AddRange(data);
            ushort crc = CRC16_CCITT.ComputeChecksum(frame.ToArray(), 0, frame.Count);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            return frame.ToArray();
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PoiDevice PORT \"MODEL\"");
                return 1;
            }
            using (var device = new Device(args[0], args[1]))
            {
                device.Start();
                Console.WriteLine("PoiDevice \"{0}\" on {1}; Ctrl+C ends it.", args[1], args[0]);
                var end = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; end.Set(); };
                end.WaitOne();
            }
            return 0;
        }
    }
}
