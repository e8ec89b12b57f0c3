namespace WPFControls.Service.Dialogs
{
    using System;

    /// <summary>
    /// Carries the descriptor whose window raised the event.
    /// </summary>
    public class DialogEventHandlerArgs : EventArgs
    {
        public DialogEventHandlerArgs(DialogDescriptor dialogDescriptor)
        {
            DialogDescriptor = dialogDescriptor;
        }

        public DialogDescriptor DialogDescriptor { get; private set; }
    }
}
