/*
 * Maps a colour's channel values through a separate cubic polynomial per channel, working on
 * values normalized by MaxValue, and loads or saves its settings as XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Tornevel.PixelPoi.Models
{
    public struct RawColor
    {
        public ushort R { get; set; }
        public ushort G { get; set; }
        public ushort B { get; set; }    
    }

    public struct Coefficients
    {
        [XmlAttribute] public float A { get; set; }
        [XmlAttribute] public float B { get; set; }
        [XmlAttribute] public float C { get; set; }
        [XmlAttribute] public float D { get; set; }
    }

    public class RawColorConverter 
    {
        [XmlAttribute] public UInt16 MaxValue { get; set; }

        public Coefficients CoefficientsR { get; set; }
        public Coefficients CoefficientsG { get; set; }
        public Coefficients CoefficientsB { get; set; }

        public static double Clamp(double value, double min, double max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;

            return value;
        }

        public RawColor TransformColor(RawColor input)
        {
            RawColor output = new RawColor();

            // Inputs above MaxValue clamp to full level before the polynomial is applied.
            double volumeR = Clamp(input.R / (double)MaxValue, 0, 1);
            double volumeG = Clamp(input.G / (double)MaxValue, 0, 1);
            double volumeB = Clamp(input.B / (double)MaxValue, 0, 1);

            // For example, with MaxValue 255 and A 0.5, B 0, C 0.5, D 0, an input of 51 gives v
            // 0.2, then 0.004 + 0.1 = 0.104, and 255 × 0.104 = 26.52.
            double rawR = CoefficientsR.A * Math.Pow(volumeR, 3) + CoefficientsR.B * Math.Pow(volumeR, 2) + CoefficientsR.C * Math.Pow(volumeR, 1) + CoefficientsR.D;
            double rawG = CoefficientsG.A * Math.Pow(volumeG, 3) + CoefficientsG.B * Math.Pow(volumeG, 2) + CoefficientsG.C * Math.Pow(volumeG, 1) + CoefficientsG.D;
            double rawB = CoefficientsB.A * Math.Pow(volumeB, 3) + CoefficientsB.B * Math.Pow(volumeB, 2) + CoefficientsB.C * Math.Pow(volumeB, 1) + CoefficientsB.D;

            rawR = MaxValue * Clamp(rawR, 0.0, 1.0);
            rawG = MaxValue * Clamp(rawG, 0.0, 1.0);
            rawB = MaxValue * Clamp(rawB, 0.0, 1.0);

            // The cast truncates, so 26.52 becomes 26; the second clamp keeps every result within
            // 0 to MaxValue.
            output.R = (ushort)rawR;
            output.G = (ushort)rawG;
            output.B = (ushort)rawB;

            return output;
        }

        public static void Save(RawColorConverter converter, string path)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RawColorConverter));
            // Each Coefficients value is written as a child element with A to D as attributes, and
            // MaxValue is written as an attribute of the root.
            using (var writer = XmlWriter.Create(path))
                xmlSerializer.Serialize(writer, converter);
        }

        public static RawColorConverter Load(string path)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RawColorConverter));
            using (var reader = XmlReader.Create(path))
                return xmlSerializer.Deserialize(reader) as RawColorConverter;
        }
    }
}
