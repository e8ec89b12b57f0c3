using Tornevel.PixelPoi.Models;
using Tornevel.PixelPoi.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;

namespace Tornevel.PixelPoi.ViewModels
{
    /// <summary>
    /// View model of the device dialog: the device is a serial port or one of the virtual devices,
    /// and its model is detected, chosen by hand or kept.
    /// </summary>
    public class HardwareViewModel : ViewModelBase
    {
        private DeviceDescriptor _selectedDevice;

        public DeviceDescriptor SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                // PortName and VirtualDevice are both read through SelectedDevice, so bindings to
                // them are refreshed with it.
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("PortName");
                OnPropertyChanged("VirtualDevice");
            }
        }

        /// <summary>
        /// True only when the dialog was closed with Save.
        /// </summary>
        public bool Save { get; set; }

        public string[] PortNames
        {
            // Enumerated anew on every read, so the list is only as current as the last time a
            // binding read it.
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// Reads and writes go through SelectedDevice, which must be set before the view binds to
        /// this.
        /// </summary>
        public string PortName
        {
            get { return SelectedDevice.PortName; }
            set
            {
                SelectedDevice.PortName = value;
                // The driver is moved to the same port, so Detect and the firmware update use the
                // port shown.
                MainViewModel.Driver.PortName = value;
                // Assigning the same descriptor runs the setter only to raise the change
                // notifications for the changed descriptor.
                SelectedDevice = SelectedDevice;
            }
        }

        public List<DeviceDescriptor> VirtualDevices
        {
            get { return Project.VirtualDevices; }
        }

        public DeviceDescriptor VirtualDevice
        {
            // A virtual device is matched by model name in the project list; a model missing from
            // the list gives null.
            get { return SelectedDevice.IsVirtual ? VirtualDevices.FirstOrDefault(device => device.Model == SelectedDevice.Model) : null; }
            set
            {
                // A null from the list binding is ignored, so SelectedDevice is never set to null
                // here.
                if (value != null)
                    SelectedDevice = (DeviceDescriptor)value.Clone();
            }
        }

        public ICommand DetectCommand { get; private set; }
        public ICommand ChooseModelCommand { get; private set; }
        public ICommand UpdateFirmwareCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }

        public HardwareViewModel()
        {
            // Detection is disabled for virtual devices, which have no port to ask.
            DetectCommand = new RelayCommand(DetectCommand_Executed, o => !SelectedDevice.IsVirtual);
            ChooseModelCommand = new RelayCommand(ChooseModelCommand_Executed);
            UpdateFirmwareCommand = new RelayCommand(UpdateFirmwareCommand_Executed, UpdateFirmwareCommand_CanExecute);
            SaveCommand = new RelayCommand(SaveCommand_Executed);
        }

        /// <summary>
        /// Asks a real device who it is and takes the answer as its model when it names a known
        /// model; a device that does not name itself keeps the model it had.
        /// </summary>
        public void UpdateDeviceInformation(DeviceDescriptor device)
        {
            if (device.IsVirtual)
                return;

            string answer = null;
            // When the port cannot be opened the answer stays null and the model is kept.
            if (MainViewModel.Driver.Open())
            {
                try
                {
                    // Any failure is swallowed so the port is still closed and the model kept.
                    answer = MainViewModel.Driver.WhoIs();
                }
                catch
                {
                }
                MainViewModel.Driver.Close();
            }

            // An answer that does not parse as a known model, such as another device's, never
            // overwrites the model.
            if (answer != null && new DeviceDescriptor(answer).IsKnownDevice)
                device.Model = answer;
        }

        private void DetectCommand_Executed(object parametr)
        {
            UpdateDeviceInformation(SelectedDevice);
            // Properties are filled only when the project has a model near the detected one.
            if (Project.FindNearestModel(SelectedDevice.Model) != null)
                Project.FillDeviceProperies(SelectedDevice);
            SelectedDevice = SelectedDevice;
        }

        private void ChooseModelCommand_Executed(object parametr)
        {
            var chooser = new ChooseDeviceViewModel();
            // The chooser preselects only a known model.
            if (SelectedDevice.IsKnownDevice)
                chooser.DesiredDevice = SelectedDevice;
            DialogService.ShowDialog(typeof(ChooseDeviceDialog), chooser, DialogService.FindDescriptor(this));
            if (chooser.Save)
            {
                SelectedDevice.Model = chooser.SelectedDevice.Model;
                SelectedDevice = SelectedDevice;
            }
        }

        private bool UpdateFirmwareCommand_CanExecute(object parametr)
        {
            return !SelectedDevice.IsVirtual && SelectedDevice.IsKnownDevice && File.Exists(SelectedDevice.FirmwareFileName);
        }

        private void UpdateFirmwareCommand_Executed(object parametr)
        {
            if (MainViewModel.Driver.Open())
            {
                // Made on the UI thread, so its reports are raised there while the reflash runs
                // elsewhere.
                var progress = new Progress<double>();
                // Read before Task.Run so the task does not touch SelectedDevice off the UI
                // thread.
                string fileName = SelectedDevice.FirmwareFileName;
                // The reflash starts off the UI thread: its first two steps wait for the device.
                Task task = Task.Run(() => MainViewModel.Driver.FirmwareReflashAsync(fileName, progress));
                DialogService.ShowDialog(typeof(WaitDialog), new WaitDialogViewModel(task, progress) { Message = FindResourceString("WaitDialogUpdateFirmware") }, DialogService.FindDescriptor(this));
                // The port is closed only after the wait dialog returns.
                MainViewModel.Driver.Close();
            }
            else
                DialogService.ShowMessageBox(new MessageBoxViewModel(FindResourceString("ErrorMessageInstructions"), FindResourceString("ErrorMessageMessage")));
        }

        private void SaveCommand_Executed(object parametr)
        {
            // Set before closing, so the code that showed the dialog sees it once ShowDialog
            // returns.
            Save = true;
            DialogService.Close(DialogService.FindDescriptor(this));
        }
    }
}
