/*
 * Contract for showing, closing and rebinding windows driven by view models, and for message,
 * file, scan and credential dialogs that return their results through their view models.
 */
namespace WPFControls.Service.Dialogs
{
    using System;
    using WPFControls.Service.Dialogs.ViewModels;

    public interface IDialogService
    {
        DialogDescriptor FindDescriptor(ViewModelBase viewModel);

        /// <summary>
        /// A null owner shows the window with no owner. The returned descriptor identifies the
        /// window for Close and SetViewModel.
        /// </summary>
        DialogDescriptor Show(Type dialogType, ViewModelBase viewModel, DialogDescriptor ownerDialogDescriptor = null);

        /// <summary>
        /// Blocks until the window closes and returns nothing.
        /// </summary>
        void ShowDialog(Type dialogType, ViewModelBase viewModel, DialogDescriptor ownerDialogDescriptor = null);

        void Close(DialogDescriptor descriptor);

        /// <summary>
        /// The passed descriptor is replaced and should not be used after this call.
        /// </summary>
        void SetViewModel(DialogDescriptor descriptor, ViewModelBase newViewModel);

        MessageBoxViewModel ShowMessageBox(MessageBoxViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null);

        OpenFileDialogViewModel ShowOpenFileDialog(OpenFileDialogViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null);

        SaveFileDialogViewModel ShowSaveFileDialog(SaveFileDialogViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null);

        ScanDialogViewModel ShowScanDialog(ScanDialogViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null);

        /// <summary>
        /// Выводит форму для ввода данных пользователя
        /// </summary>
        CredentialViewModel ShowCredentialDialog(CredentialViewModel viewModel, DialogDescriptor ownerDialogDescriptor = null);
    }
}
