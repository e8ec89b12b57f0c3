/*
 * Lets the user pick a target device from the project's supported devices in a dialog and reports
 * whether the choice was confirmed. The list is filled once at construction. DesiredDevice maps a
 * given descriptor onto a matching list entry. SaveSettingsCommand is enabled only while a device
 * is selected; it sets Save and closes the dialog.
 */
using Tornevel.PixelPoi.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;

namespace Tornevel.PixelPoi.ViewModels
{
    public class ChooseDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Reset to false whenever the dialog attaches and set true only by SaveSettingsCommand, so
        /// once the dialog closes it tells a confirmed choice from a dismissal.
        /// </summary>
        public bool Save { get; set; }
        public ObservableCollection<DeviceDescriptor> AvailableDevices { get; private set; }
        /// <summary>
        /// Write-only. A remote descriptor selects the first remote entry. A known one selects the
        /// entry with the same pixel count, HD, Lite and Tech flags and hardware version. Anything
        /// else clears the selection. First throws when no entry matches.
        /// </summary>
        public DeviceDescriptor DesiredDevice
        {
            set
            {
                if (value.IsRemote)
                    SelectedDevice = (from device in AvailableDevices
                                      where device.IsRemote
                                      select device).First();
                else if (value.IsKnownDevice)
                    SelectedDevice = (from device in AvailableDevices
                                      where device.PixelsCount == value.PixelsCount
                                      && device.IsHD == value.IsHD
                                      && device.IsLite == value.IsLite
                                      && device.IsTech == value.IsTech
                                      && device.Version.HardwareVersion == value.Version.HardwareVersion
                                      select device).First();
                else
                    SelectedDevice = null;
            }
        }
        private DeviceDescriptor _selectedDevice;
        public DeviceDescriptor SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Initializes new instance of <see cref="ChooseDeviceViewModel"/> class.
        /// </summary>
        public ChooseDeviceViewModel()
        {
            SaveSettingsCommand = new RelayCommand(SaveSettingsCommand_Execute, SaveSettingsCommand_CanExecute);
            AvailableDevices = new ObservableCollection<DeviceDescriptor>();
            foreach (var descriptor in Project.SupportedDevices)
            {
                AvailableDevices.Add(descriptor);
            }
            // Gives the designer a sample selection to render.
            if (IsInDesignMode)
            {
                SelectedDevice = new DeviceDescriptor("iPixel 80");
            }
        }
        protected override void OnDialogAttached(DialogAttachedEventArgs e)
        {
            base.OnDialogAttached(e);
            Save = false;
        }

        public ICommand SaveSettingsCommand { get; set; }

        private void SaveSettingsCommand_Execute(object parameter)
        {
            Save = true;
            DialogService.Close(DialogService.FindDescriptor(this));
        }
        /// <summary>
        /// Saving stays disabled until a device is selected, for example after DesiredDevice
        /// received a descriptor that is neither remote nor known.
        /// </summary>
        private bool SaveSettingsCommand_CanExecute(object parameter)
        {
            return SelectedDevice != null;
        }
    }
}
