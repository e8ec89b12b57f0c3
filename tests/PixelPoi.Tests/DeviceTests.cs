/*
 * Checks how DeviceDescriptor reads a model string into a pixel count, HD, Lite and Tech flags, a
 * three-part version and a modes count. It also checks how remote, unknown and virtual names are
 * told apart, and that DeviceVersion is only partly ordered.
 */
using Tornevel.PixelPoi.Models;
using Xunit;

namespace PixelPoi.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// A "vN" suffix gives version N.0.0, and dotted numbers give all three parts. The same 80
        /// pixels give 80, 60 or 30 modes depending on flags and version, so the count does not
        /// come from pixels alone.
        /// </summary>
        [Theory]
        [InlineData("iPixel 80 HD 3.1.12", 80, true, false, false, 3, 1, 12, 80)]
        [InlineData("iPixel 80 3.1.12", 80, false, false, false, 3, 1, 12, 60)]
        [InlineData("iPixel 32 Lite 3.0.4", 32, false, true, false, 3, 0, 4, 60)]
        [InlineData("iPixel 80 HD Tech 3.1.2", 80, true, false, true, 3, 1, 2, 60)]
        [InlineData("iPixel 48 HD v2", 48, true, false, false, 2, 0, 0, 90)]
        [InlineData("iPixel 80 v1", 80, false, false, false, 1, 0, 0, 30)]
        [InlineData("iPixel 80 1.2.10", 80, false, false, false, 1, 2, 10, 80)]
        [InlineData("iPixel 160 HD 1.2.11", 160, true, false, false, 1, 2, 11, 90)]
        public void ModelNameGivesPixelsFlagsVersionAndModesCount(string model, int pixels, bool hd, bool lite, bool tech, int hardware, int bootloader, int firmware, int modes)
        {
            var device = new DeviceDescriptor(model);

            Assert.True(device.IsKnownDevice);
            Assert.False(device.IsRemote);
            Assert.Equal(pixels, device.PixelsCount);
            Assert.Equal(hd, device.IsHD);
            Assert.Equal(lite, device.IsLite);
            Assert.Equal(tech, device.IsTech);
            Assert.Equal(new DeviceVersion(hardware, bootloader, firmware), device.Version);
            Assert.Equal(modes, device.ModesCount);
        }

        [Fact]
        public void RemoteUnknownAndVirtualModels()
        {
            var remote = new DeviceDescriptor("iPixelRemote");
            var unknown = new DeviceDescriptor("Some lamp");
            var virtualPoi = new DeviceDescriptor("VirtualPoi 104 HD");

            Assert.True(remote.IsRemote);
            Assert.True(remote.IsKnownDevice);
            Assert.False(unknown.IsKnownDevice);
            // An unknown name yields no version at all rather than a zero one.
            Assert.Null(unknown.Version);
            Assert.False(virtualPoi.IsKnownDevice);
            Assert.Equal(104, virtualPoi.PixelsCount);
            Assert.True(virtualPoi.IsVirtual);
            Assert.False(new DeviceDescriptor("iPixel 80 v2") { PortName = "COM3" }.IsVirtual);
        }

        [Theory]
        [InlineData("iPixel 48 HD v2", 80)]
        [InlineData("iPixel 144 HD v2", 160)]
        [InlineData("iPixel 104 HD 3.1.1", 104)]
        public void ModePixelsAreFixedBuffersUpToHardwareTwo(string model, int modePixels)
        {
            // A model of 48 pixels maps to 80 and one of 144 maps to 160, while the hardware 3
            // model keeps its own 104.
            Assert.Equal(modePixels, new DeviceDescriptor(model).ModePixelsCount);
        }

        [Fact]
        public void VersionsArePartiallyOrdered()
        {
            var a = new DeviceVersion(2, 1, 5);
            var b = new DeviceVersion(2, 2, 3);
            var newer = new DeviceVersion(2, 2, 5);

            // a has a lower bootloader but a higher firmware than b, so neither is newer: Compare
            // gives null and every ordering operator is false.
            Assert.Null(DeviceVersion.Compare(a, b));
            Assert.False(a == b);
            Assert.True(a != b);
            Assert.False(a < b || a > b || a <= b || a >= b);
            Assert.True(newer > a && newer >= b && a < newer);
            Assert.True(new DeviceVersion(2, 1, 5) == a);
            // Compare ranks null above any version: it returns 1 with null first and -1 with null
            // second.
            Assert.Equal(1, DeviceVersion.Compare(null, a));
            Assert.Equal(-1, DeviceVersion.Compare(a, null));
        }
    }
}
