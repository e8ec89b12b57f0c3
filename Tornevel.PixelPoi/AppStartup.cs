/*
 * Custom entry point: creates the App, loads its XAML, and runs it on an STA thread.
 */
using System;

namespace Tornevel.PixelPoi
{
    public class AppStartup
    {
        [STAThread]
        public static void Main(string[] args)
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
