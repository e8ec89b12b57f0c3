namespace Tornevel.PixelPoi.Views
{
    /// <summary>
    /// Interaction logic for InfoDialog.xaml
    /// </summary>
    public partial class InfoDialog : WPFControls.Base.WindowBase
    {
        public InfoDialog()
        {
            InitializeComponent();
        }
    }
}
