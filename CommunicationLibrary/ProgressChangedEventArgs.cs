/*
 * Carries a progress value, fixed at construction, to progress-changed event handlers.
 */
using System;

namespace CommunicationLibrary
{
    public class ProgressChangedEventArgs : EventArgs
    {

        public readonly double Progress;


        public ProgressChangedEventArgs(double progress)
        {

            Progress = progress;

        }

    }
}
