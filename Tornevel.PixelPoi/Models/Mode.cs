/*
 * Base of every device mode, identified by ModeId; XmlInclude lets a Mode list hold either
 * subclass.
 */
using System.Xml.Serialization;

namespace Tornevel.PixelPoi.Models
{
    [XmlInclude(typeof(SingleMode))]
    [XmlInclude(typeof(SequenceMode))]
    public class Mode
    {
        [XmlAttribute]
        public int ModeId { get; set; }

        [XmlAttribute]
        public bool Flag { get; set; }
    }
}
