/*
 * Binds one sequence step to its key frame. SingleMode copies the chosen picture's ModeID into the
 * key frame, Time clamps the duration, and the remove command drops both the key frame and this
 * element from the parent sequence.
 */
using Tornevel.PixelPoi.Models;
using System.Windows.Input;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;

namespace Tornevel.PixelPoi.ViewModels
{
    public class SequenceElementViewModel : ViewModelBase
    {
        private SingleModeViewModel _singleMode;

        public SequenceModeKeyFrame Keyframe { get; private set; }
        public SingleModeViewModel SingleMode
        {
            get
            {
                return _singleMode;
            }
            set
            {
                _singleMode = value;
                // Keeps the key frame's ID in step with the chosen picture, since SaveSequence
                // writes the key frame's ModeId.
                Keyframe.ModeId = _singleMode.ModeID;
                OnPropertyChanged("SingleMode");
            }
        }
        public double Time
        {
            get
            {
                return Keyframe.Duration;
            }
            set
            {
                double seconds = value;
                // Clamps to the range 0.001 to 16000 seconds, so 0 becomes 0.001 and 20000 becomes
                // 16000.
                if (seconds < 0.001)
                    seconds = 0.001;
                if (seconds > 16000)
                    seconds = 16000;
                Keyframe.Duration = seconds;
                OnPropertyChanged("Time");
            }
        }

        public SequenceModeViewModel ParentSequence { get; set; }

        public ICommand RemoveElementCommand { get; private set; }
        private void RemoveElementCommand_Executed(object parametr)
        {
            (ParentSequence.Mode as SequenceMode).KeyFrames.Remove(Keyframe);
            ParentSequence.SequenceElements.Remove(this);
        }

        public SequenceElementViewModel(SequenceModeKeyFrame keyframe)
        {
            Keyframe = keyframe;
            RemoveElementCommand = new RelayCommand(RemoveElementCommand_Executed);
        }
    }
}
