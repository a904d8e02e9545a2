/*
 * Reads barcodes from a serial port one scan at a time. The constructor sets up an 8-N-1 port and
 * attaches DataReceived, and Init or the properties choose the COM number and baud rate. Open
 * starts the port under a two-second watchdog timer that force-closes it if opening hangs. When
 * bytes arrive, DataReceived waits, reads everything buffered and hands it to PublisherEvent,
 * which closes the port before raising Event_barcode_result. Open and Init both remove every
 * subscriber, so handlers must be attached after Open, and Open must be called again before each
 * further scan.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Timers;

using BralaRel.Common;

namespace BralaRel.Spec
{
    public class ClsSerialBarcode
    {

        public delegate void Delegete_barcode_result(object sender, PublisherEventArgs pe);
        /// <summary>
        /// Raised once per read with the raw scanner text; Init, Open and RemoveAllEvent clear all
        /// its subscribers.
        /// </summary>
        public event Delegete_barcode_result Event_barcode_result;

        private SerialPort m_serial_port = null;

        /// <summary>
        /// A value of -1 means no port is chosen, and Open refuses to start while the number is
        /// negative.
        /// </summary>
        private int m_nPortNum = -1;
        /// <summary>
        /// Holds the parsed value, which can be -1 after a bad string, while the port itself then
        /// falls back to 9600.
        /// </summary>
        private int m_nBaudRate = 9600;

        /// <summary>
        /// Armed only around SerialPort.Open; m_bOpenTime records whether its Elapsed handler is
        /// attached, so StopTimer detaches it only once.
        /// </summary>
        private System.Timers.Timer m_open_timer = new System.Timers.Timer();
        private Boolean m_bOpenTime;

        /// <summary>
        /// Releases the port if the object is collected while the port is still open.
        /// </summary>
        ~ClsSerialBarcode()
        {
            Close();
        }

        public ClsSerialBarcode(string param_s_port = "", string param_s_baudrate = "")
        {
            this.m_serial_port = new SerialPort();
            this.m_serial_port.Parity = Parity.None;
            this.m_serial_port.DataBits = 8;
            this.m_serial_port.StopBits = StopBits.One;
            this.m_serial_port.Handshake = Handshake.None;
            this.m_serial_port.ReadTimeout = 500;
            this.m_serial_port.WriteTimeout = 500;
            this.m_serial_port.RtsEnable = true;
            this.m_serial_port.DtrEnable = true;
            // Init's RemoveAllEvent clears only Event_barcode_result, so the port handler attached
            // next is kept.
            this.Init(param_s_port, param_s_baudrate);

            // Attached once here, this handler stays in place through every later Init and Close.
            this.m_serial_port.DataReceived += new SerialDataReceivedEventHandler(DataReceived);

        }

        public void Init(string param_s_port = "", string param_s_baudrate = "")
        {          
            Close();
            RemoveAllEvent();

            
            if (!String.IsNullOrEmpty(param_s_port))
            {
                // An empty string keeps the previous number; an unparseable one is given -1 as the
                // fallback.
                this.m_nPortNum = ClsString.NvlToInt32(param_s_port, -1);
            }

            if (!String.IsNullOrEmpty(param_s_baudrate))
            {
                this.m_nBaudRate = ClsString.NvlToInt32(param_s_baudrate, -1);
            }

            
            // With no port given, the name becomes COM-1, and Open rejects it through the negative
            // number before touching the port.
            this.m_serial_port.PortName = string.Format("COM{0}", this.m_nPortNum);

            if (m_nBaudRate != -1)
            {
                this.m_serial_port.BaudRate = this.m_nBaudRate;
            }
            else
            {
                // For example, a baud string of "abc" leaves m_nBaudRate at -1, so the port runs
                // at 9600 while BaudRate reports -1.
                this.m_serial_port.BaudRate = 9600;
            }

        }

        public int PortNum
        {
            get { return this.m_nPortNum; }
            set
            {
                this.m_nPortNum = value;
                // SerialPort refuses a new name while the port is open, so call Close first.
                this.m_serial_port.PortName = string.Format("COM{0}", this.PortNum);
            }
        }

        public int BaudRate
        {
            get { return this.m_nBaudRate; }
            set
            {
                this.m_nBaudRate = value;
                this.m_serial_port.BaudRate = this.m_nBaudRate;
            }
        }

        private void PublisherEvent(string param_s_barcode)
        {
             try
            {
                // Closing before notifying is what makes each Open deliver a single read.
                Close();
                Event_barcode_result?.Invoke(this, new PublisherEventArgs(param_s_barcode));
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, e.ToString());
            }
        }

        public void RemoveAllEvent()
        {
            try
            {
                if (Event_barcode_result != null)
                {
                    foreach (Delegete_barcode_result handler in Event_barcode_result.GetInvocationList())
                    {
                        Event_barcode_result -= handler;
                    }
                }
                Event_barcode_result = null;
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, e.ToString());
            }
        }

        public bool Open()
        {           
            bool bOpenResult = false;
            try
            {
                // Any subscriber attached before this call is dropped.
                RemoveAllEvent();

                if (!this.m_serial_port.IsOpen)
                {
                    if (this.m_nPortNum < 0)
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.SERIAL, string.Format("[{0}] 시리얼바코드 포트 OPEN 실패", this.m_serial_port.PortName));                       
                        return false;
                    }

                    
                    // If Open blocks for longer than 2000 ms, Timer_Open_Elapsed closes the port
                    // from a timer thread.
                    this.StartTimer(2000);

                    // Set before Open so that the finally block stops the watchdog whether Open
                    // succeeds or throws.
                    bOpenResult = true;
                    m_serial_port.Open();
                     

                    if (this.m_serial_port.IsOpen)
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, string.Format("[{0}] 시리얼바코드 포트 OPEN 성공", this.m_serial_port.PortName));
                        // Drops stale bytes so the first event carries only a new scan.
                        m_serial_port.DiscardInBuffer();
                        m_serial_port.DiscardOutBuffer();
                    }
                } 

                // A port that is already open skips the watchdog and returns true; finally still
                // runs after this return.
                return this.m_serial_port.IsOpen;

            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.SERIAL, e.ToString());
            }
            finally
            {
                if (bOpenResult)
                    this.StopTimer();
            }
            return this.m_serial_port.IsOpen;
        }



        public void Close(bool bOpenTimeout = false)
        {
            try
            {
                // bOpenTimeout forces the close even though IsOpen is not yet true, which is the
                // state during a hung Open.
                if (bOpenTimeout || (this.m_serial_port != null && this.m_serial_port.IsOpen))
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, string.Format("[{0}] 시리얼바코드 포트 CLOSE", this.m_serial_port.PortName));

                    m_serial_port.DiscardInBuffer();
                    m_serial_port.DiscardOutBuffer();
                    m_serial_port.BaseStream.Close();
                    m_serial_port.Close();
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, e.ToString());
            }
        }

        private void StartTimer(int param_n_interval)
        {
            // Stopping first keeps a second Elapsed handler from being attached while an earlier
            // watchdog is still armed.
            this.StopTimer();
            try
            {
                this.m_open_timer.Interval = param_n_interval;
                this.m_open_timer.Elapsed += new ElapsedEventHandler(this.Timer_Open_Elapsed);
                this.m_open_timer.Start();
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, e.ToString());
            }

            // This is set even when arming throws, so StopTimer still tries to detach the handler.
            this.m_bOpenTime = true;
        }

        private void StopTimer()
        {
            try
            {
                if (this.m_bOpenTime)
                {
                    this.m_bOpenTime = false;
                    // A new delegate for the same method and target compares equal, so this
                    // removes the one added in StartTimer.
                    this.m_open_timer.Elapsed -= new ElapsedEventHandler(this.Timer_Open_Elapsed);
                    this.m_open_timer.Stop();
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, e.ToString());
            }
        }

        private void Timer_Open_Elapsed(object sender, ElapsedEventArgs e)
        {
            
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, string.Format("[{0}] 시리얼바코드 오픈 타임아웃]", this.m_serial_port.PortName));
            // Runs on a thread-pool thread while Open may still be blocked on the caller's thread.
            this.Close(true);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, string.Format("[{0}] 시리얼바코드 Close()]", this.m_serial_port.PortName)); 
        }


        public void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (m_serial_port == null)
                return;

            if (!m_serial_port.IsOpen)
                return;

            // The event fires as soon as the first bytes arrive, so the 500 ms wait lets the rest
            // of the barcode come in and ReadExisting returns it whole rather than in pieces.
            Thread.Sleep(500);
            try
            {
                // Subscribers to Event_barcode_result are invoked on this serial event thread.
                if (m_serial_port.BytesToRead > 0)
                    this.PublisherEvent(m_serial_port.ReadExisting());
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }
        }


    }
}
