/*
 * Runs as a GLM client that connects to ioGAS and answers its two data requests with acQuire data
 * chosen by the user. A view-list request starts an STA thread that shows MainForm and keeps the
 * chosen connection and view name; a later data request then reads rows through that connection
 * and sends them back. dataMsg, acquireConnection and viewName are the state carried from the
 * first request to the second, so ReturnData only returns real data after GetData has stored a
 * connection. When Globals.Debug_ReturnMessagePath is set, both requests are served from a saved
 * message file instead of the dialog.
 */
using Acquire.Direct.Data;
using Acquire.Direct.Settings;
using GasCommon.GLM;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utilities;

namespace acQuireDirectClient
{
    /// <summary>
    /// GLM client that lets the user select acQuire data and returns it to ioGAS.
    /// </summary>
    public class BridgeApp : GasCommon.GLM.GLMClient_Base, IDisposable
    {
        /// <summary>
        /// The data message last built, filled by GetTestData or ReturnData and sent by ReturnData.
        /// </summary>
        GLMGetDataDone dataMsg;
        MainForm frmMain;
        /// <summary>
        /// Set from MainForm only when the dialog ends with OK; ReturnData sends empty data while
        /// it is null.
        /// </summary>
        public Acquire.Direct.Settings.IAcquireDirectConnection acquireConnection;
        /// <summary>
        /// Sent as clientType in the GLMConnect message built by SendGLMConnect.
        /// </summary>
        public string ClientType = "Acquire";

        string viewName = "";

        public BridgeApp(string hostAddress, int port) : base(hostAddress, port)
        {
            // Sets two options declared by GLMClient_Base before any connection work starts.
            AutoRetry = true;
            UseMessageQueue = false;
        }

        /// <summary>
        /// Called by Handle_GLMGetViewList
        /// </summary>
        public void GetData()
        {
            // Clears the previous result so a stale data message from an earlier request is not
            // reused.
            dataMsg = null;
            viewName = "";

            string[] vwlst = { viewName };

            // Development
            if (!string.IsNullOrEmpty(Globals.Debug_ReturnMessagePath))
            {
                Logging.LogInfo(this, "Loading Test Data Message from file : " + Globals.Debug_ReturnMessagePath);
                // GetTestData sends its own view-list reply, so the return below skips the send at
                // the end of this method.
                GetTestData();
                viewName = "TestData";
                return;
            }
            else
            {
                // For debugging ... make sure Debug folder has full rights for all and Debug.txt therein
                if (Globals.SaveMessages)
                {
                    if (Directory.Exists(Globals.SaveMessagesFolder))
                    {
                        // Message saving is switched on only when the configured folder exists;
                        // otherwise these settings are left unchanged.
                        this.SaveMessages = true;
                        SaveMessagesFolder = Globals.SaveMessagesFolder;
                    }
                }

                if (frmMain == null)
                {
                    frmMain = new MainForm();
                }

                System.Windows.Forms.DialogResult diaResult;
                try
                {
                    frmMain.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                    Logging.LogInfo(this, "About to show MainForm");
                    diaResult = frmMain.ShowDialog();
                    Logging.LogInfo(this, $"Dialog result: {diaResult}");
                }
                catch (Exception x)
                {
                    Logging.LogInfo(this, $"Caught exception: \n{ x.ToString() }");
                    // Rethrown after logging; on the thread started by Handle_GLMGetViewList it is
                    // caught and logged again there.
                    throw;
                }

                if ((frmMain == null) || (frmMain.acquireConnection == null) || (diaResult != System.Windows.Forms.DialogResult.OK))
                {
                    Logging.LogInfo(this, "No acQuire connection established / Data Selection was cancelled by user");
                    // An empty view list is sent when there is no connection or the dialog did not
                    // end with OK.
                    vwlst = new string[0];
                }
                else
                {
                    // Keeps the connection beyond the form's lifetime, since the form is disposed
                    // below and ReturnData needs the connection later.
                    acquireConnection = frmMain.acquireConnection;
                    viewName = frmMain.ViewName;
                    vwlst = new string[] { viewName };
                }
                Logging.LogInfo(this, "Closing MainForm");
                frmMain.Close();
                frmMain.Dispose();
                // Clearing the reference makes the next GetData build a new form instead of
                // reusing the disposed one.
                frmMain = null;
                Logging.LogInfo(this, "MainForm closed");
            }


            var msg = new GLMGetViewListDone
            {
                view = vwlst
            };

            Logging.LogInfo(this, "About to call Send_GetViewListDone");
            Send_GetViewListDone(msg);
            Logging.LogInfo(this, "Send_GetViewListDone complete");
        }

