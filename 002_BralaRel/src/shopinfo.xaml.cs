/*
 * Runs the terminal-opening registration page in one of two modes, picked by cb_multiTerm. In
 * single mode, the business number, terminal number and company code from the form go to the VAN
 * through ClsBizVAN, and the merchant details that come back fill the text boxes. In multi mode,
 * the DG_TIDS grid shows m_ListGridItems. That list is loaded from the saved shop XML, from a
 * comma-separated batch file, or typed in, and each row is sent in turn; the results replace the
 * list. SaveShopInfo then writes the successful rows to XML and one merchant record to the config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using BralaRel.BizPos;
using BralaRel.Define;
using BralaRel.Common;
using BralaRel.Data;
using System.Windows.Shapes;
using System.Data;
using static BralaRel.Define.ClsEnum;

namespace BralaRel
{
    /// <summary>
    /// ShopInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ShopInfo : Page
    {
        private Setting m_Setting;

        /// <summary>
        /// Request and response objects for the most recent VAN exchange. Both are recreated before
        /// every send, so after a multi-terminal run they hold only the last row's exchange.
        /// </summary>
        private ClsRecvJson m_clsRecvJson;
        private ClsSendJson m_clsSendJson;

        /// <summary>
        /// Backing list for DG_TIDS. Batch loading and multi registration replace it with a new
        /// list rather than changing it in place, so ItemsSource is reassigned each time.
        /// </summary>
        private List<ClsMchtData> m_ListGridItems;

        /// <summary>
        /// Binding sources for the business number, call number and opening date boxes set up in
        /// the constructor. The boxes bind two-way and update on every keystroke, so these hold the
        /// converter's ConvertBack output, not the raw text.
        /// </summary>
        public string m_Shop_BusiNo { get; set; }
        public string m_Shop_CallTelNo { get; set; }
        public string m_Shop_Date { get; set; }
        public string m_Shop_PosID { get; set; }

        /// <summary>
        /// Business number that new grid rows inherit when their TERM_ID is committed with an empty
        /// TAX_NO. It is set to the last row read by LoadView, the last pair read by
        /// BatchRegitration, or the row just committed.
        /// </summary>
        string m_TempTaxNo = string.Empty;
        public ShopInfo(Setting clsSetting)
        {
            InitializeComponent();
            // Setting the DataContext to the page itself lets the path-only bindings below resolve
            // against the m_Shop_* properties.
            this.DataContext = this;
            
            m_Setting = clsSetting;
            m_ListGridItems = new List<ClsMchtData>();

            Binding bind_busiNo = new Binding("m_Shop_BusiNo") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Converter = new BusiNoToConverter() };
            tb_busiNo.SetBinding(TextBox.TextProperty, bind_busiNo);

            Binding bind_date = new Binding("m_Shop_Date") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Converter = new DateToConverter() };
            tb_shopDate.SetBinding(TextBox.TextProperty, bind_date);

            Binding bind_call_telNo = new Binding("m_Shop_CallTelNo") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Converter = new TelNoToConverter() };
            tb_Call_TelNo.SetBinding(TextBox.TextProperty, bind_call_telNo);

            // Upper-casing happens as the user types, so the company code sent as POS_CD is always
            // upper case.
            tb_posCode.CharacterCasing = CharacterCasing.Upper;
        }

        #region [page load]

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadView();
        }

        // 표 내용 출력
        private void LoadView()
        {
            // The list is emptied before the read. If ReadXML fails or a column is missing, the
            // rows added before the exception stay and are still shown.
            m_ListGridItems.Clear();

            try
            {
                DataSet ds = ClsShopXML.ReadXML();
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        ClsMchtData item = new ClsMchtData
                        {
                            TERM_ID = dr["TERM_ID"].ToString(),

                            RESULT = dr["RESULT"].ToString(),
                            TAX_NO = dr["TAX_NO"].ToString(),
                            POS_ID = dr["POS_ID"].ToString(),

                            RES_CD = dr["RES_CD"].ToString(),
                            RES_MSG = dr["RES_MSG"].ToString(),
                            MCHT_NAME = dr["MCHT_NAME"].ToString(),
                            ONER_NAME = dr["ONER_NAME"].ToString(),
                            MCHT_ADDR = dr["MCHT_ADDR"].ToString(),
                            CALL_TEL_NO = dr["CALL_TEL_NO"].ToString(),
                            MCHT_TEL_NO = dr["MCHT_TEL_NO"].ToString(),
                            OTX_DT = dr["OTX_DT"].ToString(),
                        };

                        // Overwritten on every row, so after the loop it holds the last row's
                        // business number, which later seeds new grid rows.
                        m_TempTaxNo = item.TAX_NO;

                        // POSID Base64 인코딩
                        if (string.IsNullOrEmpty(item.POS_ID) == false)
                        {
                            item.POS_ID = ClsString.Base64(false, item.POS_ID, false);
                        }

                        m_ListGridItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
            
            // ItemsSource is assigned even after a failed read, so the grid shows whatever rows
            // were built, possibly none.
            DG_TIDS.ItemsSource = m_ListGridItems;

            //카운팅
            int total_cnt = GetResultCnt(out int succ_cnt, out int fail_cnt);
            // D2 pads to at least two digits. For example, 3 rows with 2 successes show as 총건수[03]
            // 정상[02] 실패[01]; 100 or more prints in full.
            Text_DG_Count.Text = string.Format("총건수[{0:D2}] 정상[{1:D2}] 실패[{2:D2}]", total_cnt, succ_cnt, fail_cnt);
        }
        #endregion

        #region [shopinfo detail]

        /// <summary>
        /// Writes the result of registration to storage. CreateXML is called before any WriteXML.
        /// In multi mode, every row whose RESULT is "정상" is written to the XML, and the first such
        /// row becomes the merchant record for the config. If the mode is single, or no row
        /// succeeded, that record is built from the text boxes and bound properties instead.
        /// param_b_reload is passed straight to ClsConfig.WriteConfig.
        /// </summary>
        public void SaveShopInfo(bool param_b_reload = true)
        {
            ClsMchtData shopinfo_data = null;
            ClsShopXML.CreateXML();
            if (cb_multiTerm.IsChecked == true)
            {

                //멀티단말기
                foreach (ClsMchtData item in m_ListGridItems)
                {
                    if (item.RESULT == "정상")
                    {
                        if (shopinfo_data == null)
                        {
                            shopinfo_data = item;
                        }
                        ClsShopXML.WriteXML(item);
                    }
                }
            }

            // Also covers multi mode with no successful rows. The config then receives the
            // single-mode form values even though the XML holds no rows.
            if (cb_multiTerm.IsChecked == false || shopinfo_data == null)
            {
                shopinfo_data = new ClsMchtData
                {
                    TERM_ID = tb_termNo.Text,
                    MCHT_NAME = tb_name.Text,
                    ONER_NAME = tb_owner.Text,
                    MCHT_TEL_NO = tb_telNo.Text,
                    MCHT_ADDR = tb_addr.Text,
                    CALL_TEL_NO = this.m_Shop_CallTelNo,
                    OTX_DT = this.m_Shop_Date,
                    TAX_NO = this.m_Shop_BusiNo,
                    POS_ID = m_Shop_PosID
                };
            }

            // The mode flag is written separately from the merchant record, so the checkbox state
            // is stored on every save.
            ClsConfig.WriteConfig("COMMON", "MultiTerm_YN", ClsString.ToYN(cb_multiTerm.IsChecked.Value));

            ClsConfig.WriteConfig(shopinfo_data, param_b_reload);
        }

        /// <summary>
        /// Returns a terminal number for callers outside the page. In multi mode it is the first
        /// grid row whose TERM_ID is exactly 10 characters. Otherwise, or if no row qualifies, it
        /// is tb_termNo when that is 10 characters. For example, a grid of "123" and "1234567890"
        /// yields "1234567890". With nothing suitable, ten zeros are returned.
        /// </summary>
        public string Get_KeyDown_TermNo()
        {
            try
            {
                if (cb_multiTerm.IsChecked == true)
                {
                    foreach (ClsMchtData item in m_ListGridItems)
                    {
                        if (string.IsNullOrEmpty(item.TERM_ID) == false && item.TERM_ID.Length == 10)
                        {
                            return item.TERM_ID;
                        }
                    }
                }
                if (string.IsNullOrEmpty(tb_termNo.Text) == false && tb_termNo.Text.Length == 10)
                {
                    return tb_termNo.Text;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, ex.ToString());
            }

            return "0000000000";
        }
        #endregion

        #region [shopinfo 화면 이벤트] 
        private void cb_multiTerm_Click(object sender, RoutedEventArgs e)
        {
            Grid_Toggle(cb_multiTerm.IsChecked);
        }
        //멀티 단말기 여부에 따라 화면 변경
        public void Grid_Toggle(bool? param_b_muti)
        {
            if (param_b_muti == true)
            {
                G_ONES.Visibility = Visibility.Hidden;
                G_MULT.Visibility = Visibility.Visible;
                bt_shopBatchRegister.Visibility = Visibility.Visible;//일괄등록 보이기
            }
            else
            {
                G_ONES.Visibility = Visibility.Visible;
                G_MULT.Visibility = Visibility.Hidden;
                bt_shopBatchRegister.Visibility = Visibility.Hidden;//일괄등록 숨기기
            }
        }


        #region [이벤트]
        // !TextBox 핸들러 지정 - PreviewTextInput
        private void PreviewTextInput_Number(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int iVal = Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        //그리드 상세보기 버튼
        private void Grid_Detail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Commits any pending cell edit before reading CurrentItem, so the detail reflects
                // what was typed. If the current item is the grid's new-row placeholder, the cast
                // throws and the empty catch ignores the click.
                DG_TIDS.CommitEdit();

                ClsMchtData item = (ClsMchtData)DG_TIDS.CurrentItem;
                if (item != null)
                {
                    // "0000" is the response code that ShopRegister_Multi treats as success. Only
                    // those rows carry the merchant fields ShopDetail needs; other rows show the
                    // code and message instead.
                    if (item.RES_CD == "0000")
                    {
                        Popup custom = new Popup();
                        custom.Content = new ShopDetail(item);

                        custom.ShowDialog();
                    }
                    else
                    {
                        ClsMassge.SendPopup("상세보기", string.Format("개시등록 실패({0})\r\n{1}",item.RES_CD,item.RES_MSG), (int)DefMassge.정보);
                    }
                    
                }
            }
            catch
            {
            }
        }

        //그리드 삭제 버튼
        private void Grid_Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClsMchtData item = (ClsMchtData)DG_TIDS.CurrentItem;
                if (item != null)
                {

                    // Moving the current item across every row and cancelling each edit takes the
                    // grid out of edit mode before the list changes under it; pending edits on any
                    // row are discarded.
                    foreach (ClsMchtData data in m_ListGridItems)
                    {
                        DG_TIDS.CurrentItem = data;
                        DG_TIDS.CancelEdit();// 편집 값 버리고 편집모드 나가기
                    }

                    m_ListGridItems.Remove(item);
                    DG_TIDS.Items.Refresh(); // 유효성검증을 다시 실행하면서 select to LostFocus 이벤트가 실행되어 경고창이 또 뜨는 것을 방지
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, ex.ToString());
            }
        }

        //그리드 셀 편집이 끝났을 때.
        private void DG_TIDS_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only committed edits of the TERM_ID column are handled; cancelled edits and other
            // columns pass through unchanged.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                DataGridBoundColumn column = e.Column as DataGridBoundColumn;
                if (column != null &&
                    (column.Binding as Binding).Path.Path == "TERM_ID")
                {
                    // check term_id
                    ((ClsMchtData)e.Row.Item).ITEMS = m_ListGridItems;

                    // Fills a blank business number from m_TempTaxNo. For example, after a batch
                    // whose last pair had business number 1234567890, a new row with only a
                    // terminal number gets that value.
                    if (string.IsNullOrEmpty(((ClsMchtData)e.Row.Item).TAX_NO))
                    {
                        ((ClsMchtData)e.Row.Item).TAX_NO = m_TempTaxNo;
                        DG_TIDS.CurrentItem = e.Row.Item;
                    }
                }
            }
        }

        //그리드 행 편집이 끝났을 때.
        private void DG_TIDS_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // The index is read before the commit and refresh below, and is used afterwards to
            // find the same row in m_ListGridItems.
            int rowIndex = e.Row.GetIndex();
            if (e.EditAction == DataGridEditAction.Commit)
            {
                (sender as DataGrid).RowEditEnding -= DG_TIDS_RowEditEnding;
                try
                {
                    (sender as DataGrid).CommitEdit();
                    (sender as DataGrid).Items.Refresh();

                    // Remembers the committed row's business number so the next new row defaults
                    // to it. For the new-row placeholder the index can be out of range; the
                    // exception is swallowed.
                    m_TempTaxNo = m_ListGridItems[rowIndex].TAX_NO;
                }
                catch
                {
                }
                (sender as DataGrid).RowEditEnding += DG_TIDS_RowEditEnding;
            }
        }

        //그리드 행 편집을 시작할 때 등록된 행은 수정안됨.
        private void DG_TIDS_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            try
            {
                // Rows already registered as "정상" are read-only. The new-row placeholder's index
                // equals the list count, so the lookup throws, the catch ignores it, and editing
                // of the new row is allowed.
                if (m_ListGridItems[e.Row.GetIndex()].RESULT == "정상")
                {
                    e.Cancel = true;
                }
            }
            catch { }
        }

        //그리드 유효성 검증이 false일 때, 라벨 MouseDown 이벤트 핸들러
        private void RowError_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The row's error template puts the validation message in the Grid's ToolTip; clicking
            // shows it as a popup. Nothing happens when no tooltip is set.
            if ((sender as Grid).ToolTip != null)
            {
                ClsMassge.SendPopup("입력검증", (sender as Grid).ToolTip.ToString(), (int)DefMassge.정보);
            }
        }
        #endregion

        #endregion

        #region [business]
        
        #region [business - batch registration]
        //그리드에 표시될 결과 출력(총건수, 정상결과, 실패결과)
        public int GetResultCnt(out int out_succ_cnt, out int out_fail_cnt)
        {
            out_succ_cnt = 0;
            out_fail_cnt = 0;
            try
            {
                foreach (ClsMchtData item in m_ListGridItems)
                {
                    if (item.RESULT == "정상")
                    {
                        out_succ_cnt = out_succ_cnt + 1;
                    }
                    else
                    {
                        out_fail_cnt = out_fail_cnt + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }

            return out_succ_cnt + out_fail_cnt;
        }

        //!일괄등록 실행
        public List<ClsMchtData> BatchRegitration(string filePath, out string out_err_msg)
        {
            List<ClsMchtData> recvList = new List<ClsMchtData>();

            out_err_msg = string.Empty;
            try
            {
                if (File.Exists(filePath) == false)
                {
                    out_err_msg = "파일이 존재하지 않습니다.";
                    return null;
                }

                int termCnt = 0;
                // Counts every physical line, including comments and blank lines, so the line
                // number in an error message matches the file.
                int readCnt = 0;
                string readLine = string.Empty;

                Dictionary<string, string> dicBatch = new Dictionary<string, string>();

                using (StreamReader sr = new StreamReader(filePath))
                {
                    while ((readLine = sr.ReadLine()) != null)
                    {
                        readCnt++;
                        // Only the whole line is trimmed, not each field. For example,
                        // "1234567890, 0987654321" has an 11-character second field and fails the
                        // length check.
                        readLine = readLine.Trim();
                        // A line containing '#' anywhere is skipped as a comment, as is an empty
                        // line.
                        if (readLine.IndexOf('#') < 0
                            && readLine.Length > 0)
                        {
                            string[] lines = readLine.Split(',');
                            // Lines with fewer than two comma-separated fields are silently
                            // skipped and not counted. Fields after the second are ignored.
                            if (lines.Length >= 2)
                            {
                                if (lines[0].Length != 10)
                                {
                                    out_err_msg = string.Format("사업자 번호 길이 오류[줄번호:{0}]", readCnt);
                                    return null;
                                }

                                if (lines[1].Length != 10)
                                {
                                    out_err_msg = string.Format("단말기 번호 길이 오류[줄번호:{0}]", readCnt);
                                    return null;
                                }

                                if (ClsString.CheckNumber(lines[0]) == false || ClsString.CheckNumber(lines[1]) == false)
                                {
                                    out_err_msg = string.Format("숫자이외 입력 오류[줄번호:{0}]", readCnt);
                                    return null;
                                }

                                // Keyed by terminal number, so the same business number can appear
                                // on many lines but a terminal can appear only once.
                                if (dicBatch.ContainsKey(lines[1]))
                                {
                                    out_err_msg = string.Format("단말기 번호 중복 오류[줄번호:{0}]", readCnt);
                                    return null;
                                }
                                else
                                {
                                    dicBatch.Add(lines[1], lines[0]);
                                }

                                termCnt++;
                            }

                            // Checked after each counted line, so the 301st valid pair fails the
                            // whole load while exactly 300 is accepted.
                            if (termCnt > 300)
                            {
                                out_err_msg = string.Format("일괄등록은 300개까지 등록가능합니다.");
                                return null;
                            }
                        }
                    }

                    foreach (KeyValuePair<string, string> item in dicBatch)
                    {
                        ClsMchtData data = new ClsMchtData
                        {
                            TAX_NO = item.Value,
                            TERM_ID = item.Key
                        };
                        // Left holding the business number of the last pair enumerated, which
                        // becomes the default for rows added later.
                        m_TempTaxNo = data.TAX_NO;

                        recvList.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
                out_err_msg = string.Format("예외가 발생하였습니다.");

                return null;
            }

            return recvList;
        }
        #endregion
        
        #region [business - 이벤트]
        //!일괄등록 실행
        private void bt_shopBatchRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    List<ClsMchtData> recvList = BatchRegitration(dlg.FileName, out string err_msg);

                    if (recvList != null)
                    {
                        // Replaces the grid with the parsed pairs. Any earlier rows, including
                        // registered ones, are dropped. On failure the current grid is kept and
                        // the error is shown.
                        m_ListGridItems = recvList;
                        DG_TIDS.ItemsSource = m_ListGridItems;
                    }
                    else
                    {
                        ClsMassge.SendPopup("일괄등록", string.Format("{0}\r\n{1}", "일괄등록에 실패하였습니다."
                            , err_msg), (int)DefMassge.정보);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
        }

        //!개시등록 실행
        private void BTN_shopRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cb_multiTerm.IsChecked == true)
                {
                    // Pushes an unfinished cell edit into m_ListGridItems so the row being typed
                    // is included in the registration.
                    DG_TIDS.CommitEdit();
                    ShopRegister_Multi();
                }
                else
                {
                    ShopRegister();
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
        }
        #endregion

        #region [business - registration]
        /// <summary>
        /// Validates the form before sending and focuses the first offending box. The company code
        /// is always required. In multi mode nothing else is checked here, because the grid rows
        /// supply the numbers. In single mode, the business number from m_Shop_BusiNo and tb_termNo
        /// must each be non-empty and exactly 10 characters after trimming.
        /// </summary>
        bool CheckShopRegister(bool bMulti = false)
        {
            string posCode = tb_posCode.Text.Trim();
            // m_Shop_BusiNo stays null until the bound box has been edited, so null is treated as
            // empty.
            string bizNo = (this.m_Shop_BusiNo ?? string.Empty).Trim();
            string termNo = tb_termNo.Text.Trim();

            if (string.IsNullOrEmpty(posCode))
            {
                ClsMassge.SendPopup("개시등록", "업체코드가 입력되지 않았습니다.", (int)DefMassge.정보);
                tb_posCode.Text = "";
                tb_posCode.Focus();
                return false;
            }

            if (bMulti)
            {
                return true;
            }

            if (string.IsNullOrEmpty(bizNo))
            {
                ClsMassge.SendPopup("개시등록", "사업자번호가 입력되지 않았습니다.", (int)DefMassge.정보);
                tb_busiNo.Text = "";
                tb_busiNo.Focus();
                return false;
            }

            if (bizNo.Length != 10)
            {
                ClsMassge.SendPopup("개시등록", "사업자번호가 잘못 입력되었습니다.", (int)DefMassge.정보);
                tb_busiNo.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(termNo))
            {
                ClsMassge.SendPopup("개시등록", "단말기번호가 입력되지 않았습니다.", (int)DefMassge.정보);
                tb_termNo.Text = "";
                tb_termNo.Focus();
                return false;
            }

            if (termNo.Length != 10)
            {
                ClsMassge.SendPopup("개시등록", "단말기번호가 잘못 입력되었습니다.", (int)DefMassge.정보);
                tb_termNo.Focus();
                return false;
            }

            return true;
        }

        private void ShopRegister()
        {
            if (!CheckShopRegister())
            {
                return;
            }

            m_clsRecvJson = new ClsRecvJson();
            m_clsSendJson = new ClsSendJson();

            m_clsRecvJson.POS_CD = tb_posCode.Text.Trim(); //업체코드
            m_clsRecvJson.TAX_NO = this.m_Shop_BusiNo.Trim();
            m_clsRecvJson.TERM_ID = tb_termNo.Text.Trim();

            // 초기화
            InitShopInfo();

            //개시등록 전문
            var client = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
            // Blocks until the exchange finishes. A false result means no usable response, so
            // m_clsSendJson is not read in that case.
            bool isSend = client.BizSendVAN(ENUM_PROC_CD.D01, ENUM_WORK_CD.APPROVE, App.g_clsSerial_IC, null);
            if (isSend == false)
            {
                ClsMassge.SendPopup("개시등록", "통신이 실패하였습니다.\r\n재시도하세요", (int)DefMassge.정보);
                return;
            }

            if (m_clsSendJson.RES_CD == "0000")
            {
                // 전문 응답 데이터
                tb_termNo.Text = m_clsSendJson.TERM_ID;
                tb_name.Text = m_clsSendJson.MCHT_NAME;
                tb_owner.Text = m_clsSendJson.ONER_NAME;
                tb_telNo.Text = m_clsSendJson.MCHT_TEL_NO;
                tb_addr.Text = m_clsSendJson.MCHT_ADDR;
                // Writing these two boxes pushes the values through their converters into
                // m_Shop_CallTelNo and m_Shop_Date, which SaveShopInfo reads.
                tb_Call_TelNo.Text = m_clsSendJson.CALL_TEL_NO;
                tb_shopDate.Text = m_clsSendJson.OTX_DT;

                // POS_ID has no text box, so it is kept here for SaveShopInfo.
                m_Shop_PosID = m_clsSendJson.POS_ID;

                ClsMassge.SendPopup("개시등록", "등록에 성공하였습니다.", (int)DefMassge.정보);
            }
            else
            {
                ClsMassge.SendPopup("개시등록", string.Format("개시등록 실패({0})\r\n{1}", m_clsSendJson.RES_CD, m_clsSendJson.RES_MSG)
                                , (int)DefMassge.정보);
            }

            // Processes queued window messages so the popup and updated boxes are handled before
            // the click handler returns.
            System.Windows.Forms.Application.DoEvents();
        }

        private void ShopRegister_Multi()
        {
            if (!CheckShopRegister(true))
            {
                return;
            }

            if (m_ListGridItems.Count() <= 0)
            {
                ClsMassge.SendPopup("개시등록", "사업자번호 및 단말기번호를\r\n리스트에 추가하세요", (int)DefMassge.정보);
                return;
            }

            Dictionary<string, string> dicTid = new Dictionary<string, string>();

            // A duplicate terminal number stops the run before anything is sent. A row with a null
            // TERM_ID throws from ContainsKey, and the exception is logged by the click handler.
            foreach (ClsMchtData item in m_ListGridItems)
            {
                if (dicTid.ContainsKey(item.TERM_ID))
                {
                    ClsMassge.SendPopup("개시등록", string.Format("단말기번호가 중복됩니다.\r\n[{0}]", item.TERM_ID) 
                                        , (int)DefMassge.정보);
                    return;
                }

                dicTid.Add(item.TERM_ID, item.TAX_NO);
            }

            List<ClsMchtData> recvList = new List<ClsMchtData>();

            // Sends one request per row, in list order. A communication failure returns
            // immediately, discarding results already collected and leaving the grid as it was,
            // even though earlier rows may already have been registered.
            foreach (ClsMchtData item in m_ListGridItems)
            {
                m_clsRecvJson = new ClsRecvJson();
                m_clsSendJson = new ClsSendJson();

                m_clsRecvJson.POS_CD = tb_posCode.Text; //업체코드
                m_clsRecvJson.TAX_NO = item.TAX_NO;
                m_clsRecvJson.TERM_ID = item.TERM_ID;

                //개시등록 전문
                var client = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                bool isSend = client.BizSendVAN(ENUM_PROC_CD.D01, ENUM_WORK_CD.APPROVE, App.g_clsSerial_IC, null);
                if (isSend == false)
                {
                    ClsMassge.SendPopup("개시등록", "통신이 실패하였습니다.\r\n재시도하세요", (int)DefMassge.정보);
                    return;
                }

                ClsMchtData data = new ClsMchtData();
                data.RES_CD = m_clsSendJson.RES_CD;
                data.RES_MSG = m_clsSendJson.RES_MSG;
                // The terminal number shown afterwards is the one the response returns, while the
                // business number is kept from the request row.
                data.TERM_ID = m_clsSendJson.TERM_ID;
                data.TAX_NO = item.TAX_NO;

                if (data.RES_CD == "0000")
                {
                    data.RESULT = "정상";

                    data.MCHT_NAME = m_clsSendJson.MCHT_NAME;
                    data.ONER_NAME = m_clsSendJson.ONER_NAME;
                    data.MCHT_TEL_NO = m_clsSendJson.MCHT_TEL_NO;
                    data.MCHT_ADDR = m_clsSendJson.MCHT_ADDR;
                    data.CALL_TEL_NO = m_clsSendJson.CALL_TEL_NO;
                    data.OTX_DT = m_clsSendJson.OTX_DT;
                    data.POS_ID = m_clsSendJson.POS_ID;
                }
                else
                {
                    // Any response code other than "0000" marks the row as failed, which also
                    // makes it editable again in DG_TIDS_BeginningEdit.
                    data.RESULT = "실패";
                }

                recvList.Add(data);
            }

            // 리스트에추가
            m_ListGridItems = recvList;
            DG_TIDS.ItemsSource = m_ListGridItems;

            //카운팅
            int total_cnt = GetResultCnt(out int succ_cnt, out int fail_cnt);
            Text_DG_Count.Text = string.Format("총건수[{0:D2}] 정상[{1:D2}] 실패[{2:D2}]"
                , total_cnt, succ_cnt, fail_cnt);

            ClsMassge.SendPopup("개시등록", "등록을 완료했습니다.\r\n상태를 확인하세요", (int)DefMassge.정보);
        }

        /// <summary>
        /// Any key except Enter clears the displayed registration result, because a changed
        /// business number makes it stale. Navigation keys clear it too, since the key is not
        /// examined further.
        /// </summary>
        private void tb_busiNo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                return;
            }

            // 개시등록 초기화
            InitShopInfo();
        }

        private void tb_termNo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                return;
            }

            // 개시등록 초기화
            InitShopInfo();
        }

        /// <summary>
        /// Clears only the response-derived fields and m_Shop_PosID. The business number, terminal
        /// number and company code the user entered are kept.
        /// </summary>
        private void InitShopInfo()
        {
            this.tb_name.Text = "";
            this.tb_owner.Text = "";
            this.tb_telNo.Text = "";
            this.tb_addr.Text = "";
            this.tb_Call_TelNo.Text = "";
            this.tb_shopDate.Text = "";
            this.m_Shop_PosID = "";
        }
        #endregion

        #endregion
    }
}
