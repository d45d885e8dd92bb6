/*
 * Switches the window's single content area between loading, verify, reset, enrollment and error
 * pages, based on how many fingerprint readers are attached and what the reader stores. Two WMI
 * watchers report USB insertion and removal on background threads. Their handlers recount readers
 * under a lock and pass page changes to the dispatcher. _IsActive is true while waiting for a
 * reader and false once a reader page is shown, and _MultipleDeviceErrorCheck marks the
 * multiple-reader alert; together they decide which events change the page. With no reader at
 * startup, a 60-second timer ends the wait on the device-error page.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Fingerprint.PageView;
using Fingerprint.Util;
using System.Media;
using System.Globalization;
using Fingerprint.Properties;

namespace Fingerprint
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 變數宣告區
        //取得及顯示設備號
        private object _LockObject = new object();
        /// <summary>
        /// Static, so shared by every MainWindow instance. Both must be set before any device-error
        /// page opens, because those pages call Dispose on them.
        /// </summary>
        private static ManagementEventWatcher _InsertEventHandler;
        private static ManagementEventWatcher _RemoveEventHandler;
        //獲取當前USB狀態
        private bool _MultipleDeviceErrorCheck;
        /// <summary>
        /// Starts true so that, when no reader is present at startup, the first single-reader
        /// insertion opens it.
        /// </summary>
        private bool _IsActive = true;
        #endregion

        #region 主要功能區
        /// <summary>
        /// The watchers are attached before InitFirstView so the device-error page, which disposes
        /// them, finds them set. The culture from Settings.Default is applied after InitLanguage,
        /// so it is the last ChangeCulture call made here.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            AddInsertUSBHandler();
            AddRemoveUSBHandler();
            InitLanguage();
            InitFirstView();
            CulturesHelper _cul = new CulturesHelper();
            _cul.ChangeCulture(Settings.Default.DefaultCulture);
            var _xhelp = new XmlHelper("SystemSetting.xml",false);
            _xhelp._NodePath = "SystenData/Cultures";
            _xhelp.LoadData();
        }

        private void InitFirstView()
        {
            FPManagerAPIHelper.OpenDevice();
            // The count drives the branch: more than one reader shows the multiple-device alert,
            // exactly one picks a page from the stored fingerprint and admin counts, and none
            // shows the loading page.
            int iDev = FPManagerAPIHelper.GetDeviceNumber();
            if (iDev > 0)
            {
                if (iDev > 1)
                {
                    _MultipleDeviceErrorCheck = true;
                    OpenMultipleDeviceErrorView();
                }
                else
                {
                    // Counts again; if the reader is gone by now, the device-error page is shown
                    // instead of a reader page.
                    if (FPManagerAPIHelper.GetDeviceNumber() == 0)
                    {
                        OpenDeviceErrorView();
                    }
                    else
                    {
                        // Marks a reader page as shown, so a later insertion event does not reopen
                        // the device.
                        _IsActive = false;
                        // Stored fingerprints with at least one admin record lead to verification,
                        // fingerprints without an admin lead to the reset page, and an empty
                        // reader leads to enrollment.
                        if (FPManagerAPIHelper.GetFingerCount() > 0)
                        {
                            if (FPManagerAPIHelper.ReadAdminCount() > 0)
                            {
                                OpenVerifyView();
                            }
                            else
                            {
                                OpenResetView();
                            }
                        }
                        else
                        {
                            OpenInputFingerView();
                        }
                    }
                }
            }
            else
            {
                // No reader: _IsActive stays true so USBInserted can open one, and the timeout
                // shows the error page if none is opened within _LoadingErrorTime seconds.
                Frame gridFrame = new Frame();
                LoadingView gridView = new LoadingView();
                gridFrame.Content = gridView;
                contentControl.Content = gridFrame;
                StartLoadingTimeout();
            }
        }

        private void InitLanguage()
        {
            //讀系統設定檔語言
            XmlHelper _xhelp = new XmlHelper("SystemSetting.xml", false);
            _xhelp._NodePath = "SystenData/Cultures";
            // An empty result leads to reading and applying the stored language; any other result
            // is shown as the alert text.
            string getResMsg = _xhelp.LoadData();
            if(getResMsg == string.Empty)
            {
                var dicLan = _xhelp.XmlToDictionary();
                CulturesHelper cultures = new CulturesHelper();
                cultures.ChangeCulture(new CultureInfo(dicLan["language"]));
            }
            else
            {
                // The alert is modal and receives CloseFP as its callback.
                new AlertView(new AlertView.Del(CloseFP))
                {
                    alertText = { Text = getResMsg },
                    Top = Application.Current.MainWindow.Top + 100,
                    Left = Application.Current.MainWindow.Left + 40
                }.ShowDialog();
            }
        }

        private void BdrWindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is pressed, which this handler's event
            // guarantees.
            DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseFP();
        }
        /// <summary>
        /// Shutdown order: stop both watchers so no USB handler runs during teardown, dispose the
        /// registered worker threads, close the reader, then close the window.
        /// </summary>
        private void CloseFP()
        {
            _InsertEventHandler.Dispose();
            _RemoveEventHandler.Dispose();
            ThreadList.Dispose();
            FPManagerAPIHelper.CloseDevice();
            Close();
        }

        #endregion

        #region 功能設定區
        /// <summary>
        /// Watches deletions of Win32_USBControllerDevice instances, which link any USB device to
        /// its controller, so USBRemoved fires for unrelated devices too and must recount readers
        /// itself. WMI polls every 3 seconds, so a removal can be reported up to about 3 seconds
        /// late.
        /// </summary>
        private void AddRemoveUSBHandler()
        {
            // WMI Query 
            System.Management.WqlEventQuery myQuery;
            // WMI Path and Scope 
            System.Management.ManagementScope myScope = new System.Management.ManagementScope(@"root\CIMV2");
            // Allow Privileges. 
            myScope.Options.EnablePrivileges = true;
            try
            {
                // Setup query. 
                myQuery = new System.Management.WqlEventQuery();
                // Get notified for Remove USB event. 
                myQuery.EventClassName = "__InstanceDeletionEvent";
                // Within 3 secs. 
                myQuery.WithinInterval = new TimeSpan(0, 0, 3);
                // Get only targeted remove instanced, Win32_USBController. 
                myQuery.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                // Create the watcher object. 
                _RemoveEventHandler = new System.Management.ManagementEventWatcher(myScope, myQuery);
                // Setup event handler. 

                _RemoveEventHandler.EventArrived += new EventArrivedEventHandler(USBRemoved);
                // Start listening. 
                _RemoveEventHandler.Start();
            }
            catch (Exception)
            {
                // If setup fails after the watcher was created, the window closes; if the watcher
                // was never created, nothing happens and the window stays open without removal
                // tracking.
                if (_RemoveEventHandler != null)
                {
                    _RemoveEventHandler.Stop();
                    FPManagerAPIHelper.CloseDevice();
                    Close();
                }
            }
        }
        /// <summary>
        /// Same query as AddRemoveUSBHandler but for creation events, feeding USBInserted; setup
        /// failure is handled the same way.
        /// </summary>
        private void AddInsertUSBHandler()
        {
            // WMI Query 
            System.Management.WqlEventQuery myQuery;
            // WMI Path and Scope 
            System.Management.ManagementScope myScope = new System.Management.ManagementScope(@"root\CIMV2");
            // Allow Privileges. 
            myScope.Options.EnablePrivileges = true;
            try
            {
                // Setup query. 
                myQuery = new System.Management.WqlEventQuery();
                // Get notified for Insert USB event. 
                myQuery.EventClassName = "__InstanceCreationEvent";
                // Within 3 secs. 
                myQuery.WithinInterval = new TimeSpan(0, 0, 3);
                // Get only targeted inserted instances, Win32_USBController. 
                myQuery.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                // Create the watcher object. 
                _InsertEventHandler = new System.Management.ManagementEventWatcher(myScope, myQuery);
                // Setup event handler. 
                _InsertEventHandler.EventArrived += new EventArrivedEventHandler(USBInserted);
                // Start listening. 
                _InsertEventHandler.Start();
            }
            catch (Exception)
            {
                if (_InsertEventHandler != null)
                {
                    _InsertEventHandler.Stop();
                    FPManagerAPIHelper.CloseDevice();
                    Close();
                }
            }
        }
        /// <summary>
        /// 當usb被插入
        /// </summary>
        private void USBInserted(object sender, EventArgs e)
        {
            // The lock keeps the insertion and removal handlers, which run on WMI threads, from
            // interleaving their count checks and flag updates. Dispatcher.Invoke is synchronous,
            // so the page change finishes before the lock is released.
            lock (_LockObject)
            {
                int sanDevice = FPManagerAPIHelper.GetDeviceNumber();
                // The flag makes the alert open only once while more than one reader is attached;
                // for example, a third reader arriving does not reopen it.
                if (sanDevice > 1 && _MultipleDeviceErrorCheck == false) //判斷USB就是指紋機有多個警報
                {
                    _MultipleDeviceErrorCheck = true;
                    if (!Dispatcher.CheckAccess())//不同次執行緒
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenMultipleDeviceErrorView));
                    }
                    else
                    {
                        OpenMultipleDeviceErrorView();
                    }
                }
                else
                {
                    // Only a single reader is opened: an unrelated device (no reader) or the
                    // multiple-device alert leaves the current view as it is.
                    if (_IsActive == true && sanDevice == 1)
                    {
                        _IsActive = false;
                        // Runs on the watcher thread; OpenDevice passes each page change to the
                        // dispatcher itself.
                        OpenDevice();
                    }
                }
            }
        }
        /// <summary>
        /// 當USB被移除時
        /// </summary>
        private void USBRemoved(object sender, EventArgs e)
        {
            lock (_LockObject)
            {
                int sanDevice = FPManagerAPIHelper.GetDeviceNumber();
                // Only leaves a reader page for loading; if _IsActive is already true, nothing
                // changes.
                if (sanDevice < 1)//指紋機數量小於1
                {
                    if (_IsActive == false)
                    {
                        _IsActive = true;
                        if (!Dispatcher.CheckAccess())//不同次執行緒
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenLoadingView));
                        }
                        else
                        {
                            OpenLoadingView();
                        }
                        // The reader is closed after the loading page is up.
                        FPManagerAPIHelper.CloseDevice();
                    }
                    //一個警報版的USB
                }
                else if (sanDevice == 1 && _MultipleDeviceErrorCheck == true)
                {
                    // Back to one reader after the multiple-reader alert: clearing the flag lets
                    // the alert open again later, and the remaining reader is opened.
                    _MultipleDeviceErrorCheck = false;
                    if (!Dispatcher.CheckAccess())//不同次執行緒
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenDevice));
                    }
                    else
                    {
                        OpenDevice();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the reader and picks pages by the same rules as InitFirstView, with the
        /// device-error page when opening fails. Every page call goes through the dispatcher when
        /// made off the UI thread, since USB handlers call this from watcher threads.
        /// </summary>
        private void OpenDevice()
        {
            // Cancels the loading timeout so it cannot replace the page chosen here.
            this._OpenErrorTimer.Stop();
            try
            {
                int openDevice = FPManagerAPIHelper.OpenDevice();
                if (openDevice != VariableList.PS_OK)
                {
                    if (!Dispatcher.CheckAccess())//不同次執行緒
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenDeviceErrorView));
                    }
                    else
                    {
                        OpenDeviceErrorView();
                    }
                }
                else if (openDevice == VariableList.PS_OK)
                {
                    if (FPManagerAPIHelper.GetFingerCount() > 0)
                    {
                        if (FPManagerAPIHelper.ReadAdminCount() > 0)
                        {
                            if (!Dispatcher.CheckAccess())//不同次執行緒
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenVerifyView));
                            }
                            else
                            {
                                OpenVerifyView();
                            }
                        }
                        else
                        {
                            if (!Dispatcher.CheckAccess())//不同次執行緒
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenResetView));
                            }
                            else
                            {
                                OpenResetView();
                            }
                        }
                    }
                    else
                    {
                        if (!Dispatcher.CheckAccess())//不同次執行緒
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenInputFingerView));
                        }
                        else
                        {
                            OpenInputFingerView();
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the reader calls ends on the device-error page.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(OpenDeviceErrorView));
            }
        }
        #endregion

        #region 錯誤報警及回復區
        /// <summary>
        /// 載入逾時時間(秒)
        /// </summary>
        private int _LoadingErrorTime = 60;

        /// <summary>
        /// 警報得時間器
        /// </summary>
        private System.Windows.Forms.Timer _OpenErrorTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Replaces the timer created by the field initializer; that initial timer lets OpenDevice
        /// call Stop before any timeout is armed. A Windows Forms timer raises Tick on the thread
        /// that created it, here the UI thread. With _LoadingErrorTime at 60, the interval is 60 ×
        /// 1000 = 60000 ms, and the error page stops the timer on its first tick.
        /// </summary>
        private void StartLoadingTimeout()
        {
            this._OpenErrorTimer = new System.Windows.Forms.Timer();
            this._OpenErrorTimer.Tick += new EventHandler(OpenDeviceErrorView);
            this._OpenErrorTimer.Interval = this._LoadingErrorTime * 1000;
            this._OpenErrorTimer.Start();
        }
        /// <summary>
        /// 開啟<see cref="LoadingView"/>
        /// </summary>
        private void OpenLoadingView()
        {
            // Disposes the registered worker threads, such as the enrollment thread, before the
            // loading page replaces the page that started them.
            ThreadList.Dispose();
            DisposeOldView();
            Frame gridFrame = new Frame();
            LoadingView gridView = new LoadingView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }
        /// <summary>
        /// 開啟<see cref="VerifyView"/>
        /// </summary>
        private void OpenVerifyView()
        {
            _IsActive = false;
            DisposeOldView();
            Frame gridFrame = new Frame();
            VerifyView gridView = new VerifyView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }
        /// <summary>
        /// 開啟<see cref="DeviceErrorView"/>
        /// </summary>
        private void OpenDeviceErrorView()
        {
            _IsActive = false;
            _OpenErrorTimer.Stop();
            // Disposing both watchers ends USB insertion and removal handling, so later plug
            // events no longer change the page.
            _InsertEventHandler.Dispose();
            _RemoveEventHandler.Dispose();
            FPManagerAPIHelper.CloseDevice();
            DisposeOldView();
            Frame gridFrame = new Frame();
            DeviceErrorView gridView = new DeviceErrorView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }
        /// <summary>
        /// 開啟<see cref="DeviceErrorView"/>
        /// </summary>
        private void OpenDeviceErrorView(object myObject, EventArgs myEventArgs)
        {
            _IsActive = false;
            _OpenErrorTimer.Stop();
            _InsertEventHandler.Dispose();
            _RemoveEventHandler.Dispose();
            FPManagerAPIHelper.CloseDevice();
            DisposeOldView();
            Frame gridFrame = new Frame();
            DeviceErrorView gridView = new DeviceErrorView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }
        private void OpenInputFingerView()
        {
            _IsActive = false;
            DisposeOldView();
            Frame gridFrame = new Frame();
            FingerInputView gridView = new FingerInputView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }
        /// <summary>
        /// Leaves _IsActive unchanged. The reader is closed and worker threads disposed, because no
        /// reader is used while more than one is attached.
        /// </summary>
        private void OpenMultipleDeviceErrorView()
        {
            DisposeOldView();
            ThreadList.Dispose();
            FPManagerAPIHelper.CloseDevice();
            Frame gridFrame = new Frame();
            MultipleDeviceErrorView gridView = new MultipleDeviceErrorView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }
        private void OpenResetView()
        {
            _IsActive = false;
            DisposeOldView();
            Frame gridFrame = new Frame();
            ResetView gridView = new ResetView();
            gridFrame.Content = gridView;
            contentControl.Content = gridFrame;
        }

        private void DisposeOldView()
        {
            // Reads the current frame and page into locals and clears them; contentControl.Content
            // itself is replaced by the caller afterwards.
            Frame frame = (Frame)contentControl.Content;
            if (frame != null)
            {
                Page oldPage = (Page)frame.Content;
                if (oldPage != null)
                {
                    oldPage = null;
                }
                frame = null;
            }
        }
        #endregion
    }
}