        /// <summary>
        /// Called after View ok has been pressed in ioGAS link
        /// </summary>
        public void ReturnData()
        {
            try
            {
                // Development mechanism for test messages sent to ioGAS from a file
                if (!string.IsNullOrEmpty(Globals.Debug_ReturnMessagePath))
                {
                    Logging.LogInfo(this, "Returning Tests Data Message from file : " + Globals.Debug_ReturnMessagePath);
                    // GetTestData filled dataMsg from the file when the view list was asked for.
                    Send_GetDataDone(dataMsg);
                    return;
                }

                if (acquireConnection == null)
                {
                    // With no connection a reply is still sent, built from the helper's empty
                    // data, so every data request gets a reply.
                    dataMsg = (new AcquireHelper()).GetEmptyData();
                    Send_GetDataDone(dataMsg);
                    return;
                }

                // read the data from acQuire
                dataMsg = new AcquireHelper().GetData(acquireConnection);

                // Zero rows or columns only produce a log warning; the message is still sent
                // unchanged.
                if ((dataMsg.DRs == null) || (dataMsg.DRs.Count() == 0))
                {
                    Logging.LogInfo(this, "Warning Zero Rows extracted from acQuireDB");
                }

                if ((dataMsg.columns == null) || (dataMsg.columns.Count() == 0))
                {
                    Logging.LogInfo(this, "Warning Zero Columns extracted from acQuireDB");
                }

                Send_GetDataDone(dataMsg);
            }
            catch (Exception x)
            {
                Logging.LogInfo(this, "Error returning data to ioGas : " + x.Message);
                throw;
            }
        }

        /// <summary>
        /// Called by GetData
        /// </summary>
        private void GetTestData()
        {

            // Only GLMGetDataDone is listed as a type the deserializer may produce from the file.
            var types = new Type[] { typeof(GLMGetDataDone) };

            object m = null;

            try
            {
                m = Utils.DeserializeGLMObjectFromString(File.ReadAllText(Globals.Debug_ReturnMessagePath), types);
                // Compares the runtime type name; a message of another type is logged and not
                // sent, leaving dataMsg null.
                if (m.GetType().Name != "GLMGetDataDone")
                {
                    Logging.LogError(this, "Test Message Format was incorrect - not sent");
                }
                else
                {
                    dataMsg = (GLMGetDataDone)m;
                    // Inform ioGAS there is data to GetData 
                    var msg = new GLMGetViewListDone
                    {
                        view = new string[] { "Test Data" }
                    };
                    Send_GetViewListDone(msg);
                }
            }
            catch (Exception x)
            {
                Logging.LogError(this, "Error Loading Test Message : " + x.Message);
                // Any read or parse failure, including a null result from deserializing, is logged
                // and rethrown to the caller.
                throw;
            }
        }


        protected override void ShutDown()
        {
            Logging.LogInfo(this, "Shutting down");
            // The status is set before the base shutdown runs, and the application-wide shutdown
            // follows only after it.
            this.GLMStatus = GLMStatusEnum.ShuttingDown;
            base.ShutDown();
            Globals.AppShutdown();
        }

        protected override void DisconnectedTimeoutTriggered()
        {
            Logging.LogInfo(this, "Timeout triggered");
            base.DisconnectedTimeoutTriggered();
            // A disconnect timeout ends the whole application after the base handling, as ShutDown
            // does.
            Globals.AppShutdown();
        }

        protected override void SendGLMConnect()
        {
            Logging.LogDebug(this, "", true);

            try
            {
                // we only have one message type to send - the connect
                var p = new Protocol();
                // The connect message comes from ObjectFactory, then gets the client type and
                // protocol versions from Protocol.
                var msg = (GLMConnect)ObjectFactory.Get(GLMObjectType.GLMConnect);
                msg.clientType = ClientType;
                msg.protocolVersion = p.Version;
                msg.protocolMinorVersion = p.MinorVersion;

                Logging.LogInfo(this, $"GLM ClientType:{msg.clientType}  Protocol Version:{msg.protocolVersion}/{msg.protocolMinorVersion}", true);
                SendMessage(msg);
            }
            catch (Exception x)
            {
                Logging.LogError(this, $"Error:\n{x}");
                throw;
            }
        }

        protected override void Handle_GLMGetViewList(GLMGetViewList msgin)
        {
            Logging.LogInfo(this, $"Received: GLMGetViewList");

            // Ensure the UI is run on an STA thread
            var staThread = new System.Threading.Thread(() =>
            {
                try
                {
                    GetData();
                }
                catch (Exception ex)
                {
                    // Exceptions are logged here rather than left unhandled, since an unhandled
                    // exception on a thread ends the .NET process.
                    Logging.LogError(this, $"Exception in STA thread: {ex}");
                }
            });
            staThread.SetApartmentState(System.Threading.ApartmentState.STA);
            staThread.Start();
        }



        /// <summary>
        /// ReturnData runs synchronously; an exception it rethrows goes back to the receive loop,
        /// which logs it and carries on.
        /// </summary>
        protected override void Handle_GLMGetData(int? msgID, GLMGetData msgin)
        {
            Logging.LogInfo(this, $"[msg:{msgID}]");
            Logging.LogInfo(this, $"Received: GLMGetData, viewName : {msgin.viewName}");

            ReturnData();
        }

        protected override void OnServerTcpDisconnected(object sender, EventArgs e)
        {
            Logging.LogInfo(this, "");

            base.OnServerTcpDisconnected(sender, e);
        }

        protected override void OnTcpClientError(object sender, Exception e)
        {
            Logging.LogInfo(this, "");
            // Only logs the error; no base handling is called.
            Logging.LogInfo(this, ("TCP Error: " + e.Message));
        }

        protected override void RaiseError(string msg)
        {
            // Errors raised through this method are only logged.
            Logging.LogInfo(this, ("ERROR: " + msg));
        }

    }
}
