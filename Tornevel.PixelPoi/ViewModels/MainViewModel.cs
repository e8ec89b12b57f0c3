/*
 * Backs the main window. It loads a project from a file named on the command line, or from the
 * autosave in the app data folder, and builds mode view models from it. It exposes commands to
 * edit device settings, flag modes, start, save and load projects, and flash modes over a serial
 * driver. The project, hardware view model, driver and modes manager are static properties set by
 * the constructor, so the static CheckDeviceVersion works only after one instance exists. Each
 * load path ends in UpdateViewModels, flashing writes sequences before modes on a background task
 * behind a wait dialog, and Dispose writes the project back to the autosave file.
 */
using CommunicationLibrary;
using Tornevel.PixelPoi.Models;
using Tornevel.PixelPoi.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs;
using WPFControls.Service.Dialogs.ViewModels;
using Mode = CommunicationLibrary.Mode;

namespace Tornevel.PixelPoi.ViewModels {
    public class MainViewModel : ViewModelBase {
        #region Events
        /// <summary>
        /// Raised at the end of every UpdateViewModels call, so handlers see the rebuilt
        /// ModesViewModels; the constructor already calls it once, before any outside code can
        /// subscribe.
        /// </summary>
        public event EventHandler ProjectLoaded;
        #endregion

        #region Variables
        /// <summary>
        /// Replaced by a new collection on each rebuild rather than cleared; it holds single and
        /// sequence view models in the order of Project.Modes.
        /// </summary>
        private ObservableCollection<ModeViewModel> _modesViewModels;
        /// <summary>
        /// Shown as the project's name; set to the "UntitledProject" resource string when the app
        /// starts without a file argument.
        /// </summary>
        private string _projectFileName;
        /// <summary>
        /// Null when no project file was given; the save dialog derives its initial directory from
        /// it.
        /// </summary>
        private string _projectFilePath;
        #endregion

        #region Properties
        /// <summary>
        /// Shared by all static helpers; it is replaced by the new, load and startup paths, each
        /// followed by UpdateViewModels.
        /// </summary>
        public static Project Project { get; private set; }
        public ObservableCollection<ModeViewModel> ModesViewModels {
            get { return _modesViewModels; }
            set {
                _modesViewModels = value;
                OnPropertyChanged("ModesViewModels");
            }
        }
        public string ProjectFileName {
            get { return _projectFileName; }
            set {
                _projectFileName = value;
                OnPropertyChanged("ProjectFileName");
            }
        }
        public string ProjectFilePath {
            get { return _projectFilePath; }
            set {
                _projectFilePath = value;
                OnPropertyChanged("ProjectFilePath");
            }
        }
        /// <summary>
        /// These three are static and created once in the constructor; the commands and
        /// CheckDeviceVersion reach them through the class rather than an instance.
        /// </summary>
        public static HardwareViewModel HardwareViewModel { get; private set; }
        public static UARTChannelDriver Driver { get; private set; }
        public static ModesManager ModesManager { get; private set; }
        #endregion

