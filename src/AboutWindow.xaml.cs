using System.Reflection;
using System.Windows;

namespace JalbeNex
{
    /// <summary>
    /// The About dialog, owned by the main window, with the program's name and version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            VersionText.Text = $"Version {Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
