/*
 * A sequence mode is an ordered list of key frames, each naming a single mode by ModeId for a
 * Duration; Project.Upgrade rejects ids that match no single mode.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tornevel.PixelPoi.Models
{
    public class SequenceMode : Mode
    {
        public List<SequenceModeKeyFrame> KeyFrames { get; private set; }

        public SequenceMode()
            : base()
        {
            KeyFrames = new List<SequenceModeKeyFrame>();
        }
    }

    public class SequenceModeKeyFrame
    {
        [XmlAttribute]
        public double Duration { get; set; }

        [XmlAttribute]
        public int ModeId { get; set; }
    }
}
