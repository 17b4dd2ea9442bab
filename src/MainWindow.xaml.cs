using System.Windows;

namespace DorriVan
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑: customers, products and documents as tabs, and the invoice
    /// manager in its own window.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void miInvMgr_Click(object sender, RoutedEventArgs e)
        {
            new WinInvMgr().Show();
        }
    }
}
