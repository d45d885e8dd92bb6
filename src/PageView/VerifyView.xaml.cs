/*
 * Verifies a fingerprint on a background thread. The worker polls the sensor until an image is
 * captured, turns it into a template in buffer A, and searches the stored templates for a matching
 * ID. It then decrypts a marker record and checks that ID's status before deciding on success.
 * Each failure goes through ShowError on the UI thread, which aborts the worker, shows the error
 * image and, one second later, has RestartVerify start a fresh thread. Success shows a
 * confirmation and, one second later, replaces the page with the account list. The current worker
 * lives in _VerifyThread and is registered with ThreadList.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using Fingerprint.Util;
using Fingerprint.Properties;
using System.Net.NetworkInformation;
using System.Security.Cryptography;


namespace Fingerprint.PageView
{
    /// <summary>
    /// VerifyView.xaml 的互動邏輯
    /// </summary>
    public partial class VerifyView : Page
    {
        /// <summary>
        /// The current verification worker; RestartVerify replaces it with a new thread on every
        /// retry.
        /// </summary>
        Thread _VerifyThread;
        /// <summary>
        /// 初始視窗
        /// </summary>
        public VerifyView()
        {
            InitializeComponent();

            _VerifyThread = new Thread(J_gSearch);
            // A background thread does not keep the process running after the UI exits.
            _VerifyThread.IsBackground = true;
            ThreadList.AddToThreadList(_VerifyThread);
            _VerifyThread.Start();
        }

        /// <summary>
        /// 驗證指紋的執行序
        /// </summary>
        /// <param name="ob"></param>
        private void J_gSearch(Object ob)
        {
            try
            {
                int rst = 1;
                int ID = 0;

                //開始辨識指紋
                rst = FPManagerAPI.CSGetImage(VariableList.nAddr);

                // Keeps polling the sensor until it reports PS_OK, sleeping 100 ms between
                // attempts.
                while (rst != VariableList.PS_OK)
                {
                    rst = FPManagerAPI.CSGetImage(VariableList.nAddr);
                    // On -1, -2 or a communication error, ShowError runs on the UI thread and
                    // aborts this worker, which ends the loop; a set g_bStop suppresses the error
                    // display.
                    if (VariableList.g_bStop == true || rst == -1 || rst == -2 || rst == VariableList.PS_COMM_ERR)
                    {
                        if (!VariableList.g_bStop)
                        {
                            if (!Dispatcher.CheckAccess())
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowError);
                            }
                            else
                            {
                                ShowError();
                            }
                        }

                    }
                    Thread.Sleep(100);
                }

                //指紋存入暫存器A
                rst = FPManagerAPI.CSGenChar(VariableList.nAddr, VariableList.CHAR_BUFFER_A);
                // A failed template conversion goes to ShowError, which aborts this worker and
                // schedules a restart.
                if (rst != VariableList.PS_OK)
                {
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowError);
                    }
                    else
                    {
                        ShowError();
                    }
                }

                //搜尋指紋所在的ID
                int score;
                // Searches template slots from 0 to g_iMBMax; on success, ID receives the matched
                // slot and score receives the match score.
                rst = FPManagerAPI.CSSearch(VariableList.nAddr, VariableList.CHAR_BUFFER_A, 0, VariableList.g_iMBMax, out ID, out score);
                if (rst != VariableList.PS_OK)
                {
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowError);
                    }
                    else
                    {
                        ShowError();
                    }
                }

                //登入檢查拿ID=6來解
                Byte[] _checkPass = FPManagerAPIHelper.ReadUserAuthInfo(6);
                
                //解密金鑰
                Byte[] _checkPassKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                //解登入檢查是否是Pass
                Byte[] _checkPassByte = FPManagerAPIHelper.AESDecrypt(_checkPass, _checkPassKey);


                // Record 6 holds an encrypted marker; it must decrypt with the fixed key to the
                // text Pass before the matched ID is accepted.
                String PassMsg = "";

                // A null decryption result skips the marker read and forces Fail.
                if (_checkPassByte != null)
                {
                    //4byte檢查是否有Pass字樣驗證
                    Byte[] _pass = new Byte[4];
                    // The first decrypted byte gives the position of the four marker bytes.
                    // Capping it at 12 keeps the read at indexes 12 to 15 at most. For example, a
                    // first byte of 20 becomes 12.
                    Byte Offset = _checkPassByte[0];

                    if (Offset > 12)
                    {
                        Offset = 12;
                    }
                    _pass[0] = _checkPassByte[Offset];
                    _pass[1] = _checkPassByte[Offset + 1];
                    _pass[2] = _checkPassByte[Offset + 2];
                    _pass[3] = _checkPassByte[Offset + 3];

                    // The four bytes are decoded as UTF-8 and compared with the text Pass below.
                    PassMsg = System.Text.Encoding.UTF8.GetString(_pass);
                }
                else
                {
                    PassMsg = "Fail";
                }

                if (PassMsg == "Pass")
                {
                    // Reads record 5's status for the matched ID; only a result of 1 counts as a
                    // successful login, and any other value is shown as an error.
                    int result = FPManagerAPIHelper.ReadUserAuthInfoStatus(5, ID);

                    if (result == 1)
                    {
                        //登入成功過換頁面
                        if (!Dispatcher.CheckAccess())
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowSuccess);
                        }
                        else
                        {
                            ShowSuccess();
                        }
                    }

                    else
                    {
                        if (!Dispatcher.CheckAccess())
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowError);
                        }
                        else
                        {
                            ShowError();
                        }
                    }
                }
                else
                {
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowError);
                    }
                    else
                    {
                        ShowError();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 開始重新驗證
        /// </summary>
        private void RestartVerify()
        {
            //開始驗證動畫
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)ShowNormal);
            }
            else
            {
                ShowNormal();
            }

            // The old worker is unregistered before it is aborted, so ThreadList does not keep it
            // alongside the new one added below.
            ThreadList.RemoveThread(_VerifyThread);
            if (_VerifyThread != null && _VerifyThread.IsAlive)
            {
                // IsAlive skips the abort when the worker has already ended, as it has after
                // ShowError.
                _VerifyThread.Abort();
            }

            // A .NET thread cannot be started again once it ends, so each attempt creates a new
            // one.
            _VerifyThread = new Thread(J_gSearch);
            _VerifyThread.IsBackground = true;
            ThreadList.AddToThreadList(_VerifyThread);
            _VerifyThread.Start();
        }
        /// <summary>
        /// 顯示一般驗證圖片
        /// </summary>
        private void ShowNormal()
        {
            // Restores the waiting image and the prompt asking for the admin finger.
            notePhoto.Source = Common.BitmapToBitmapImage(Fingerprint.Properties.Resources.note_finger_1);
            noteMsg.Content = Application.Current.FindResource("PlsEnterAdminFinger");
        }

        /// <summary>
        /// 顯示錯誤
        /// </summary>
        private void ShowError()
        {
            //有問題就把他中斷
            if (_VerifyThread.IsAlive)
            {
                // Any exception from Abort is ignored, so the error image and message still
                // appear.
                try
                {
                    _VerifyThread.Abort();
                }
                catch { }
            }

            notePhoto.Source = Common.BitmapToBitmapImage(Fingerprint.Properties.Resources.note_finger_2);
            noteMsg.Content = Application.Current.FindResource("VerifyFingerError");

            // After one second RestartVerify marshals its UI update and starts a new worker.
            new TimeLeft(1, RestartVerify);
        }

        /// <summary>
        /// 顯示成功
        /// </summary>
        private void ShowSuccess()
        {
            notePhoto.Source = Common.BitmapToBitmapImage(Fingerprint.Properties.Resources.note_finger_3);
            noteMsg.Content = Application.Current.FindResource("VerifyFingerSuccess");

            // After one second OpenListViewAction moves to the account list on the UI thread.
            new TimeLeft(1, OpenListViewAction);
        }
        #region 定時器
        /// <summary>
        /// 呼叫注入
        /// </summary>
        public void OpenListViewAction()
        {
            // The timer callback may arrive off the UI thread; CheckAccess decides whether to
            // marshal through Dispatcher.Invoke.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)OpenListView);
            }
            else
            {
                OpenListView();
            }
        }
        /// <summary>
        /// 呼叫開啟帳號資訊頁面
        /// </summary>
        public void OpenListView()
        {
            // Setting Content to a new Frame replaces this page's view in place with the account
            // list.
            Frame rootFrame = new Frame();
            rootFrame.Content = new AccountListView();
            Content = rootFrame;
        }
        #endregion

    }
}
