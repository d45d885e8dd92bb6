/*
 * A modal alert window that runs an optional callback when the user confirms and then closes
 * itself, while the close button only closes it. Callers can hide the close button so confirming
 * is the visible choice, which makes the callback run.
 */
using System.Windows;
using System.Windows.Controls;

using Fingerprint.Util;


namespace Fingerprint.PageView
{
    /// <summary>
    /// AlertView.xaml 的互動邏輯
    /// </summary>
    public partial class AlertView : Window
    {

        public delegate void Del();
        /// <summary>
        /// Callback passed to the constructor; when it is null, confirming only closes the window.
        /// </summary>
        private Del _delWork;

        /// <summary>
        /// Alert 視窗,應在多執行緒時使用
        /// </summary>
        public AlertView(Del dwork = null)
        {
            InitializeComponent();
            _delWork = dwork;
        }

        #region 事件
        /// <summary>
        /// 使用者按下確認
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (_delWork != null)
            {
                // Runs synchronously before Close, so the window stays open until the callback
                // returns.
                _delWork();
            }
            Close();
        }

        /// <summary>
        /// 使用者按下關閉
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion


        /// <summary>
        /// 設定此為多執行緒呼叫關閉 page 檢查
        /// </summary>
        public void DisableCloseButton()
        {
            // Hidden rather than collapsed, so the button still keeps its layout space.
            btnClose.Visibility = Visibility.Hidden;
        }
    }
}
