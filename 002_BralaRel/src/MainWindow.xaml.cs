using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using static BralaRel.Define.ClsEnum;

namespace BralaRel
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// Never shown: it owns the tray icon and the window handle (App.m_Main_Handle) that ClsMassge
    /// sends WM_COPYDATA to. Each id opens its window; SendMessage returns what the sender reads.
    /// WM_CLOSE (END request, restart) closes it the WPF way, which ends the app (App.OnExit).
    /// </summary>
    public partial class MainWindow : Window
    {
        public System.Windows.Forms.NotifyIcon m_TrayIcon = new System.Windows.Forms.NotifyIcon();

        public MainWindow()
        {
            InitializeComponent();

            // 화면표시 없이 핸들 생성
            App.m_Main_Handle = new WindowInteropHelper(this).EnsureHandle();
            // EnsureHandle creates the HWND without showing the window. The hook is what lets the
            // never-shown window receive WM_COPYDATA and the tray ids.
            HwndSource.FromHwnd(App.m_Main_Handle).AddHook(WndProc);

            // 트레이 메뉴: 선택한 메뉴ID를 메인윈도우로 전달
            m_TrayIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/icon.ico")).Stream);
            m_TrayIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            // Order matters: the Opening handler below toggles Items[1] as the self-payment menu,
            // so WM_USER_POS must stay second.
            foreach (WM_USER e_menu in new WM_USER[] { WM_USER.WM_USER_SETTING, WM_USER.WM_USER_POS, WM_USER.WM_USER_SUPPORT })
            {
                // PostMessage only queues the id, so the window opens from WndProc after the
                // menu's click handler has returned.
                m_TrayIcon.ContextMenuStrip.Items.Add(e_menu.ToEDesc(), null, (s, e) => ClsWin32Api.PostMessage(App.m_Main_Handle, (int)e_menu, 0, 0));
            }
            // 단독결제 메뉴는 단독결제 사용(POS_SelfYN) 설정일 때만 표시
            m_TrayIcon.ContextMenuStrip.Opening += (s, e) => m_TrayIcon.ContextMenuStrip.Items[1].Visible = ClsString.NvlToBool(ClsConfig.m_sPOS_SelfYN);
            m_TrayIcon.Visible = true;
        }

        /// <summary>
        /// 원격 직전취소(TTC): 떠 있는 결제창을 취소버튼과 같이 닫는다.
        /// </summary>
        public void BrodcastCancel()
        {
            // Invoke lets this be called from a non-UI thread. Only windows with a public
            // parameterless Window_Cancel are cancelled; the ?. skips the others.
            Dispatcher.Invoke((Action)(() =>
            {
                foreach (Window w in Application.Current.Windows)
                {
                    w.GetType().GetMethod("Window_Cancel")?.Invoke(w, null);
                }
            }));
        }

        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Every case counts as handled. The default case resets this so WM_CLOSE and all other
            // messages reach normal processing.
            handled = true;

            switch (uMessage)
            {
                case (int)ClsDefine_Spec.WindowMessage.WM_COPYDATA:
                    ClsWin32Api.ST_COPYDATA stMsg = (ClsWin32Api.ST_COPYDATA)Marshal.PtrToStructure(lParam, typeof(ClsWin32Api.ST_COPYDATA));
                    // The return value is what the sender's SendMessage returns. A null lpData
                    // becomes "". dwData is cast unchecked, so an unknown id falls through
                    // CopyData and returns 0.
                    return (IntPtr)CopyData((WM_COPY_DATA)(int)stMsg.dwData, stMsg.lpData ?? "", (int)wParam);

                case (int)WM_USER.WM_USER_SETTING:
                    new Setting().ShowDialog();
                    break;

                case (int)WM_USER.WM_USER_POS:
                    // 단독결제 화면은 닫기시 숨김이므로 다시 표시
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is POS)
                        {
                            w.Show();
                            w.Activate();
                            // Return instead of break so that a second POS window is never
                            // created.
                            return IntPtr.Zero;
                        }
                    }
                    new POS().Show();
                    break;

                case (int)WM_USER.WM_USER_SUPPORT:
                    ClsFunc.ExcuteSecureProcess(ENUM_BATCH.LogSend, ClsFunc.SendMail_INIWrite("장애접수"));
                    break;

                default:
                    // Unhandled messages, WM_CLOSE included, go on to the default window
                    // procedure.
                    handled = false;
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Popups return their button (1 OK/Yes, 0 cancel, 99 timeout); payment windows leave
        /// their result in App.g_clsPayData / g_clsBizSignPadData before ShowDialog returns.
        /// </summary>
        private int CopyData(WM_COPY_DATA param_e_id, string param_s_data, int param_n_wParam)
        {
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("WM_COPYDATA [{0}][{1}]", (int)param_e_id, param_e_id.ToEDesc()));

            // The FS character (0x1C) separates title and content. Split always yields at least
            // one element, so arrMsg[0] exists even for "".
            string[] arrMsg = param_s_data.Split((char)0x1c);
            Window dlg = null;

            switch (param_e_id)
            {
                case WM_COPY_DATA.WM_COPYDATA_POPUP:
                    Info info = new Info(param_n_wParam);
                    info.Info_Title.Text = arrMsg[0];
                    info.Info_Content.Text = arrMsg.Length > 1 ? arrMsg[1] : "";
                    info.Topmost = true;
                    info.ShowDialog();
                    // The button result goes back as SendMessage's return value, so the sender
                    // stays blocked until the popup closes.
                    return info.GetResult();

                case WM_COPY_DATA.WM_COPYDATA_POPUP_YN:
                    Choice choice = new Choice(param_n_wParam);
                    choice.Info_Title.Text = arrMsg[0];
                    choice.Info_Content.Text = arrMsg.Length > 1 ? arrMsg[1] : "";
                    choice.Topmost = true;
                    choice.ShowDialog();
                    return choice.GetResult();

                // 진행팝업은 띄워두고 바로 리턴, 종료요청(END)시 닫음
                case WM_COPY_DATA.WM_COPYDATA_POPUP_PROC_S:
                    // The earlier progress popup is closed first, so at most one ProcMsg or
                    // CatProcMsg is open.
                    CloseProcMsg();
                    new ProcMsg(param_s_data, param_n_wParam).Show();
                    // Returns 0 at once without waiting, so the sender carries on while the popup
                    // stays up.
                    break;

                case WM_COPY_DATA.WM_COPYDATA_POPUP_CAT_S:
                    CloseProcMsg();
                    new CatProcMsg(param_s_data, param_n_wParam).Show();
                    break;

                case WM_COPY_DATA.WM_COPYDATA_POPUP_PROC_E:
                case WM_COPY_DATA.WM_COPYDATA_POPUP_CAT_E:
                    CloseProcMsg();
                    break;

                case WM_COPY_DATA.WM_COPYDATA_IC_INTEGRITY: dlg = new IC_Integrity(); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_INIT: dlg = new IC_Init(param_n_wParam); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_END_INIT: dlg = new IC_End_Init(param_n_wParam); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_KEY_DOWN: dlg = new IC_KeyDown(); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_INSERT: dlg = new IC_Insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_2NDGR: dlg = new IC_2ndGR(); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_DELETE: dlg = new IC_Delete(); break;
                case WM_COPY_DATA.WM_COPYDATA_IC_DELETE_CHECK: dlg = new IC_Delete_Check(); break;
                case WM_COPY_DATA.WM_COPYDATA_FB_INSERT: dlg = new FB_insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_FB_DELETE: dlg = new FB_Delete(); break;
                case WM_COPY_DATA.WM_COPYDATA_PAY_SELECT: dlg = new PaySelect(); break;
                case WM_COPY_DATA.WM_COPYDATA_CASHIC_INSERT: dlg = new CashIC_Insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_SELECT_AID: dlg = new IC_AIDSelect(); break;
                case WM_COPY_DATA.WM_COPYDATA_MS_INSERT: dlg = new MS_insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_CASH_INSERT: dlg = new Cash_Insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_NFC_INSERT: dlg = new NFC_Insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_LPOINT_INSERT: dlg = new LPoint_Insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_MQR_INSERT: dlg = new MQR_Insert(); break;
                case WM_COPY_DATA.WM_COPYDATA_SIGNPAD: dlg = new SelfSign(); break;
                case WM_COPY_DATA.WM_COPYDATA_PINPAD: dlg = new NormalPin(); break;
                case WM_COPY_DATA.WM_COPYDATA_ENC_PINPAD: dlg = new EncryptPin(); break;
                case WM_COPY_DATA.WM_COPYDATA_MPAD_KEYIN: dlg = new MPad_Keyin(); break;
                case WM_COPY_DATA.WM_COPYDATA_MPAD_QRBARCODE: dlg = new MPad_QRBarcode(); break;
            }

            // ShowDialog blocks until the window closes, so the sender reads its result from the
            // App globals only after SendMessage returns. An id without a case leaves dlg null and
            // returns 0.
            dlg?.ShowDialog();
            return 0;
        }

        // Windows holds only the windows still open (a copy), so one that timed out is skipped.
        private static void CloseProcMsg()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w is ProcMsg || w is CatProcMsg)
                {
                    w.Close();
                }
            }
        }
    }
}
