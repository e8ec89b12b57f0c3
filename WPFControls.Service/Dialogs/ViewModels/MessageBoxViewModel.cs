/*
 * Describes a message box, meaning its text, icon and ordered buttons, and after display the
 * button the user chose. The constructors leave WindowTitle null and leave Buttons null when none
 * are passed. DialogService.ShowMessageBox fills those defaults, turns each button and the icon
 * into task dialog values through MessageBoxExtensions, then maps the clicked button back by its
 * index into ResultButton and Result.
 */
namespace WPFControls.Service.Dialogs.ViewModels
{
    using System.Collections.Generic;

    /// <summary>
    /// Contents of a message box and, once shown, the button the user chose.
    /// </summary>
    public class MessageBoxViewModel
    {
        /// <summary>
        /// These static arrays are shared by every view model that uses them, so a chosen
        /// ResultButton may be one of these same instances.
        /// </summary>
        public static readonly IEnumerable<MessageBoxButton> OkButton = new[] { new MessageBoxButton(MessageBoxButtonType.Ok) };

        public static readonly IEnumerable<MessageBoxButton> OkCancelButtons = new[] { new MessageBoxButton(MessageBoxButtonType.Ok), new MessageBoxButton(MessageBoxButtonType.Cancel) };

        public MessageBoxViewModel(string mainInstructions, string content = null, string footer = null, IEnumerable<MessageBoxButton> buttons = null, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            MainInstructions = mainInstructions;
            Content = content;
            Footer = footer;
            Buttons = buttons;
            Icon = icon;
        }

        /// <summary>
        /// Takes the same four arguments as the full constructor without a button list, but passes
        /// OkButton explicitly instead of leaving Buttons null.
        /// </summary>
        public MessageBoxViewModel(string mainInstructions, string content, string footer, MessageBoxIcon icon)
            : this(mainInstructions, content, footer, OkButton, icon)
        {
        }

        /// <summary>
        /// Order matters: ShowMessageBox adds buttons in this order and reads the result back by
        /// index.
        /// </summary>
        public IEnumerable<MessageBoxButton> Buttons { get; set; }

        public string WindowTitle { get; set; }

        public string MainInstructions { get; set; }

        public string Content { get; set; }

        public string Footer { get; set; }

        public MessageBoxIcon Icon { get; set; }

        public MessageBoxButton ResultButton { get; set; }

        /// <summary>
        /// Before display this holds the enum default, Custom, and ResultButton is still null.
        /// </summary>
        public MessageBoxButtonType Result { get; set; }
    }

    /// <summary>
    /// A message box button: a standard type, or Custom with its own text.
    /// </summary>
    public class MessageBoxButton
    {
        public MessageBoxButton(MessageBoxButtonType type, string customText = null)
        {
            Type = type;
            CustomText = customText;
        }

        public MessageBoxButtonType Type { get; private set; }

        /// <summary>
        /// Read only when Type is Custom; ShowMessageBox ignores it for standard buttons.
        /// </summary>
        public string CustomText { get; private set; }
    }

    /// <summary>
    /// Maps the message box types to the task dialog's.
    /// </summary>
    public static class MessageBoxExtensions
    {
        public static Ookii.Dialogs.Wpf.ButtonType GetOokiiButtonType(this MessageBoxButtonType type)
        {
            switch (type)
            {
                case MessageBoxButtonType.Ok: return Ookii.Dialogs.Wpf.ButtonType.Ok;
                case MessageBoxButtonType.Cancel: return Ookii.Dialogs.Wpf.ButtonType.Cancel;
                case MessageBoxButtonType.Retry: return Ookii.Dialogs.Wpf.ButtonType.Retry;
                case MessageBoxButtonType.Yes: return Ookii.Dialogs.Wpf.ButtonType.Yes;
                case MessageBoxButtonType.No: return Ookii.Dialogs.Wpf.ButtonType.No;
                case MessageBoxButtonType.Close: return Ookii.Dialogs.Wpf.ButtonType.Close;
                // Custom falls to the default here, though ShowMessageBox builds custom buttons
                // from their text and never calls this for them.
                default: return Ookii.Dialogs.Wpf.ButtonType.Custom;
            }
        }

        public static Ookii.Dialogs.Wpf.TaskDialogIcon GetOokiiIcon(this MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Warning: return Ookii.Dialogs.Wpf.TaskDialogIcon.Warning;
                case MessageBoxIcon.Error: return Ookii.Dialogs.Wpf.TaskDialogIcon.Error;
                case MessageBoxIcon.Information: return Ookii.Dialogs.Wpf.TaskDialogIcon.Information;
                case MessageBoxIcon.Shield: return Ookii.Dialogs.Wpf.TaskDialogIcon.Shield;
                // Question has no case, so it lands here with Custom and maps to the task dialog's
                // Custom icon.
                default: return Ookii.Dialogs.Wpf.TaskDialogIcon.Custom;
            }
        }
    }

    /// <summary>
    /// Custom shows the button's own text; the other values map to standard dialog buttons.
    /// </summary>
    public enum MessageBoxButtonType
    {
        /// <summary>
        /// As the first member, value 0, this is the default of any unset MessageBoxButtonType.
        /// </summary>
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

        Shield,

        Question
    }
}
