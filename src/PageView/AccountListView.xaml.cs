/*
 * Shows the enrolled fingerprint slots as up to MaxFingerCount rows and lets a manager add,
 * delete, rename them and grant or revoke admin rights. Init finds the USB drive by VID and PID,
 * loads the hidden UserInfo.xml on it into a slot-to-name dictionary, then fills the rows from the
 * device's index table. Each row control carries its device slot index in Tag, and the delete,
 * admin and rename handlers read it back from there. Names are kept both in the XML file and in
 * _userInfoAry, and each change writes to both. A five-minute timer returns to the verify page,
 * and both ways of leaving the page stop that timer.
 */
using Fingerprint.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Fingerprint.PageView
{
    /// <summary>
    /// AccountListView.xaml 的互動邏輯
    /// </summary>
    public partial class AccountListView : Page
    {
        /// <summary>
        /// Maps the slot index, as a string, to the user's display name. It mirrors the Information
        /// nodes of UserInfo.xml and is read when rows are filled.
        /// </summary>
        private Dictionary<string, string> _userInfoAry = new Dictionary<string, string>();
        private XmlHelper _xmlHelper = null;
        /// <summary>
        /// Calls BackToVerify after five minutes. Init starts it.
        /// </summary>
        private System.Windows.Forms.Timer _backVerifyTimer;
        /// <summary>
        /// Holds the slot picked in BtnDelete_Click, because the confirm dialog calls DeleteAction
        /// with no arguments.
        /// </summary>
        private int _DeleteCellTag = 0;

        public AccountListView()
        {
            InitializeComponent();
            
            Init();
        }

        #region Method
        public void Init()
        {
            _userInfoAry = new Dictionary<string, string>();

            // The XML file lives on the drive found by the device's vendor and product IDs.
            var volumeName = USBHelper.GetDiskNameByVID_PID(VariableList.VID, VariableList.PID);

            //userInfo.xml
            _xmlHelper = new XmlHelper(volumeName + @"\UserInfo.xml", isHidden: true);

            //set nodePath
            _xmlHelper._NodePath = "UserData/User/Information";

            //取得userInfo.xml內容
            _xmlHelper.LoadData();

            ChangeLanguageIcon();

            StartManagerTimeout();

            // load names of users
            _userInfoAry = _xmlHelper.XmlToDictionary();

            // Runs after the dictionary is filled, because LoadDataList reads names from it.
            LoadUserList();
        }

        /// <summary>
        /// Also passed as the callback of LanguageSelectView, so the button image is refreshed
        /// after a new culture is picked.
        /// </summary>
        private void ChangeLanguageIcon()
        {
            var setting = Properties.Settings.Default.DefaultCulture;
            if (setting != null)
            {
                var name = setting.Name;
                // Expects a language-region name: "zh-TW" splits to "tw", which selects the
                // resource "btn_lang_tw_out".
                var s = name.Split('-');
                var defLang = s[1].ToLower();

                var outImg = (System.Drawing.Bitmap)Properties.Resources.ResourceManager.GetObject("btn_lang_" + defLang + "_out", global::Fingerprint.Properties.Resources.Culture);

                btnLanguage.Background = Common.BitmapToImageBrush(outImg);
            }
        }

        /// <summary>
        /// 啟動管理畫面timeout
        /// </summary>
        private void StartManagerTimeout()
        {
            _backVerifyTimer = new System.Windows.Forms.Timer();
            _backVerifyTimer.Tick += new EventHandler(BackToVerify);
            _backVerifyTimer.Interval = 300000; // 300000毫秒 == 5分鐘
            _backVerifyTimer.Start();
        }

        /// <summary>
        /// 載入用戶列表
        /// </summary>
        private void LoadUserList()
        {
            //取得管理者數量
            var fingerCount = FPManagerAPIHelper.GetFingerCount();

            // With no enrolled fingers, every row is hidden and LoadFingerCount is skipped, so the
            // count labels are not refreshed.
            if (fingerCount <= 0)
            {
                HiddenAllBlock();
                return;
            }
            else
            {
                LoadDataList();
            }
        }


        /// <summary>
        /// 取得User List
        /// </summary>
        public void LoadDataList()
        {
            //隱藏所有資料區塊(隱藏block_1~10)
            HiddenAllBlock();

            // The 32 bytes make a 256-bit mask, one bit for each device slot.
            byte[] tMask = new byte[32];

            //讀取index table裡為1的欄位 存入tMask
            int authResult = FPManagerAPIHelper.ReadIndexTable(0, tMask);
            // On a read failure the rows stay hidden and the counts are not refreshed.
            if (authResult != VariableList.PS_OK) return;

            //BitArray(tMask) 方便使用narray型態，查看哪個位置是1
            BitArray aMask = new BitArray(tMask);

            // xCntr numbers visible rows from 1, separately from slot index i, so set bits fill
            // rows in ascending slot order. Example: tMask[0] = 0x05 sets bits 0 and 2, so block_1
            // shows slot 0 and block_2 shows slot 2.
            int xCntr = 1;
            //從第1個item開始
            for (int i = 0; i < aMask.Count; i++)
            {
                if (aMask[i])
                {
                    //程序："DataList"-->"區塊(block_n)"
                    var block = (StackPanel)DataList.FindName("block_" + xCntr);

                    //讀取管理者權限
                    var canSetup = FPManagerAPIHelper.ReadUserAuthInfoStatus(5, i);
                    var headIcon = (Image)block.FindName("headIcon_" + xCntr);

                    // A status of 1 marks an admin; any other value shows the user icon.
                    if (canSetup == 1)
                    {
                        headIcon.Source = Common.BitmapToBitmapImage(Properties.Resources.admin);
                    }
                    else
                    {
                        headIcon.Source = Common.BitmapToBitmapImage(Properties.Resources.user);
                    }

                    //-------------依區塊找到textbox，然後放上人名-----------------------
                    var iName = (TextBox)block.FindName("textbox_" + xCntr);
                    iName.Tag = i;  // 設定TAG，以方便進行刪除

                    // Dictionary keys are slot indexes written as strings, matching the Key
                    // attribute in the XML.
                    if (_userInfoAry.ContainsKey(i.ToString()))
                    {
                        iName.Text = _userInfoAry[i.ToString()];
                    }
                    else
                    {
                        // 無名稱時清空，以免留下此區塊上一個帳號的名稱
                        iName.Text = string.Empty;
                    }

                    //-------------依區塊找到管理者button-----------------------
                    var btnAdmin = (Button)block.FindName("btnAdmin_" + xCntr);
                    // Tag holds the slot index, not the row number, so the handlers act on the
                    // right slot even when lower slots are empty.
                    btnAdmin.Tag = i;

                    //-------------依區塊找到button，顯示刪除btn-----------------------
                    var btn = (Button)block.FindName("btnDelete_" + xCntr);
                    btn.Tag = i;

                    //顯示區塊
                    block.Visibility = System.Windows.Visibility.Visible;

                    //增加數量
                    xCntr++;
                    //最多編號至CONFIG_FINGER_MAX - 1
                    if (xCntr > VariableList.MaxFingerCount)
                    {
                        // Stops once MaxFingerCount rows are filled, since HiddenAllBlock and the
                        // rows only go up to block_MaxFingerCount.
                        break;
                    }
                }
            }
            LoadFingerCount();
        }

        /// <summary>
        /// 隱藏所有資料區塊
        /// </summary>
        private void HiddenAllBlock()
        {

            for (var i = 1; i <= VariableList.MaxFingerCount; i++)
            {
                var block = (StackPanel)DataList.FindName("block_" + i);
                // Hidden keeps the row's layout space, unlike Collapsed, so the rows do not shift.
                block.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// 載入指紋數顯示
        /// </summary>
        private void LoadFingerCount()
        {
            var fingerCount = FPManagerAPIHelper.GetFingerCount();

            //已加入指紋數
            this.fingerCount.Content = fingerCount;

            //可加入指紋數
            maxCount.Content = VariableList.MaxFingerCount;
        }

        /// <summary>
        /// 加入帳號
        /// </summary>
        private void BtnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to open enrolment when the device already holds MaxFingerCount fingers.
            if (FPManagerAPIHelper.GetFingerCount() >= VariableList.MaxFingerCount)
            {
                new AlertView(null)
                {
                    alertText = { Text = Application.Current.FindResource("OverMaxFinger").ToString() },
                    Top = Application.Current.MainWindow.Top + 100,
                    Left = Application.Current.MainWindow.Left + 40
                }.ShowDialog();

                return;
            }

            System.Windows.Controls.Frame frame = new Frame();
            frame.Content = new FingerInputView();
            // Replacing this page's content leaves the page. The timer is stopped so that it does
            // not later swap in the verify page over enrolment.
            Content = frame;

            _backVerifyTimer.Stop();
        }

        /// <summary>
        /// 刪除帳號
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var tag1 = Convert.ToString((sender as System.Windows.Controls.Button).Tag);
            var intIndex = Common.Parse(tag1, 0);

            // Every slot, 0 included, can be deleted.
            if (intIndex >= 0)
            {
                //是管理者& 超過一個管理者 可刪除
                if (FPManagerAPIHelper.ReadAdminCount() > 1 || FPManagerAPIHelper.ReadUserAuthInfoStatus(5, intIndex) == 0 || FPManagerAPIHelper.GetFingerCount() <= 1)
                {
                    // Reached when more than one admin exists, the slot is not an admin, or it is
                    // the only enrolled finger. The one refused case is removing the last admin
                    // while other fingers remain.
                    _DeleteCellTag = intIndex;
                    new AlertView(new AlertView.Del(DeleteAction))
                    {
                        alertText = { Text = Application.Current.FindResource("CheckDelete").ToString() },
                        Top = Application.Current.MainWindow.Top + 100,
                        Left = Application.Current.MainWindow.Left + 40
                    }.ShowDialog();
                }
                else
                {
                    ShowPopupMessage(Application.Current.FindResource("CantDeleteLastAdmin").ToString());
                }
            }
        }

        /// <summary>
        /// 執行刪除帳號
        /// </summary>
        private void DeleteAction()
        {
            var ret = 1;

            //刪除指紋
            ret = FPManagerAPIHelper.DeleteFinger(_DeleteCellTag, 1);
            // If the device delete fails, the admin flag, the stored name and the row list are all
            // left unchanged.
            if (ret != VariableList.PS_OK)
            {
                return;
            }
            //清除此槽位的管理者權限
            FPManagerAPIHelper.WriteUserAuthInfo(_DeleteCellTag, 0, 5);

            //刪除此帳號名稱
            _xmlHelper.RemoveUserInfo(_DeleteCellTag.ToString());
            // The name is dropped from both the file and the in-memory copy, so a later enrolment
            // into this slot starts with no name.
            _userInfoAry.Remove(_DeleteCellTag.ToString());

            //重新整理
            LoadDataList();
        }

        /// <summary>
        /// 刪除全部帳號
        /// </summary>
        private void BtnDeleteAccountAll_Click(object sender, RoutedEventArgs e)
        {
            new AlertView(new AlertView.Del(DeleteAllAction))
            {
                alertText = { Text = Application.Current.FindResource("CheckDeleteAll").ToString() },
                Top = Application.Current.MainWindow.Top + 100,
                Left = Application.Current.MainWindow.Left + 40
            }.ShowDialog();
        }

        /// <summary>
        /// 執行刪除全部帳號
        /// </summary>
        public void DeleteAllAction()
        {
            // 刪除全部指紋
            FPManagerAPIHelper.DeleteAllFinger(1);
            _xmlHelper.RemoveAllUserInfo();
            _userInfoAry.Clear();

            //恢復成原廠狀態
            FPManagerAPIHelper.ResetUserAuthInfo(5);
            // Once everything is cleared, the reload hides every row.
            LoadDataList();
        }

        /// <summary>
        /// 語系選擇
        /// </summary>
        private void BtnLanguage_Click(object sender, RoutedEventArgs e)
        {
            // ChangeLanguageIcon is passed as the callback, so the button image follows the chosen
            // culture.
            new LanguageSelectView(new LanguageSelectView.Del(ChangeLanguageIcon))
            {
                Top = Application.Current.MainWindow.Top + 100,
                Left = Application.Current.MainWindow.Left + 40
            }.ShowDialog();
        }

        private void BtnAdmin_Click(object sender, RoutedEventArgs e)
        {
            var selectBtn = sender as Button;
            var index = Common.Parse(selectBtn.Tag.ToString(), 0);

            //讀取資料
            FPManagerAPIHelper.ReadUserAuthInfo(1);
            // A value of 1 means admin. The flag is cleared unless this slot is the last admin; a
            // non-admin is made admin.
            var canSetup = FPManagerAPIHelper.ReadUserAuthInfoStatus(5, index);

            //是管理者
            if (canSetup == 1)
            {
                // 目前有超過一個管理者，可取消
                if (FPManagerAPIHelper.ReadAdminCount() <= 1)
                {
                    ShowPopupMessage(Application.Current.FindResource("CantChangeLastAdmin").ToString());
                    return;
                }
                else
                {
                    FPManagerAPIHelper.WriteUserAuthInfo(index, 0, 5);
                    // Only this button's image changes. The row's head icon keeps its old image
                    // until LoadDataList runs again.
                    selectBtn.Background = Common.BitmapToImageBrush(Properties.Resources.btn_admin_out);
                }
            }
            else
            {
                FPManagerAPIHelper.WriteUserAuthInfo(index, 1, 5);
                selectBtn.Background = Common.BitmapToImageBrush(Properties.Resources.btn_admin_on);
            }
        }

        /// <summary>
        /// 處理back to verify event
        /// </summary>
        public void BackToVerify(object myObject, EventArgs myEventArgs)
        {
            System.Windows.Controls.Frame frame = new Frame();
            frame.Content = new VerifyView();
            // Swaps this page for the verify page when the timer fires, then stops the timer so it
            // does not fire again.
            Content = frame;

            _backVerifyTimer.Stop();
        }
        #endregion

        private void OnFocusLostHandler(object sender, RoutedEventArgs e)
        {
            var selectTextBox = sender as TextBox;

            // Saves the edited name under the slot held in Tag, adding an Information node if the
            // slot has none, and updates the dictionary to match.
            _xmlHelper.ModifyUserInfo("Information", selectTextBox.Tag.ToString(), selectTextBox.Text);

            _userInfoAry[selectTextBox.Tag.ToString()] = selectTextBox.Text;
        }

        private void ShowPopupMessage(string msg)
        {
            // Passes no callback, so closing the dialog triggers nothing.
            new AlertView(null)
            {
                alertText = { Text = msg },
                Top = Application.Current.MainWindow.Top + 100,
                Left = Application.Current.MainWindow.Left + 40
            }.ShowDialog();
        }
    }
}
