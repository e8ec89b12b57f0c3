namespace WPFControls.Service.Dialogs.ViewModels
{
    /// <summary>
    /// Settings and result of the open-file dialog; Result stays null until a file is chosen.
    /// </summary>
    public class OpenFileDialogViewModel
    {
        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public string WindowTitle { get; set; }

        public string Filter { get; set; }

        public bool? Result { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }
    }

    /// <summary>
    /// Settings and result of the save-file dialog; Result stays null until a file is chosen.
    /// </summary>
    public class SaveFileDialogViewModel
    {
        public string InitialDirectory { get; set; }

        public string WindowTitle { get; set; }

        public string Filter { get; set; }

        public string FileName { get; set; }

        public string DefaultExtension { get; set; }

        public bool? Result { get; set; }
    }

    /// <summary>
    /// Result of the scan dialog.
    /// </summary>
    public class ScanDialogViewModel
    {
        public System.Windows.Media.ImageSource ImageSource { get; set; }
    }

    /// <summary>
    /// User name and password asked by the credential dialog; Accept tells whether it was confirmed.
    /// </summary>
    public class CredentialViewModel
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool Accept { get; set; }
    }
}
