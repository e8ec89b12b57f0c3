/*
 * Pairs a mode identifier with a duration in milliseconds.
 */
namespace CommunicationLibrary
{
    public class SequenceItem
    {

        public int ModeID;
        public int MillisecondsCount;

    }
}
