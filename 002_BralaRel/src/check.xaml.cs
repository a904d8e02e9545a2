/*
 * Reads integrity check records from an XML file and lists them in a grid, last row first, with
 * port, date, time, type and a success or failure mark.
 */
using BralaRel.Common;
using BralaRel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace BralaRel
{
    public partial class Check : Window
    {
        public Check(String param_s_xml_file)
        {
            InitializeComponent();

            m_strCheckXMLFIle = param_s_xml_file;

            LoadCheckList();
        }

        private String m_strCheckXMLFIle = String.Empty;

        //체크 리스트 INIT
        private void LoadCheckList()
        {
            List<CheckList> list = new List<CheckList>();

            DataSet data = ClsConfig.m_clsIntegrityXML.ReadXML(m_strCheckXMLFIle);

            // A null DataSet, no tables or no rows leaves ItemsSource unset, so the grid stays
            // empty.
            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                //행만큼
                for (int i = data.Tables[0].Rows.Count - 1; i >= 0; i--)
                {
                    // Rows are walked from the end, so the last record in the file appears at the
                    // top of the list.
                    DataRow dr = data.Tables[0].Rows[i];

                    String v_strPort = ClsString.Nvl(dr["PORT"]);
                    // DATE is split by position: the first 10 become Date and 8 from index 11
                    // become Time, skipping index 10.
                    String v_strDate = ClsString.SubStringB(ClsString.Nvl(dr["DATE"]), 0, 10);
                    String v_strTime = ClsString.SubStringB(ClsString.Nvl(dr["DATE"]), 11, 8);
                    String v_strType = ClsString.Nvl(dr["TYPE"]);
                    // ResCd is passed through ClsString.Base64 with false; only a result of "00"
                    // shows as 성공.
                    String v_strResult = ClsString.Base64(false, ClsString.Nvl(dr["ResCd"])) == "00" ? "성공" : "실패";

                    list.Add(new CheckList() { Port = v_strPort, Date = v_strDate, Time = v_strTime, Type = v_strType, Result = v_strResult });
                }

                this.CheckList.ItemsSource = list;
            }
        }

        //종료
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;

            Window.GetWindow(this).Close();
        }

    }

    /// <summary>
    /// Row type handed to the grid through ItemsSource; it holds only display strings.
    /// </summary>
    public class CheckList
    {
        public String Port { get; set; }
        public String Date { get; set; }
        public String Time { get; set; }
        public String Type { get; set; }
        public String Result { get; set; }
    }
}
