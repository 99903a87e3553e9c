#pragma warning disable 1591

namespace FlightTools_V2 {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using System.Windows.Shell;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #line 43 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid Grid_SideNav;
        
        #line default
        #line hidden
        
        #line 44 "..\..\MainWindow.xaml"
        internal System.Windows.Shapes.Rectangle NavBackgroud;
        
        #line default
        #line hidden
        
        #line 45 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid g_NavBack;
        
        #line default
        #line hidden
        
        #line 48 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid g_m_1;
        
        #line default
        #line hidden
        
        #line 54 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid g_m_2;
        
        #line default
        #line hidden
        
        #line 60 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid g_m_3;
        
        #line default
        #line hidden
        
        #line 66 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid g_m_4;
        
        #line default
        #line hidden
        
        #line 72 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid g_m_5;
        
        #line default
        #line hidden
        
        #line 115 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Frame islandFrame;
        
        #line default
        #line hidden
        
        #line 143 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button b_write;
        
        #line default
        #line hidden
        
        #line 160 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Image img_link;
        
        #line default
        #line hidden
        
        #line 167 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Image img_nolink;
        
        #line default
        #line hidden
        
        #line 174 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Label L_State1;
        
        #line default
        #line hidden
        
        #line 179 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Image img_log_top;
        
        #line default
        #line hidden
        
