/*
 * Runs the real serial driver and modes manager against the Device class over a socat pty pair,
 * then asserts on what the device logged and stored. StartDevice starts the device thread before
 * opening the driver. Dispose closes the driver, then the device, then the pty pair.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommunicationLibrary;
using PoiDevice;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>The real UARTChannelDriver and ModesManager against the device stand-in on a pty pair.</summary>
    public sealed class ProtocolTests : IDisposable
    {
        private readonly PtyPair _pty = new PtyPair();
        private readonly UARTChannelDriver _driver;
        private Device _device;

        public ProtocolTests()
        {
            _driver = new UARTChannelDriver(_pty.HostPort);
        }

        /// <summary>
        /// The device is started first, so it is already reading the port when the driver opens it.
        /// </summary>
        private void StartDevice(Device device)
        {
            _device = device;
            _device.Start();
            Assert.True(_driver.Open(true));
        }

        public void Dispose()
        {
            _driver.Dispose();
            // Null-conditional because ASilentPortEndsInAnException never starts a device.
            _device?.Dispose();
            _pty.Dispose();
        }

        [Fact]
        public void WhoIsReturnsTheModelTheDeviceNames()
        {
            StartDevice(new Device(_pty.DevicePort, "iPixel 80 HD 3.1.12"));

            Assert.Equal("iPixel 80 HD 3.1.12", _driver.WhoIs());
            // The driver acknowledges the answer frame.
            SpinWait.SpinUntil(() => _device.HostAcknowledges == 1, 1000);
            Assert.Equal(1, _device.HostAcknowledges);
        }

        [Fact]
        public void WriteModeErasesThenWritesHeaderAndDataPages()
        {
            StartDevice(new Device(_pty.DevicePort, "iPixel 80 3.1.12"));
            var mode = new Mode(80) { EraseSectorSize = 1024, TicksPerFrame = 2400, FrameRepeatsCount = 2 };
            // Values run from 1 to 251 and are never 0, so the zero padding at the end of the last
            // page can't be mistaken for data.
            mode.Data = Enumerable.Range(0, 1300).Select(i => (byte)(i % 251 + 1)).ToArray();

            new ModesManager(_driver).WriteMode(11, mode);

            // The 512-byte header page plus 1300 data bytes makes 1812 bytes, which needs two
            // 1024-byte sectors.
            Assert.Equal("ERASE mode 11: 2 sectors", _device.Log[0]);
            var pages = _device.Pages[11];
            // Page 0 is the header. The 1300 data bytes fill pages 1 and 2 with 512 each and put
            // the last 276 in page 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, pages.Keys);
            // 1300 bytes of 360-byte frames are 3 frames; then ticks 2400 and 2 repeats, high byte first.
            Assert.Equal(new byte[] { 0, 3, 0x09, 0x60, 0, 2 }, pages[0].Take(6));
            Assert.Equal(mode.Data.Take(512), pages[1]);
            Assert.Equal(mode.Data.Skip(512).Take(512), pages[2]);
            Assert.Equal(mode.Data.Skip(1024), pages[3].Take(276));
            Assert.All(pages[3].Skip(276), b => Assert.Equal(0, b));
        }

        [Fact]
        public void WriteModeErasesTheHeaderPageTooAndNeedsASectorSize()
        {
            StartDevice(new Device(_pty.DevicePort, "iPixel 80 3.1.12"));
            var manager = new ModesManager(_driver);

            // Header page and 1024 data bytes fill more than one 1024-byte sector.
            manager.WriteMode(11, new Mode(80) { EraseSectorSize = 1024, Data = new byte[1024] });
            // Without EraseSectorSize the write throws before any frame for mode 12 goes out, and
            // the log check below confirms that.
            Assert.ThrowsAny<Exception>(() => manager.WriteMode(12, new Mode(80) { Data = new byte[1024] }));

            Assert.Equal("ERASE mode 11: 2 sectors", _device.Log[0]);
            Assert.DoesNotContain(_device.Log, line => line.Contains("mode 12"));
        }

        [Fact]
        public void WritesReturnOnAThreadWhoseContextWaitsForThem()
        {
            StartDevice(new Device(_pty.DevicePort, "iPixel 80 3.1.12"));
            Exception error = null;
            // Like a UI thread blocked in Wait: what is posted to its context never runs.
            var ui = new Thread(() =>
            {
                // BlockedContext drops every Post, so any continuation that tried to return to
                // this context would never run, and Join would time out.
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                try
                {
                    var manager = new ModesManager(_driver);
                    manager.WriteSequenceMode(1, new[] { new SequenceItem { ModeID = 11, MillisecondsCount = 1000 } }.ToList());
                    manager.WriteMode(11, new Mode(80) { EraseSectorSize = 1024, Data = new byte[360] });
                }
                catch (Exception e)
                {
                    error = e;
                }
            }) { IsBackground = true };

            ui.Start();

            Assert.True(ui.Join(10000), "the writes did not return");
            Assert.Null(error);
            // 360 data bytes fit in one 512-byte page, so mode 11 holds the header page and one
            // data page.
            Assert.Equal(2, _device.Pages[11].Count);
        }

        [Fact]
        public void WriteSequenceModeLaysOutItemsAndCutsPast254()
        {
            StartDevice(new Device(_pty.DevicePort, "iPixel 80 3.1.12"));
            // There are 300 items, more than the 254 that are kept, and every duration is above
            // 65535, so all three duration bytes are used.
            var items = Enumerable.Range(0, 300).Select(i => new SequenceItem { ModeID = 11 + i % 80, MillisecondsCount = 70000 + i }).ToList();

            new ModesManager(_driver).WriteSequenceMode(2, items);

            // Two header bytes plus 254 four-byte items make 1018 bytes, so the list spans pages 0
            // and 1.
            var data = _device.Pages[2][0].Concat(_device.Pages[2][1]).ToArray();
            Assert.Equal(1, data[0]);
            Assert.Equal(254, data[1]);
            // Item 0 is mode 11, then 70000 as three bytes with the high byte first: 0x011170.
            Assert.Equal(new byte[] { 11, 0x01, 0x11, 0x70 }, data.Skip(2).Take(4));
            // Item 253 is the last one kept: mode 11 + 13 = 24, and 70253 = 0x01126D.
            Assert.Equal(new byte[] { 11 + 253 % 80, 0x01, 0x12, 0x6D }, data.Skip(2 + 253 * 4).Take(4));
            // Items 254 to 299 are cut, so every byte after byte 1018 is zero.
            Assert.All(data.Skip(2 + 254 * 4), b => Assert.Equal(0, b));
        }

        [Fact]
        public async System.Threading.Tasks.Task FirmwareReflashStartsErasesThenSendsEachNonBlankLine()
        {
            StartDevice(new Device(_pty.DevicePort, "iPixel 80 3.1.12"));
            string file = Path.GetTempFileName();
            // The blank line and the whitespace-only line must not reach the device as firmware
            // lines.
            File.WriteAllLines(file, new[] { ":100000000C9434000C9446000C9446000C9446006A", "", "  ", ":00000001FF" });

            try
            {
                await _driver.FirmwareReflashAsync(file, new Progress<double>());
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Equal(new[] { "FSTART", "FERASE" }, _device.Log.Take(2));
            Assert.Equal(new[] { ":100000000C9434000C9446000C9446000C9446006A", ":00000001FF" }, _device.FirmwareLines);
        }

        [Fact]
        public void AWrongAnswerEndsInAnException()
        {
            StartDevice(new WrongDevice(_pty.DevicePort));

            // WrongDevice acknowledges and stores as usual but answers "NOPE", so both calls must
            // fail on the answer text alone.
            Assert.ThrowsAny<Exception>(() => _driver.EraseSector(3, 1));
            Assert.ThrowsAny<Exception>(() => _driver.WritePage(3, 0, new byte[512], 0, 512));
        }

        [Fact]
        public void ASilentPortEndsInAnException()
        {
            // No device is started, so nothing answers or acknowledges. The port still opens
            // because socat holds the other end.
            Assert.True(_driver.Open(true));

            var error = Assert.ThrowsAny<Exception>(() => _driver.WhoIs());
            Assert.Equal("Fail to transmit frame", error.Message);
        }

        private sealed class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { }
        }

        /// <summary>Acknowledges every frame but answers text the driver does not expect.</summary>
        private sealed class WrongDevice : Device
        {
            public WrongDevice(string port) : base(port, "iPixel 80 3.1.12") { }

            protected override string Answer(byte[] data)
            {
                // base.Answer still runs, so the command is logged and carried out; only the reply
                // text is replaced.
                base.Answer(data);
                return "NOPE";
            }
        }
    }
}
