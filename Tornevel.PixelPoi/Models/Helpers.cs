/*
 * Converts a bitmap into a CommunicationLibrary.Mode, with each image column becoming one frame of
 * packed LED data at 12 bits per channel. CreateMode first rejects images whose packed size is
 * over the device's limit. It then sets the erase sector size and timing from the stretch
 * multiplier, loads a colour profile, and walks every column and every LED slot. For each slot it
 * scales the 8-bit channels by a power of two, optionally passes them through the profile
 * converter, and packs them into the frame at a position chosen by one of the three Swap helpers.
 * The device flags pick both the slot reordering and the channel order, and two separate condition
 * chains make those choices.
 */
using CommunicationLibrary;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Tornevel.PixelPoi.Models
{
    /// <summary>
    /// Holds only static conversion code and keeps no state between calls.
    /// </summary>
    public class Helpers
    {
        /// <summary>
        /// Returns a new Mode whose Data holds one frame of FrameSize bytes per image column, left
        /// column first. brightnessFactor and stretchMultiplier shape the values and the timing,
        /// while correctColors only decides whether the loaded profile is applied. When the image
        /// is too large it throws a plain Exception before allocating anything.
        /// </summary>
        public static CommunicationLibrary.Mode CreateMode(BitmapSource image, int brightnessFactor, double stretchMultiplier, DeviceDescriptor device, bool correctColors)
        {
            // pixels is ModePixelsCount, which sizes the Mode and drives the 80-pixel Tech tests,
            // while the HD channel-order test further down reads PixelsCount instead.
            var pixels = device.ModePixelsCount;

            // Packed data takes 36 bits, or 4.5 bytes, per pixel, so width * height * 4.5 is the
            // byte count being checked. 786432 and 196608 are 768 and 192 times 1024, which
            // matches the messages. Hardware version 2 or lower gets the 768 KB limit even for
            // Lite or Tech devices: a 256 x 700 image packs to 806400 bytes and is rejected.
            if (device.Version.HardwareVersion <= 2)
            {
                if (image.PixelWidth * image.PixelHeight * 4.5 > 786432)
                {
                    throw new Exception("Raw image size must be less than 768KB");
                }
            }
            else
            {
                // From hardware version 3, Lite and Tech devices are capped at 192 KB. A 128 x 300
                // image packs to 172800 bytes and passes, while 128 x 400 packs to 230400 and
                // fails.
                if (device.IsLite || device.IsTech)
                {
                    if (image.PixelWidth * image.PixelHeight * 4.5 > 196608)
                    {
                        throw new Exception("Raw image size must be less than 192KB");
                    }
                }
                else
                {
                    if (image.PixelWidth * image.PixelHeight * 4.5 > 786432)
                    {
                        throw new Exception("Raw image size must be less than 768KB");
                    }
                }
            }

            // One uint per pixel, row by row. The stride of PixelWidth * 4 bytes assumes 32 bits
            // per pixel, and the masks below read R from bits 16-23, G from 8-15 and B from 0-7,
            // which is the Bgr32 and Bgra32 layout, ignoring the top byte.
            var img = new uint[image.PixelWidth * image.PixelHeight];

            image.CopyPixels(img, image.PixelWidth * 4, 0);

            // f is 2^(brightnessFactor + 1) and scales 8-bit channels toward the 12-bit range. A
            // factor of 3 gives f = 16, so 255 becomes 4080 (0xFF0), the largest result that still
            // fits 12 bits. A factor of 0 gives f = 2, so 255 becomes 510.
            var f = (int)Math.Round(Math.Pow(2, brightnessFactor + 1));

            // The Mode is sized by pixels, and its FrameSize and FramePixelSize then set the Data
            // length and the loop bounds below.
            var result = new CommunicationLibrary.Mode(pixels);

            // The erase sector is 0x10000 (64 KiB) for Lite and Tech devices and 0x40000 (256 KiB)
            // for the rest, and this test ignores the hardware version.
            if (device.IsLite || device.IsTech)
            {
                result.EraseSectorSize = 0x10000;
            }
            else
            {
                result.EraseSectorSize = 0x40000;
            }

            // The stretch is split into whole repeats of a frame, each lasting 1600 * repeatStretch
            // ticks. For example, a stretch of 3 gives repeatsCount = 2 and repeatStretch = 1.5, so
            // 2400 ticks twice, 4800 in total (3 * 1600). A stretch of 1 gives one repeat of 1600
            // ticks. The stretch must be above zero: zero makes repeatsCount 0 and repeatStretch NaN.
            var repeatsCount = (uint)Math.Ceiling(stretchMultiplier / 2);

            var repeatStretch = stretchMultiplier / repeatsCount;

            // Allocates one frame per image column, each FrameSize bytes. The array starts all
            // zero, and the += packing below depends on that.
            result.Data = new byte[result.FrameSize * image.PixelWidth];

            // Equals 1600 * repeatStretch truncated to a whole number. For example, a stretch of
            // 2.5 gives two repeats with repeatStretch 1.25, so each repeat lasts 2000 ticks.
            result.TicksPerFrame = (uint)(1600 + 1600 * (repeatStretch - 1));

            result.FrameRepeatsCount = repeatsCount;

            var profileFileName = string.Empty;
            // Any HD device takes profileHD.xml, since the second half of this test also requires
            // IsHD. HD is tested before Lite, so a device that is both uses the HD profile.
            if (device.IsHD || (device.IsTech && device.IsHD && pixels == 80))
            {
                profileFileName = "profileHD.xml";
            }
            else if (device.IsLite)
            {
                profileFileName = "profileLite.xml";
            }
            else
            {
                profileFileName = "profile.xml";
            }
            // The profile is loaded on every call, before the loop, whatever correctColors is, but
            // it is only used when correctColors is true.
            RawColorConverter colorConverter = RawColorConverter.Load(Path.Combine(App.ColorProfilesPath, profileFileName));

            // j is the image column and also the frame number. i runs over all FramePixelSize
            // slots of the frame, a count that may exceed the image height.
            for (int j = 0; j < image.PixelWidth; j++)
            {
                for (int i = 0; i < result.FramePixelSize; i++)
                {
                    var color = new RawColor();

                    var id = 0;

                    // Chooses the slot order. Lite and Tech devices, HD Tech included, keep the
                    // reversed index unchanged, other HD devices reverse it in blocks of 8, and
                    // the rest in halves of 16. With 48 slots and Swap, i = 0 gives index 47,
                    // which maps to id 40.
                    if (device.IsLite || device.IsTech)
                    {
                        id = SwapLite(result.FramePixelSize - 1 - i);
                    }
                    else
                    {
                        if (device.IsHD)
                        {
                             id = SwapHD(result.FramePixelSize - 1 - i);
                        }
                        else
                        {
                             id = Swap(result.FramePixelSize - 1 - i);
                        }
                    }

                    // With 12 bits per channel, as the packing assumes, each slot takes 36 bits,
                    // so an even id starts on a byte boundary and an odd id starts halfway through
                    // a byte. id 2 gives bit_offset 72 and byte 9, while id 3 gives bit_offset 108
                    // and byte 13, starting at its low nibble.
                    int bit_offset = id * result.BitsPerChannel * 3;
                    int buffer_position = j * result.FrameSize + bit_offset / 8;
                    // Slots past the image height are packed as black, and that black also goes
                    // through the converter when correctColors is set.
                    if (i >= image.PixelHeight)
                    {
                        color.R = 0;
                        color.G = 0;
                        color.B = 0;
                    }
                    else
                    {
                        // Rows are read bottom-up: i = 0 takes the last image row, so the bottom
                        // of the image fills the first slot processed.
                        var w = img[(image.PixelHeight - 1 - i) * image.PixelWidth + j];

                        color.R = (ushort)(((w & 0x00ff0000) >> 16) * f);
                        color.G = (ushort)(((w & 0x0000ff00) >> 8) * f);
                        color.B = (ushort)(((w & 0x000000ff) >> 0) * f);
                    }

                    if (correctColors)
                    {
                        // The converter replaces the whole RawColor, and its output is packed with
                        // the same 12-bit shifts as the scaled values.
                        color = colorConverter.TransformColor(color);
                    }                    

                    // Each branch packs the same 36-bit layout and differs only in channel order.
                    // For G = 0xABC in an even slot, byte 0 gets 0xAB and the high nibble of byte
                    // 1 gets 0xC. The next channel's top nibble fills the low half of byte 1.
                    // Bytes shared between two channels, or between two neighbouring pixels, are
                    // combined with +=. This equals a bitwise OR only while every value stays
                    // within 12 bits. Branch order matters: IsLite is tested first, and an 80-pixel
                    // HD Tech device goes to the Tech branch rather than the HD one. Other Tech
                    // devices take the colour branches below.
                    if (device.IsLite)
                    {
                        // Lite iColor devices use the order G, R, B.
                        if (device.IsIcolor)
                        {
                            if ((id % 2) == 0)
                            {
                                // For an even slot, the first channel fills byte 0 and the top
                                // nibble of byte 1, the second takes the low nibble of byte 1 and
                                // all of byte 2, and the third takes byte 3 and the top nibble of
                                // byte 4. That leaves the low nibble of byte 4 for the next, odd,
                                // slot.
                                result.Data[buffer_position] += (byte)(color.G >> 4);
                                result.Data[buffer_position + 1] += (byte)(color.G << 4);
                                result.Data[buffer_position + 1] += (byte)(color.R >> 8);
                                result.Data[buffer_position + 2] += (byte)(color.R & 0xFF);
                                result.Data[buffer_position + 3] += (byte)(color.B >> 4);
                                result.Data[buffer_position + 4] += (byte)(color.B << 4);
                            }
                            else
                            {
                                // An odd slot begins in the low nibble of byte 0, the same byte
                                // the preceding even slot ended in. Byte 3 is shared between its
                                // second and third channels, and byte 4 holds the low 8 bits of
                                // the third.
                                result.Data[buffer_position] += (byte)(color.G >> 8);
                                result.Data[buffer_position + 1] += (byte)(color.G & 0xFF);
                                result.Data[buffer_position + 2] += (byte)(color.R >> 4);
                                result.Data[buffer_position + 3] += (byte)(color.R << 4);
                                result.Data[buffer_position + 3] += (byte)(color.B >> 8);
                                result.Data[buffer_position + 4] += (byte)(color.B & 0xFF);
                            }
                        }
                        else
                        {

                            // Lite devices without iColor use the order B, R, G.
                            if ((id % 2) == 0)
                            {
                                result.Data[buffer_position] += (byte)(color.B >> 4);
                                result.Data[buffer_position + 1] += (byte)(color.B << 4);
                                result.Data[buffer_position + 1] += (byte)(color.R >> 8);
                                result.Data[buffer_position + 2] += (byte)(color.R & 0xFF);
                                result.Data[buffer_position + 3] += (byte)(color.G >> 4);
                                result.Data[buffer_position + 4] += (byte)(color.G << 4);
                            }
                            else
                            {
                                result.Data[buffer_position] += (byte)(color.B >> 8);
                                result.Data[buffer_position + 1] += (byte)(color.B & 0xFF);
                                result.Data[buffer_position + 2] += (byte)(color.R >> 4);
                                result.Data[buffer_position + 3] += (byte)(color.R << 4);
                                result.Data[buffer_position + 3] += (byte)(color.G >> 8);
                                result.Data[buffer_position + 4] += (byte)(color.G & 0xFF);
                            }
                        }
                    }
                    else if (device.IsHD && !(device.IsTech && pixels == 80))
                    {
                        // Reached by every HD device except 80-pixel Tech ones. For these four
                        // PixelsCount values the order depends on IsIcolor, and any other count
                        // always uses R, B, G.
                        if (device.PixelsCount == 104 || device.PixelsCount == 144 || device.PixelsCount == 200 || device.PixelsCount == 256)
                        {
                            // HD iColor devices with one of the four counts use R, B, G.
                            if (device.IsIcolor)
                            {
                                if ((id % 2) == 0)
                                {
                                    result.Data[buffer_position] += (byte)(color.R >> 4);
                                    result.Data[buffer_position + 1] += (byte)(color.R << 4);
                                    result.Data[buffer_position + 1] += (byte)(color.B >> 8);
                                    result.Data[buffer_position + 2] += (byte)(color.B & 0xFF);
                                    result.Data[buffer_position + 3] += (byte)(color.G >> 4);
                                    result.Data[buffer_position + 4] += (byte)(color.G << 4);
                                }
                                else
                                {
                                    result.Data[buffer_position] += (byte)(color.R >> 8);
                                    result.Data[buffer_position + 1] += (byte)(color.R & 0xFF);
                                    result.Data[buffer_position + 2] += (byte)(color.B >> 4);
                                    result.Data[buffer_position + 3] += (byte)(color.B << 4);
                                    result.Data[buffer_position + 3] += (byte)(color.G >> 8);
                                    result.Data[buffer_position + 4] += (byte)(color.G & 0xFF);
                                }
                            }
                            else
                            {
                                // With one of the four counts but no iColor, the order is G, R, B,
                                // the same layout as Lite iColor.
                                if ((id % 2) == 0)
                                {
                                    result.Data[buffer_position] += (byte)(color.G >> 4);
                                    result.Data[buffer_position + 1] += (byte)(color.G << 4);
                                    result.Data[buffer_position + 1] += (byte)(color.R >> 8);
                                    result.Data[buffer_position + 2] += (byte)(color.R & 0xFF);
                                    result.Data[buffer_position + 3] += (byte)(color.B >> 4);
                                    result.Data[buffer_position + 4] += (byte)(color.B << 4);
                                }
                                else
                                {
                                    result.Data[buffer_position] += (byte)(color.G >> 8);
                                    result.Data[buffer_position + 1] += (byte)(color.G & 0xFF);
                                    result.Data[buffer_position + 2] += (byte)(color.R >> 4);
                                    result.Data[buffer_position + 3] += (byte)(color.R << 4);
                                    result.Data[buffer_position + 3] += (byte)(color.B >> 8);
                                    result.Data[buffer_position + 4] += (byte)(color.B & 0xFF);
                                }
                            }
                        }
                        else
                        {
                            // Other HD pixel counts use R, B, G whatever IsIcolor is.
                            if ((id % 2) == 0)
                            {
                                result.Data[buffer_position] += (byte)(color.R >> 4);
                                result.Data[buffer_position + 1] += (byte)(color.R << 4);
                                result.Data[buffer_position + 1] += (byte)(color.B >> 8);
                                result.Data[buffer_position + 2] += (byte)(color.B & 0xFF);
                                result.Data[buffer_position + 3] += (byte)(color.G >> 4);
                                result.Data[buffer_position + 4] += (byte)(color.G << 4);
                            }
                            else
                            {
                                result.Data[buffer_position] += (byte)(color.R >> 8);
                                result.Data[buffer_position + 1] += (byte)(color.R & 0xFF);
                                result.Data[buffer_position + 2] += (byte)(color.B >> 4);
                                result.Data[buffer_position + 3] += (byte)(color.B << 4);
                                result.Data[buffer_position + 3] += (byte)(color.G >> 8);
                                result.Data[buffer_position + 4] += (byte)(color.G & 0xFF);
                            }
                        }
                    }
                    else if (device.IsTech && device.IsHD)
                    {
                        // Only 80-pixel HD Tech devices reach this branch, because other HD Tech
                        // devices matched the branch above. The nested IsHD and pixels tests
                        // therefore always pass here.
                        if (device.IsHD)
                        {
                            if (pixels == 80)
                            {
                                // 80-pixel HD Tech devices with iColor use R, B, G.
                                if (device.IsIcolor)
                                {
                                    if ((id % 2) == 0)
                                    {
                                        result.Data[buffer_position] += (byte)(color.R >> 4);
                                        result.Data[buffer_position + 1] += (byte)(color.R << 4);
                                        result.Data[buffer_position + 1] += (byte)(color.B >> 8);
                                        result.Data[buffer_position + 2] += (byte)(color.B & 0xFF);
                                        result.Data[buffer_position + 3] += (byte)(color.G >> 4);
                                        result.Data[buffer_position + 4] += (byte)(color.G << 4);
                                    }
                                    else
                                    {
                                        result.Data[buffer_position] += (byte)(color.R >> 8);
                                        result.Data[buffer_position + 1] += (byte)(color.R & 0xFF);
                                        result.Data[buffer_position + 2] += (byte)(color.B >> 4);
                                        result.Data[buffer_position + 3] += (byte)(color.B << 4);
                                        result.Data[buffer_position + 3] += (byte)(color.G >> 8);
                                        result.Data[buffer_position + 4] += (byte)(color.G & 0xFF);
                                    }
                                }
                                else
                                {
                                    // Without iColor, 80-pixel HD Tech devices use G, R, B.
                                    if ((id % 2) == 0)
                                    {
                                        result.Data[buffer_position] += (byte)(color.G >> 4);
                                        result.Data[buffer_position + 1] += (byte)(color.G << 4);
                                        result.Data[buffer_position + 1] += (byte)(color.R >> 8);
                                        result.Data[buffer_position + 2] += (byte)(color.R & 0xFF);
                                        result.Data[buffer_position + 3] += (byte)(color.B >> 4);
                                        result.Data[buffer_position + 4] += (byte)(color.B << 4);
                                    }
                                    else
                                    {
                                        result.Data[buffer_position] += (byte)(color.G >> 8);
                                        result.Data[buffer_position + 1] += (byte)(color.G & 0xFF);
                                        result.Data[buffer_position + 2] += (byte)(color.R >> 4);
                                        result.Data[buffer_position + 3] += (byte)(color.R << 4);
                                        result.Data[buffer_position + 3] += (byte)(color.B >> 8);
                                        result.Data[buffer_position + 4] += (byte)(color.B & 0xFF);
                                    }
                                }
                            }
                        }
                    }
                    else if (device.IsIcolor)
                    {
                        // Devices that are neither Lite nor HD, Tech ones included, pick the order
                        // by colour flag. iColor gives B, R, G, uColor gives G, R, B, and neither
                        // gives B, G, R. IsIcolor is tested first, so a device with both flags
                        // gets B, R, G.
                        if ((id % 2) == 0)
                        {
                            result.Data[buffer_position] += (byte)(color.B >> 4);
                            result.Data[buffer_position + 1] += (byte)(color.B << 4);
                            result.Data[buffer_position + 1] += (byte)(color.R >> 8);
                            result.Data[buffer_position + 2] += (byte)(color.R & 0xFF);
                            result.Data[buffer_position + 3] += (byte)(color.G >> 4);
                            result.Data[buffer_position + 4] += (byte)(color.G << 4);
                        }
                        else
                        {
                            result.Data[buffer_position] += (byte)(color.B >> 8);
                            result.Data[buffer_position + 1] += (byte)(color.B & 0xFF);
                            result.Data[buffer_position + 2] += (byte)(color.R >> 4);
                            result.Data[buffer_position + 3] += (byte)(color.R << 4);
                            result.Data[buffer_position + 3] += (byte)(color.G >> 8);
                            result.Data[buffer_position + 4] += (byte)(color.G & 0xFF);
                        }
                    }
                    else if (device.IsUcolor)
                    {
                        // uColor devices use G, R, B.
                        if ((id % 2) == 0)
                        {
                            result.Data[buffer_position] += (byte)(color.G >> 4);
                            result.Data[buffer_position + 1] += (byte)(color.G << 4);
                            result.Data[buffer_position + 1] += (byte)(color.R >> 8);
                            result.Data[buffer_position + 2] += (byte)(color.R & 0xFF);
                            result.Data[buffer_position + 3] += (byte)(color.B >> 4);
                            result.Data[buffer_position + 4] += (byte)(color.B << 4);
                        }
                        else
                        {
                            result.Data[buffer_position] += (byte)(color.G >> 8);
                            result.Data[buffer_position + 1] += (byte)(color.G & 0xFF);
                            result.Data[buffer_position + 2] += (byte)(color.R >> 4);
                            result.Data[buffer_position + 3] += (byte)(color.R << 4);
                            result.Data[buffer_position + 3] += (byte)(color.B >> 8);
                            result.Data[buffer_position + 4] += (byte)(color.B & 0xFF);
                        }
                    }
                    else
                    {

                        // With neither flag the order is B, G, R, the only layout in this method
                        // with G as the middle channel.
                        if ((id % 2) == 0)
                        {
                            result.Data[buffer_position] += (byte)(color.B >> 4);
                            result.Data[buffer_position + 1] += (byte)(color.B << 4);
                            result.Data[buffer_position + 1] += (byte)(color.G >> 8);
                            result.Data[buffer_position + 2] += (byte)(color.G & 0xFF);
                            result.Data[buffer_position + 3] += (byte)(color.R >> 4);
                            result.Data[buffer_position + 4] += (byte)(color.R << 4);
                        }
                        else
                        {
                            result.Data[buffer_position] += (byte)(color.B >> 8);
                            result.Data[buffer_position + 1] += (byte)(color.B & 0xFF);
                            result.Data[buffer_position + 2] += (byte)(color.G >> 4);
                            result.Data[buffer_position + 3] += (byte)(color.G << 4);
                            result.Data[buffer_position + 3] += (byte)(color.R >> 8);
                            result.Data[buffer_position + 4] += (byte)(color.R & 0xFF);
                        }
                    }
                }
            }
            // FrameSize, FramePixelSize and BitsPerChannel are read from the Mode rather than set
            // here. The caller gets the Data, TicksPerFrame, FrameRepeatsCount and EraseSectorSize
            // filled in.
            return result;
        }

        /// <summary>
        /// Reverses each half of a 16-slot block: within a block, slots 0-7 map to 7-0 and slots
        /// 8-15 map to 15-8. Index 3 gives 4, and index 10 gives 13. Each full block maps onto
        /// itself, so a frame whose slot count is a multiple of 16 gets a permutation.
        /// </summary>
        private static int Swap(int index)
        {
            int l = index / 16;
            int d = index - l * 16;
            int m;
            if (d < 8)
            {
                m = (l * 16) + 7 - d;
            }
            else
            {
                // For d from 8 to 15 this equals l * 16 + 23 - d, so d = 8 lands on the block's
                // slot 15 and d = 15 on slot 8.
                m = (l * 16) + 16 - (d - 7);
            }
            return m;
        }

        /// <summary>
        /// Reverses each block of 8. Index 3 gives 4, and index 9 (l = 1, d = 1) gives 14.
        /// </summary>
        private static int SwapHD(int index)
        {
            int l = index / 8;
            int d = index - l * 8;

            int m = (l * 8) + 7 - d;
            return m;
        }

        /// <summary>
        /// Identity mapping: Lite and Tech devices pack their slots in the reversed order computed
        /// by the caller.
        /// </summary>
        private static int SwapLite(int index)
        {
            return index;
        }
    }
}
