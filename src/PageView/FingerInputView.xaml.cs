/*
 * Enrolls one fingerprint into the first free ID on the reader, on a background thread started by
 * the constructor and registered with ThreadList so page changes elsewhere can dispose it. The
 * thread captures ten images, asking the user to lift the finger between captures, then merges
 * them into one template and stores it. Progress, prompts and error popups reach the UI through
 * Dispatcher.Invoke, which blocks the thread until they finish. A successful store moves this page
 * to the account list.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using Fingerprint.Util;
using Fingerprint.PageView;


namespace Fingerprint.PageView
{
    /// <summary>
    /// Interaction logic for FingerInputView.xaml
    /// </summary>
    public partial class FingerInputView : Page
    {
        private Thread _EnrollThread;
        /// <summary>
        /// Static, so shared by every instance; the capture loops check it to return without an
        /// error popup.
        /// </summary>
        private static bool g_bStop = true;

        public FingerInputView()
        {
            InitializeComponent();
            StartEnroll();
        }

        private void StartEnroll()
        {
            g_bStop = false;
            _EnrollThread = new Thread(this.enroll);
            ThreadList.AddToThreadList(_EnrollThread);
            _EnrollThread.Start();
        }
        public void enroll(object ob)
        {
            int empidx = 0;
            byte[] empIdxTable = new byte[32];
            // The 32-byte table gives 256 bits, one per template ID; if it can't be read, the
            // thread ends with no message.
            int _result = FPManagerAPIHelper.ReadIndexTable(0, empIdxTable);
            if (_result != VariableList.PS_OK)
            {
                return;
            }

            // BitArray takes each byte least-significant bit first, so bit m is bit m%8 of byte
            // m/8. The search starts at ID 1, so ID 0 is never picked. For example, a first byte
            // of 0x07 marks IDs 0–2 as used and gives empidx 3. If every ID from 1 to 255 is used,
            // empidx stays 0.
            BitArray b = new BitArray(empIdxTable); //確認空餘ID 

            for (int m = 1; m < b.Count; m++)
            {
                if (!b[m])
                {
                    empidx = m;
                    break;
                }
            }

            int result = 0;
            int step = 0;
            // N is the number of captures; step N+1 (11) is the merge-and-store step.
            int N = 10;
            bool isDoneCheck = false;
            // bgetimageOK false means the last capture succeeded and the finger has not been
            // lifted since.
            bool bgetimageOK = true;

            step = 1;
            while (step <= (N + 1))
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int, string>(ShowFingerStep), step, string.Empty);
                }
                else
                {
                    ShowFingerStep(step);
                }
                result = FPManagerAPI.CSGetImage(VariableList.nAddr);
                // A capture that succeeds right after a successful one means the finger is still
                // down. The prompt is redrawn and capture retried until the sensor reports no
                // image, which sets bgetimageOK and forces a lift between captures.
                if ((result == VariableList.PS_OK) && (bgetimageOK == false))
                {
                    continue;
                }
                // Polls until an image is captured, setting bgetimageOK on every miss.
                while (result != VariableList.PS_OK)
                {
                    bgetimageOK = true;
                    // PS_NO_FINGER keeps polling without redrawing the prompt; any other nonzero
                    // result redraws it first.
                    if (result != VariableList.PS_NO_FINGER)
                    {
                        if (!Dispatcher.CheckAccess())
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int, string>(ShowFingerStep), step, string.Empty);
                        }
                        else
                        {
                            ShowFingerStep(step);
                        }
                    }
                    result = FPManagerAPI.CSGetImage(VariableList.nAddr);// 獲取影像    

                    // Results -1, -2 and PS_COMM_ERR abort the whole enrollment; the error popup is
                    // skipped when the stop flag caused the exit.
                    if (g_bStop || (result == -1) ||
                        (result == -2) ||
                        (result == VariableList.PS_COMM_ERR))
                    {
                        if (g_bStop == false)
                        {
                            if (!Dispatcher.CheckAccess())
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(ShowPopupMessage), Application.Current.FindResource("EnterFingerError").ToString());
                            }
                            else
                            {
                                ShowPopupMessage(Application.Current.FindResource("EnterFingerError").ToString());
                            }
                        }
                        return;
                    }
                }
                // Set after every successful capture, so the next step first waits for a lift.
                bgetimageOK = false;

                if (g_bStop == true)
                {
                    return;
                }
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(ShowRemoveFinger));
                }
                else
                {
                    ShowRemoveFinger();
                }
                // Converts the image into feature buffer number step. On failure, the same step is
                // retried with the failure message, and the finger must be lifted first.
                result = FPManagerAPI.CSGenChar(VariableList.nAddr, step);
                if (result != VariableList.PS_OK)
                {
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int, string>(ShowFingerStep), step, Application.Current.FindResource("EnterFingerFail").ToString());
                    }
                    else
                    {
                        ShowFingerStep(step, Application.Current.FindResource("EnterFingerFail").ToString());
                    }
                    continue;
                }
                // Steps 1–9 just advance. After step 10 the step becomes 11, the done prompt
                // shows, and the ten buffers are merged.
                if (step < N)
                {
                    step++;
                    continue;
                }
                else
                {
                    step++;
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int, string>(ShowFingerStep), step, string.Empty);
                    }
                    else
                    {
                        ShowFingerStep(step);
                    }
                    result = FPManagerAPI.CSRegModule(VariableList.nAddr);
                    if (result != VariableList.PS_OK)
                    {
                        // A failed merge or store restarts at step 1, so all ten captures are
                        // repeated.
                        step = 1;
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(ShowPopupMessage), Application.Current.FindResource("WriteFingerError").ToString());
                    }
                    else
                    {
                        // The merged template in CHAR_BUFFER_A is stored at the free ID found
                        // above.
                        result = FPManagerAPI.CSStoreChar(VariableList.nAddr, VariableList.CHAR_BUFFER_A, empidx);
                        if (result != VariableList.PS_OK)
                        {
                            step = 1;
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(ShowPopupMessage), Application.Current.FindResource("WriteFingerError").ToString());
                        }
                        else
                        {
                            // Only when the new template is the only one on the reader is the user
                            // information written for its ID.
                            if (FPManagerAPIHelper.GetFingerCount() == 1)
                            {
                                FPManagerAPIHelper.WriteUserAuthInfo(empidx, 1, 5);
                            }
                            isDoneCheck = true;
                            break;
                        }
                    }
                }
            }

            if (!isDoneCheck)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(ShowPopupMessage), Application.Current.FindResource("WriteFingerError").ToString());
                    return;
                }
                else
                {
                    ShowPopupMessage(Application.Current.FindResource("WriteFingerError").ToString());
                    return;
                }
            }
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(ReturnToList));
                return;
            }
            else
            {
                ReturnToList();
                return;
            }
        }
        /// <summary>
        /// 顯示輸入指紋進度
        /// </summary>
        public void ShowFingerStep(int nowStep, string errorMsg = "")
        {
            // Steps above 11 draw nothing. An empty errorMsg draws progress; any other text only
            // replaces the guide message.
            if (nowStep <= 11)
            {
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    guideMsg.Text = errorMsg;
                }
                else
                {
                    // Opacity and bar image grow with completed steps: step 1 gives 0 and
                    // step_0.png, and step 11 gives 1.0 and step_10.png.
                    fingerLight.Opacity = (nowStep - 1) * 0.1;
                    stepBar.Source = Common.GetImageSource("/Resource/step_" + (nowStep - 1) + ".png");
                    switch (nowStep)
                    {
                        case 1://左側
                            guideMsg.Text = Application.Current.FindResource("PlsEnterLeft").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_left);
                            break;
                        case 2://右側
                            guideMsg.Text = Application.Current.FindResource("PlsEnterRight").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_right);
                            break;
                        case 3://上方
                            guideMsg.Text = Application.Current.FindResource("PlsEnterTop").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_top);
                            break;
                        case 4://下方
                            guideMsg.Text = Application.Current.FindResource("PlsEnterDown").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_down);
                            break;
                        case 5://中間
                            guideMsg.Text = Application.Current.FindResource("PlsEnterCenter").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_center);
                            break;
                        case 11://載入結束
                            guideMsg.Text = Application.Current.FindResource("FingerEnterDone").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_done);
                            break;

                        // Steps 6–10 ask for any position and reuse the center image.
                        default:
                            guideMsg.Text = Application.Current.FindResource("PlsEnterAny").ToString();
                            guidePhoto.Source = Common.BitmapToBitmapImage(Properties.Resources.finger_center);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// 回到人員清單
        /// </summary>
        public void ReturnToList()
        {
            // Runs on the UI thread through Invoke, so the done prompt stays up for 1.5 s while
            // the window does not respond.
            Thread.Sleep(1500);
            Frame gridFrame = new Frame();
            AccountListView gridView = new AccountListView();
            gridFrame.Content = gridView;
            // Replaces this page's own content, so the account list is shown inside this page's
            // frame.
            this.Content = gridFrame;
        }
        /// <summary>
        /// 顯示移空手指
        /// </summary>
        private void ShowRemoveFinger()
        {
            guideMsg.Text = Application.Current.FindResource("PlsRemoveFinger").ToString();
        }
        private void ShowPopupMessage(string msg)
        {
            AlertView alertView = new AlertView()
            {
                alertText = { Text = msg },
                Top = Application.Current.MainWindow.Top + 100,
                Left = Application.Current.MainWindow.Left + 40
            };

            // Modal: when called through Dispatcher.Invoke, the enrollment thread waits until the
            // alert is closed.
            alertView.ShowDialog();
        }
    }
}
