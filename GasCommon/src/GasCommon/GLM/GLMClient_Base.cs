/*
 * Runs the client end of a GLM message link over a TcpCom TcpClient: StartGLMClient goes through
 * RetryConnection to StartTcpClient, which creates the client, hooks its events and connects
 * asynchronously. On TCP connect the status changes, OnConnected fires and the subclass's
 * SendGLMConnect opens the protocol. Each incoming message is deserialised against ObjectFactory's
 * type list and routed by type name to a Handle_ method, whose replies go out through SendMessage.
 * On disconnect the client is torn down and set to null, the idle timer starts if IdleTimeLimit is
 * set, and AutoRetry reconnects at once. Subclasses supply the connect message and the GetData and
 * GetViewList handlers.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Timers;
using TcpCom;
using GasCommon.GLM;
using Utilities;

namespace GasCommon.GLM
{
    public abstract class GLMClient_Base : System.IDisposable
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event EventHandler<NotifyEventArgs> OnRaiseNotification = delegate { };
        public event EventHandler<EventArgs> OnConnected = delegate { };
        public event EventHandler<EventArgs> OnDisConnected = delegate { };

        public enum GLMStatusEnum
        {
            AppStarting,
            TryingToConnect,
            ServerConnected,
            ServerDisconnected,
            WaitingToRetry,
            ShuttingDown,
            Discipline
        }

        // public constants
        public const string LIVELINK_LAYERNAME = "_ioGAS_LIVE";      // layer used to hold objects used by ioGAS for LiveLink services
        public const string LIVELINK_ROWIDFIELDNAME = "ioGAS_RowID__";


        public string ClientType = "Unspecified Client Type";
        /// <summary>
        /// Passed to the TcpClient constructor, so it only takes effect if set before
        /// StartTcpClient creates the client.
        /// </summary>
        public bool UseMessageQueue = false;
        /// <summary>
        /// Read once per instance from ObjectFactory.GetTypes; DeserialiseMessage only accepts
        /// these types, so a message class missing from that list is dropped.
        /// </summary>
        private Type[] AllowedTypes = ObjectFactory.GetTypes();
        /// <summary>
        /// Null before the first StartTcpClient and again after every StopTcpClient; IsConnected,
        /// StartTcpClient and Dispose test for null, but the send methods use it directly.
        /// </summary>
        protected TcpClient tcpClient;
        public string HostAddress;
        public int Port;
        /// <summary>
        /// Idle timer interval in milliseconds, as System.Timers.Timer counts it; zero leaves the
        /// timer off.
        /// </summary>
        public int IdleTimeLimit;
        /// <summary>
        /// This class itself sets only AppStarting, ServerConnected and ServerDisconnected.
        /// </summary>
        public GLMStatusEnum GLMStatus { get; set; }


        // Constructors
        public GLMClient_Base(string hostAddress, int port)
        {
            HostAddress = hostAddress;
            Port = port;
            flgUserRequestedCancel = false;

            // Elapsed is wired to OnTimerElapsed and the timer is left stopped, so it only runs
            // once a disconnect calls StartIdleTimer.
            disconnectTimer = new Timer();
            StopIdleTimer();
            disconnectTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            GLMStatus = GLMStatusEnum.AppStarting;

        }


        /// <summary>
        /// Clears the cancel flag and begins connecting; because ConnectAsync is asynchronous, the
        /// final log line means the request was made, not that the server has answered.
        /// </summary>
        public void StartGLMClient()
        {
            Logging.LogInfo(this, "");
            try
            {
                flgUserRequestedCancel = false;
                RetryConnection();
            }
            catch (Exception ex)
            {
                Logging.LogError(this, ex);
                throw;
            }
            Logging.LogInfo(this, "GLM Client is up.");
        }

        /// <summary>
        /// Stores the cancel flag where subclasses can read it, then tears down the TCP client.
        /// </summary>
        public virtual void Stop(bool _flgUserRequestedCancel)
        {
            flgUserRequestedCancel = _flgUserRequestedCancel;
            StopTcpClient();
        }

        

        /// <summary>
        /// Stop runs before Dispose, so the client is already null and Dispose only releases the
        /// timer.
        /// </summary>
        protected virtual void ShutDown()
        {
            Stop(false);
            Dispose();
        }



        public bool IsConnected
        {
            get
            {
                // No client exists before the first start or after a disconnect, and that counts
                // as not connected.
                if (tcpClient is null)
                    return false;
                else
                    return tcpClient.Connected;
            }
        }

        public Timer disconnectTimer = new Timer();

        /// <summary>
        /// Called once per idle timeout on a thread-pool thread from the timer; the base only logs,
        /// so acting on a long disconnect needs an override.
        /// </summary>
        protected virtual void DisconnectedTimeoutTriggered()
        {
            Logging.LogInfo(this, "Timeout triggered");
        }

        protected virtual void RaiseNotification(object source, NotifyEventArgs e)
        {
            // Copies only the message text into fresh args and reports this client as the sender
            // in place of source.
            OnRaiseNotification(this, new NotifyEventArgs { NotificationMessage = e.NotificationMessage });
        }


        /// <summary>
        /// Starts nothing new while a client already exists, because StartTcpClient returns early
        /// whenever tcpClient is set.
        /// </summary>
        public void RetryConnection()
        {
            Logging.LogInfo(this, "(Re)Trying");

            try
            {
                StartTcpClient();

            }
            catch (Exception ex)
            {
                Logging.LogError(this, $"RetryConnection() Error\n{ex}");
                throw;
            }

        }

        public void StartIdleTimer()
        {
            // Stops first and then sets the new interval, so each call restarts the countdown from
            // zero.
            if (IdleTimeLimit != 0)
            {
                Logging.LogInfo(this, "Starting Timer");
                disconnectTimer.Stop();
                disconnectTimer.Interval = IdleTimeLimit;
                disconnectTimer.Enabled = true;
                disconnectTimer.Start();
            }
            else
            {
                disconnectTimer.Stop();
                disconnectTimer.Enabled = false;
            }
        }

        public void StopIdleTimer()
        {
            disconnectTimer.Stop();
            disconnectTimer.Enabled = false;
        }

        /// <summary>
        /// Stopping first makes the timeout fire once, since System.Timers.Timer repeats by
        /// default.
        /// </summary>
        public void OnTimerElapsed(object source, ElapsedEventArgs e)
        {
            disconnectTimer.Stop();
            DisconnectedTimeoutTriggered();
        }

        protected virtual void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            string ThreadInfo = "Raised On Thread: " + Utils.ShowThreadInformationBrief();

            object msgIn = null;
            string xmlSample = "";

            // GetMessageSample throws on a null XML string; that, or any other throw here, leaves
            // msgIn null and the message is dropped after a debug log, while DeserialiseMessage
            // itself returns null rather than throwing on bad XML.
            try
            {
                xmlSample = GetMessageSample(e.XML);
                msgIn = DeserialiseMessage(e);

            }
            catch (Exception)
            {
                Logging.LogDebug(this, $"Message format ERROR? msg:{e.MsgID} \n{ThreadInfo}");
            }

            if (msgIn is null)
                return;

            Logging.LogDebug(this, $"msg:{e.MsgID} {msgIn.GetType().Name}\n{ThreadInfo}");
            Logging.LogInfo(this, $"Message Received of type :msg:{e.MsgID} {msgIn.GetType().Name} length:{e.XML.Length} \n[{ThreadInfo}]");

            HandleGLMMessage(msgIn, e, xmlSample);

        }

        protected virtual void HandleGLMMessage(object msgIn, MessageReceivedEventArgs e, string xmlSample)
        {
            Logging.LogInfo(this, $"[msg:{e.MsgID}]");

            // Routes on the runtime type's simple name, so a type with any other name, even a
            // subclass of one of these, falls to default; received GLMConnect or GLMGetDataDone
            // messages are ignored here.
            switch (msgIn.GetType().Name)
            {

                case "GLMConnectDone":
                    Handle_GLMConnectDone(e.MsgID, (GLMConnectDone)msgIn);
                    break;

                case "GLMSendData":
                    Handle_GLMSendData(e.MsgID, (GLMSendData)msgIn);
                    break;

                case "GLMSendAttributes":
                    Handle_GLMSendAttributes(e.MsgID, (GLMSendAttributes)msgIn);
                    break;


                case "GLMGetViewList":
                    Handle_GLMGetViewList((GLMGetViewList)msgIn);
                    break;

                case "GLMGetData":
                    Handle_GLMGetData(e.MsgID, (GLMGetData)msgIn);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Second stage of connecting: OnConnected already fired on the TCP connect and fires again
        /// here when the server accepts; a refusal raises OnDisConnected with NotifyEventArgs
        /// holding the text, but does not close the TCP link.
        /// </summary>
        protected virtual void Handle_GLMConnectDone(int? msgID, GLMConnectDone oMsg)
        {
            Logging.LogInfo(this, $"[msg:{msgID}]");
            if (oMsg.connectionOK)
            {
                Logging.LogInfo(this, $"msg:{msgID} Connection OK, Received Server Protocol ver  {oMsg.ServerVersion}/{oMsg.ServerMinorVersion}", true);
                OnConnected(this, new EventArgs());
            }
            else
            {
                Logging.LogError(this, "connection FAILED");
                OnDisConnected(this, new NotifyEventArgs { NotificationMessage = "DIS-CONNECTED" });
            }
        }

        /// <summary>
        /// Acknowledges with an empty GLMSendDataDone without reading the payload; a null message
        /// gets only an error log and no reply.
        /// </summary>
        protected virtual void Handle_GLMSendData(int msgID, GLMSendData oMsg)
        {
            if (!(oMsg is null))
            {
                GLMSendDataDone msgOut = new GLMSendDataDone();
                Send_SendDataDone(msgOut);
            }
            else
            {
                Logging.LogError(this, "ERROR in MSG");
            }
        }

        protected abstract void Handle_GLMGetData(int? msgID, GLMGetData msg);

        /// <summary>
        /// Acknowledges with an empty GLMSendAttributesDone; a null message gets only an error log
        /// and no reply.
        /// </summary>
        protected virtual void Handle_GLMSendAttributes(int msgID, GLMSendAttributes msg)
        {
            if (!(msg is null))
            {
                GLMSendAttributesDone msgOut = new GLMSendAttributesDone();
                tcpClient.SendMessageAsync<GLMSendAttributesDone>(msgOut);
            }
            else
            {
                Logging.LogError(this, "ERROR in MSG");
            }
        }

        protected abstract void Handle_GLMGetViewList(GLMGetViewList msgIn);


        /// <summary>
        /// tcpClient is null after a disconnect, so a send made then throws NullReferenceException.
        /// With SaveMessages on, a file name made of the folder, a backslash, the type name and
        /// .xml is passed along too, so every message of one type gets the same name.
        /// </summary>
        protected virtual void SendMessage<T>(T msgOut)
        {
            if (SaveMessages)
            {
                var fileName = SaveMessagesFolder + @"\" + msgOut.GetType().Name + ".xml ";
                tcpClient.SendMessageAsync<T>(msgOut, fileName);
            }
            else
                tcpClient.SendMessageAsync<T>(msgOut);
        }

        public void Send_GetDataDone(GLMGetDataDone msgOut)
        {
            Logging.LogDebug(this);
            SendMessage<GLMGetDataDone>(msgOut);
        }

        public void Send_SendDataDone(GLMSendDataDone msgOut)
        {
            Logging.LogDebug(this);
            SendMessage<GLMSendDataDone>(msgOut);
        }


        public void Send_GetViewListDone(GLMGetViewListDone msgOut)
        {
            Logging.LogDebug(this);
            SendMessage<GLMGetViewListDone>(msgOut);
        }

        /// <summary>
        /// Asks the peer to apply attributes to the given rows, sent as one comma string: [3, 7,
        /// 12] becomes 3,7,12 and an empty list gives an empty string; a null list throws
        /// ArgumentNullException, which is logged with its stack trace and rethrown.
        /// </summary>
        public void Send_ApplyAttributes(List<int> SelectedRowIDs)
        {
            Logging.LogDebug(this);
            try
            {
                GLMApplyAttributes msgOut = new GLMApplyAttributes();
                msgOut.useGasState = true;

                msgOut.rowIDs = string.Join(",", SelectedRowIDs);
                SendMessage<GLMApplyAttributes>(msgOut);
            }
            catch (Exception ex)
            {
                Logging.LogError(this, $"ERROR : {ex.StackTrace}");
                throw;
            }
        }



        /// <summary>
        /// After StopTcpClient the client is null, so only the timer is disposed here.
        /// </summary>
        public void Dispose()
        {
            disconnectTimer.Dispose();
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient.Dispose();
            }
        }

        protected string SaveMessagesFolder = "";
        protected bool SaveMessages;

        /// <summary>
        /// Handlers are attached before ConnectAsync so a quick connect or error reaches them; a
        /// throw during setup is logged, the half-built client torn down and RaiseError called in
        /// place of rethrowing.
        /// </summary>
        public void StartTcpClient()
        {
            if (!(tcpClient is null))
                return;
            Logging.LogInfo(this, $"Attempting Tcp Client Connection (Host : {HostAddress} Port : {Port})");

            try
            {

                tcpClient = new TcpClient(UseMessageQueue);

                tcpClient.ServerConnected += OnServerTcpConnected;
                tcpClient.ServerDisconnected += OnServerTcpDisconnected;

                tcpClient.OnError += OnTcpClientError;

                tcpClient.OnMessageReceived += OnTCPMessageReceived;
                tcpClient.ConnectAsync(HostAddress, Port);
                Logging.LogInfo(this, "Tcp Client Connection Requested OK (async)");
            }
            catch (Exception ex)
            {
                Logging.LogError(this, $"Error:\n{ex}");
                StopTcpClient();
                RaiseError(ex.StackTrace);
            }
        }

        protected bool flgUserRequestedCancel;

        /// <summary>
        /// Setting the field to null is what lets StartTcpClient build a fresh client on the next
        /// attempt.
        /// </summary>
        protected void StopTcpClient()
        {
            if (tcpClient is null)
                return;

            tcpClient.StopListener();
            tcpClient.Close();
            tcpClient.Dispose();
            tcpClient = null;
        }

        /// <summary>
        /// Stops any idle countdown left from an earlier disconnect before opening the protocol
        /// with SendGLMConnect.
        /// </summary>
        protected virtual void OnServerTcpConnected(object sender, EventArgs e)
        {
            Logging.LogInfo(this, "TCP Server Connected");
            GLMStatus = GLMStatusEnum.ServerConnected;
            OnConnected(this, new EventArgs());
            StopIdleTimer();
            SendGLMConnect();
        }

        protected virtual void OnServerTcpDisconnected(object sender, EventArgs e)
        {
            // Tearing down first lets the retry below pass StartTcpClient's null check and create
            // a new client.
            StopTcpClient();
            GLMStatus = GLMStatusEnum.ServerDisconnected;
            OnDisConnected(this, new EventArgs());
            Logging.LogInfo(this, "TCP Server Disconnected");
            // A failed retry also lands here; the countdown runs from the first disconnect.
            if (!disconnectTimer.Enabled)
                StartIdleTimer();
            if (AutoRetry)
                RetryConnection();
        }

        /// <summary>
        /// When true, each disconnect calls RetryConnection at once, with no delay between
        /// attempts.
        /// </summary>
        protected bool AutoRetry { get; set; }



        /// <summary>
        /// Marks the link down and drops the client but raises no OnDisConnected and starts no
        /// retry.
        /// </summary>
        protected virtual void OnTcpClientError(object sender, Exception e)
        {
            GLMStatus = GLMStatusEnum.ServerDisconnected;
            Logging.LogInfo(this, $"Tcp Client ErrorL {e.Message})");
            StopTcpClient();
        }

        /// <summary>
        /// Only logs at info level; StartTcpClient passes the failing exception's stack trace here.
        /// </summary>
        protected virtual void RaiseError(string msg)
        {
            Logging.LogInfo(this, "ERROR: " + msg);

        }

        // Send Connection Started msg
        protected abstract void SendGLMConnect();

        /// <summary>
        /// Overriding this hook sees each raw message before it is deserialised.
        /// </summary>
        protected virtual void OnTCPMessageReceived(object sender, MessageReceivedEventArgs e) => OnMessageReceived(sender, e);

        /// <summary>
        /// Returns null both when Deserialize throws and when it yields nothing, logging each case,
        /// so callers only need a null check.
        /// </summary>
        protected object DeserialiseMessage(MessageReceivedEventArgs e)
        {
            object msgIn = null;
            try
            {
                msgIn = e.Deserialize(AllowedTypes);
            }
            catch (Exception ex)
            {
                Logging.LogError(this, $"Invalid XML ({ex.Message}):[xml(length:{e.XML.Length}) :{GetMessageSample(e.XML)}]");
            }

            if (msgIn is null)
                Logging.LogInfo(this, "Warning : Unknown MessageType " + GetMessageSample(e.XML));
            return msgIn;
        }

        /// <summary>
        /// Shortens XML for log lines after removing this exact declaration text.
        /// </summary>
        protected string GetMessageSample(string msg)
        {
            const string xmlHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
            string retValue = msg.Replace(xmlHeader, "");
            const int sampleLength = 50;
            // Anything over 105 characters becomes the first 50, five dots and the last 50, so a
            // 300-character message logs as 105; shorter text is returned whole.
            if (retValue.Length > (sampleLength * 2) + 5)
                retValue = retValue.Substring(0, sampleLength) + "....." + retValue.Substring(retValue.Length - sampleLength, sampleLength);
            return retValue;
        }


    }
}
