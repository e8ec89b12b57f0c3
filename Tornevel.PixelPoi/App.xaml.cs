/*
 * Builds the application's folder paths once per process. At startup it sets the UI culture,
 * copies a template folder into per-user data without overwriting existing files, and registers
 * the dialog service. It then shows the main window with a new MainViewModel that stays in a
 * static property until exit disposes it. If showing the window fails, the stored culture is
 * cleared so the next start uses defaults, and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using WPFControls.Service;
using WPFControls.Service.Dialogs;

namespace Tornevel.PixelPoi
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static ViewModels.MainViewModel MainViewModel { get; private set; }
        public static IDialogService DialogService { get; private set; }

        public static string AppDataPath { get; private set; }
        public static string ProgramFilesPath { get; private set; }

        public static string ColorProfilesPath { get; private set; }
        public static string FirmwarePath { get; private set; }
        public static string ResourcesPath { get; private set; }

        static App()
        {
            AppDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tornevel", "Tornevel Pixel Utility", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            ProgramFilesPath = AppDomain.CurrentDomain.BaseDirectory;

            ColorProfilesPath = System.IO.Path.Combine(AppDataPath, "ColorProfiles");
            FirmwarePath = System.IO.Path.Combine(AppDataPath, "Firmware");
            ResourcesPath = System.IO.Path.Combine(AppDataPath, "Resources");
        }

        /// <summary>
        /// Recursive merge: each file is copied only when no file of that name exists at the
        /// destination, so files the user already has are kept. An exception stops only the
        /// directory being processed and what remains below it; files already copied stay and the
        /// caller sees no error.
        /// </summary>
        private void TryCopyDirectory(string srcDirPath, string destDirPath)
        {
            try
            {
                if (!Directory.Exists(destDirPath)) Directory.CreateDirectory(destDirPath);

                DirectoryInfo srcDir = new DirectoryInfo(srcDirPath);
                FileInfo[] srcFiles = srcDir.GetFiles();
                DirectoryInfo[] srcDirs = srcDir.GetDirectories();

                foreach (FileInfo srcFile in srcFiles)
                {
                    string destFilePath = Path.Combine(destDirPath, srcFile.Name);
                    if (!File.Exists(destFilePath)) srcFile.CopyTo(destFilePath);
                }

                foreach (DirectoryInfo srcSubDir in srcDirs)
                    TryCopyDirectory(srcSubDir.FullName, Path.Combine(destDirPath, srcSubDir.Name));
            }
            catch { }
        }

        public App()
        {
            // With a stored culture, number and date formatting use the invariant culture while UI
            // resources follow the setting; an unknown culture name makes the CultureInfo
            // constructor throw.
            if (!String.IsNullOrWhiteSpace(Tornevel.PixelPoi.Properties.Settings.Default.Culture))
            {
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Tornevel.PixelPoi.Properties.Settings.Default.Culture);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Gives every FrameworkElement the current UI culture as its default Language, so
            // bindings format with it; this must run before any window is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name)));
            
            ServiceProvider.Register<IDialogService, WPFControls.Service.Dialogs.DialogService>(true);

            // Registration comes first because GetService resolves the type registered on the
            // previous line.
            DialogService = ServiceProvider.GetService<IDialogService>();

            // Runs before the main window opens, so template content is already in the data folder
            // when the view model starts.
            this.TryCopyDirectory(System.IO.Path.Combine(ProgramFilesPath, "Template"), AppDataPath);

            try
            {
                // The view model is stored before Show runs so that OnExit can dispose it.
                DialogService.Show(typeof(Views.MainWindow), MainViewModel = new ViewModels.MainViewModel(), null);
            }
            catch
            {
                // The stored culture is cleared for the next start, and the error still ends the
                // program.
                Tornevel.PixelPoi.Properties.Settings.Default.Culture = string.Empty;
                Tornevel.PixelPoi.Properties.Settings.Default.Save();
                throw;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            MainViewModel.Dispose();
            base.OnExit(e);
        }
    }
}
