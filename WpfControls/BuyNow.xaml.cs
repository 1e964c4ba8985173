/*
 * WPF window whose Button_Click handler raises the parameterless OnBuy event, so whoever
 * subscribes decides what a purchase does.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfControls
{
    /// <summary>
    /// Interaction logic for BuyNow.xaml
    /// </summary>
    public partial class BuyNow : Window
    {
        public BuyNow()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Skipped when nothing is subscribed, because invoking a null delegate would throw
            // NullReferenceException.
            if (OnBuy != null)
            {
                OnBuy();
            }

        }

        public event OnBuyEventHandler OnBuy;
        public delegate void OnBuyEventHandler();
    }
}
