/*
 * Edits a sequence of timed pictures and moves it to and from a device and .csv files.
 * SequenceElements holds one element view model per key frame of the wrapped SequenceMode.
 * Insertion, loading, removal and clearing change both lists together, so index i means the same
 * step in each. Upload turns the elements into ID and millisecond items and writes them through
 * the main view model's driver behind a wait dialog. Load and save use the current UI culture's
 * list separator and number format.
 */
using CommunicationLibrary;
using Tornevel.PixelPoi.Models;
using Tornevel.PixelPoi.Views;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;
using Mode = Tornevel.PixelPoi.Models.Mode;

namespace Tornevel.PixelPoi.ViewModels
{
    /// <summary>
    /// Represents view model of mode type 'Sequence'.
    /// </summary>
    public class SequenceModeViewModel : ModeViewModel
    {
        private SequenceMode _mode;
        public override Mode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// Starts empty in the constructor and is not built from key frames already in the mode;
        /// InsertElement and LoadSequence add entries.
        /// </summary>
        private ObservableCollection<SequenceElementViewModel> _sequenceElements;
        public ObservableCollection<SequenceElementViewModel> SequenceElements
        {
            get
            {
                return _sequenceElements;
            }
            set
            {
                _sequenceElements = value;
                OnPropertyChanged("SequenceElements");
            }
        }

        /// <summary>
        /// Starts uplodaing of current sequance to device.
        /// </summary>
        public ICommand UploadSequenceCommand { get; set; }
        private void UploadSequenceCommand_Execute(object parametr)
        {
            if (!MainViewModel.CheckDeviceVersion())
            {
                return;
            }
            // Durations go from seconds to whole milliseconds by truncation, so 1.2345 s becomes
            // 1234.
            var items = (from element in SequenceElements
                         select new SequenceItem()
                         {
                             ModeID = element.SingleMode.ModeID,
                             MillisecondsCount = (int)(element.Time * 1000)
                         }).ToList();
            // The argument is true for hardware version 3 or later. If opening fails, an error
            // message box is shown and nothing is written.
            if (MainViewModel.Driver.Open(MainViewModel.Project.Device.Version.HardwareVersion >= 3))
            {
                Task writeModeTask = MainViewModel.ModesManager.WriteSequenceModeAsync(ModeID, items);
                // The write task and the manager's progress feed a wait dialog owned by the main
                // view model's dialog. The driver is closed once ShowDialog returns.
                DialogService.ShowDialog(typeof(WaitDialog), new WaitDialogViewModel(writeModeTask, MainViewModel.ModesManager.Progress)
                {
                    Message = FindResourceString("WaitDialogWriteMode")
                }, DialogService.FindDescriptor(Tornevel.PixelPoi.App.MainViewModel));
                MainViewModel.Driver.Close();
            }
            else
                DialogService.ShowMessageBox(new MessageBoxViewModel(FindResourceString("ErrorMessageInstructions"),
                                                           FindResourceString("ErrorMessageMessage")));
        }
        private bool UploadSequenceCommand_CanExecute(object parametr)
        {
            // Virtual devices cannot receive uploads, so the command is disabled for them.
            if (MainViewModel.Project.Device.IsVirtual)
                return false;
            return true;
        }

        /// <summary>
        /// Opens table of ids and durations of sequence from .csv file.
        /// </summary>
        public ICommand LoadSequenceCommand { get; set; }
        private void LoadSequenceCommand_Execute(object parametr)
        {
            var vm = DialogService.ShowOpenFileDialog(
                new OpenFileDialogViewModel()
                {
                    Filter = string.Format("{0}|*.csv", FindResourceString("CSVTableFilter")),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                });
            // Result is a nullable bool, so a cancelled or undecided dialog loads nothing.
            if (vm.Result == true)
            {
                LoadSequence(vm.FileName);
            }
        }

        /// <summary>
        /// Saves table of ids and durations of sequence to .csv file.
        /// </summary>
        public ICommand SaveSequenceCommand { get; set; }

        private void SaveSequenceCommand_Execute(object parametr)
        {
            var vm = DialogService.ShowSaveFileDialog(
                new SaveFileDialogViewModel()
                {
                    Filter = string.Format("{0}|*.csv", FindResourceString("CSVTableFilter")),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    FileName = FindResourceString("UntitledSequence"),
                    DefaultExtension = "csv"
                });
            if (vm.Result == true)
            {
                SaveSequence(vm.FileName);
            }
        }

        /// <summary>
        /// Clears entire table of current sequance.
        /// </summary>
        public ICommand ClearModeCommand { get; private set; }
        private bool ClearModeCommand_CanExecute(object parametr)
        {
            return SequenceElements.Count > 0;
        }
        private void ClearModeCommand_Executed(object parametr)
        {
            // Clears both lists so no key frame is left without an element.
            SequenceElements.Clear();
            (Mode as SequenceMode).KeyFrames.Clear();
        }

