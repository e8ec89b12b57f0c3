namespace WPFControls.Service.Dialogs.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Base of every view model: change notification, the dialog service and the application's
    /// string resources.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected static IDialogService DialogService
        {
            get { return ServiceProvider.GetService<IDialogService>(); }
        }

        public bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        /// <summary>
        /// Looks the key up in the application's resources; null when it is missing.
        /// </summary>
        public static string FindResourceString(string key)
        {
            return Application.Current?.TryFindResource(key) as string;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called once the dialog service has shown this view model in a window and registered it.
        /// </summary>
        protected virtual void OnDialogAttached(DialogAttachedEventArgs e)
        {
        }

        internal void OnDialogAttachedInternal(DialogAttachedEventArgs e)
        {
            OnDialogAttached(e);
        }

        public virtual void Dispose()
        {
        }
    }
}
