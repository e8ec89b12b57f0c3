namespace WPFControls.Service.Dialogs.ViewModels
{
    using System;

    /// <summary>
    /// Carries the descriptor of the window a view model has just been attached to.
    /// </summary>
    public class DialogAttachedEventArgs : EventArgs
    {
        public DialogAttachedEventArgs(DialogDescriptor dialogDescriptor)
        {
            DialogDescriptor = dialogDescriptor;
        }

        public DialogDescriptor DialogDescriptor { get; private set; }
    }
}
