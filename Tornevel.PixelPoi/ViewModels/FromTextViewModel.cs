/*
 * Backs a dialog that renders text into a preview bitmap for the selected device. Each editable
 * property passes straight through to a shared ImageFromTextProvider: its setter stores the value
 * there and raises PropertyChanged. The view model's own handler for that event then regenerates
 * PreviewImage. The save command sets Save and closes the dialog, so the caller can read the flag
 * afterwards. Attaching the dialog again clears the flag and refreshes the preview.
 */
using Tornevel.PixelPoi.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFControls.Service.Commands;
using WPFControls.Service.Dialogs.ViewModels;

namespace Tornevel.PixelPoi.ViewModels
{
    public class FromTextViewModel : ViewModelBase
    {
        private BitmapSource _previewImage;

        public ImageFromTextProvider ImageFromTextProvider { get; set; }
        /// <summary>
        /// True only after the save command has run. It is cleared in the constructor and on each
        /// dialog attach.
        /// </summary>
        public bool Save { get; set; }

        public BitmapSource PreviewImage
        {
            get { return _previewImage; }

            set
            {
                _previewImage = value;
                OnPropertyChanged("PreviewImage");
            }
        }

        public List<FontFamily> FontsList { get; private set; }
        /// <summary>
        /// The getter builds a new FontFamily from the stored font name on every read, so only the
        /// name is kept in the provider.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            { 
                return new FontFamily(ImageFromTextProvider.FontName);
            }
            set
            {
                ImageFromTextProvider.FontName = value.Source;
                OnPropertyChanged("FontFamily");
            }
        }
        public double FontSize
        {
            get
            { 
                return ImageFromTextProvider.FontSize;
            }
            set
            {
                // Sizes below 1 are rejected before they reach the provider, so a size set through
                // this property is never under 1.
                if (value < 1)
                {
                    throw new ArgumentException();
                }
                ImageFromTextProvider.FontSize = value;
                OnPropertyChanged("FontSize");
            }
        }
        public Color TextColor
        {
            get
            { 
                return ImageFromTextProvider.TextColor;
            }
            set
            {
                ImageFromTextProvider.TextColor = value;
                OnPropertyChanged("TextColor");
            }
        }
        public Color BackgroundColor
        {
            get 
            { 
                return ImageFromTextProvider.BackgroundColor;
            }
            set
            {
                ImageFromTextProvider.BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        public string Text
        {
            get 
            { 

                return ImageFromTextProvider.Text;
            }
            set
            {
                ImageFromTextProvider.Text = value;
                OnPropertyChanged("Text");
            }
        }
        public double OffsetX
        {
            get
            { 
                return ImageFromTextProvider.OffsetX;
            }
            set
            {
                ImageFromTextProvider.OffsetX = value;
                OnPropertyChanged("OffsetX");
            }
        }
        public double OffsetY
        {
            get
            {
                return ImageFromTextProvider.OffsetY;
            }
            set
            {
                ImageFromTextProvider.OffsetY = value;
                OnPropertyChanged("OffsetY");
            }
        }
        public bool FlipX
        {
            get 
            { 
                return ImageFromTextProvider.FlipX;
            }
            set
            {
                ImageFromTextProvider.FlipX = value;
                OnPropertyChanged("FlipX");
            }
        }

        public bool FlipY
        {
            get 
            { 
                return ImageFromTextProvider.FlipY;
            }
            set
            {
                ImageFromTextProvider.FlipY = value;
                OnPropertyChanged("FlipY");
            }
        }

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Save is set before closing, so the flag is already true when the dialog closes.
        /// </summary>
        private void SaveCommand_Executed(object parametr)
        {
            Save = true;
            DialogService.Close(DialogService.FindDescriptor(this));
        }

        public FromTextViewModel()
        {
            ImageFromTextProvider = new ImageFromTextProvider();
            SaveCommand = new RelayCommand(SaveCommand_Executed);
            FontsList = Fonts.SystemFontFamilies.ToList();
            // This runs before the PropertyChanged handler is attached, so it triggers no preview
            // update. The explicit UpdatePreview call below renders the first preview once.
            FontFamily = FontsList.Find(o => o.Source == "Arial");
            Save = false;
            UpdatePreview();
            // The handler is subscribed last, so every later change made through these setters
            // re-renders the preview.
            PropertyChanged += FromTextViewModel_PropertyChanged;
        }

        protected override void OnDialogAttached(DialogAttachedEventArgs e)
        {
            // Each attach clears the earlier result and re-renders, because the selected device is
            // read afresh at render time.
            Save = false;
            UpdatePreview();
        }

        private void FromTextViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Skipping PreviewImage is required. UpdatePreview sets that property, and its change
            // notification would otherwise call UpdatePreview again without end.
            if (e.PropertyName == "PreviewImage")
            {
                return;
            }

            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // The bitmap depends on the device currently selected in
            // MainViewModel.HardwareViewModel, which is read on each call.
            PreviewImage = ImageFromTextProvider.GetBitmap(MainViewModel.HardwareViewModel.SelectedDevice);
        }
    }
}
