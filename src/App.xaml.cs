using System.Text;
using System.Windows;

namespace DorriVan
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App()
        {
            // GB18030 and GBK, which the imports and the XML export use, come from this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
