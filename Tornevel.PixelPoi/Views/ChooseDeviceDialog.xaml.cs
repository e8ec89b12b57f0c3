/*
 * Code-behind for the device-choice window; it only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tornevel.PixelPoi.Views
{
    /// <summary>
    /// Interaction logic for ChooseDeviceDialog.xaml
    /// </summary>
    public partial class ChooseDeviceDialog : WPFControls.Base.WindowBase
    {
        public ChooseDeviceDialog()
        {
            InitializeComponent();
        }
    }
}