        /// <summary>
        /// Initializes new instance of <see cref="SequenceModeViewModel"/> class.
        /// </summary>
        public SequenceModeViewModel(SequenceMode mode)
        {
            _mode = mode;
            SequenceElements = new ObservableCollection<SequenceElementViewModel>();
            UploadSequenceCommand = new RelayCommand(UploadSequenceCommand_Execute, UploadSequenceCommand_CanExecute);
            LoadSequenceCommand = new RelayCommand(LoadSequenceCommand_Execute);
            SaveSequenceCommand = new RelayCommand(SaveSequenceCommand_Execute);
            ClearModeCommand = new RelayCommand(ClearModeCommand_Executed, ClearModeCommand_CanExecute);
        }

        /// <summary>
        /// Inserts a picture for 1 s at the index, in the element list and the key frames alike.
        /// </summary>
        public void InsertElement(int index, SingleModeViewModel singleMode)
        {
            // New steps last 1 second. Inserting the element and the key frame at the same index
            // keeps the two lists aligned.
            var keyframe = new SequenceModeKeyFrame() { Duration = 1 };
            // ParentSequence is set before SingleMode in the initializer, and the remove command
            // relies on it.
            SequenceElements.Insert(index, new SequenceElementViewModel(keyframe) { ParentSequence = this, SingleMode = singleMode });
            _mode.KeyFrames.Insert(index, keyframe);
        }

        public void LoadSequence(string fileName)
        {
            try
            {
                using (var parser = new TextFieldParser(fileName))
                {
                    // Uses the current UI culture's list separator, the same one SaveSequence
                    // writes, so a file reads back under the culture it was saved in.
                    var separator = CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(separator);
                    int i = 0;
                    while (!parser.EndOfData)
                    {
                        //Processing row
                        string[] fields = parser.ReadFields();
                        // Every row, the header included, must have exactly two fields. Otherwise
                        // the throw lands in the catch below.
                        if (fields.Length != 2)
                        {
                            throw new Exception();
                        }
                        // Row 0 is the header that SaveSequence writes, so it is skipped without
                        // being parsed.
                        if (i != 0)
                        {
                            int modeId = Convert.ToInt32(fields[0]);
                            // Duration is parsed with the UI culture, so "1,5" under a
                            // comma-decimal culture is 1.5 s.
                            double time = Convert.ToDouble(fields[1], CultureInfo.CurrentUICulture);
                            // Looks up the picture by ID among the main view model's modes. First
                            // throws when none matches, and the as cast gives null for a mode that
                            // is not a SingleModeViewModel.
                            var singleMode = App.MainViewModel.ModesViewModels.First(mode => mode.ModeID == modeId) as SingleModeViewModel;
                            SequenceModeKeyFrame keyframe = new SequenceModeKeyFrame()
                            {
                                ModeId = modeId
                            };
                            // Time keeps the duration within its limits.
                            var element = new SequenceElementViewModel(keyframe)
                            {
                                ParentSequence = this,
                                SingleMode = singleMode,
                                Time = time
                            };
                            // Rows are appended after any existing steps, and each is added as
                            // soon as it parses. A failing row therefore leaves the file's earlier
                            // rows in place.
                            SequenceElements.Add(element);
                            (Mode as SequenceMode).KeyFrames.Add(keyframe);
                        }
                        i++;
                    }
                    parser.Close();
                }
            }
            catch
            {
                // Any failure, from opening the file to a bad field or an unknown ID, ends loading
                // with this message.
                DialogService.ShowMessageBox(new MessageBoxViewModel(FindResourceString("LoadTableErrorInstructions"),
                                                           FindResourceString("LoadTableErrorMessage")));
            }
        }
        public void SaveSequence(string fileName)
        {
            try
            {
                var separator = CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
                using (StreamWriter file = File.CreateText(fileName))
                {
                    // Header row, which LoadSequence skips.
                    file.WriteLine("Picture ID" + separator + "Duration");
                    foreach (var item in _mode.KeyFrames)
                    {
                        // Writes one row per key frame in order. For example, ID 5 lasting 1.5 s
                        // writes 5;1,5 under a culture with ; as list separator and comma
                        // decimals.
                        file.WriteLine(string.Format(CultureInfo.CurrentUICulture, "{0}" + separator + "{1}", item.ModeId, item.Duration));
                    }
                    file.Close();
                }
            }
            catch
            {
                // Any failure to create or write the file shows this message.
                DialogService.ShowMessageBox(new MessageBoxViewModel(FindResourceString("SaveTableErrorInstructions")));
            }
        }
    }
}
