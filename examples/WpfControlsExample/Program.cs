using System;
using System.Windows;
using WpfControls;
using WpfControls.Licensing;

namespace WpfControlsExample
{
    /// <summary>
    /// A caller of the WPF controls: a window holding the roughness pane, and the Buy Now window
    /// whose button opens the license dialog. Built only on Linux, where WPF does not run.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();

            var pane = new RoughnessPane();
            pane.SetInputData("Profile 1", 4.0, "mm", RoughnessPane.DataCtx.EDataType.EProfileData);
            pane.OnCalculateClicked += sender => MessageBox.Show("Calculate clicked");
            var window = new Window { Title = "Roughness", Content = pane, Width = 420, Height = 720 };

            var buyNow = new BuyNow();
            buyNow.OnBuy += () => new ProfRoughLicenseDialog { Owner = buyNow }.ShowDialog();
            window.Loaded += (s, e) => { buyNow.Owner = window; buyNow.Show(); };

            app.Run(window);
        }
    }
}
