/*
 * Client side of the connection: ConnectAsync starts a non-blocking connect, and its callback
 * either raises ServerConnected and starts the base send and receive loops on the new stream, or
 * raises ServerDisconnected when the connect failed. Messages then go out through the base
 * SendMessageAsync overloads, and the base loops report a closed connection through
 * OnDisconnected, which raises ServerDisconnected.
 */
using System;
using System.Net.Sockets;

using Utilities;
using System.Xml;

namespace TcpCom
{
    public class TcpClient : BaseCom
    {
        public TcpClient(bool _useMessageQueue = false) : base(_useMessageQueue)
        {
        }


        public event EventHandler ServerConnected = (o, s) => { };
        public event EventHandler ServerDisconnected = (o, s) => { };


        /// <summary>
        /// Returns a writer straight onto the network stream, bypassing SendQueue and adding no
        /// null terminator; CloseOutput is false so disposing the writer leaves the connection
        /// open.
        /// </summary>
        public XmlWriter SendMessage(System.Text.Encoding enc = null)
        {
            var writerSettings = new XmlWriterSettings();
            writerSettings.CloseOutput = false;
            return XmlWriter.Create(tcp.GetStream(),writerSettings);
        }


        /// <summary>
        /// One connection per instance: Close leaves tcp set, so a later call throws as well.
        /// </summary>
        public void ConnectAsync(string host, int port)
        {
            if (tcp != null)
                throw new Exception("Connection initiated already");

            tcp = new System.Net.Sockets.TcpClient();

            tcp.BeginConnect(host, port, ConnectCallback, tcp);
        }


        void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                var tcpConnection = ar.AsyncState as System.Net.Sockets.TcpClient;
                // When the connect failed, a disconnect is reported without calling EndConnect.
                if (tcpConnection.Connected)
                {
                    tcpConnection.EndConnect(ar);//completes the connection
                    ServerConnected(this, EventArgs.Empty);
                    //Start loops with the connected stream
                    StartLoops(tcpConnection.GetStream());
                }
                else
                {
                    ServerDisconnected(this, EventArgs.Empty);
                }
            }
            catch (Exception err)
            {
                // Any failure here, including from StartLoops, goes to OnError.
                RaiseError(this, err);
            }
        }



        public void Close()
        {
            try
            {
                // If ConnectAsync was never called, tcp is null and the resulting exception is
                // reported through OnError.
                if (tcp.Connected)
                {
                    tcp.Close();
                }
            }
            catch (Exception err)
            {
                RaiseError(this, err);
            }
        }

        protected override void OnDisconnected()
        {
            ServerDisconnected(this, EventArgs.Empty);
        }
    }


}
