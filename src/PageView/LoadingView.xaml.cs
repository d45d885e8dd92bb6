/*
 * Page shown while the program first starts; its code-behind only loads the XAML layout defined
 * for it.
 */
using System.Windows;
using System.Windows.Controls;

using Fingerprint.Util;

namespace Fingerprint.PageView
{
    /// <summary>
    /// LoadingView.xaml 的互動邏輯
    /// </summary>
    public partial class LoadingView : Page
    {
        /// <summary>
        /// 第一次啟動載入頁面
        /// </summary>
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
