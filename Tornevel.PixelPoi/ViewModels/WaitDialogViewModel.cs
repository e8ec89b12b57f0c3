/*
 * View model for a modal wait dialog bound to a running task. Progress values reported through a
 * Progress<double> are copied into TaskProgress for the view. On the dialog's first activation it
 * awaits the task and then closes the dialog; if the task faults, it closes the dialog and shows
 * an error message box instead. CanClose stays false until the task has ended.
 */
using System.Threading.Tasks;

namespace Tornevel.PixelPoi.ViewModels
{
    public class WaitDialogViewModel : WPFControls.Service.Dialogs.ViewModels.ViewModelBase
    {
        private Task _task;
        private bool _canClose;
        private string _message;
        private string _title;
        private double _taskProgress;

        public bool CanClose
        {
            get { return _canClose; }
            set { _canClose = value; OnPropertyChanged("CanClose"); }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public double TaskProgress
        {
            get { return _taskProgress; }
            set { _taskProgress = value; OnPropertyChanged("TaskProgress"); }
        }

        /// <summary>
        /// Design-time only; at run time it throws so that a dialog is never built without a task.
        /// </summary>
        public WaitDialogViewModel() : this(null, null)
        {
            if (!IsInDesignMode)
                throw new System.Exception("This constructor is for design mode only");
        }

        public WaitDialogViewModel(Task task, System.Progress<double> progress)
        {
            CanClose = false;
            _task = task;
            Message = FindResourceString("WaitDialogDefaultMessage");
            Title = FindResourceString("WaitDialogDefaultTitle");
            // Progress<T> raises ProgressChanged on the context it was created on, so a Progress
            // made on the UI thread updates TaskProgress there.
            if (progress != null)
                progress.ProgressChanged += progress_ProgressChanged;
        }

        private void progress_ProgressChanged(object sender, double e)
        {
            TaskProgress = e;
        }

        protected override void OnDialogAttached(WPFControls.Service.Dialogs.ViewModels.DialogAttachedEventArgs e)
        {
            base.OnDialogAttached(e);

            e.DialogDescriptor.Activated += DialogDescriptor_Activated;
        }

        private async void DialogDescriptor_Activated(object sender, WPFControls.Service.Dialogs.DialogEventHandlerArgs e)
        {
            // Unsubscribing first means later reactivations do not await the task or close the
            // dialog again.
            e.DialogDescriptor.Activated -= DialogDescriptor_Activated;
            try
            {
                await _task;
                // The short pause lets progress callbacks already posted to the dispatcher run
                // before the dialog closes.
                await Task.Delay(100); // proper handling of last progress messages
            }
            catch
            {
                // In both paths CanClose becomes true before Close is called. The exception itself
                // is discarded, and only the generic resource texts are shown.
                CanClose = true;

                DialogService.Close(e.DialogDescriptor);
                 DialogService.ShowMessageBox(new WPFControls.Service.Dialogs.ViewModels.MessageBoxViewModel(FindResourceString("WaitDialogProcessErrorInstructions"), FindResourceString("WaitDialogProcessErrorMessage")), null);
                return;
            }

            CanClose = true;
            DialogService.Close(e.DialogDescriptor);
        }
    }
}
