/*
 * Page shown when the device has a problem; the code-behind only loads its XAML layout, so
 * everything it shows is defined in markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Fingerprint.Properties;
using Fingerprint.Util;

namespace Fingerprint.PageView
{
    /// <summary>
    /// DeviceErrorView.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceErrorView : Page
    {
        /// <summary>
        /// 裝置異常的頁面
        /// </summary>
        public DeviceErrorView()
        {
            InitializeComponent();
        }
    }
}
