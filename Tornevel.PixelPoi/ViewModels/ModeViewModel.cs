/*
 * Base for mode view models. The subclass supplies the Mode, and ModeID and Flag read and write
 * through to it while raising change notifications.
 */
using Tornevel.PixelPoi.Models;
using System.Windows.Input;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;

namespace Tornevel.PixelPoi.ViewModels
{
    public abstract class ModeViewModel : ViewModelBase
    {
        public abstract Mode Mode { get; }
        public int ModeID
        {
            get
            {
                return Mode.ModeId;
            }
            set
            {
                Mode.ModeId = value;
                OnPropertyChanged("ModeID");
            }
        }
        public bool Flag
        {
            get
            {
                return Mode.Flag;
            }
            set
            {
                Mode.Flag = value;
                OnPropertyChanged("Flag");
            }
        }
        public ICommand ChangeCurrentFlagCommand { get; private set; }

        public ModeViewModel()
        {
            // Toggles through the Flag setter so the model changes and the notification fires.
            // Mode is read only when the command runs, not here in the base constructor.
            ChangeCurrentFlagCommand = new RelayCommand((o) => { Flag = !Flag; });
        }
    }
}
