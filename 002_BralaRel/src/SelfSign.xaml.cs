/*
 * Collects a signature either by mouse on the window's ink canvas (self mode) or from a serial
 * signature pad, and writes the outcome back into a shared ClsSignPadData. In self mode the window
 * shows at once, counts pointer moves and runs a one-second countdown; OK renders the canvas to a
 * BMP and converts it to encoded sign data. In pad mode the window starts hidden and sends A0. On
 * a good reply it sends A1 and shows the window, draws the B1 point packets, sends A2 once enough
 * points arrive, and takes the final data from B2. Every path ends in Exit, which stops the
 * timers, detaches the serial handlers, fills the result fields and closes the window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using static BralaRel.Define.ClsEnum;

namespace BralaRel
{
  /// <summary>
  /// SelfSign.xaml에 대한 상호 작용 논리
  /// </summary>
  public partial class SelfSign : Window
  {
    #region Win32Api × 테스트 시 스크린 가려지는 문제로 인해 구현
    /// <summary>
    /// Static, so it holds the handle of the last window that ran EnableWinProc; the key handler
    /// posts Enter/Escape to it.
    /// </summary>
    private static IntPtr m_Handle;
    /// <summary>서명영역으로 마우스 들어 왔다.</summary>
    private bool m_bSignMouseEnter = false;
    /// <summary>서명패드 사용전 Pad버튼을 눌렸는지 여부</summary>
    private bool m_bSignPad = false;
    #endregion

    private System.Windows.Point m_bSignBeforePoint = new System.Windows.Point(0, 0);
    /// <summary>
    /// Count of drawn points or pointer moves since the last clear; 5 or more means there is enough
    /// signature to accept, auto-submit or send A2.
    /// </summary>
    private int m_nSignPixelCnt = 0;
    /// <summary>싸인을 마우스로 누르는지 여부</summary>
    private bool m_bSignMousePressed = false;
    /// <summary>마우스 왼쪽 Down시에 위치</summary>
    private System.Windows.Point m_bMouse_LeftDownPoint;
    /// <summary>마우스 왼쪽 Up시에 위치</summary>
    private System.Windows.Point m_bMouse_LeftUpPoint;
    /// <summary>싸인 타임아웃 타이머 Start여부</summary>
    private bool m_bSignTimer = false;
    /// <summary>싸인패드 타임아웃 타이머 Start여부</summary>
    private bool m_bSignPadTimer = false;

    public ClsSignPadData m_clsSignPadData;
    public ClsSerial m_clsSerial;

    private string m_strEncSignData = System.String.Empty;
    private string m_strSignBMPFilePath = System.String.Empty;
    /// <summary>TimeOut</summary>
    private int m_nTimeOut = 30;
    /// <summary>
    /// Countdown timer; each tick lowers m_nTimeOut and the window exits with R214 when it runs
    /// out.
    /// </summary>
    private System.Timers.Timer m_sign_timer = new System.Timers.Timer();
    /// <summary>
    /// Idle timer started after input; a tick with 5 or more points submits in self mode or sends
    /// A2 in pad mode.
    /// </summary>
    private System.Timers.Timer m_signpad_timer = new System.Timers.Timer();
    /// <summary>
    /// Cleared only when the fallback path is used; Exit then returns an empty path and a B2 reply
    /// skips BMP creation.
    /// </summary>
    private bool m_bSaveSignBMP = true;
    /// <summary>
    /// Left empty for a CAT target; otherwise "Y" when the caller asked for self signing, else the
    /// configured value.
    /// </summary>
    private string m_sSign_SelfYN = System.String.Empty;

    /// <summary>
    /// Both arguments are optional; null means the App-level shared objects are used, so results
    /// land in the global pad data.
    /// </summary>
    public SelfSign(ClsSignPadData p_cls_data = null, ClsSerial p_cls_serial = null)
    {
      InitializeComponent();

      if (p_cls_data == null)
      {
        m_clsSignPadData = App.g_clsBizSignPadData;
      }
      else
      {
        m_clsSignPadData = p_cls_data;
      }
      // A CAT target always uses the CAT pad port and ignores p_cls_serial.
      if (m_clsSignPadData.Target.ToUpper() == "CAT")
      {
        m_clsSerial = App.g_clsSerial_CatPAD;
      }
      else
      {
        if (p_cls_serial == null)
        {
          m_clsSerial = App.g_clsSerial_BizPAD;
        }
        else
        {
          m_clsSerial = p_cls_serial;
        }
      }
      // 파일이름이 없으면 데이터폴더에 Kcpsign.bmp로 저장
      if (!string.IsNullOrEmpty(m_clsSignPadData.SignBMPFilePath))
      {
        // Path order: caller's path, then the configured sign path, then a fixed file in the data
        // folder.
        m_strSignBMPFilePath = m_clsSignPadData.SignBMPFilePath;
      }
      else if (!string.IsNullOrEmpty(ClsConfig.m_sSign_Path))
      {
        m_strSignBMPFilePath = ClsConfig.m_sSign_Path;
      }
      else
      {
        m_strSignBMPFilePath = ClsConfig.m_sDirDataPath + "RenmetoSign.bmp";
        m_bSaveSignBMP = false;
      }
      if (m_clsSignPadData.Target.ToUpper() != "CAT")
      {
        if (ClsString.NvlToBool(m_clsSignPadData.SelfYN))
        {
          m_sSign_SelfYN = "Y";
        }
        else
        {
          m_sSign_SelfYN = ClsConfig.m_sSign_SelfYN;
        }
      }
    }

    /// <summary>
    /// Decides between the self and pad flows once the window exists, since EnableWinProc needs the
    /// window's HwndSource.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      ClsFunc.SetWindowScreen(this, m_clsSignPadData.Pop_Screen);

      // Zero or a negative value keeps the default of 30 seconds.
      if (m_clsSignPadData.TimeOut > 0)
      {
        m_nTimeOut = m_clsSignPadData.TimeOut;
      }
      txt_timer.Text = m_nTimeOut.ToString();
      // 서명펜 색상,두께,매끄러움
      System.Windows.Ink.DrawingAttributes attributes = new System.Windows.Ink.DrawingAttributes();
      attributes.Color = Colors.Black;
      attributes.Height = 5;
      attributes.Width = 5;
      attributes.FitToCurve = false;
      Signature.DefaultDrawingAttributes = attributes;

      ImageBrush paper = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/BralaRel;component/Resources/sign_text.png", UriKind.RelativeOrAbsolute)));
      paper.Stretch = Stretch.Uniform;
      paper.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
      ImageBrush ptr_paper = paper;
      Signature.Background = ptr_paper;

      // Pad mode: the canvas and OK are disabled and the window stays hidden until the pad accepts
      // A0 and A1.
      if (!ClsString.NvlToBool(m_sSign_SelfYN))
      {
        OK.IsEnabled = false;
        Signature.IsEnabled = false;
        ClsFunc.SetWindowHide(this);

        // If A0 cannot be sent the window closes with R204 and no handler is attached.
        if (ClsBizDongle.Dongle_CMD_A0(m_clsSerial) != true)
        {
          this.Exit("R204", ENUM_RES_CODE.VCAT);
        }
        else
        {
          m_clsSerial.Event_dongle_result += Event_PAD_CMD_A0;
        }
      }
      else
      {
        EnableWinProc();

        StartTimer(m_sign_timer, 1000); // 초단위,
      }
    }

    /// <summary>
    /// Clears the canvas only on first entry, so the guide background and any earlier marks are
    /// dropped before signing starts.
    /// </summary>
    private void SelfSign_Start()
    {
      if (!m_bSignMouseEnter)
      {
        ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.SIGN, "서명영역 진입");
        m_bSignMouseEnter = true;

        Clear_Signature();
      }
    }

    /// <summary>
    /// Clears both the pad line shapes (Children) and the mouse ink (Strokes), and resets the count
    /// so the 5-point threshold starts again.
    /// </summary>
    private void Clear_Signature()
    {
      m_nSignPixelCnt = 0;
      Signature.Children.Clear();
      Signature.Strokes.Clear();
    }

    // 전자서명패드에서 서명한 정보를 BMP로
    private void DrawSign(System.Drawing.Point Point)
    {
      System.Windows.Shapes.Line line = new System.Windows.Shapes.Line(); // 그림 그리는 선 초기화

      // Pad points outside 0..128 by 0..64 are dropped and not counted.
      if (Point.X < 0 || Point.X > 128 || Point.Y < 0 || Point.Y > 64)
      {
        return;
      }
      // Scales pad space by 4 to canvas space, e.g. pad (10,20) becomes (40,80) and the segment
      // runs from (36,87) to (40,80).
      Point.X = Point.X * 4;
      Point.Y = Point.Y * 4;

      line.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
      line.StrokeThickness = 5;
      line.X1 = Point.X - 4;
      line.Y1 = Point.Y + 7;
      line.X2 = Point.X;
      line.Y2 = Point.Y;

      m_nSignPixelCnt = m_nSignPixelCnt + 1;

      Signature.Children.Add(line);
    }

    /// <summary>
    /// For mouse input the ink control draws the stroke itself; this overload only counts moves
    /// with non-negative coordinates.
    /// </summary>
    private void DrawSign(System.Windows.Point Point)
    {
      if (Point.X < 0 || Point.Y < 0)
      {
        return;
      }
      m_nSignPixelCnt = m_nSignPixelCnt + 1;
    }

    /// <summary>
    /// Renders the canvas to a temporary BMP, resizes it to a second temporary file, then copies
    /// that over param_s_file; the GUID names keep the temporary files apart.
    /// </summary>
    private bool SaveSignature(string param_s_file)
    {
      bool b_ret = false;
      string s_bmp_file = ClsConfig.m_sDirDataPath + Guid.NewGuid() + ".bmp";
      string s_resize_bmp_file = ClsConfig.m_sDirDataPath + Guid.NewGuid() + ".bmp";

      try
      {
        if (ClsFunc.RanderToSaveFile(Signature, s_bmp_file) == false)
        {
          return false;
        }
        if (ClsFunc.ResizeSignFile(s_bmp_file, s_resize_bmp_file) == false)
        {
          return false;
        }
        File.Copy(s_resize_bmp_file, param_s_file, true);

        b_ret = true;
      }
      catch (Exception ex)
      {
        ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SIGN, ex.ToString());
      }

      // After the copy or a caught exception both temporary files are deleted; a failed delete is
      // only logged and does not change the result.
      try
      {
        File.Delete(s_bmp_file);
        File.Delete(s_resize_bmp_file);
      }
      catch (Exception ex)
      {
        ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SIGN, String.Format("파일삭제오류[{0}]", ex.ToString()));
      }

      return b_ret;
    }

    /// <summary>
    /// Single exit point: it stops the timers, detaches the A0 and pad handlers, sends the dongle
    /// end command only if A1 succeeded, and fills the result fields before closing.
    /// </summary>
    private void Exit(string param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
    {
      StopTimer(m_sign_timer);
      StopTimer(m_signpad_timer);
      m_clsSerial.Event_dongle_result -= Event_PAD_CMD_A0;
      m_clsSerial.Event_dongle_result -= Event_SignPAD;
      if (m_bSignPad)
      {
        ClsBizDongle.DongleEnd_CMD_AO(m_clsSerial);
      }

      // return data
      m_clsSignPadData.EncSignData = m_strEncSignData;
      // With the fallback path the caller gets an empty path, even if a file was written there.
      if (m_bSaveSignBMP)
      {
        m_clsSignPadData.SignBMPFilePath = m_strSignBMPFilePath;
      }
      else
      {
        m_clsSignPadData.SignBMPFilePath = System.String.Empty;
      }
      m_clsSignPadData.ResCd = param_s_rescd;
      m_clsSignPadData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);

      ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SIGN, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsSignPadData.ResCd, m_clsSignPadData.ResMsg));

      this.Topmost = false;
      Window.GetWindow(this).Close();
    }

    #region SignPAD연동
    /// <summary>결과수신</summary>
    private void Event_PAD_CMD_A0(object sender, PublisherEventArgs e)
    {
      // Serial events may arrive on another thread; the call is re-queued on the window's
      // dispatcher before any UI is touched.
      if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
      {
        this.Dispatcher.BeginInvoke(new Action(() => Event_PAD_CMD_A0(sender, e)));
        return;
      }

      ClsSerial cls_serial = (ClsSerial)sender;

      string s_rescd = cls_serial.GetRecvData("strResCd");

      // Only an A0 reply with code "00" moves on to A1; any other reply ends with R204.
      if (cls_serial.GetRecvData("strSpecCode") == "A0" && s_rescd == "00")
      {
        if (SignPAD_CMD_A1(cls_serial) == true)
        {
          // Setting this makes Exit send the dongle end command.
          m_bSignPad = true;
          EnableWinProc();
          StartTimer(m_sign_timer, 1000);  // 초단위,
        }
        else
        {
          this.Exit("R204", ENUM_RES_CODE.VCAT);
        }
      }
      else
      {
        this.Exit("R204", ENUM_RES_CODE.VCAT);
      }
    }

    /// <summary>1. 1단계 - 메시지 표시 및 입력 요구
    /// 반복동작 - 시리얼로 싸인연동해서 오리에디로 BMP 그려주고 완료시 B2로 RETURN
    /// 서명완료 후 A2로 전달
    /// </summary>
    private bool SignPAD_CMD_A1(ClsSerial p_cls_serial)
    {
      // Sends A1 with the four caller messages; only a successful send attaches Event_SignPAD, so
      // the window reacts to the pad's point and result packets.
      bool b_ret = false;

      try
      {
        p_cls_serial.Init(TYPE_SPEC.NULL);
        p_cls_serial.SetSendData("strTimeOut", "1200");
        p_cls_serial.SetSendData("strSignHashFlag", "0");
        p_cls_serial.SetSendData("strSIgnEncode", "B");
        p_cls_serial.SetSendData("strWorkKey", "1234567890ABCDEF");

        p_cls_serial.SetSendData("strMsg1", m_clsSignPadData.SignPadMsg1);
        p_cls_serial.SetSendData("strMsg2", m_clsSignPadData.SignPadMsg2);
        p_cls_serial.SetSendData("strMsg3", m_clsSignPadData.SignPadMsg3);
        p_cls_serial.SetSendData("strMsg4", m_clsSignPadData.SignPadMsg4);

        if (p_cls_serial.DongleTrans("A1", false) == true)
        {
          p_cls_serial.Event_dongle_result += Event_SignPAD;
          b_ret = true;
        }
      }
      catch (Exception ex)
      {
        ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SIGN, ex.ToString());
      }

      return b_ret;
    }

    /// <summary>2. 2단계 - 서명패드 입력 완료</summary>
    private bool SignPAD_CMD_A2(ClsSerial p_cls_serial)
    {
      // Reuses the send data prepared for A1 and changes only the timeout before sending A2.
      bool b_ret = false;

      try
      {
        p_cls_serial.SetSendData("strTimeOut", "3");
        b_ret = p_cls_serial.DongleTrans("A2", false);
      }
      catch (Exception ex)
      {
        ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SIGN, ex.ToString());
      }

      return b_ret;
    }

    /// <summary>서명패드 연동</summary>
    private void Event_SignPAD(object sender, PublisherEventArgs e)
    {
      // Dispatches on the received spec code: B2 carries the final sign data, B1 carries point
      // batches or a timeout, and 04, 15 and 1B end the session.
      if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
      {
        this.Dispatcher.BeginInvoke(new Action(() => Event_SignPAD(sender, e)));
        return;
      }

      ClsSerial cls_serial = (ClsSerial)sender;

      string s_resCd = cls_serial.GetRecvData("strResCd");

      string s_sendCode = cls_serial.GetSendData("strSpecCode");
      string s_recvCode = cls_serial.GetRecvData("strSpecCode");

      if (s_recvCode == "B2") // 싸인값을 수신으로 데이타가 확보 되었을때
      {
        // Zero or an unparsable length means no signature and exits with R204.
        int n_sigh_len = ClsString.NvlToInt32(cls_serial.GetRecvData("strSignLen"));
        if (n_sigh_len > 0)
        {
          // The raw field is cut to the reported length before it is stored and turned into a BMP.
          m_strEncSignData = ClsString.SubStringB(cls_serial.GetRecvData("strSignData"),
                                                0, n_sigh_len, false);

          if (m_bSaveSignBMP)
          {
            if (ClsCrypto.MakeSignDatatoBMP(m_strEncSignData, m_strSignBMPFilePath))
            {
              this.Exit("00", ENUM_RES_CODE.DONGLE);
            }
            else
            {
              this.Exit("R102", ENUM_RES_CODE.VCAT);
            }
          }
          else
          {
            this.Exit("00", ENUM_RES_CODE.DONGLE);
          }
        }
        else
        {
          this.Exit("R204", ENUM_RES_CODE.VCAT);
        }
      }
      else if (s_recvCode == "B1")
      {
        // A B1 with no points only matters when the result code is "97", the pad's input timeout;
        // other empty B1 packets are ignored.
        if (e.m_arr_list == null)
        {
          if (s_resCd == "97")
          {
            this.Exit("R223", ENUM_RES_CODE.VCAT); // 서명패드에서 장시간 입력이 없을때 타임아웃
          }
        }
        else
        {
          SelfSign_Start();

          foreach (int[] p_array in e.m_arr_list)
          {
            System.Drawing.Point point = new System.Drawing.Point();
            point.X = p_array[0];
            point.Y = p_array[1];

            // A coordinate of 238 on either axis clears the canvas and the count instead of
            // drawing.
            if (point.X == 238 || point.Y == 238)
            {
              Clear_Signature();
            }
            else
            {
              DrawSign(point);
            }
          }

          // Once the pad sends points the countdown stops and the idle timer takes over, so
          // m_nTimeOut no longer applies.
          StopTimer(m_sign_timer);
          StartTimer(m_signpad_timer, 1000);  // 초단위
          txt_timer.Text = "1";
        }
      }
      // 수신 implemnet error
      else if (s_recvCode == "04" || s_recvCode == "15" || s_recvCode == "1B")
      {
        this.Exit("R204", ENUM_RES_CODE.VCAT);
      }
    }
    #endregion

    /// <summary>타이머 시작</summary>
    private void StartTimer(System.Timers.Timer param_timer, int param_n_interval)
    {
      // 혹시모르니까 기존타이머 무조건 정지
      StopTimer(param_timer);
      // StopTimer first detaches the Elapsed handler, so each start attaches it exactly once and
      // repeated starts cause no duplicate ticks.
      if (param_timer == m_signpad_timer)
      {
        m_signpad_timer.Interval = param_n_interval;
        m_signpad_timer.Elapsed += SignPad_Timer_Elapsed;
        m_signpad_timer.Start();
        m_bSignPadTimer = true;
      }
      else
      {
        m_sign_timer.Interval = param_n_interval;
        m_sign_timer.Elapsed += Timer_Elapsed;
        m_sign_timer.Start();
        m_bSignTimer = true;
      }
    }

    /// <summary>타이머 중지</summary>
    private void StopTimer(System.Timers.Timer param_timer)
    {
      // The flags record whether the handler is attached, so a second stop does not detach it
      // again.
      if (param_timer == m_signpad_timer)
      {
        if (m_bSignPadTimer)
        {
          m_signpad_timer.Elapsed -= SignPad_Timer_Elapsed;
          m_signpad_timer.Stop();
        }
        m_bSignPadTimer = false;
      }
      else
      {
        if (m_bSignTimer)
        {
          m_sign_timer.Elapsed -= Timer_Elapsed;
          m_sign_timer.Stop();
        }
        m_bSignTimer = false;
      }
    }

    /// <summary>타임아웃 타이머 함수</summary>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Elapsed fires on a pool thread, so the tick is re-queued on the dispatcher.
      if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
      {
        this.Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
        return;
      }

      // Post-decrement: from 30 the display goes 29 down to 0 and the exit fires on the next tick,
      // about 31 seconds after start.
      if (m_nTimeOut-- <= 0)
      {
        StopTimer(m_sign_timer);
        StopTimer(m_signpad_timer);

        this.Exit("R214", ENUM_RES_CODE.VCAT);
      }
      else
      {
        txt_timer.Text = m_nTimeOut.ToString();
      }
    }

    private void SignPad_Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
      {
        this.Dispatcher.BeginInvoke(new Action(() => SignPad_Timer_Elapsed(sender, e)));
        return;
      }

      // Below 5 points the idle timer keeps ticking and does nothing.
      if (m_nSignPixelCnt >= 5)
      {
        StopTimer(m_sign_timer);
        StopTimer(m_signpad_timer);    //  타이머 종료

        if (ClsString.NvlToBool(m_sSign_SelfYN))
        {
          OK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, OK));
        }
        else if (!m_clsSerial.Is_receiving_B2())
        {
          if (!SignPAD_CMD_A2(m_clsSerial))
          {
            this.Exit("R204", ENUM_RES_CODE.VCAT);
          }
        }
        else
        {
          ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SIGN, "==== 서명패드에서 서명데이터 수신중 ====");
        }
      }
    }

    /// <summary>건슨 서명데이타 BMP 생성</summary>
    private void OK_Click(object sender, RoutedEventArgs e)
    {
      // With fewer than 5 points OK does nothing and the window stays open.
      if (m_nSignPixelCnt >= 5)
      {
        if (SaveSignature(m_strSignBMPFilePath))
        {
          // Converts the saved BMP to encoded sign data; a failure shows a popup and exits with
          // R101.
          if (ClsCrypto.MakeBMPtoSignData(m_strSignBMPFilePath, out m_strEncSignData))
          {
            this.Exit("00", ENUM_RES_CODE.DONGLE);
          }
          else
          {
            ClsMassge.SendPopup((string)FindResource("Sign"), (string)FindResource("Sign_Error"));
            this.Exit("R101", ENUM_RES_CODE.VCAT);
          }
        }
        else
        {
          this.Exit("R102", ENUM_RES_CODE.VCAT);
        }
      }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      this.Exit("R203", ENUM_RES_CODE.VCAT);
    }

    /// <summary>
    /// Only self mode reacts to the pointer entering the area; in pad mode SelfSign_Start runs on
    /// the first B1 packet.
    /// </summary>
    private void SelfSign_MouseEnter(object sender, MouseEventArgs e)
    {
      if (ClsString.NvlToBool(m_sSign_SelfYN))
      {
        SelfSign_Start();
      }
    }

    private void Signature_MouseLeave(object sender, MouseEventArgs e)
    {
      ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.SIGN, "마우스 LEAVE");

      // Ends the press so moves after a re-entry are not counted until a new button press.
      m_bSignMousePressed = false;
    }

    private void message_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.SIGN, "마우스 DOWN");
      ProcMouseDown(e);
    }

    private void Signature_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.SIGN, "마우스 DOWN");
      ProcMouseDown(e);
    }

    /// <summary>
    /// Records where the press began for the short-stroke check on release; in self mode with
    /// enough points it stops the idle timer so auto-submit waits until the button is released.
    /// </summary>
    private void ProcMouseDown(MouseButtonEventArgs e)
    {
      m_bSignMousePressed = true;
      m_bSignBeforePoint = new System.Windows.Point(0, 0);
      m_bMouse_LeftDownPoint = e.GetPosition(Signature);

      if (ClsString.NvlToBool(m_sSign_SelfYN))
      {
        if (m_nSignPixelCnt >= 5)
        {
          StopTimer(m_signpad_timer);
        }
      }
    }

    private void Signature_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (m_bSignMousePressed)
      {
        // 마우스 인 경우도 좌표 얻음.
        DrawSign(e.GetPosition(Signature));
      }
    }

    private void Signature_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.SIGN, String.Format("마우스 왼쪽 UP [{0}]", Signature.Children.Count));

      m_bSignMousePressed = false;

      // A press with no counted move is ignored.
      if (m_nSignPixelCnt <= 0)
      {
        return;
      }
      // A short stroke still counts as enough when the press and release points are more than 10
      // apart on either axis, e.g. down (100,50) and up (115,52) give dx 15, so the count is set
      // to 5.
      if (m_nSignPixelCnt < 5)
      {
        m_bMouse_LeftUpPoint = e.GetPosition(Signature);

        double n_x = m_bMouse_LeftUpPoint.X - m_bMouse_LeftDownPoint.X;
        double n_y = m_bMouse_LeftUpPoint.Y - m_bMouse_LeftDownPoint.Y;

        if (n_x < 0)
        {
          n_x = n_x * (-1);
        }
        if (n_y < 0)
        {
          n_y = n_y * (-1);
        }

        if (n_x > 10 ||
            n_y > 10)
        {
          m_nSignPixelCnt = 5;
        }
      }

      // In self mode the idle timer restarts, so OK is clicked about one second after the last
      // release.
      if (ClsString.NvlToBool(m_sSign_SelfYN))
      {
        if (m_nSignPixelCnt >= 5)
        {
          StartTimer(m_signpad_timer, 1000);
        }
      }
    }

    /// <summary>
    /// Shows the window, hooks WndProc into its message loop and brings it to the foreground; it
    /// must run after the window has an HwndSource.
    /// </summary>
    public void EnableWinProc()
    {
      ClsFunc.SetWindowShow(this);

      HwndSource source = (HwndSource)HwndSource.FromVisual(this);
      m_Handle = source.Handle;
      source.AddHook(new HwndSourceHook(WndProc));

      ClsWin32Api.SetForegroundWindow(m_Handle);
    }

    /// <summary>엔터키, ESC키를 이용한 OK, Cancel 기능(Mfc 적용부분 ->WndProc 적용)</summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        ClsWin32Api.PostMessage(m_Handle, 34773, (int)e.Key, 0);
      }
      else if (e.Key == Key.Enter)
      {
        ClsWin32Api.PostMessage(m_Handle, 34771, (int)e.Key, 0);
      }
      // Every key is marked handled, so no key reaches the controls; only Enter and Escape are
      // acted on, through posted messages.
      e.Handled = true;
    }

    /// <summary>
    /// Turns the two posted key messages into OK and Cancel clicks; other messages are left
    /// unhandled for normal processing.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      handled = true;

      switch (uMessage)
      {
        case 34771: // Enter
          {
            OK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, OK));
          }
          break;
        case 34773: // Escape
          {
            Cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, Cancel));
          }
          break;
        default:
          {
            handled = false;
          }
          break;
      }
      return IntPtr.Zero;
    }
  }
}
