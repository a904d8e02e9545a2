/*
 * Carries one TOAST log record as string properties; ClsLog fills them, sets host to the log
 * server name, and serializes the object to JSON for the GELF post, leaving out any property that
 * is still null.
 */
namespace BralaRel.Common
{
    public class ClsGrayLogJson
    {

        public string host { get; set; }
        public string short_message { get; set; }
        public string _name { get; set; }
        public string _log_level { get; set; }
        public string _log_role { get; set; }
        public string _version { get; set; }
        public string _req_date { get; set; }
        public string _thd_id { get; set; }
        public string _conn_id { get; set; }
        public string _term_id { get; set; }
        public string _shop_name { get; set; }
        public string _pos_cd { get; set; }
        public string _method_name { get; set; }
        public string _method_line { get; set; }
        public string _mac_addr { get; set; }
        public string _dir_path { get; set; }
    }

}