        #line 182 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox cb_langualge;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (source != null)
            {
                source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            }
        }
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
                                         IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_NCHITTEST:
                    mousePoint.X = ((int)lParam & 0xFFFF);
                    mousePoint.Y = ((int)lParam >> 16);
                    handled = true;
                    if (ActualWidth + Left - mousePoint.X <= agWidth
                        && ActualHeight + Top - mousePoint.Y <= agWidth && !fixedSize)
                    {
                        return (IntPtr)HitTest.HTBOTTOMRIGHT;
                    }
                    else
                    {
                        handled = false;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        // 窗体顶部
        public void WinHead_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.GetPosition(this).Y < TitleHeight && e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Window_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (fixedSize)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else if (e.GetPosition(this).Y < TitleHeight)
            {
                if (this.WindowState == System.Windows.WindowState.Maximized)
                    this.WindowState = System.Windows.WindowState.Normal;
                else
                    this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        public static Process GetRunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string currentFileName = currentProcess.MainModule.FileName;
            Process[] aliveProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process aliveProcess in aliveProcesses)
            {
                if (aliveProcess.MainModule.FileName == currentFileName)
                {
                    if (aliveProcess.Id != currentProcess.Id)
                        return aliveProcess;
                }
            }
            return null;
        }
        private void CheckAdministrator()
        {
            try
            {
                System.Security.Principal.WindowsIdentity current = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal windowsPrincipal = new System.Security.Principal.WindowsPrincipal(current);
                bool flag = windowsPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                if (!flag)
                {
                    System.Windows.MessageBox.Show("Please run with administrator privileges.", "Run Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    this.Close();
                }
            }
            catch
            {
            }
        }
        private bool CheckVCRunting()
        {
            string IfVCRuntingInstall = "";
            Microsoft.Win32.RegistryKey LM = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey rk = LM.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\DevDiv\\vc\\Servicing\\11.0\\RuntimeAdditional");
            if (rk != null)
                IfVCRuntingInstall = rk.GetValue("Install").ToString();
            LM.Close();
            if (IfVCRuntingInstall != "1")
                return false;
            return true;
        }
        public bool fixedSize = false;
        private const int WM_NCHITTEST = 0x0084;

        private Page_set_base mPage_Set_Base;
        private Page_frame mPage_Frame;
        private Page_Security mPage_Security;
        private Page_DataView mPage_DataView;
        private ParameterLogic mParameterLogic;
        private Page_Firmware mPage_Firmware;

        public int TitleHeight = 30;
        private readonly int agWidth = 12;
        private readonly int bThickness = 4;
        private Point mousePoint = new Point();
        #region Hit Test //命中测试
        public enum HitTest
        {
            HTERROR = (-2),
            HTTRANSPARENT = (-1),
            HTNOWHERE = 0,
            HTCLIENT = 1,
            HTCAPTION = 2,
            HTSYSMENU = 3,
            HTGROWBOX = 4,
            HTSIZE = 4,
            HTMENU = 5,
            HTHSCROLL = 6,
            HTVSCROLL = 7,
            HTMINBUTTON = 8,
            HTMAXBUTTON = 9,
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTBORDER = 18,
            HTREDUCE = HTMINBUTTON,
            HTZOOM = HTMAXBUTTON,
            HTSIZEFIRST = HTLEFT,
            HTSIZELAST = HTBOTTOMRIGHT,
            HTOBJECT = 19,
            HTCLOSE = 20,
            HTHELP = 21,
        }
        #endregion
        public MainWindow()
        {
            if (GetRunningInstance() != null)//程序已经运行
            {
                this.Close();
                return;
            }
            InitializeComponent();

            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.WinHead_MouseLeftButtonDown);
            this.MouseDoubleClick += new MouseButtonEventHandler(this.Window_MouseDoubleClick);

            if (!CheckVCRunting())
            {
                string path = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                path += "\\vcredist_x86.exe";
                Process process = Process.Start(path);
                process.WaitForExit();
            }
            RendaRo.SGlobalVariable.mUsbCommunication.Open();
            #region 窗体调整
            this.fixedSize = true;
            TitleHeight = 24;
            #endregion

            #region Page 初始化
            mPage_Set_Base = new Page_set_base();
            mPage_Frame = new Page_frame();
            mPage_Security = new Page_Security();
            mPage_DataView = new Page_DataView();
            mParameterLogic = new ParameterLogic();
            mPage_Firmware = new Page_Firmware();
            mParameterLogic.UpdateParamterToUI += new ParameterLogic.TimeCallEventHandler(mParameterLogic_UpdateParamterToUI);
            mParameterLogic.UpdateParamterFromUI += new ParameterLogic.TimeCallEventHandler(mParameterLogic_UpdateParamterFromUI);
            mParameterLogic.L_State_MsgOut = L_State1;
            #endregion
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 80);     //80ms
            timer.IsEnabled = true;
            timer.Tick += new EventHandler(timer_Tick_10HZ);

        }
        private int ReadParameterIndex = 0;
        private void timer_Tick_10HZ(object sender, EventArgs e)
        {
            #region Firmware Update
            if (mPage_Firmware.bw_UpdateFirmware != null)
            {
                if (mPage_Firmware.bw_UpdateFirmware.IsBusy) //正在工作不执行下面的代码
                    return;
            }
            #endregion


            byte[] data = new byte[1];
            ReadParameterIndex++;
            if (ReadParameterIndex < 5)
                RendaRo.SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, RendaRo.SGlobalVariable.CI_GetRecData, 0);
            else
            {
                mParameterLogic.ReadParameter(mPage_Frame.MotorTestRequrest);
                ReadParameterIndex = 0;
            }
        }
        private bool isUIParameterError = false;
        private bool mParameterLogic_UpdateParamterToUI(bool SaveReq, ref RendaRo.SGlobalVariable.tSimpleFcParameter pLoc, ref RendaRo.SGlobalVariable.tSimpleFcParameter pCom)
        {
            if (pLoc.ParVar.MotorMixMap != null)
            {
                try
                {
                    mPage_Set_Base.ShowParameter(SaveReq, ref pLoc, ref pCom);
                    mPage_Security.ShowParameter(SaveReq, ref pLoc, ref pCom);
                    mPage_Frame.ShowParameter(SaveReq, ref pLoc, ref pCom);
                    mPage_Firmware.ShowParameter(SaveReq, ref pLoc, ref pCom);
                    isUIParameterError = false;
                }
                catch (Exception)
                {
                    isUIParameterError = true;
                    return false;
                }
                return true;
            }
            else
                return false;
        }
        private bool mParameterLogic_UpdateParamterFromUI(bool SaveReq, ref RendaRo.SGlobalVariable.tSimpleFcParameter pLoc, ref RendaRo.SGlobalVariable.tSimpleFcParameter pCom)
        {
            if (isUIParameterError)
                return false;
            else
            {
                img_link.Visibility = Visibility.Hidden;
                img_nolink.Visibility = Visibility.Hidden;
                if (RendaRo.SGlobalVariable.mUsbCommunication.IsLinkFail)
                    img_nolink.Visibility = Visibility.Visible;
                else
                    img_link.Visibility = Visibility.Visible;
                if (pLoc.ParVar.MotorMixMap != null)
                {
                    mPage_Set_Base.GetParameter(SaveReq, ref pLoc, ref pCom);
                    mPage_Security.GetParameter(SaveReq, ref pLoc, ref pCom);
                    mPage_Frame.GetParameter(SaveReq, ref pLoc, ref pCom);
                }
                b_write.IsEnabled = mParameterLogic.ReqSave;
                return true;
            }
        }
        #region Events - Window
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            islandFrame.Content = mPage_Set_Base;

            RendaRo.SGlobalVariable.mUsbCommunication.Init(this);
            RendaRo.SGlobalVariable.mUsbCommunication.ReceiveEvent += new RendaRo.HidUsbCommunication.Evnet_ReceiveEvent(this.Evnet_IsReceiveEvent);

            System.Windows.Media.Imaging.BitmapImage src = new System.Windows.Media.Imaging.BitmapImage();
            src.BeginInit();
            System.Windows.Resources.StreamResourceInfo streamInfo;
            streamInfo = System.Windows.Application.GetRemoteStream(new Uri("LOGO_T.png", UriKind.Relative));
            src.StreamSource = streamInfo.Stream;
            src.EndInit();
            img_log_top.Source = src;
        }
        public void Evnet_IsReceiveEvent(byte cmd, byte[] databuf, int datalen)
        {
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new RendaRo.HidUsbCommunication.Evnet_ReceiveEvent(this.Evnet_IsReceiveEvent), cmd, databuf, datalen);
                return;
            }
            mParameterLogic.Evnet_IsReceiveEvent(cmd, ref databuf, datalen);
            if (cmd == RendaRo.SGlobalVariable.CI_GetRecData)
            {
                RendaRo.SGlobalVariable.RecordData = (RendaRo.SGlobalVariable.tRecordData_little)ParameterLogic.BytesToStruts(databuf, 0, RendaRo.SGlobalVariable.RecordData.GetType());
                mPage_DataView.showdata();
            }
        }
        #endregion
        #region Events - Pages
        private void MouseEnter_NavItem(object sender, System.Windows.Input.MouseEventArgs e)
        {
            g_NavBack.Margin = ((Grid)sender).Margin;
            switch (System.Convert.ToInt32((((Grid)sender).Name.Substring(4))))
            {
                case 1:
                    islandFrame.Content = mPage_Set_Base;
                    break;
                case 2:
                    islandFrame.Content = mPage_Frame;
                    break;
                case 3:
                    islandFrame.Content = mPage_Security;
                    break;
                case 4:
                    islandFrame.Content = mPage_Firmware;
                    break;
                case 5:
                    islandFrame.Content = mPage_DataView;
                    break;
                default:
                    break;
            }
        }
        private void MouseLeave_NavItem(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        #endregion
        #region Events - 写入
        private void Button_Click_Write(object sender, System.Windows.RoutedEventArgs e)
        {
            mParameterLogic.WriteParameter();
        }
        #endregion
        #region Events - Parameter UI
        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        #endregion

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }


        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.MessageBox.Show(System.Windows.Application.Current.Resources.MergedDictionaries[0]["LS_DefParConfirn"].ToString(), "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                return;
            byte[] test = new byte[1];
            RendaRo.SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref test, RendaRo.SGlobalVariable.CI_RecoverSys, 0);
            mParameterLogic.RequrestParameter = true;
        }


        private void cb_langualge_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBoxItem COM_Sel = (ComboBoxItem)cb_langualge.SelectedItem;
            if (cb_langualge.SelectedIndex == 0)
                Application.Current.Resources.MergedDictionaries[0] = new ResourceDictionary() { Source = new Uri(@"Resource/en-US.xaml", UriKind.RelativeOrAbsolute) };
            else if (cb_langualge.SelectedIndex == 1)
                Application.Current.Resources.MergedDictionaries[0] = new ResourceDictionary() { Source = new Uri(@"Resource/ZH-CN.xaml", UriKind.RelativeOrAbsolute) };

        }

        private void img_log_top_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FlightToolsV2;component/mainwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((FlightTools_V2.MainWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            return;
            case 2:
            this.Grid_SideNav = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.NavBackgroud = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 4:
            this.g_NavBack = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.g_m_1 = ((System.Windows.Controls.Grid)(target));
            this.g_m_1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.MouseEnter_NavItem);
            this.g_m_1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.MouseLeave_NavItem);
            return;
            case 6:
            this.g_m_2 = ((System.Windows.Controls.Grid)(target));
            this.g_m_2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.MouseEnter_NavItem);
            this.g_m_2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.MouseLeave_NavItem);
            return;
            case 7:
            this.g_m_3 = ((System.Windows.Controls.Grid)(target));
            this.g_m_3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.MouseEnter_NavItem);
            this.g_m_3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.MouseLeave_NavItem);
            return;
            case 8:
            this.g_m_4 = ((System.Windows.Controls.Grid)(target));
            this.g_m_4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.MouseEnter_NavItem);
            this.g_m_4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.MouseLeave_NavItem);
            return;
            case 9:
            this.g_m_5 = ((System.Windows.Controls.Grid)(target));
            this.g_m_5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.MouseEnter_NavItem);
            this.g_m_5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.MouseLeave_NavItem);
            return;
            case 10:
            ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Border_MouseDown);
            return;
            case 11:
            this.islandFrame = ((System.Windows.Controls.Frame)(target));
            return;
            case 12:
            this.b_write = ((System.Windows.Controls.Button)(target));
            this.b_write.Click += new System.Windows.RoutedEventHandler(this.Button_Click_Write);
            return;
            case 13:
            this.img_link = ((System.Windows.Controls.Image)(target));
            return;
            case 14:
            this.img_nolink = ((System.Windows.Controls.Image)(target));
            return;
            case 15:
            this.L_State1 = ((System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.img_log_top = ((System.Windows.Controls.Image)(target));
            this.img_log_top.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.img_log_top_MouseDown);
            return;
            case 17:
            ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseDown);
            return;
            case 18:
            this.cb_langualge = ((System.Windows.Controls.ComboBox)(target));
            this.cb_langualge.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cb_langualge_SelectionChanged);
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