        public MainViewModel() {
            string[] arguments = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable path at index 0, so a length of 2 means
            // exactly one extra argument, taken as the project path.
            if(arguments.Length == 2) { // user clicked a project file to open Pixel POI
                FileInfo fileInfo = new FileInfo(arguments[1]);
                Project = LoadProject(fileInfo.FullName); // will initialize project with default values if any error occurs
                ProjectFilePath = fileInfo.FullName;
                ProjectFileName = fileInfo.Name;
            } else { // load autosaved project from a previous sessions
                ProjectFilePath = null;
                ProjectFileName = ViewModelBase.FindResourceString("UntitledProject");
                Project = LoadProject(Path.Combine(App.AppDataPath, "project.xml")); // will initialize project with default values if any error occurs
            }
                
            // The driver starts on the port saved in settings; the port is replaced further down
            // by the one stored in the loaded project.
            Driver = new UARTChannelDriver(Properties.Settings.Default.PortName);
            ModesManager = new ModesManager(Driver);
            // Flags set here decide which modes FlashFlaggedModesCommand sends.
            FlagAllCommand = new RelayCommand((o) => { foreach(ModeViewModel modeViewModel in ModesViewModels) modeViewModel.Flag = true; });
            UnflagAllCommand = new RelayCommand((o) => { foreach(ModeViewModel modeViewModel in ModesViewModels) modeViewModel.Flag = false; });
            OpenInfoDialogCommand = new RelayCommand(OpenInfoDialogCommand_Executed, OpenInfoDialogCommand_CanExecuted);
            FlashAllModesCommand = new RelayCommand(FlashAllModesCommand_Executed, FlashAllModesCommand_CanExecuted);
            FlashFlaggedModesCommand = new RelayCommand(FlashFlaggedModesCommand_Executed, FlashFlaggedModesCommand_CanExecuted);
            NewProjectCommand = new RelayCommand(NewProjectCommand_Executed);
            SaveProjectCommand = new RelayCommand(SaveProjectCommand_Executed);
            LoadProjectCommand = new RelayCommand(LoadProjectCommand_Executed);
            HardwareViewModel = new HardwareViewModel();
            // The handler is attached before SelectedDevice is set and before UpdateViewModels
            // runs, so it fires while ModesViewModels is still null; that is why the handler
            // checks for null.
            HardwareViewModel.PropertyChanged += HardwareViewModel_PropertyChanged;
            // A clone is handed over so that edits in the hardware view model do not reach
            // Project.Device until the info dialog is saved.
            HardwareViewModel.SelectedDevice = (DeviceDescriptor)Project.Device.Clone();
            Driver.PortName = Project.Device.PortName;
            UpdateViewModels();
        }

        /// <summary>
        /// Updates all view models based on Project instance singleton. Call this whenever project is changed on lets's say load project event.
        /// </summary>
        private void UpdateViewModels() {
            // Assigning a fresh collection raises one ModesViewModels change; the Add calls that
            // follow raise collection changes on it.
            ModesViewModels = new ObservableCollection<ModeViewModel>();
            List<SingleModeViewModel> singleModesViewModels = new List<SingleModeViewModel>(); // this has to be stored separatelly because we don't hold direct link from single mode to view model (when we have a sequence view model and we want to link with a single mode view model) 
            List<SequenceModeViewModel> sequenceModesViewModels = new List<SequenceModeViewModel>(); // store it separatelly to process last
            foreach(Models.Mode mode in Project.Modes) {
                if(mode is SequenceMode) {
                    SequenceModeViewModel sequence = new SequenceModeViewModel(mode as SequenceMode);
                    ModesViewModels.Add(sequence);
                    sequenceModesViewModels.Add(sequence);
                } else {
                    SingleModeViewModel single = new SingleModeViewModel(mode as SingleMode);
                    ModesViewModels.Add(single);
                    singleModesViewModels.Add(single);
                }
            }
        
            // Sequences are linked in a second pass, after every single mode view model exists, so
            // a sequence listed before the single modes it uses still resolves them.
            foreach(SequenceModeViewModel sequence in sequenceModesViewModels) {
                SequenceMode sequenceMode = sequence.Mode as SequenceMode;
                foreach(SequenceModeKeyFrame keyframe in sequenceMode.KeyFrames) {
                    // First throws InvalidOperationException when a keyframe's ModeId matches no
                    // single mode, which ends the rebuild before ProjectLoaded is raised.
                    SingleModeViewModel singleMode = singleModesViewModels.Where((mode) => { return mode.ModeID == keyframe.ModeId; }).First();
                    sequence.SequenceElements.Add(new SequenceElementViewModel(keyframe) { SingleMode = singleMode, ParentSequence = sequence });
                }
            }
        
            // Images are rendered only after all links are made, and only for single modes.
            foreach(SingleModeViewModel singleMode in singleModesViewModels) singleMode.UpdateModeImage();

            OnProjectLoaded();
        }

        void HardwareViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A device change can alter how modes render (for example HD or not), so each single
            // mode image is rebuilt; sequence view models are skipped.
            if(e.PropertyName == "SelectedDevice") {
                if(ModesViewModels != null)
                    foreach(ModeViewModel mode in ModesViewModels)
                        if(mode is SingleModeViewModel) (mode as SingleModeViewModel).UpdateModeImage();
            }
        }

