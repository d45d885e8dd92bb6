/*
 * Resets the fingerprint setup. On construction it clears all user entries from the user info XML
 * on the device's disk, then a short timer shows a modal alert with its close button hidden.
 * Confirming starts a two-second timer that deletes every fingerprint on the device and replaces
 * this page's content with the fingerprint input page. Each timer callback checks dispatcher
 * access and marshals onto the UI thread when needed before touching any UI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Threading;

using Fingerprint.Properties;
using Fingerprint.Util;

namespace Fingerprint.PageView
{
    /// <summary>
    /// ResetView.xaml 的互動邏輯
    /// </summary>
    public partial class ResetView : Page
    {
        /// <summary>
        /// 重置所有指紋,清除ID與指紋資料,並進入新增畫面
        /// </summary>
        public ResetView()
        {
            InitializeComponent();

            // Finds the drive of the device matching the configured VID and PID; the user info
            // file is read from that drive's root.
            String DiskName = USBHelper.GetDiskNameByVID_PID(VariableList.VID, VariableList.PID);

            XmlHelper myXml = new XmlHelper(DiskName + "\\UserInfo.xml", true);
            myXml._NodePath = "UserData/User/Information";
            myXml.LoadData();
            myXml.RemoveAllUserInfo();
            //讀取訊息後注入需要非同步畫面的資訊
            new TimeLeft(0.1, AlertTimeLeftEvent);
        }
        #region 定時器
        /// <summary>
        /// 定時器事件
        /// </summary>
        private void AlertTimeLeftEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the timer callback waits until the modal alert below
                // has been closed.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowPopupMessage);
            }
            else
            {
                ShowPopupMessage();
            }
        }

        private void ShowPopupMessage()
        {
            AlertView alertView = new AlertView(ButtonClickAction);
            alertView.DisableCloseButton();
            alertView.alertText.Text = Application.Current.FindResource("ResetFingerMessage").ToString();
            alertView.Top = Application.Current.MainWindow.Top + 100;
            alertView.Left = Application.Current.MainWindow.Left + 40;

            // ShowDialog blocks until the alert closes; with the close button hidden, confirming
            // runs ButtonClickAction before the window closes.
            alertView.ShowDialog();

        }

        public void ButtonClickAction()
        {
            // The two-second delay starts only after confirmation, so deletion happens after the
            // alert is gone.
            new TimeLeft(2, ClearAndNextTimeLeftEvent);
        }

        private void ClearAndNextTimeLeftEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)RemoveAllFinger);
            }
            else
            {
                RemoveAllFinger();
            }
        }

        private void RemoveAllFinger()
        {
            // All stored fingerprints are deleted before the input page is created, so enrollment
            // starts from an empty device.
            FPManagerAPIHelper.DeleteAllFinger(1);

            //載入管理者頁面, 頁面有問題會造成Crash
            Frame rootFrame = new Frame();
            rootFrame.Content = new FingerInputView();
            // Setting this page's Content to a new Frame swaps the view in place; this page stays
            // as the host of the input page.
            Content = rootFrame;
        }
        #endregion
    }
}
