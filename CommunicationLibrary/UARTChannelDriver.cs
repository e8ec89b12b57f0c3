/*
 * Drives a device over a serial port with framed, acknowledged messages: a type byte, a two-byte
 * big-endian length, the payload, then a ChecksumLibrary.CRC16_CCITT checksum, high byte first.
 * Open creates the port and starts a background thread. That thread assembles incoming frames,
 * acknowledges valid ones, queues their payloads in a shared buffer and signals one event for
 * acknowledgements and one for answers. Write resends a frame until the acknowledge event fires,
 * so the receiving thread must be running before any command is sent. Each command writes its
 * payload, waits on the answer event, drains the payload buffer and checks the reply text. The
 * firmware methods chain start, erase and a line-by-line upload of a text file.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;

namespace CommunicationLibrary
{
    /// <summary>
    //Serial port driver communication protocol
    /// </summary>
    ///
    public class UARTChannelDriver : IDisposable
    {
        /// <summary>
        /// Largest whole frame in bytes, with header and CRC included; with 5 bytes of overhead, a
        /// payload may be at most 1147 bytes.
        /// </summary>
        private const int MaxFrameSize = 1024 + 128;
        /// <summary>
        /// _isNewDevice chooses between the Old and New timing sets: frame gap and retry pause in
        /// ms, acknowledge wait in ms, and number of send attempts.
        /// </summary>
        private const int FrameTimeoutOld = 150;
        private const int AcknowledgeTimeoutOld = 300;
        private const int RepeatsCountOld = 3;
        private const int FrameTimeoutNew = 50;
        private const int AcknowledgeTimeoutNew = 100;
        private const int RepeatsCountNew = 10;
        /// <summary>
        /// Payload size of one WritePage data block; the Write command adds 5 header bytes in front
        /// of it.
        /// </summary>
        public const int WritePageSize = 512;

        private string _portName;
        private int _baudRate;
        private SerialPort _serialPort;
        private Thread _receivingThread;
        /// <summary>
        /// _lastReceivedByteTimer measures the gap since bytes last arrived, for the frame timeout;
        /// _lastSentByteTimer measures the time since anything was sent, for WaitForConnection.
        /// </summary>
        private Stopwatch _lastReceivedByteTimer, _lastSentByteTimer;
        /// <summary>
        /// Both are set by the receiving thread: the first when an acknowledge frame arrives, the
        /// second once a valid normal frame's payload has been queued.
        /// </summary>
        private AutoResetEvent _acknowlegeReceivedEvent, _answerReceivedEvent;
        /// <summary>
        /// The frame buffer holds raw received bytes until a whole frame is parsed. The data buffer
        /// holds the payloads of valid frames and is shared with callers under a lock on itself.
        /// </summary>
        private List<byte> _receivedFrameBuffer, _receivedDataBuffer;
        /// <summary>
        /// Polled by the receiving loop, which exits once it is true.
        /// </summary>
        private bool _stopThread;
        private bool _isNewDevice;

        /// <summary>
        /// Command codes, sent as the first payload byte.
        /// </summary>
        private enum Command : int
        {
            WhoIs = 0,
            Erase = 1,
            Write = 2,
            Read = 3,
            FirmwareWhoIs = 0xF0,
            FirmwareErase = 0xF1,
            FirmwareWrite = 0xF2,
            FirmwareStartReflash = 0xF3,
        }
        /// <summary>
        /// Value of the first byte of every frame on the wire.
        /// </summary>
        private enum FrameType
        {
            Normal = 1,
            Acknowledge = 2,
        }

        public UARTChannelDriver(string portName)
        {
            this._portName = portName;
            // The baud rate is fixed; the port is created with it on the first Open.
            this._baudRate = 500000;
            this._isNewDevice = false;

            this._receivedFrameBuffer = new List<byte>(3 * MaxFrameSize);
            this._receivedDataBuffer = new List<byte>(115200);

            this._lastReceivedByteTimer = new Stopwatch();
            this._lastSentByteTimer = new Stopwatch();
            this._acknowlegeReceivedEvent = new AutoResetEvent(false);
            this._answerReceivedEvent = new AutoResetEvent(false);

            _lastReceivedByteTimer.Start();
        }

        /// <summary>
        /// Returns false only when an exception is thrown. If the port is already open, it returns
        /// true without starting another receiving thread. The device flag given here is kept for
        /// Reset.
        /// </summary>
        public bool Open(bool isNewDevice = false)
        {
            try
            {
                _isNewDevice = isNewDevice;
                if (this._serialPort == null)
                {
                    this._serialPort = new SerialPort(this._portName, this._baudRate, Parity.None);
                }
                // Drops bytes and payloads left from an earlier session, even when the port is
                // already open.
                this.Flush();
                if (this._serialPort.IsOpen == false)
                {
                    // With infinite timeouts, writes block until done rather than fail on time;
                    // the receiving thread only reads when bytes are waiting.
                    this._serialPort.ReadTimeout = System.IO.Ports.SerialPort.InfiniteTimeout;
                    this._serialPort.WriteTimeout = System.IO.Ports.SerialPort.InfiniteTimeout;

                    this._serialPort.Open();
                    if (this._serialPort.IsOpen == true)
                    {
                        this._stopThread = false;
                        this._receivingThread = new Thread(new ThreadStart(this.ReceivingThread_Entry));
                        _receivingThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                        this._receivingThread.Name = "SerialReceivingThread (" + this._receivingThread.ManagedThreadId + ")";
                        this._receivingThread.Start();

                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        private void Flush()
        {
            _receivedFrameBuffer.Clear();
            _receivedDataBuffer.Clear();
        }

        /// <summary>
        /// Stops the receiving thread by flag and waits at most one second for it, then closes the
        /// port. An IOException from closing is ignored and any other exception propagates.
        /// </summary>
        public void Close()
        {
            if (this._receivingThread != null)
            {
                this._stopThread = true;
                this._receivingThread.Join(1000);
                this._receivingThread = null;
            }
            if (this._serialPort != null)
            {
                try
                {
                    this._serialPort.Close();
                }
                catch (System.IO.IOException ex)
                {
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reopens with the device flag from the last Open.
        /// </summary>
        public bool Reset()
        {
            Close();
            return Open(_isNewDevice);
        }

        #region Commands
        /// <summary>
        /// Returns the reply as text with its first byte dropped. The answer wait's result is
        /// ignored, so with no reply within 100 ms, readBytes is 0, SubArray gets a count of -1 and
        /// the result is an empty string. Write still throws if no acknowledge comes.
        /// </summary>
        public string WhoIs()
        {
            byte[] commandFrame = new byte[1] { (byte)Command.WhoIs };
            byte[] buffer = new byte[MaxFrameSize];
            this.Write(commandFrame, 0, commandFrame.Length);
            this._answerReceivedEvent.WaitOne(AcknowledgeTimeoutNew);
            int readBytes = this.Read(buffer, 0, this.BytesToRead);
            return System.Text.Encoding.Default.GetString(Enumerable.ToArray(buffer.SubArray(1, readBytes - 1)));
        }

        /// <summary>
        /// modeId and sectorsCount are truncated to one byte each. The wait is up to 5 s and its
        /// result is ignored; a missing reply decodes to an empty string, which fails the "ERASE"
        /// check and throws.
        /// </summary>
        public void EraseSector(int modeId, int sectorsCount)
        {
            byte[] commandFrame = new byte[3] { (byte)Command.Erase, (byte)modeId, (byte)sectorsCount };
            byte[] buffer = new byte[MaxFrameSize];
            this.Write(commandFrame, 0, commandFrame.Length);
            this._answerReceivedEvent.WaitOne(5000);
            int readBytes = this.Read(buffer, 0, this.BytesToRead);
            string s = System.Text.Encoding.Default.GetString(Enumerable.ToArray(buffer.SubArray(1, readBytes - 1)));
            if (s != "ERASE") throw new Exception();
        }

        /// <summary>
        /// The frame is always 517 bytes whatever count is: bytes past count stay zero, and a count
        /// above 512 makes BlockCopy throw. The page id is sent as 24 bits, high byte first, so
        /// 0x012345 gives 0x01, 0x23, 0x45, and higher bits are dropped. Throws if no answer comes
        /// within 1 s or the reply is not "WRITE".
        /// </summary>
        public void WritePage(int modeId, int pageId, byte[] data, int offset, int count)
        {
            byte[] commandFrame = new byte[5 + WritePageSize];

            commandFrame[0] = (byte)Command.Write;
            commandFrame[1] = (byte)(modeId);
            commandFrame[2] = (byte)(pageId >> 16);
            commandFrame[3] = (byte)(pageId >> 8);
            commandFrame[4] = (byte)pageId;
            Buffer.BlockCopy(data, offset, commandFrame, 5, count);
            byte[] buffer = new byte[MaxFrameSize];
            this.Write(commandFrame, 0, commandFrame.Length);
            if (!this._answerReceivedEvent.WaitOne(1000))
            {
                throw new Exception();
            }
            int readBytes = this.Read(buffer, 0, this.BytesToRead);
            string s = System.Text.Encoding.Default.GetString(Enumerable.ToArray(buffer.SubArray(1, readBytes - 1)));
            if (s != "WRITE")
            {
                throw new Exception();
            }

        }
        #endregion

        public void Dispose()
        {
            this.Close();
            if (this._serialPort != null)
                this._serialPort.Dispose();
        }

        /// <summary>
        /// Number of payload bytes from valid frames that Read has not yet taken.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                return this._receivedDataBuffer.Count;
            }
        }

        #region Sending/receiving frames
        /// <summary>
        /// If nothing was sent in the last 500 ms, or ever, sends a single 0x01 byte and pauses
        /// FrameTimeoutNew ms before the real frame goes out.
        /// </summary>
        private void WaitForConnection()
        {
            if ((_lastSentByteTimer.ElapsedMilliseconds >= 500) || (!_lastSentByteTimer.IsRunning))
            {
                this._serialPort.Write(new byte[] { 0x01 }, 0, 1);
                _lastSentByteTimer.Restart();
                Thread.Sleep(FrameTimeoutNew);
            }
        }

        /// <summary>
        /// Wraps count bytes of data from offset into a frame and sends it until acknowledged.
        /// Example: a 3-byte payload gives an 8-byte frame: type 1, length 0x00 0x03, the payload,
        /// then the CRC of the first 6 bytes. A count above 1147 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void Write(byte[] data, int offset, int count)
        {
            int frameLength = count + 5;
            if (frameLength > MaxFrameSize)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            byte[] buffer = new byte[frameLength];
            buffer[0] = (byte)FrameType.Normal;
            buffer[1] = (byte)(count >> 8);
            buffer[2] = (byte)(count & 0xFF);
            Array.Copy(data, offset, buffer, 3, count);
            ushort crc = ChecksumLibrary.CRC16_CCITT.ComputeChecksum(buffer, 0, frameLength - 2);
            buffer[frameLength - 2] = (byte)(crc >> 8);
            buffer[frameLength - 1] = (byte)(crc & 0xFF);

            // Reset before sending, so a stale answer from an earlier frame cannot satisfy the
            // caller's wait that follows.
            _answerReceivedEvent.Reset();
            WaitForConnection();
            int repeatsCount = RepeatsCountOld;
            int frameTimeout = FrameTimeoutOld;
            int ackTimeout = AcknowledgeTimeoutOld;
            if (_isNewDevice)
            {
                repeatsCount = RepeatsCountNew;
                frameTimeout = FrameTimeoutNew;
                ackTimeout = AcknowledgeTimeoutNew;
            }
            bool successFlag = false;
            // Cleared so that only an acknowledge arriving after this point counts.
            this._acknowlegeReceivedEvent.Reset();
            for (int i = 0; (i < repeatsCount) && (!successFlag); i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(frameTimeout);
                }
                this._serialPort.Write(buffer, 0, frameLength);
                this._lastSentByteTimer.Restart();
                // The first two attempts wait ackTimeout and later ones twice as long: old devices
                // get 300, 300 and 600 ms; new devices get 100, 100, then 200 ms for each of the
                // remaining eight.
                successFlag = this._acknowlegeReceivedEvent.WaitOne(i < 2 ? ackTimeout : ackTimeout * 2);
            }
            if (successFlag == false)
            {
                throw new Exception("Fail to transmit frame");
            }
        }

        /// <summary>
        /// Moves up to count bytes from the front of the payload buffer into buffer at offset,
        /// clamping count to what is queued, and returns the number moved.
        /// </summary>
        private int Read(byte[] buffer, int offset, int count)
        {
            if (count > BytesToRead)
            {
                count = BytesToRead;
            }
            // This lock matches the one around the receiving thread's AddRange, so the copy and
            // the removal see the same contents.
            lock (this._receivedDataBuffer)
            {
                this._receivedDataBuffer.CopyTo(0, buffer, offset, count);
                this._receivedDataBuffer.RemoveRange(0, count);
            }
            return count;
        }

        /// <summary>
        /// An acknowledge is three bytes, type 2 and a zero length, with no CRC. Restarting the
        /// sent timer keeps WaitForConnection from sending its wake byte within the next 500 ms.
        /// </summary>
        private void AcknowledgeReception()
        {
            byte[] buffer = new byte[] { (byte)FrameType.Acknowledge, 0x00, 0x00 };
            this._serialPort.Write(buffer, 0, buffer.Length);
            this._lastSentByteTimer.Restart();
        }

        /// <summary>
        /// Each pass pulls waiting bytes into the frame buffer, tries to parse one frame from its
        /// front, and clears the buffer after a receive gap longer than the frame timeout.
        /// </summary>
        private void ReceivingThread_Entry()
        {
            byte[] buffer = new byte[MaxFrameSize];
            FrameType? frameType = null;
            while (this._stopThread == false)
            {
                try
                {
                    //Fill the frames buffer
                    while ((this._serialPort.BytesToRead > 0) && (this._receivedFrameBuffer.Count < 3 * MaxFrameSize))
                    {
                        int readBytes = this._serialPort.Read(buffer, 0, buffer.Length);
                        this._receivedFrameBuffer.AddRange(buffer.SubArray(0, readBytes));
                        _lastReceivedByteTimer.Restart();
                    }
                    // A type kept from the previous pass is cleared here instead of reused, so a
                    // frame that is still incomplete is re-checked on every second pass, with its
                    // type byte read again.
                    if ((_receivedFrameBuffer.Count > 0) && (!frameType.HasValue))
                    {
                        frameType = (FrameType)_receivedFrameBuffer[0];
                    }
                    else
                    {
                        frameType = null;
                    }
                    switch (frameType)
                    {
                        case FrameType.Acknowledge:
                            // An acknowledge is the type byte and a zero length, as
                            // AcknowledgeReception sends it; all three bytes are removed here.
                            if (_receivedFrameBuffer.Count >= 3)
                            {
                                this._receivedFrameBuffer.RemoveRange(0, 3);
                                frameType = null;

                                this._acknowlegeReceivedEvent.Set();
                            }
                            break;
                        case FrameType.Normal:
                            if (_receivedFrameBuffer.Count >= 3)
                            {
                                // The length is big-endian and frameLength adds 3 header and 2 CRC
                                // bytes; length bytes 0x00 0x0A give 10 data bytes and a 15-byte
                                // frame.
                                int dataLength = (_receivedFrameBuffer[1] << 8) + _receivedFrameBuffer[2];
                                int frameLength = dataLength + 5;
                                int bufferLength = this._receivedFrameBuffer.Count;
                                if (bufferLength >= frameLength)
                                {
                                    // The CRC covers the type, length and payload bytes; ToArray
                                    // copies the whole buffer for the computation.
                                    ushort crc = ChecksumLibrary.CRC16_CCITT.ComputeChecksum(_receivedFrameBuffer.ToArray(), 0, (frameLength - 2));
                                    ushort frameCrc = (ushort)((_receivedFrameBuffer[frameLength - 2] << 8) + _receivedFrameBuffer[frameLength - 1]);
                                    if (frameCrc == crc)
                                    {
                                        lock (this._receivedDataBuffer)
                                            this._receivedDataBuffer.AddRange(this._receivedFrameBuffer.SubArray(3, dataLength));
                                        this._receivedFrameBuffer.RemoveRange(0, frameLength);
                                        frameType = null;
                                        // The acknowledge is sent before the answer event is set
                                        // and DataReceived is raised, all on this thread.
                                        this.AcknowledgeReception();
                                        this._answerReceivedEvent.Set();
                                        this.OnDataReceived();
                                    }
                                    else
                                    {
                                        // A CRC mismatch discards everything buffered, including
                                        // bytes of any following frames.
                                        frameType = null;
                                        this._receivedFrameBuffer.Clear();
                                    }
                                }
                            }
                            break;
                        // An unknown first byte, or no type on this pass, stays in place; only the
                        // frame timeout below clears it.
                        default:
                            break;
                    }
                    int frameTimeout = FrameTimeoutOld;
                    if (_isNewDevice)
                    {
                        frameTimeout = FrameTimeoutNew;
                    }
                    // A receive gap longer than the frame timeout drops a partial frame. Reset
                    // stops the timer at zero, so this fires once per gap until the next received
                    // byte restarts it.
                    if (_lastReceivedByteTimer.ElapsedMilliseconds > frameTimeout)
                    {
                        frameType = null;
                        this._receivedFrameBuffer.Clear();
                        _lastReceivedByteTimer.Reset();
                    }
                    // Yields the processor without sleeping, so the loop keeps polling.
                    Thread.Sleep(0);
                }
                catch
                {
                    // Any exception closes the driver; Close sets the stop flag, which ends this
                    // loop.
                    Close();
                }
            }
        }
        #endregion

        public string PortName
        {
            get
            {
                return this._portName;
            }
            // Changing the name discards the port object. If the port was open, it is closed and
            // reopened on the new name. That reopen uses Open's default, so _isNewDevice becomes
            // false, and its result is ignored.
            set
            {
                bool isOpened = false;
                if (this._serialPort != null)
                {
                    isOpened = this._serialPort.IsOpen;
                }
                this._portName = value;
                #region Close/Open communication port
                if (isOpened == true)
                {
                    this.Close();
                }
                this._serialPort = null;
                if (isOpened == true)
                {
                    this.Open();
                }
                #endregion
            }
        }
        public event EventHandler<FrameReceivedEventArgs> DataReceived;
        /// <summary>
        /// Raised on the receiving thread after each valid frame, with a FrameReceivedEventArgs
        /// built without arguments.
        /// </summary>
        private void OnDataReceived()
        {
            if (DataReceived != null)
            {
                DataReceived(this, new FrameReceivedEventArgs());
            }
        }

        #region Firmware methods
        /// <summary>
        /// Throws if no answer comes within 1.5 s or if the reply text is neither "FSTART" nor
        /// "START".
        /// </summary>
        private void FirmwareStartReflash()
        {
            byte[] frame = new byte[1] { (byte)Command.FirmwareStartReflash };
            byte[] buffer = new byte[MaxFrameSize];

            Write(frame, 0, frame.Length);

            if (!_answerReceivedEvent.WaitOne(1500)) throw new Exception();

            int readBytes = Read(buffer, 0, BytesToRead);

            string responce = System.Text.Encoding.Default.GetString(Enumerable.ToArray(buffer.SubArray(1, readBytes - 1)));
            if ((responce != "FSTART") && (responce != "START"))
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Sends the firmware erase command with two fixed argument bytes. Throws if no answer
        /// comes within 1.5 s or if the reply is neither "FERASE" nor "ERASE".
        /// </summary>
        private void FirmwareErase()
        {
            byte[] frame = new byte[3] { (byte)Command.FirmwareErase, 5, 56 };
            byte[] buffer = new byte[MaxFrameSize];

            Write(frame, 0, frame.Length);

            if (!_answerReceivedEvent.WaitOne(1500)) throw new Exception();
            int readBytes = Read(buffer, 0, BytesToRead);

            string responce = System.Text.Encoding.Default.GetString(Enumerable.ToArray(buffer.SubArray(1, readBytes - 1)));
            if ((responce != "FERASE") && (responce != "ERASE"))
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Runs on the thread pool: reads every non-blank line of the file, then sends each line as
        /// one FirmwareWrite frame: the command byte, the line's bytes in Encoding.Default, then CR
        /// and LF. A 43-byte line makes a 46-byte payload and a 51-byte frame. Lines longer than
        /// 1144 bytes make Write throw and fail the task.
        /// </summary>
        private async Task FirmwareWriteAsync(string filename, Progress<double> progress)
        {
            await Task.Run(() =>
            {
                List<string> lines = new List<string>();
                using (TextReader fs = File.OpenText(filename))//hex-файл
                {
                    // Reused for every line; only the first frameSize bytes are sent, so leftovers
                    // from a longer earlier line are never sent.
                    byte[] buffer = new byte[MaxFrameSize];

                    while (true)
                    {
                        string line = fs.ReadLine();
                        if (line == null) break;
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        lines.Add(line);
                    }

                    for (int j = 0; j < lines.Count; j++)
                    {
                        string line = lines[j];
                        byte[] lineData = Encoding.Default.GetBytes(line);
                        int frameSize = lineData.Length + 3;

                        buffer[0] = (byte)Command.FirmwareWrite;
                        Array.Copy(lineData, 0, buffer, 1, lineData.Length);
                        buffer[frameSize - 2] = 0x0D;
                        buffer[frameSize - 1] = 0x0A;

                        Write(buffer, 0, frameSize);
                        ((IProgress<double>)progress).Report((double)(j + 1) / lines.Count);
                        // The answer wait's result is ignored, so a missing reply does not stop
                        // the upload.
                        _answerReceivedEvent.WaitOne(FrameTimeoutNew);
                    }
                    // Discards replies that the upload left queued.
                    Flush();
                    fs.Close();
                }
            });
        }
        /// <summary>
        /// Runs start, then erase, then upload, in that order. The first two run synchronously on
        /// the caller's thread before the first await, each blocking up to 1.5 s plus retries;
        /// their exceptions are still delivered through the returned task.
        /// </summary>
        public async Task FirmwareReflashAsync(string filename, Progress<double> progress)
        {
            FirmwareStartReflash();
            FirmwareErase();
            await FirmwareWriteAsync(filename, progress);
        }
        #endregion
    }

    internal static class UARTChannelDriverHelper
    {
        /// <summary>
        /// Yields source[offset] through source[offset + count - 1] only when enumerated. A count
        /// of zero or less yields nothing, and indices outside the source throw during enumeration.
        /// </summary>
        public static IEnumerable<byte> SubArray(this byte[] source, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                yield return source[i];
            }
        }

        /// <summary>
        /// Same as above for a list; being lazy, it reads the list as it is at enumeration time.
        /// </summary>
        public static IEnumerable<byte> SubArray(this List<byte> source, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                yield return source[i];
            }
        }
    }
}
