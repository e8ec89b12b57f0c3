/*
 * Checks the per-channel curves of RawColorConverter with hand-picked coefficients. Also checks
 * that the shipped colour profiles load with a maximum of 4095 and leave sample colours unchanged.
 */
using System;
using System.IO;
using Tornevel.PixelPoi.Models;
using Xunit;

namespace PixelPoi.Tests
{
    public class RawColorConverterTests
    {
        [Fact]
        public void TransformColorRunsEachChannelThroughItsCurveAndClamps()
        {
            var converter = new RawColorConverter
            {
                MaxValue = 1000,
                CoefficientsR = new Coefficients { A = 0, B = 1, C = 0, D = 0 },
                CoefficientsG = new Coefficients { A = 0, B = 0, C = 2, D = 0 },
                CoefficientsB = new Coefficients { A = 0, B = 0, C = 1, D = -0.5f },
            };

            // Take x as the input over MaxValue. R's B=1 gives 0.5² = 0.25, so 250. G's 2·0.6 =
            // 1.2 is clamped to 1000. B's input of 1500 counts as 1.0, and 1.0 − 0.5 gives 500.
            var output = converter.TransformColor(new RawColor { R = 500, G = 600, B = 1500 });

            Assert.Equal(250, output.R);
            Assert.Equal(1000, output.G);
            Assert.Equal(500, output.B);
            // 0.1 − 0.5 is below zero, so the output is clamped to 0.
            Assert.Equal(0, converter.TransformColor(new RawColor { B = 100 }).B);
        }

        [Fact]
        public void ShippedProfilesLoadAndKeepTwelveBitColours()
        {
            foreach (string name in new[] { "profile.xml", "profileHD.xml", "profileLite.xml" })
            {
                var converter = RawColorConverter.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "ColorProfiles", name));
                var output = converter.TransformColor(new RawColor { R = 4080, G = 2048, B = 0 });

                Assert.Equal(4095, converter.MaxValue);
                Assert.Equal(new ushort[] { 4080, 2048, 0 }, new[] { output.R, output.G, output.B });
            }
        }
    }
}
