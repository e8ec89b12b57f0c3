/*
 * Describes a dialog handle that exposes its view model and raises Loaded, Unloaded, Closing,
 * Activated and Deactivated events carrying DialogEventHandlerArgs.
 */
namespace WPFControls.Service.Dialogs
{
    using System;
    using WPFControls.Service.Dialogs.ViewModels;

    public interface IDialogDescriptor
    {
        ViewModelBase ViewModel { get; }

        event EventHandler<DialogEventHandlerArgs> Loaded;

        event EventHandler<DialogEventHandlerArgs> Unloaded;

        event EventHandler<DialogEventHandlerArgs> Closing;

        event EventHandler<DialogEventHandlerArgs> Activated;

        event EventHandler<DialogEventHandlerArgs> Deactivated;
    }
}
