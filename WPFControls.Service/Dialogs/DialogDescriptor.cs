namespace WPFControls.Service.Dialogs
{
    using System;
    using System.Windows;
    using WPFControls.Service.Dialogs.ViewModels;

    /// <summary>
    /// Pairs a window with its view model and raises the window's lifecycle events as its own.
    /// </summary>
    public class DialogDescriptor : IDialogDescriptor
    {
        public DialogDescriptor(Window view, ViewModelBase viewModel)
        {
            View = view;
            ViewModel = viewModel;

            // Raise reads the event when the window fires, so handlers added after construction
            // still run; the sender is the descriptor, not the window.
            view.Loaded += (sender, e) => Raise(Loaded);
            view.Unloaded += (sender, e) => Raise(Unloaded);
            view.Closing += (sender, e) => Raise(Closing);
            view.Activated += (sender, e) => Raise(Activated);
            view.Deactivated += (sender, e) => Raise(Deactivated);
        }

        public Window View { get; private set; }

        public ViewModelBase ViewModel { get; private set; }

        public event EventHandler<DialogEventHandlerArgs> Loaded;

        public event EventHandler<DialogEventHandlerArgs> Unloaded;

        public event EventHandler<DialogEventHandlerArgs> Closing;

        public event EventHandler<DialogEventHandlerArgs> Activated;

        public event EventHandler<DialogEventHandlerArgs> Deactivated;

        private void Raise(EventHandler<DialogEventHandlerArgs> handler)
        {
            // Each raise gets new arguments naming this descriptor.
            handler?.Invoke(this, new DialogEventHandlerArgs(this));
        }
    }
}
