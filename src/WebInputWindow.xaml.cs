using System.Windows;
using System.Windows.Controls;

namespace Renlarix.MediaKit.Sample
{
    public partial class WebInputWindow : ChildWindow
    {
        public WebInputWindow()
        {
            InitializeComponent();
        }

        public string URL
        {
            get
            {
                return urlTextBox.Text;
            }
            set
            {
                urlTextBox.Text = value;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
