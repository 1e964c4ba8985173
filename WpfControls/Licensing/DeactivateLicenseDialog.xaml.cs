/*
 * Code-behind for a confirmation window whose Deactivate button ends it with a true dialog result
 * for the caller of ShowDialog.
 */
using System.Windows;

namespace WpfControls.Licensing
{
    /// <summary>
    /// Interaction logic for DeactivateLicenseDialog.xaml
    /// </summary>
    public partial class DeactivateLicenseDialog : Window
    {
        public DeactivateLicenseDialog()
        {
            InitializeComponent();
        }

        private void Deactivate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true; closing it any other way returns false.
            DialogResult = true;
        }
    }
}