        public ICommand OpenInfoDialogCommand { get; private set; }
        private bool OpenInfoDialogCommand_CanExecuted(object parametr) { return true; }
        /// <summary>
        /// Works on a clone of the project device, copying it back only when the dialog ends with
        /// Save set.
        /// </summary>
        private void OpenInfoDialogCommand_Executed(object parametr) {
            HardwareViewModel.SelectedDevice = (DeviceDescriptor)Project.Device.Clone();
            // Save is cleared first, so only the dialog setting it counts as a confirmation.
            HardwareViewModel.Save = false;
            // Kept so that a cancelled dialog puts the driver back on the port it used before.
            string oldPortName = Driver.PortName;
            DialogService.ShowDialog(typeof(InfoDialog), HardwareViewModel, DialogService.FindDescriptor(this));
            if(HardwareViewModel.Save) {
                Project.Device = (DeviceDescriptor)HardwareViewModel.SelectedDevice.Clone();
                Driver.PortName = Project.Device.PortName;
            } else {
                // On cancel the hardware view model gets a fresh clone, discarding edits made in
                // the dialog.
                HardwareViewModel.SelectedDevice = (DeviceDescriptor)Project.Device.Clone();
                Driver.PortName = oldPortName;
            }
        }

        public ICommand FlashAllModesCommand { get; private set; }
        /// <summary>
        /// Virtual devices cannot be flashed, so the command is disabled for them.
        /// </summary>
        private bool FlashAllModesCommand_CanExecuted(object parametr) { return !Project.Device.IsVirtual; }
        private void FlashAllModesCommand_Executed(object parametr) {
            // Refreshes and checks the device version first; a missing or too old version stops
            // here with a message already shown.
            if(!CheckDeviceVersion()) return;
            MessageBoxViewModel dialog = DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("UploadAllModesInstructions"), ViewModelBase.FindResourceString("UploadAllModesMessage"), null, MessageBoxViewModel.OkCancelButtons, MessageBoxIcon.Warning));
            if(dialog.Result != MessageBoxButtonType.Ok) return;

            // Picks DefaultPatternHD.png for HD devices and DefaultPattern.png otherwise.
            string defaultIconPath = System.IO.Path.Combine(App.ResourcesPath, string.Format("DefaultPattern{0}.png", Project.Device.IsHD ? "HD" : ""));
            List<Mode> modes = new List<Mode>();
            List<int> modeIds = new List<int>();
            // Built once and reused, as the same object, for every single mode that has no image.
            Mode defaultMode = Helpers.CreateMode(new BitmapImage(new Uri(defaultIconPath, UriKind.Absolute)), 0, 1.0, Project.Device, false);
            List<List<SequenceItem>> sequences = new List<List<SequenceItem>>();
            List<int> sequenceIds = new List<int>();
            bool error = false;

            // First pass collects sequences only, so their IDs and items line up by index in the
            // two sequence lists.
            foreach(ModeViewModel mode in ModesViewModels) {
                if(mode is SequenceModeViewModel) {
                    // Keyframe durations are turned into whole milliseconds by truncation: 1.25
                    // becomes 1250, and 0.0004 becomes 0.
                    List<SequenceItem> sequence = (mode.Mode as SequenceMode).KeyFrames.Select((element) => { return new SequenceItem() { ModeID = element.ModeId, MillisecondsCount = (int)(element.Duration * 1000) }; }).ToList();
                    sequences.Add(sequence);
                    sequenceIds.Add(mode.ModeID);
                }
            }
            
            foreach(ModeViewModel mode in ModesViewModels) {
                if(mode is SingleModeViewModel) {
                    SingleModeViewModel singleMode = mode as SingleModeViewModel;
                    // Each image is re-rendered first, so the mode matches the current device.
                    singleMode.UpdateModeImage();
                    if(singleMode.ModeImage != null) {
                        try {
                            // Reset before each attempt so a mode that failed earlier but converts
                            // now loses its mark.
                            singleMode.HasProblem = false;
                            modes.Add(Helpers.CreateMode(singleMode.ModeImage, singleMode.BrightnessFactor, singleMode.StretchMultiplier, Project.Device, singleMode.EnhanceColors));
                            modeIds.Add(singleMode.ModeID);
                        } catch {
                            singleMode.HasProblem = true;
                            error = true;
                        }
                    } else {
                        modes.Add(defaultMode);
                        modeIds.Add(singleMode.ModeID);
                    }
                }
            }

            // Any conversion failure aborts before the port is opened, so nothing is written.
            if(error) {
                DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("UploadModeErrorInstructions"), ViewModelBase.FindResourceString("UploadModeErrorMessage"), null, MessageBoxIcon.Error));
                return;
            }

            // The argument passed to Open is whether the device hardware version is 3 or above.
            if(Driver.Open(Project.Device.Version.HardwareVersion >= 3)) {
                // Counts every queued write, including modes that will be skipped, so the count
                // reaches zero at the end.
                int tasksLeft = modes.Count + sequences.Count;
                Progress<double> progress = new Progress<double>();
                // The closure reads tasksLeft as the worker decrements it. With 3 modes and 1
                // sequence, tasksLeft 2 and e 0.5, it reports (4 - (2 - 0.5)) / 4 = 0.625.
                EventHandler<double> progressChanged = (o, e) => { ((IProgress<double>)progress).Report(((modes.Count + sequences.Count - (tasksLeft - e)) / (modes.Count + sequences.Count))); };
                ModesManager.Progress.ProgressChanged += progressChanged;
                // Sequences are written before single modes, each awaited in turn, on a
                // thread-pool task so the wait dialog can stay responsive.
                Task task = Task.Run(async () => {
                    for(int i = 0; i < sequences.Count; i++) {
                        await ModesManager.WriteSequenceModeAsync(sequenceIds[i], sequences[i]);
                        tasksLeft--;
                    }
                    for(int i = 0; i < modes.Count; i++) {
                        // On Lite or Tech devices, modes with an ID above 70 are not sent, but
                        // tasksLeft still drops for them.
                        if(!((Project.Device.IsLite || Project.Device.IsTech) && modeIds[i] > 70)) // skip writing modes that won't be used anyway
                            await ModesManager.WriteModeAsync(modeIds[i], modes[i]);
                        tasksLeft--;
                    }
                });
                // The wait dialog receives the task and progress. The handler is removed and the
                // port closed only after this call returns.
                DialogService.ShowDialog(typeof(WaitDialog), new WaitDialogViewModel(task, progress) { Message = ViewModelBase.FindResourceString("WaitDialogWriteModes") }, DialogService.FindDescriptor(App.MainViewModel));
                ModesManager.Progress.ProgressChanged -= progressChanged;
                Driver.Close();
            } else {
                // Shown when the port could not be opened; nothing was written.
                DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("ErrorMessageInstructions"), ViewModelBase.FindResourceString("ErrorMessageMessage")));
            }
        }

        #region Flags
        public ICommand FlagAllCommand { get; private set; }
        public ICommand UnflagAllCommand { get; private set; }
        public ICommand FlashFlaggedModesCommand { get; private set; }
        private bool FlashFlaggedModesCommand_CanExecuted(object parametr) { return !Project.Device.IsVirtual; }
        /// <summary>
        /// Same flow as flashing all modes, but only flagged view models are taken; a flagged
        /// sequence does not bring in its unflagged single modes.
        /// </summary>
        private void FlashFlaggedModesCommand_Executed(object parametr) {
            if(!CheckDeviceVersion()) return;
            MessageBoxViewModel dialog = DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("UploadFlaggedModesInstructions"), ViewModelBase.FindResourceString("UploadFlaggedModesMessage"), null, MessageBoxViewModel.OkCancelButtons, MessageBoxIcon.Warning));
            if(dialog.Result != MessageBoxButtonType.Ok) return;

            string defaultIconPath = System.IO.Path.Combine(App.ResourcesPath, string.Format("DefaultPattern{0}.png", Project.Device.IsHD ? "HD" : ""));
            List<Mode> modes = new List<Mode>();
            List<int> modeIds = new List<int>();
            Mode defaultMode = Helpers.CreateMode(new BitmapImage(new Uri(defaultIconPath, UriKind.Absolute)), 0, 1.0, Project.Device, false);
            List<List<SequenceItem>> sequences = new List<List<SequenceItem>>();
            List<int> sequenceIds = new List<int>();
            bool error = false;

            foreach(ModeViewModel mode in ModesViewModels) {
                if(mode is SequenceModeViewModel && mode.Flag) {
                    List<SequenceItem> sequence = (mode.Mode as SequenceMode).KeyFrames.Select((element) => { return new SequenceItem() { ModeID = element.ModeId, MillisecondsCount = (int)(element.Duration * 1000) }; }).ToList();
                    sequences.Add(sequence);
                    sequenceIds.Add(mode.ModeID);
                }
            }
            
            foreach(ModeViewModel mode in ModesViewModels) {
                if(mode is SingleModeViewModel && mode.Flag) {
                    SingleModeViewModel singleMode = mode as SingleModeViewModel;
                    singleMode.UpdateModeImage();
                    if(singleMode.ModeImage != null) {
                        try {
                            singleMode.HasProblem = false;
                            modes.Add(Helpers.CreateMode(singleMode.ModeImage, singleMode.BrightnessFactor, singleMode.StretchMultiplier, Project.Device, singleMode.EnhanceColors));
                            modeIds.Add(singleMode.ModeID);
                        } catch {
                            singleMode.HasProblem = true;
                            error = true;
                        }
                    } else {
                        modes.Add(defaultMode);
                        modeIds.Add(singleMode.ModeID);
                    }
                }
            }

            if(error) {
                DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("UploadModeErrorInstructions"), ViewModelBase.FindResourceString("UploadModeErrorMessage"), null, MessageBoxIcon.Error));
                return;
            }

            if(Driver.Open(Project.Device.Version.HardwareVersion >= 3)) {
                // Counts only the flagged items gathered above.
                int tasksLeft = modes.Count + sequences.Count;
                Progress<double> progress = new Progress<double>();
                EventHandler<double> progressChanged = (o, e) => { ((IProgress<double>)progress).Report(((modes.Count + sequences.Count - (tasksLeft - e)) / (modes.Count + sequences.Count))); };
                ModesManager.Progress.ProgressChanged += progressChanged;
                Task task = Task.Run(async () => {
                    for(int i = 0; i < sequences.Count; i++) {
                        await ModesManager.WriteSequenceModeAsync(sequenceIds[i], sequences[i]);
                        tasksLeft--;
                    }
                    for(int i = 0; i < modes.Count; i++) {
                        // Same Lite or Tech skip as in the flash-all path, with tasksLeft still
                        // counted down.
                        if(!((Project.Device.IsLite || Project.Device.IsTech) && modeIds[i] > 70)) // skip writing modes that won't be used anyway
                            await ModesManager.WriteModeAsync(modeIds[i], modes[i]);
                        tasksLeft--;
                    }
                });
                DialogService.ShowDialog(typeof(WaitDialog), new WaitDialogViewModel(task, progress) { Message = ViewModelBase.FindResourceString("WaitDialogWriteModes") }, DialogService.FindDescriptor(App.MainViewModel));
                ModesManager.Progress.ProgressChanged -= progressChanged;
                // Closed after the wait dialog returns, whatever the task's outcome.
                Driver.Close();
            } else {
                DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("ErrorMessageInstructions"), ViewModelBase.FindResourceString("ErrorMessageMessage")));
            }
        }
        #endregion

        #region Save/Load Project
        public ICommand NewProjectCommand { get; private set; }
        /// <summary>
        /// Only after Ok does the empty project replace the current one and the view models get
        /// rebuilt.
        /// </summary>
        private void NewProjectCommand_Executed(object parametr) {
            MessageBoxViewModel dialog = new MessageBoxViewModel(ViewModelBase.FindResourceString("CreateProjectInstructions"), ViewModelBase.FindResourceString("CreateProjectMessage"), null, MessageBoxViewModel.OkCancelButtons, MessageBoxIcon.Question);
            DialogService.ShowMessageBox(dialog);
            if(dialog.Result == MessageBoxButtonType.Ok) {
                Project = Project.BuildEmptyProject();
                UpdateViewModels();
            }
        }

        public ICommand SaveProjectCommand { get; private set; }
        private void SaveProjectCommand_Executed(object parametr) {
            // The filter joins the localized label with the *.ipp pattern; with no file path,
            // GetDirectoryName returns null and no initial directory is set.
            SaveFileDialogViewModel dialog = new SaveFileDialogViewModel() { FileName = ProjectFileName, Filter = ViewModelBase.FindResourceString("SaveLoadProjectFilter") + "|*.ipp", DefaultExtension = "ipp", InitialDirectory = Path.GetDirectoryName(ProjectFilePath) };
            DialogService.ShowSaveFileDialog(dialog);
            // Result is a nullable bool; null counts the same as cancel.
            if(dialog.Result ?? false) {
                try {
                    // Any serialization or file error is turned into a message box instead of an
                    // exception.
                    SaveProject(Project, dialog.FileName);
                } catch {
                    DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("SaveProjectErrorInstructions")));
                    return;
                }
            }
        }

        public ICommand LoadProjectCommand { get; private set; }
        private void LoadProjectCommand_Executed(object parametr) {
            OpenFileDialogViewModel dialog = new OpenFileDialogViewModel() { Filter = ViewModelBase.FindResourceString("SaveLoadProjectFilter") + "|*.ipp" };
            DialogService.ShowOpenFileDialog(dialog);
            if(dialog.Result ?? false) {
                // A broken project file throws here, so the current project stays.
                try {
                    FileInfo fileInfo = new FileInfo(dialog.FileName);
                    // emptyOnError is false, so a bad file throws into the catch rather than
                    // silently yielding an empty project.
                    Project = LoadProject(fileInfo.FullName, false);
                    // Device, port, path and name are updated only after a successful parse, and
                    // the view models are rebuilt last.
                    HardwareViewModel.SelectedDevice = (DeviceDescriptor)Project.Device.Clone();
                    Driver.PortName = Project.Device.PortName;
                    ProjectFilePath = fileInfo.FullName;
                    ProjectFileName = fileInfo.Name;
                    UpdateViewModels();
                } catch {
                    DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("LoadProjectErrorInstructions")));
                    return;
                }
            }
        }

        /// <summary>
        /// Shared by startup and the load command. By default any read, parse or upgrade error
        /// yields an empty project; passing false rethrows instead.
        /// </summary>
        private Project LoadProject(string fileName, bool emptyOnError = true) {
            Project project;
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(Project));
                using(StreamReader file = new StreamReader(fileName)) {
                    // DTD processing is prohibited and no resolver is set, so a file with a
                    // DOCTYPE makes the reader throw and reaches the catch.
                    project = (Project)serializer.Deserialize(XmlReader.Create(file, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    file.Close();
                }
                // Upgrade runs on every deserialized project before use. If it throws, the project
                // falls back to an empty one, unless the caller asks for the error.
                project.Upgrade();
            } catch {
                // A bare throw rethrows the original exception to the load command.
                if(!emptyOnError) throw;
                project = Project.BuildEmptyProject();
            }
            return project;
        }

        /// <summary>
        /// Overwrites the target file. Errors propagate, and both callers catch them.
        /// </summary>
        private void SaveProject(Project project, string fileName) {
            XmlSerializer serializer = new XmlSerializer(typeof(Project));
            using(StreamWriter file = new StreamWriter(fileName)) {
                serializer.Serialize(file, project);
                file.Close();
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Static so either flash command can call it; it needs the static HardwareViewModel and
        /// Project already set by the constructor.
        /// </summary>
        public static bool CheckDeviceVersion() {
            // Reads fresh device information into Project.Device, so the checks below use the
            // current version.
            HardwareViewModel.UpdateDeviceInformation(Project.Device);
            // A null version means no information came back from the device, shown with the same
            // message as a failed port open.
            if(Project.Device.Version == null) {
                DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("ErrorMessageInstructions"), ViewModelBase.FindResourceString("ErrorMessageMessage")));
                return false;
            }
            
            // Only hardware version 1 with firmware below 11 is rejected: version 1 with firmware
            // 10 fails, version 1 with firmware 11 passes, and version 2 with firmware 5 passes.
            if(Project.Device.Version.HardwareVersion == 1 && Project.Device.Version.FirmwareVersion < 11) {
                DialogService.ShowMessageBox(new MessageBoxViewModel(ViewModelBase.FindResourceString("UploadModeImpossibleInstructions"), ViewModelBase.FindResourceString("UploadModeImpossibleMessage"), null, MessageBoxViewModel.OkButton, MessageBoxIcon.Warning));
                return false;
            }

            return true;
        }
        #endregion

        public override void Dispose() { // called when the app is closed
            try { // try to save the project
                // Writes to the same app data file that the constructor reads when started without
                // a file argument.
                SaveProject(Project, Path.Combine(App.AppDataPath, "project.xml"));
            } catch { }
            // Placed after the swallowed save so the driver is disposed even when saving fails.
            Driver.Dispose();
            base.Dispose();
        }

        private void OnProjectLoaded() {
            // Does nothing when no handler is attached.
            if(ProjectLoaded != null) ProjectLoaded(this, EventArgs.Empty);
        }
    }
}
