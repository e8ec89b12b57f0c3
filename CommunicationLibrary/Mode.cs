/*
 * Holds a light mode's byte data with its timing and encoding settings, deriving frame byte size
 * and frame count; Data must be set before FramesCount or Size is read.
 */
namespace CommunicationLibrary
{
    /// <summary>
    /// Represents a light mode, with its settings and data
    /// </summary>
    public class Mode
    {

        public byte[] Data { get; set; }
        public int FramePixelSize { get; private set; }
        public int BitsPerChannel { get; set; }
        public uint TicksPerFrame { get; set; }
        public uint FrameRepeatsCount { get; set; }
        public uint EraseSectorSize { get; set; }
        
        public int FrameSize
        {
            get
            {
                // Three channels per pixel; multiplication runs first, so 10 pixels at 12 bits
                // give 120 / 8 * 3 = 45 bytes.
                return FramePixelSize * BitsPerChannel / 8 * 3;
            }
        }

        public int FramesCount
        {
            get
            {
                // Integer division drops any trailing partial frame.
                return Data.Length / FrameSize;
            }
        }

        public int Size
        {
            get
            {
                return Data.Length;
            }
        }

        public Mode(int pixelsCount)
        {
            FramePixelSize = pixelsCount;
            BitsPerChannel = 12;
            TicksPerFrame = 1600;
            FrameRepeatsCount = 1;
        }

    }
}
