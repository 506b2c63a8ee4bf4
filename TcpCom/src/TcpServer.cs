/*
 * Server side: listens on all local addresses and serves one client at a time from a background
 * thread. Each accepted client becomes the base tcp connection and gets its own send and receive
 * loops, and the accept thread polls until that client is gone before accepting the next. Dispose
 * ends everything by marking the instance dead and stopping the listener.
 */
using Utilities;
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace TcpCom
{
    public class TcpServer : BaseCom
    {
        public TcpServer() : base(false)
        {

        }


        public event EventHandler<IPEndPoint> ClientConnected = (o, s) => { };
        public event EventHandler<IPEndPoint> ClientDisconnected = (o, s) => { };


        /// <summary>
        /// Endpoint of the client most recently accepted, passed to ClientDisconnected.
        /// </summary>
        IPEndPoint lastClientIP;

        TcpListener listener;
        Thread loopThread;


        public void StartAsync(int port)
        {
            // StartAsync can succeed once per instance.
            if (tcp != null || listener != null)
                throw new Exception("Server started already");

            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();

            loopThread = new Thread(Loop);
            loopThread.IsBackground = true;
            loopThread.Start();
        }



        protected override void OnDisconnected()
        {
            tcp?.Close();
            ClientDisconnected(this, lastClientIP);
        }

        public override void Dispose()
        {
            // StopListener runs first so _dead is already set when stopping the listener makes the
            // blocked accept throw, letting Loop return instead of reporting the error.
            StopListener();
            listener?.Stop();
            base.Dispose();
        }


        void Loop()
        {
            for (; ; )
            {
                try
                {

                    tcp = listener.AcceptTcpClient(); //blocks

                    lastClientIP = tcp.Client.RemoteEndPoint as IPEndPoint;
                    ClientConnected(this, lastClientIP);

                    StartLoops(tcp.GetStream());

                    // one client at a time: the next is accepted once this one has gone
                    while (Connected)
                        Thread.Sleep(100);


                }
                catch (Exception err)
                {
                    // Other errors are reported and accepting resumes after 10 ms.
                    if (_dead)
                        return;
                    RaiseError(this, err);
                    Thread.Sleep(10);
                }
            }
        }
    }
}
