/*
 * Dialog for activating a licence on a computer without an internet connection. It can write
 * step-by-step instructions to a text file the user chooses, filling in the installation ID from
 * LicensingLogic.Instance and the activation web address. It also passes a typed activation code
 * to LicensingLogic.Instance.ProcessCode and closes only when the result is Success.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WpfControls.Licensing
{
    /// <summary>
    /// Interaction logic for OfflineInstructionsDialog.xaml
    /// </summary>
    public partial class OfflineInstructionsDialog : Window
    {
        public static string OfflineActivationUrl { get { return "http://www.vendor.example/offline.php"; } }

        public OfflineInstructionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fixes the height at the size laid out on first load, so the window can be resized only
        /// horizontally.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.MinHeight = this.ActualHeight;
            this.MaxHeight = this.ActualHeight;
        }

        private void SaveInstructions_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "Offline Activation Instructions.txt";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Text documents (*.txt)|*.txt|All files (*.*)|*.*";

            // ShowDialog returns false or null when the user cancels, and then nothing is written.
            bool? result = saveFileDialog.ShowDialog();
            if (result != true)
                return;

            var lines = new string[] {
"If this computer is not connected to the internet, the following procedure must be used to activate a license:",
"*** Please note that offline activated licenses cannot later be deactivated or moved to another computer. ***",
"1 - Note down the following installation ID:",
"    " + LicensingLogic.Instance.InstallationID,
"2 - On a computer with an internet connection, go to the following address:",
"    " + OfflineActivationUrl,
"3 - Follow the instructions given on the website.",
"    You will be asked to enter the installation ID from step 1, and the Order ID you received when the licensed was purchased.",
"    You will be issued an offline activation code.",
"4 - Enter the offline activation code in the license dialog."
            };

            try
            {
                // Write failures, such as a denied or invalid path, are shown in an error box
                // instead of being thrown, and the dialog stays open.
                File.WriteAllLines(saveFileDialog.FileName, lines);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Error writing to file \"{0}\":\n\n{1}", saveFileDialog.FileName, ex.Message),
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ProcessCode_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // Finds the text box by name under the button's logical parent, so the XAML must put a
            // control named CodeTextBox under that same parent.
            DependencyObject obj = LogicalTreeHelper.FindLogicalNode(button.Parent, "CodeTextBox");
            TextBox textBox = obj as TextBox;

            string code = textBox.Text;
            // Only an empty box is ignored; whitespace-only text is still sent.
            if (code == "")
                return;

            var result = LicensingLogic.Instance.ProcessCode(code);
            // For any other result the dialog stays open so the user can correct the code.
            if (result == LicensingLogic.ProcessCodeResult.Success)
                Close();
        }
    }
}
