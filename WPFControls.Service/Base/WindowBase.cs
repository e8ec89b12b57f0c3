namespace WPFControls.Base
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Common base of the program's windows. While CanClose is false the window refuses to close.
    /// </summary>
    public class WindowBase : Window
    {
        public static readonly DependencyProperty CanCloseProperty =
            DependencyProperty.Register("CanClose", typeof(bool), typeof(WindowBase), new PropertyMetadata(true));

        public bool CanClose
        {
            get { return (bool)GetValue(CanCloseProperty); }
            set { SetValue(CanCloseProperty, value); }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!CanClose)
                e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
