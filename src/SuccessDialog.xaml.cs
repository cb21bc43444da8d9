using System.Windows;
using System.Windows.Media;

namespace JalbeNex
{
    /// <summary>
    /// Reports a finished Program, Save As, Open or Clear All with the logo and a message.
    /// </summary>
    public partial class SuccessDialog : Window
    {
        public SuccessDialog(string title, string message, ImageSource logo)
        {
            InitializeComponent();
            Title = title;
            MessageText.Text = message;
            LogoImage.Source = logo;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
