using System.Windows;

namespace Renlarix.MediaKit.Sample
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RootVisual = new SamplePage();
        }
    }
}
