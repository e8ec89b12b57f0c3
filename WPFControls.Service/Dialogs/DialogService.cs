/*
 * Shows WPF windows and standard dialogs for view models, and keeps a registry of the windows it
 * opened. ShowBase creates a window from a Type and binds it to a view model. It then registers a
 * DialogDescriptor that pairs the two and notifies the view model. Show, ShowDialog and Close run
 * that work on the dispatcher captured at construction. Each registered window's Unloaded event
 * removes its descriptor, so the set tracks the windows that are still open. Message, file, scan
 * and credential dialogs run directly on the calling thread through Ookii, WIA and a custom
 * window, and report their outcome in the view model they were passed.
 */
namespace WPFControls.Service.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using WPFControls.Service.Dialogs.ViewModels;
    using WPFControls.Service.Dialogs.Views;

    public class DialogService : IDialogService
    {
        /// <summary>
        /// The unchecked cast stores a value above int.MaxValue as a negative int, so it can be
        /// compared with COMException.ErrorCode in ShowScanDialog.
        /// </summary>
        private const int ScannerNotFoundErrorCode = unchecked((int)0x80210015);

        /// <summary>
        /// Descriptors of the windows shown through this service. Close, Deregister and ShowBase
        /// check membership here, and an entry leaves when Deregister runs, either directly or from
        /// a window's Unloaded event.
        /// </summary>
        private HashSet<DialogDescriptor> _dialogDescriptors;

        /// <summary>
        /// Captured from the thread that runs the constructor, so the service must be created on
        /// the UI thread for Show, ShowDialog and Close to do their window work there.
        /// </summary>
        private Dispatcher _uiDispatcher;

        public DialogService()
        {
            _dialogDescriptors = new HashSet<DialogDescriptor>();
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Returns null when the view is not registered. SingleOrDefault throws
        /// InvalidOperationException if two registered descriptors share one view; SetViewModel
        /// avoids this by deregistering the old descriptor before registering its replacement.
        /// </summary>
        public DialogDescriptor FindDescriptor(FrameworkElement view)
        {
            return _dialogDescriptors.SingleOrDefault(descriptor => descriptor.View == view);
        }

        /// <summary>
        /// Subscribing to Unloaded makes the window remove its own descriptor when it unloads, so
        /// callers need not deregister after it closes.
        /// </summary>
        public void Register(DialogDescriptor descriptor)
        {
            _dialogDescriptors.Add(descriptor);
            descriptor.View.Unloaded += View_Unloaded;
        }

        /// <summary>
        /// Throws if the descriptor is not in the set, and that includes a null descriptor. The
        /// handler is detached before removal so it cannot fire for a view that is no longer
        /// tracked.
        /// </summary>
        public void Deregister(DialogDescriptor descriptor)
        {
            if (!CheckDescriptor(descriptor))
            {
                throw new ArgumentOutOfRangeException("Descriptor is not registered");
            }

            descriptor.View.Unloaded -= View_Unloaded;

            _dialogDescriptors.Remove(descriptor);
        }

        /// <summary>
        /// Finds the descriptor by the unloaded view; if no descriptor is registered for that view,
        /// Deregister throws ArgumentOutOfRangeException from inside the event.
        /// </summary>
        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            var descriptor = FindDescriptor(sender as FrameworkElement);
            Deregister(descriptor);
        }

        private bool CheckDescriptor(DialogDescriptor descriptor)
        {
            return _dialogDescriptors.Contains(descriptor);
        }

        /// <summary>
        /// Precondition: an owner, when given, must already be registered. Register runs before
        /// OnDialogAttachedInternal, so during that notification FindDescriptor(viewModel) already
        /// returns the new descriptor. The window itself is shown later by the caller.
        /// </summary>
        private DialogDescriptor ShowBase(Type dialogType, ViewModelBase viewModel, DialogDescriptor ownerDialogDescriptor)
        {
            if (ownerDialogDescriptor != null && !CheckDescriptor(ownerDialogDescriptor))
            {
                throw new ArgumentException("Specified dialog descriptor is not registered");
            }

            var window = CreateWindowInstance(dialogType);

            window.DataContext = viewModel;

            if (ownerDialogDescriptor != null)
            {
                window.Owner = ownerDialogDescriptor.View;
            }

            var descriptor = new DialogDescriptor(window, viewModel);

            Register(descriptor);

            viewModel.OnDialogAttachedInternal(new DialogAttachedEventArgs(descriptor));

            return descriptor;
        }

        #region IDialogService Members

        /// <summary>
        /// Returns only the first match. A view model shared by several windows has one descriptor
        /// per window, and FindDescriptors returns all of them.
        /// </summary>
        public DialogDescriptor FindDescriptor(ViewModelBase viewModel)
        {
            return _dialogDescriptors.FirstOrDefault(d => d.ViewModel == viewModel);
        }

        public IEnumerable<DialogDescriptor> FindDescriptors(ViewModelBase viewModel)
        {
            return _dialogDescriptors.Where(descriptor => descriptor.ViewModel == viewModel);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the descriptor set inside the lambda is assigned
        /// before it is returned. View.Show returns without waiting for the window to close.
        /// </summary>
        public DialogDescriptor Show(Type dialogType, ViewModelBase viewModel, DialogDescriptor ownerDialogDescriptor)
        {
            DialogDescriptor descriptor = null;

            _uiDispatcher.Invoke(() =>
            {
                descriptor = ShowBase(dialogType, viewModel, ownerDialogDescriptor);
                descriptor.View.Show();
            });

            return descriptor;
        }

        /// <summary>
        /// ShowDialog blocks inside Invoke until the window closes, so this method returns only
        /// after the dialog has ended; no descriptor is handed back.
        /// </summary>
        public void ShowDialog(Type dialogType, ViewModelBase viewModel, DialogDescriptor ownerDialogDescriptor)
        {
            _uiDispatcher.Invoke(() =>
            {
                var descriptor = ShowBase(dialogType, viewModel, ownerDialogDescriptor);
                descriptor.View.ShowDialog();
            });
        }

        /// <summary>
        /// The registration check runs on the UI thread, and an exception thrown there surfaces
        /// from Invoke to the caller. This method does not remove the descriptor; removal is left
        /// to the Unloaded handler that Register attached.
        /// </summary>
        public void Close(DialogDescriptor descriptor)
        {
            _uiDispatcher.Invoke(() =>
            {
                if (!CheckDescriptor(descriptor))
                {
                    throw new ArgumentException("Specified dialog descriptor is not registered");
                }

                descriptor.View.Close();
            });
        }

        /// <summary>
        /// Swaps the view model of an open window without going through the dispatcher. The passed
        /// descriptor is deregistered and replaced by a new one, so callers must look the window up
        /// again, for example with FindDescriptor(newViewModel). Throws if the descriptor is not
        /// registered.
        /// </summary>
        public void SetViewModel(DialogDescriptor descriptor, ViewModelBase newViewModel)
        {
            var view = descriptor.View;

            Deregister(descriptor);

            view.DataContext = newViewModel;

            Register(new DialogDescriptor(view, newViewModel));
        }

        /// <summary>
        /// Runs on the calling thread and does not touch the registry; the owner descriptor only
        /// supplies the parent window.
        /// </summary>
        public OpenFileDialogViewModel ShowOpenFileDialog(OpenFileDialogViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null)
        {
            var dialog = new Ookii.Dialogs.Wpf.VistaOpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = viewModel.Multiselect,
                InitialDirectory = viewModel.InitialDirectory,
                Title = viewModel.WindowTitle,
                Filter = viewModel.Filter,
                RestoreDirectory = true
            };

	        // A folder for which Directory.Exists is false, including a null or empty path, is
	        // cleared so the dialog is never given a nonexistent initial folder.
	        if (!Directory.Exists(dialog.InitialDirectory))
		        dialog.InitialDirectory = null;

            bool? result = dialog.ShowDialog(ownerDialogDescriptor?.View);
            // On cancel, or when there is no result, the view model comes back unchanged and
            // Result keeps its earlier value. Result, FileName and FileNames are written only when
            // the user accepts.
            if (!(result ?? false))
            {
                return viewModel;
            }

            viewModel.Result = result;
            viewModel.FileName = dialog.FileName;
            viewModel.FileNames = dialog.FileNames;

            return viewModel;
        }

        public SaveFileDialogViewModel ShowSaveFileDialog(SaveFileDialogViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null)
        {
            var dialog = new Ookii.Dialogs.Wpf.VistaSaveFileDialog
            {
                CheckFileExists = false,
                InitialDirectory = viewModel.InitialDirectory,
                Title = viewModel.WindowTitle,
                Filter = viewModel.Filter,
                AddExtension = true,
                CheckPathExists = true,
                FileName = viewModel.FileName,
                DefaultExt = viewModel.DefaultExtension,
                RestoreDirectory = true
            };

	        if (!Directory.Exists(dialog.InitialDirectory))
		        dialog.InitialDirectory = null;

            bool? result = dialog.ShowDialog(ownerDialogDescriptor?.View);
            // Follows the same cancel rule as the open dialog: only an accepted save writes Result
            // and the chosen FileName. Through AddExtension, that FileName may have gained
            // DefaultExt.
            if (!(result ?? false))
            {
                return viewModel;
            }

            viewModel.Result = result;
            viewModel.FileName = dialog.FileName;

            return viewModel;
        }

        public MessageBoxViewModel ShowMessageBox(MessageBoxViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null)
        {
            var dialog = new Ookii.Dialogs.Wpf.TaskDialog();

            // A null button list defaults to OkButton, and that default is written back to the
            // view model.
            if (viewModel.Buttons == null)
            {
                viewModel.Buttons = MessageBoxViewModel.OkButton;
            }

            // A null title becomes the entry assembly's name; an empty or whitespace title is
            // replaced by a single space.
            if (viewModel.WindowTitle == null)
            {
                viewModel.WindowTitle = Assembly.GetEntryAssembly().GetName().Name;
            }
            else if (string.IsNullOrWhiteSpace(viewModel.WindowTitle))
            {
                viewModel.WindowTitle = " ";
            }

            // Buttons are added in the view model's order, which is what lets the clicked button's
            // index in dialog.Buttons map back to viewModel.Buttons below.
            foreach (var button in viewModel.Buttons)
            {
                if (button.Type != MessageBoxButtonType.Custom)
                {
                    dialog.Buttons.Add(new Ookii.Dialogs.Wpf.TaskDialogButton(button.Type.GetOokiiButtonType()));
                }
                else
                {
                    dialog.Buttons.Add(new Ookii.Dialogs.Wpf.TaskDialogButton(button.CustomText));
                }
            }

            dialog.WindowTitle = viewModel.WindowTitle;
            dialog.MainInstruction = viewModel.MainInstructions;
            dialog.Content = viewModel.Content;
            dialog.Footer = viewModel.Footer;
            dialog.MainIcon = viewModel.Icon.GetOokiiIcon();
            dialog.CenterParent = true;

            // Unlike the other dialog methods, a null result returns null instead of the view
            // model.
            var dialogResult = dialog.ShowDialog(ownerDialogDescriptor?.View);
            if (dialogResult == null)
                return null;

            // Example: with Buttons [Yes, No], clicking No gives index 1, so ResultButton is the
            // No entry and Result is its Type. A Custom button yields a Result of Custom and is
            // told apart from other custom buttons only through ResultButton.
            var buttonIndex = dialog.Buttons.IndexOf(dialogResult);
            var resultButton = viewModel.Buttons.ElementAt(buttonIndex);
            viewModel.ResultButton = resultButton;
            viewModel.Result = resultButton.Type;

            return viewModel;
        }

        /// <summary>
        /// Acquires one image through the WIA common dialog on the calling thread; the owner
        /// descriptor is not used.
        /// </summary>
        public ScanDialogViewModel ShowScanDialog(ScanDialogViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null)
        {
            try
            {
                var manager = new WIA.CommonDialog();
                var wImageFile = manager.ShowAcquireImage(WIA.WiaDeviceType.ScannerDeviceType, WIA.WiaImageIntent.ColorIntent, WIA.WiaImageBias.MaximizeQuality, "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}", false, true, false);
                // A cancelled acquisition returns no image and leaves the view model unchanged.
                if (wImageFile == null)
                    return viewModel;
                // The image file's bytes are wrapped in a MemoryStream and decoded into a
                // BitmapFrame, which becomes ImageSource.
                var data = wImageFile.FileData.BinaryData as byte[];
                var ms = new MemoryStream(data);
                viewModel.ImageSource = BitmapFrame.Create(ms);
            }
            catch (COMException ex)
            {
                // COM failures are not rethrown. The not-found code gets its own error box and any
                // other COM failure gets a general one, and the view model is returned with
                // ImageSource untouched. Exceptions of other types propagate to the caller.
                if (ex.ErrorCode == ScannerNotFoundErrorCode)
                    ShowMessageBox(new MessageBoxViewModel("Сканер не найден", "Проверьте подключение сканера к компьютеру", null, MessageBoxViewModel.OkButton, MessageBoxIcon.Error));
                else
                    ShowMessageBox(new MessageBoxViewModel("Ошибка при сканировании", "Во время сканирования произошла ошибка. Проверьте подключение сканера к компьютеру и попробуйте ещё раз", null, MessageBoxViewModel.OkButton, MessageBoxIcon.Error));
            }

            return viewModel;
        }

        /// <summary>
        /// Выводит форму для ввода данных пользователя
        /// </summary>
        public CredentialViewModel ShowCredentialDialog(CredentialViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null)
        {
            // The credentials window is shown modally. Accept is copied back in every case, while
            // the user name and password are copied back only on acceptance and are otherwise set
            // to null.
            var dialog = new CredentialsDialog();
            dialog.Owner = ownerDialogDescriptor != null ? ownerDialogDescriptor.View : null;
            dialog.UserName = viewModel.UserName;
            dialog.Password = viewModel.Password;
            dialog.ShowDialog();

            viewModel.Accept = dialog.Accept;
            if (dialog.Accept)
            {
                viewModel.UserName = dialog.UserName;
                viewModel.Password = dialog.Password;
            }
            else
            {
                viewModel.UserName = null;
                viewModel.Password = null;
            }

            return viewModel;
        }
        #endregion IDialogService Members

        /// <summary>
        /// dialogType needs a public parameterless constructor and must derive from Window;
        /// otherwise Activator or the cast throws.
        /// </summary>
        private Window CreateWindowInstance(Type dialogType)
        {
            return (Window)Activator.CreateInstance(dialogType);
        }
    }
}
