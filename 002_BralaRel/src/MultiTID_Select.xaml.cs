using System.Data;
using System.Windows;
using System.Windows.Controls;
using BralaRel.Common;
using BralaRel.Data;

namespace BralaRel
{
    /// <summary>
    /// MultiTID_Select.xaml에 대한 상호 작용 논리
    /// Picks one of the terminal ids registered successfully (RES_CD 0000) in the shop XML; TID and
    /// SHOP_NAME keep the configured terminal when the window is closed without a choice.
    /// </summary>
    public partial class MultiTID_Select : Window
    {
        public int REG_SHOP_CNT { get; private set; }
        public string TID { get; private set; } = "";
        public string SHOP_NAME { get; private set; } = "";

        public MultiTID_Select()
        {
            InitializeComponent();

            DataSet ds = ClsShopXML.ReadXML();
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr["RES_CD"].ToString() == "0000")
                    {
                        LB_TID.Items.Add(new ListBoxItem() { Content = string.Format("{0}  {1}", dr["TERM_ID"], dr["MCHT_NAME"]), Tag = dr });
                    }
                }
            }
            REG_SHOP_CNT = LB_TID.Items.Count;

            IsRegisterdStore(ClsConfig.m_sPOS_Self_Term_Id, out string s_termid, out string s_shopname);
            TID = s_termid;
            SHOP_NAME = s_shopname;
        }

        /// <summary>
        /// 개시등록 성공한 단말기번호인지 확인
        /// </summary>
        public static bool IsRegisterdStore(string param_s_termid, out string out_s_termid, out string out_s_shopname)
        {
            ClsMchtData clsMchtData = string.IsNullOrEmpty(param_s_termid) ? null : ClsShopXML.GetSuccData(param_s_termid);
            out_s_termid = clsMchtData?.TERM_ID ?? "";
            out_s_shopname = clsMchtData?.MCHT_NAME ?? "";
            return clsMchtData != null;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (LB_TID.SelectedItem is ListBoxItem item)
            {
                DataRow dr = (DataRow)item.Tag;
                TID = dr["TERM_ID"].ToString();
                SHOP_NAME = dr["MCHT_NAME"].ToString();
                Close();
            }
        }
    }
}
