/*
 * Runs a TCP listener that accepts connections on a background thread and hands each one to a
 * ClsClientSocket on the thread pool. start_server sets up and binds the listening socket, then
 * starts server_thread_run. stop_server closes the socket and clears the field, and a null field
 * is what ends the accept loop. The SSL flag chosen at start is passed to every accepted client
 * handler.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using BralaRel.Common;

namespace BralaRel.Server
{
    public class ClsListenSocket
    {
        /// <summary>
        /// Set by start_server and passed to each accepted client so it knows whether to use TLS.
        /// </summary>
        private bool m_bSSLStream;
        private Thread m_ServerThread;
        /// <summary>
        /// Shared by the accept thread and stop_server; a null value tells the accept loop to end.
        /// </summary>
        private Socket m_ServerSocket;

        /// <summary>
        /// Returns true only when the socket is bound, listening and the accept thread has started.
        /// Every failure path, including an early return for a busy port, passes through the
        /// finally block, which calls stop_server.
        /// </summary>
        public bool start_server(int param_n_port, bool param_b_SSL = false)
        {
            bool b_rsp = false;
            try
            {
                if (ClsFunc.IsTcpPortAvailable(param_n_port) == false)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.SERVER, string.Format("서버 리슨포트가 사용중 [{0}]", param_n_port), "start_server");
                    return b_rsp;
                }

                m_bSSLStream = param_b_SSL;

                m_ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Linger of 5 seconds makes Close wait up to that long to send data still queued.
                m_ServerSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                LingerOption lingerOption = new LingerOption(true, 5);
                m_ServerSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
                m_ServerSocket.Bind(new IPEndPoint(IPAddress.Any, param_n_port));
                // Up to 100 pending connections can wait in the queue before Accept takes them.
                m_ServerSocket.Listen(100);
                IPAddress myip = Dns.GetHostEntry("localhost").AddressList[0];

                // As a background thread, it does not keep the process alive after the main
                // threads exit.
                m_ServerThread = new Thread(new ThreadStart(this.server_thread_run))
                {
                    IsBackground = true
                };
                m_ServerThread.Start();

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERVER, string.Format("========== Socket Server Start[{0}][{1}] ==========", param_n_port, m_bSSLStream ? "SSLStream" : "TCPStream"), "start_server");

                b_rsp = true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERVER, ex.ToString(), "start_server");
            }
            finally
            {
                if (b_rsp == false)
                    this.stop_server();
            }
            return b_rsp;
        }

        public void stop_server()
        {
            try
            {
                if (m_ServerSocket != null)
                {
                    m_ServerSocket.Close();
                    m_ServerSocket = null;
                }
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERVER, "========== Socket Server End ==========", "stop_server");
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERVER, ex.ToString(), "stop_server");
            }
        }

        /// <summary>
        /// Accept loop on its own thread: it waits for a connection, checks free pool threads, and
        /// queues a handler for each client. It ends once stop_server sets m_ServerSocket to null.
        /// </summary>
        public void server_thread_run()
        {
            int maxWorkerThreads = 100;
            int maxIoThreads = 200;
            // Caps the process-wide thread pool that runs every client handler at 100 worker and
            // 200 I/O threads.
            ThreadPool.SetMaxThreads(maxWorkerThreads, maxIoThreads);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERVER, string.Format("========== Server Thread Start [{0}][{1}] ==========", maxWorkerThreads, maxIoThreads), "server_thread_run");

            while (m_ServerSocket != null)
            {
                try
                {
                    // The one-second Poll lets the loop recheck the field regularly. If
                    // stop_server closes the socket, Poll or Accept throws
                    // ObjectDisposedException, which is caught and ignored so the while condition
                    // can see the null field.
                    if (m_ServerSocket.Poll(1000000/*1sec*/, SelectMode.SelectRead) == false)
                        continue;

                    if (m_ServerSocket == null)
                        break;

                    Socket p_clientSock = m_ServerSocket.Accept();

                    int IoThreads, WorkerThreads;
                    // The first out value receives the free worker thread count and the second the
                    // free completion-port count, whatever the variable names say.
                    ThreadPool.GetAvailableThreads(out IoThreads, out WorkerThreads);

                    // With no free worker thread, a queued handler would not start, so the client
                    // is shut down and closed at once.
                    if (IoThreads <= 0)
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.SERVER, string.Format("사용가능한 세션스레드가 없습니다. 작업스레드[{0:N0}] 비동기I/O [{1:N0}]", IoThreads, WorkerThreads), "server_thread_run");
                        p_clientSock.Shutdown(SocketShutdown.Send);
                        p_clientSock.Close();
                        continue;
                    }

                    // Fewer than 20 free threads of either kind is logged together with the client
                    // address as an early warning.
                    if (IoThreads < 20 || WorkerThreads < 20)
                    {
                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.SERVER, string.Format("연결 시작 [{0}/{1}] 작업스레드[{2:N0}] 비동기I/O [{3:N0}]]", ((IPEndPoint)p_clientSock.RemoteEndPoint).Address.ToString(), ((IPEndPoint)p_clientSock.RemoteEndPoint).Port, IoThreads, WorkerThreads), "server_thread_run");
                    }

                    // The handler gets the client socket, the listening socket and the SSL flag,
                    // and runs Client_Process on a pool thread so the loop can go back to
                    // accepting.
                    ClsClientSocket client_handle = new ClsClientSocket(p_clientSock, m_ServerSocket, m_bSSLStream);
                    WaitCallback callBack = new WaitCallback(client_handle.Client_Process);
                    ThreadPool.QueueUserWorkItem(callBack);
                }
                catch (ObjectDisposedException)
                {

                }
                catch (Exception ex)
                {
                    ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERVER, ex.ToString(), "server_thread_run");
                }
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERVER, "========== Server Thread End ==========", "server_thread_run");
        }
    }
}
