using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using BralaRel.Server;
using Xunit;

namespace BralaRel.Tests
{
    /// <summary>
    /// The listener started as App starts it (ClsListenSocket.start_server on Sock_Port, no TLS),
    /// spoken to as a POS does: 5-digit length + JSON each way, the agent closes after its reply.
    /// </summary>
    public class ListenSocketTests
    {
        private static string Request(int port, string json)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            using (MemoryStream reply = new MemoryStream())
            {
                byte[] req = Encoding.ASCII.GetBytes(json.Length.ToString("D5") + json);
                client.GetStream().Write(req, 0, req.Length);
                client.GetStream().CopyTo(reply);

                string s = Encoding.GetEncoding(28591).GetString(reply.ToArray());
                Assert.Equal(reply.Length - 5, int.Parse(s.Substring(0, 5)));
                return s.Substring(5);
            }
        }

        /// <summary>
        /// ClsClientSocket.Client_Process names App (END: App.m_Main_Handle), a WPF Application:
        /// Mono has no PresentationFramework, cannot compile that method, and every request dies on
        /// the pool thread. So this runs on .NET Framework only.
        /// </summary>
        private sealed class NotOnMonoFactAttribute : FactAttribute
        {
            public NotOnMonoFactAttribute()
            {
                if (Type.GetType("Mono.Runtime") != null) Skip = "Client_Process needs WPF (App), which Mono lacks";
            }
        }

        [NotOnMonoFact]
        public void EnvGetAndUnknownEnvCodeAreAnswered()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ClsListenSocket listen = new ClsListenSocket();
            Assert.True(listen.start_server(port, false));
            try
            {
                string get = Request(port, "{\"TARGET\":\"ENV\",\"PROC_CODE\":\"GET\"}");
                Assert.Matches("\"PROC_CODE\":\\s*\"GET\"", get);
                Assert.Matches("\"RES_CD\":\\s*\"0000\"", get);
                Assert.Matches("\"Sock_Port\":\\s*\"\\d+\"", get);

                string unknown = Request(port, "{\"TARGET\":\"ENV\",\"PROC_CODE\":\"DEL\"}");
                Assert.Matches("\"RES_CD\":\\s*\"R107\"", unknown);
            }
            finally
            {
                listen.stop_server();
            }
        }
    }
}
