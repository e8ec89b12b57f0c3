namespace WPFControls.Service.Dialogs.ViewModels
{
    /// <summary>
    /// Custom shows the button's own text; the other values map to standard dialog buttons.
    /// </summary>
    public enum MessageBoxButtonType
    {
        Custom,

        Ok,

        Cancel,

        Retry,

        Yes,

        No,

        Close
    }

    /// <summary>
    /// Icon shown in the message box.
    /// </summary>
    public enum MessageBoxIcon
    {
        Custom,

        Warning,

        Error,

        Information,

        Shield
    }
}
