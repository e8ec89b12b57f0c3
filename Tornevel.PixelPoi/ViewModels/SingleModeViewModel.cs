using Tornevel.PixelPoi.Models;
using Tornevel.PixelPoi.Views;
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;

namespace Tornevel.PixelPoi.ViewModels
{
    /// <summary>
    /// Represents view model of mode type 'Picture'.
    /// </summary>
    public class SingleModeViewModel : ModeViewModel
    {
        private SingleMode _mode;
        private BitmapSource _modeImage;
        private bool _hasProblem;

        public override Mode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// The picture as the selected device shows it; null when the mode has no picture.
        /// </summary>
        public BitmapSource ModeImage
        {
            get { return _modeImage; }
            set { _modeImage = value; OnPropertyChanged("ModeImage"); }
        }

        /// <summary>
        /// Set when the picture could not be converted for the device on the last upload.
        /// </summary>
        public bool HasProblem
        {
            get { return _hasProblem; }
            set { _hasProblem = value; OnPropertyChanged("HasProblem"); }
        }

        public int BrightnessFactor
        {
            get { return _mode.BrightnessFactor; }
            set { _mode.BrightnessFactor = value; OnPropertyChanged("BrightnessFactor"); }
        }

        public double StretchMultiplier
        {
            get { return _mode.StretchMultiplier; }
            set { _mode.StretchMultiplier = value; OnPropertyChanged("StretchMultiplier"); }
        }

        public bool EnhanceColors
        {
            get { return _mode.EnhanceColors; }
            set { _mode.EnhanceColors = value; OnPropertyChanged("EnhanceColors"); }
        }

        public ICommand LoadImageCommand { get; private set; }
        public ICommand FromTextCommand { get; private set; }

        public SingleModeViewModel(SingleMode mode)
        {
            _mode = mode;
            LoadImageCommand = new RelayCommand(LoadImageCommand_Executed);
            FromTextCommand = new RelayCommand(FromTextCommand_Executed);
        }

        public void UpdateModeImage()
        {
            // Rendered for the currently selected device, so a device change needs another call to
            // match.
            ModeImage = _mode.BitmapProvider == null ? null : _mode.BitmapProvider.GetBitmap(MainViewModel.HardwareViewModel.SelectedDevice);
        }

        private void LoadImageCommand_Executed(object parametr)
        {
            // The resource text is the label; the part after the pipe is the pattern list.
            var dialog = DialogService.ShowOpenFileDialog(new OpenFileDialogViewModel() { Filter = FindResourceString("ImageFilter") + "|*.png;*.bmp;*.jpg;*.jpeg;*.gif" });
            if (dialog.Result == true)
            {
                // OnLoad reads the whole file now, so the file is not kept open.
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(dialog.FileName, UriKind.Absolute);
                image.EndInit();
                // Replaces any provider the mode had, a text provider included.
                _mode.BitmapProvider = new ImageFromImageProvider() { SourceImage = image };
                UpdateModeImage();
            }
        }

        private void FromTextCommand_Executed(object parametr)
        {
            var fromText = new FromTextViewModel();
            // For other providers the dialog starts from its own default provider.
            if (_mode.BitmapProvider is ImageFromTextProvider)
                fromText.ImageFromTextProvider = (ImageFromTextProvider)((ImageFromTextProvider)_mode.BitmapProvider).Clone();
            // Owned by the main window's dialog rather than this view model's.
            DialogService.ShowDialog(typeof(FromTextDialog), fromText, DialogService.FindDescriptor(App.MainViewModel));
            if (fromText.Save)
            {
                _mode.BitmapProvider = fromText.ImageFromTextProvider;
                UpdateModeImage();
            }
        }
    }
}
