/*
 * Watches one serial port through a serial port monitor ActiveX control and logs its traffic under
 * a device name. SniffingStart and SniffingStop drive the control and judge success by rereading
 * its IsSniffed flag after each call. The control's open/close, read and write events, wired in
 * InitializeComponent, arrive at the three private handlers. OnRead only buffers incoming bytes;
 * the buffer is logged as one "<-" entry when the next write or a port close arrives, so
 * back-to-back reads merge into a single line. Writes are logged at once as "->" entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using AxspsnifferLib;

namespace DalriTo
{
    public partial class CtlSerialSniffing : UserControl
    {
        string deviceName = "";
        string selectedPort = "";

        public string SelectedPort
        {
            set { selectedPort = value; }
            get { return selectedPort; }
        }

        public string DeviceName
        {
            set { deviceName = value; }
            get { return deviceName; }
        }

        public bool IsSniffed
        {
            get { return this.axSerialPortMonitorAx1.IsSniffed; }
        }

        /// <summary>
        /// Shared by the three event handlers: ReadLen holds the number of bytes in ReadByte, both
        /// are cleared together, and a zero ReadLen means no read is waiting to be logged.
        /// </summary>
        List<byte> ReadByte = new List<byte>();
        int ReadLen = 0;

        public CtlSerialSniffing(string deviceName, string selectedPort)
        {
            InitializeComponent();

            this.deviceName = deviceName;
            this.selectedPort = selectedPort;
        }

        /// <summary>
        /// Each name is prefixed with the three-character " | " separator, and Remove(0, 3) drops
        /// the leading one, so ports COM1 and COM2 give "COM1 | COM2". With no ports, temp stays
        /// empty and Remove throws ArgumentOutOfRangeException.
        /// </summary>
        public void GetPortName()
        {
            string temp = "";
            for (int i = 0; i < axSerialPortMonitorAx1.CountPorts; i++)
            {
                temp += " | " + axSerialPortMonitorAx1.GetPortName(i);
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "[Connected Port LIst] [ " + temp.Remove(0, 3) + " ]");
        }

        /// <summary>
        /// Success is decided by IsSniffed after Start, not by Start returning; an exception from
        /// the control is logged and reported as false.
        /// </summary>
        public bool SniffingStart()
        {
            try
            {
                axSerialPortMonitorAx1.Start(this.selectedPort);

                string result = (axSerialPortMonitorAx1.IsSniffed == true) ? "start" : "start fail";
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "Serial Port [{0}][{1}] Monitoring is {2}",
                    this.deviceName, this.selectedPort, result);

                if (result == "start")
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "Serial Port [{0}][{1}] Monitoring Start Error : " + ex.ToString(),
                    deviceName, selectedPort);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when IsSniffed reads false after Stop; exceptions are logged and give
        /// false.
        /// </summary>
        public bool SniffingStop()
        {
            try
            {
                axSerialPortMonitorAx1.Stop();

                string result = (axSerialPortMonitorAx1.IsSniffed == false) ? "stop" : "stop fail";
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "Serial Port [{0}][{1}] Monitoring is {2}",
                        deviceName, selectedPort, result);

                if (result == "stop")
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "Serial Port [{0}][{1}] Monitoring Stop Error : " + ex.ToString(),
                    deviceName, selectedPort);
                return false;
            }
        }

        private void OnOpenClose(object sender, _ISerialPortMonitorAxEvents_OnOpenCloseEvent e)
        {
            try
            {
                string result = (e.bOpen == true) ? "OPEN" : "CLOSE";

                // Pending read bytes are flushed before the CLOSE banner, so they are logged under
                // the session they belong to instead of staying in the buffer.
                if (result == "CLOSE" && ReadLen != 0)
                {
                    Byte[] decodeByte = ReadByte.ToArray();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "[{0}][<-] {1} ({2}) [{3}]",
                                selectedPort, deviceName, ReadLen, ClsString.ConverHexToString(decodeByte));

                    ReadByte.Clear();
                    ReadLen = 0;
                }

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, false, "------------------------------------------------------------------------------");
                // An open also logs the ports the control can see; if that throws, the catch below
                // logs it as an Open,Close error and the OPEN line is skipped.
                if (result == "OPEN")
                {
                    GetPortName();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "[{0}][{1}][{2}][{3}]", selectedPort, deviceName,
                        result, e.szPath);
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "[{0}][{1}][{2}]", selectedPort, deviceName, result);
                }
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, false, "------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "Serial Port [{0}][{1}] Open,Close Error : " + ex.ToString(),
                     deviceName, selectedPort);
            }
        }

        private void OnWrite(object sender, _ISerialPortMonitorAxEvents_OnWriteEvent e)
        {
            try
            {

                // A write ends the preceding read burst, so buffered bytes are logged first and
                // the log keeps the order in which traffic changed direction.
                if (ReadLen != 0)
                {

                    Byte[] decodeByte = ReadByte.ToArray();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "[{0}][<-] {1} ({2}) [{3}]",
                                selectedPort, deviceName, ReadLen, ClsString.ConverHexToString(decodeByte));

                    ReadByte.Clear();
                    ReadLen = 0;
                }

                // The event data is typed as object; the "as Byte[]" cast passes null to the
                // converter if the array holds some other element type.
                Array data = e.data as Array;
                if (data != null)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "[{0}][->] {1} ({2}) [{3}]",
                        selectedPort, deviceName, data.Length, ClsString.ConverHexToString(data as Byte[]));
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "Serial Port [{0}][{1}] Write Error : " + ex.ToString(),
                       deviceName, selectedPort);
            }
        }

        private void OnRead(object sender, _ISerialPortMonitorAxEvents_OnReadEvent e)
        {
            try
            {
                Array data = e.data as Array;

                if (data != null)
                {

                    // Array.Copy copies the untyped array into a byte array so it can be appended
                    // to the list. For example, reads of 3 and 5 bytes leave ReadLen at 8, and the
                    // next write or close logs one 8-byte line.
                    Byte[] temp = new Byte[data.Length];
                    Array.Copy(data, 0, temp, 0, data.Length);

                    ReadByte.AddRange(temp);
                    ReadLen += data.Length;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "Serial Port [{0}][{1}] Read Error : " + ex.ToString(),
                        deviceName, selectedPort);
            }
        }
    }
}
