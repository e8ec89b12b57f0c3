using System.Xml.Serialization;

namespace Tornevel.PixelPoi.Models
{
    /// <summary>
    /// Represents properties of mode type 'Picture'. 
    /// </summary>
    public class SingleMode : Mode
    {
        public BitmapProvider BitmapProvider { get; set; }

        /// <summary>
        /// The three attributes serialize as XML attributes rather than child elements, so renaming
        /// a property changes the stored file format.
        /// </summary>
        [XmlAttribute]
        public double StretchMultiplier { get; set; }
        [XmlAttribute]
        public int BrightnessFactor { get; set; }
        [XmlAttribute]
        public bool EnhanceColors { get; set; }
        
        /// <summary>
        /// Initializes a new instance of <see cref="SingleMode"/> class.
        /// </summary>
        public SingleMode()
        {
            // Defaults apply only to a freshly constructed mode; deserialization overwrites them
            // with stored values.
            StretchMultiplier = 2.5;
            BrightnessFactor = 3;
            EnhanceColors = true; 
        }
    }
}
