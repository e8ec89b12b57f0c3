// Stand-in for the file dialogs of the Ookii.Dialogs.Wpf package, which is not served here. Only
// the members DialogService calls; both hand on to WPF's own Microsoft.Win32 file dialogs.
namespace Ookii.Dialogs.Wpf
{
    using System.Windows;

    public class VistaOpenFileDialog
    {
        public bool CheckFileExists { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        public string Filter { get; set; }

        public bool RestoreDirectory { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }

        public bool? ShowDialog(Window owner)
        {
            // FileName is not passed on, so a preset name is not shown in this stub, unlike Ookii,
            // which starts the dialog with it.
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = CheckFileExists,
                Multiselect = Multiselect,
                InitialDirectory = InitialDirectory,
                Title = Title,
                Filter = Filter,
                RestoreDirectory = RestoreDirectory
            };

            var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            FileName = dialog.FileName;
            FileNames = dialog.FileNames;
            return result;
        }
    }

    public class VistaSaveFileDialog
    {
        public bool CheckFileExists { get; set; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        public string Filter { get; set; }

        public bool AddExtension { get; set; }

        public bool CheckPathExists { get; set; }

        public string FileName { get; set; }

        public string DefaultExt { get; set; }

        public bool RestoreDirectory { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                CheckFileExists = CheckFileExists,
                InitialDirectory = InitialDirectory,
                Title = Title,
                Filter = Filter,
                AddExtension = AddExtension,
                CheckPathExists = CheckPathExists,
                FileName = FileName,
                DefaultExt = DefaultExt,
                RestoreDirectory = RestoreDirectory
            };

            var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            FileName = dialog.FileName;
            return result;
        }
    }
}
