/*
 * Licence dialog that shows a summary of the current licence and lets the user buy, deactivate or
 * enter a code. The summary is kept in the read-only LicenseInfoText property.
 * UpdateLicenseInfoText rebuilds it from LicensingLogic.Instance whenever Updated fires and after
 * each action the dialog starts. A code that fails with ServerConnectionError opens the offline
 * instructions dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace WpfControls.Licensing
{
    /// <summary>
    /// Interaction logic for ProfRoughLicenseDialog.xaml
    /// </summary>
    public partial class ProfRoughLicenseDialog : Window
    {
        /// <summary>
        /// Registered read-only, so only this class, which holds the key, can set the value, and it
        /// does so in UpdateLicenseInfoText.
        /// </summary>
        protected static readonly DependencyPropertyKey LicenseInfoTextProperty =
            DependencyProperty.RegisterReadOnly("LicenseInfoText", typeof(string), typeof(ProfRoughLicenseDialog),
                new UIPropertyMetadata(""));
        public string LicenseInfoText { get { return (string)GetValue(LicenseInfoTextProperty.DependencyProperty); } }

        public ProfRoughLicenseDialog()
        {
            InitializeComponent();

            // Subscribing before the first build lets any later EndUpdate call refresh the text
            // while the dialog is open.
            LicensingLogic.Instance.Updated +=new LicensingLogic.UpdatedEventHandler(LicensingLogic_Updated);
            UpdateLicenseInfoText();
        }

        void LicensingLogic_Updated(object sender, EventArgs e)
        {
            UpdateLicenseInfoText();
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/prices.php");
        }

        private void Deactivate_Click(object sender, RoutedEventArgs e)
        {
            DeactivateLicenseDialog deactivateLicenseDialog = new DeactivateLicenseDialog();

            bool? result = deactivateLicenseDialog.ShowDialog();
            if (result != true)
                return;

            // The Boolean result of the deactivation is not checked; the summary is rebuilt
            // whatever the outcome.
            LicensingLogic.Instance.DeactivateLicense(deactivateLicenseDialog.EMailBox.Text);
            UpdateLicenseInfoText();
        }

        private void ProcessCode_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            DependencyObject obj = LogicalTreeHelper.FindLogicalNode(button.Parent, "CodeTextBox");
            TextBox textBox = obj as TextBox;

            string code = textBox.Text;
            if (code == "")
                return;

            var result = LicensingLogic.Instance.ProcessCode(code);
            // A connection failure sends the user to offline activation, success clears the box,
            // and any other result leaves the code in place. The summary is refreshed in every
            // case.
            if (result == LicensingLogic.ProcessCodeResult.ServerConnectionError)
            {
				OfflineInstructionsDialog dialog = new OfflineInstructionsDialog();
                dialog.Owner = this;
                dialog.ShowDialog();
            }
            else if (result == LicensingLogic.ProcessCodeResult.Success)
                textBox.Clear();

            UpdateLicenseInfoText();
        }

        private void OfflineInstructions_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OfflineInstructionsDialog dialog = new OfflineInstructionsDialog();
            dialog.Owner = this;
            dialog.ShowDialog();
            UpdateLicenseInfoText();
        }

        void UpdateLicenseInfoText()
        {
            string text = "";

            string status;
            // Valid and Extended share the day count, so Valid with DaysRemaining 12 shows "Valid
            // - 12 days remaining". Any status not listed, including Error and NotInitialized,
            // shows "ERROR".
            switch (LicensingLogic.Instance.Status)
            {
                case LicenseStatus.Demo:
                    status = "Evaluation Mode";
                    break;
                case LicenseStatus.Expired:
                    status = "Expired";
                    break;
                case LicenseStatus.Permanent:
                    status = "Permanent License";
                    break;
                case LicenseStatus.Valid:
                case LicenseStatus.Extended:
                    status = String.Format("Valid - {0} days remaining", LicensingLogic.Instance.DaysRemaining);
                    break;
                default:
                    status = "ERROR";
                    break;
            }
            
            text += "Status: " + status + "\n";
            // The error message line is added only for the Error status, not for other statuses
            // that fall to "ERROR".
            if (LicensingLogic.Instance.Status == LicenseStatus.Error)
                 text += "Error message: " + LicensingLogic.Instance.ErrorString + "\n";

            text += "\n";
            text += "Installation ID: " + LicensingLogic.Instance.InstallationID + "\n";

            string orderID;
            // Offline activation takes precedence over any stored OrderID. Otherwise an empty
            // OrderID is shown as an evaluation licence.
            if (LicensingLogic.Instance.IsOfflineActivated)
                orderID = "Offline Activation";
            else if (LicensingLogic.Instance.OrderID == "")
                orderID ="Evaluation license";
            else
                orderID = LicensingLogic.Instance.OrderID;
            text += "Order ID: " + orderID;

            // Setting the value through the key notifies the bindings on LicenseInfoText.
            SetValue(LicenseInfoTextProperty, text);
        }
    }
}
