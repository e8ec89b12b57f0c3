namespace Tornevel.PixelPoi.Views
{
    /// <summary>
    /// Interaction logic for FromTextDialog.xaml
    /// </summary>
    public partial class FromTextDialog : WPFControls.Base.WindowBase
    {
        public FromTextDialog()
        {
            InitializeComponent();
        }
    }
}
