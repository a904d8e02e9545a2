using System;
using System.Collections;

namespace BralaRel.Spec
{
    /// <summary>
    /// Result of one device exchange: the result code (or, for the barcode reader, the scanned
    /// text) and, for the sign pad's pen stream, the list of int[] { x, y } points.
    /// </summary>
    public class PublisherEventArgs : EventArgs
    {
        public string m_sResult;
        public ArrayList m_arr_list;

        public PublisherEventArgs(string param_s_result, ArrayList param_arr_list = null)
        {
            m_sResult = param_s_result;
            m_arr_list = param_arr_list;
        }
    }

    /// <summary>
    /// Control bytes of the device and VAN links.
    /// </summary>
    public enum PROTOCOLS : byte
    {
        STX = 0x02,
        ETX = 0x03,
        EOT = 0x04,
        ENQ = 0x05,
        ACK = 0x06,
        NAK = 0x15,
        FS = 0x1C,
    }

    /// <summary>
    /// Key names shared by every packet table (ToString() gives the key).
    /// </summary>
    public static class MetaData
    {
        public enum IN_ID
        {
            strSpecCode,
        }
    }
}
