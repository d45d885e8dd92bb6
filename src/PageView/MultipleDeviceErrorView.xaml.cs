/*
 * Page reporting an error involving multiple devices; the code-behind only loads its XAML layout,
 * so all its content comes from markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Fingerprint.Properties;
using Fingerprint.Util;

namespace Fingerprint.PageView
{
    /// <summary>
    /// MultipleDeviceErrorView.xaml 的互動邏輯
    /// </summary>
    public partial class MultipleDeviceErrorView : Page
    {
        /// <summary>
        /// 多個裝置異常頁
        /// </summary>
        public MultipleDeviceErrorView()
        {
            InitializeComponent();
        }
    }
}
