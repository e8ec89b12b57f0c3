namespace WPFControls.Base
{
    using System.Windows;

    /// <summary>
    /// Common base of the program's windows.
    /// </summary>
    public class WindowBase : Window
    {
    }
}
