/*
 * Provides the shared client and server machinery for exchanging XML messages over one TCP
 * connection, each message ended by a null character. A subclass sets the tcp field and calls
 * StartLoops with the connection's stream, which starts a receive loop and a send loop on pool
 * threads. Outgoing objects are serialized to XML, encoded and put on SendQueue, and the send loop
 * writes them out in queue order. Incoming characters are gathered until a null, then handed to
 * OnMessageReceived and, if enabled, to MsgQueue_In. The receive loop ends by calling the
 * OnDisconnected hook that subclasses override, and the send loop calls it when a write fails.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Utilities;

namespace TcpCom
{
    public  abstract class BaseCom : IDisposable
    {
        protected bool _dead;

        public bool UserRequestedCancel { get; set; } 


        /// <summary>
        /// Encoded, null-terminated frames waiting for SendLoop; the SendMessageAsync overloads add
        /// to it and return at once, and the write happens later on the send thread.
        /// </summary>
        protected BlockingCollection<byte[]> SendQueue = new BlockingCollection<byte[]>();
        
        
        /// <summary>
        /// Kept so Dispose can release it; the loops use the stream passed to them.
        /// </summary>
        NetworkStream Stream;

        /// <summary>
        /// Counts messages received since the last StartLoops, so the first message of each
        /// connection gets ID 1.
        /// </summary>
        int msgID;
        
        protected System.Net.Sockets.TcpClient tcp;

        /// <summary>
        /// UTF-8 without a byte-order mark, used both to encode outgoing frames and to decode the
        /// receive stream, so both ends must use the same encoding.
        /// </summary>
        public Encoding Encoding { get; set; } = new UTF8Encoding(false);

        /// <summary>
        /// Empty default handlers let the events be raised without a null check.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> OnMessageReceived = (o, s) => { };
        public event EventHandler<Exception> OnError = (o, s) => { };

        /// <summary>
        /// Flags whether or not a messages is added to 'MsgQueue_In'
        /// </summary>
        protected bool UseMessageIncomingQueue;

        /// <summary>
        /// Queue for incoming messages, only populated if 'UseMessageIncomingQueue' is set.  
        /// Allows thread to block and wait for incoming events on a separate thread.  Preferable for client.
        /// </summary>
        private ConcurrentQueue<object> fifo_In = null;
        /// <summary>
        /// Bound of MsgQueue_In: once 20 messages wait unread, Add in ReceiveLoop blocks and
        /// reading from the socket stops until a consumer takes one.
        /// </summary>
        private int qCapacity = 20;


        public BlockingCollection<object> MsgQueue_In = null;

        /// <summary>
        /// Wraps the FIFO queue so items come out in arrival order; the collection is built even
        /// when the incoming queue is not used.
        /// </summary>
        public BaseCom(bool _useIncomingMessageQueue = false)
        {
            UseMessageIncomingQueue = _useIncomingMessageQueue;
            fifo_In = new ConcurrentQueue<object>();
            MsgQueue_In = new BlockingCollection<object>(fifo_In, qCapacity);
        }

        /// <summary>
        /// False before any connection exists, since tcp is then null.
        /// </summary>
        public bool Connected { get => tcp?.Connected ?? false; }

        /// <summary>
        /// Resets the cancel flag and message counter before the loops start, so each new
        /// connection begins from a clean state.
        /// </summary>
        protected virtual void StartLoops(NetworkStream stream)
        {
            Stream = stream;
            UserRequestedCancel = false;
            msgID = 0;
            
            //Receive on own thread
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    ReceiveLoop(stream);
                }
                catch (ArgumentException err)
                {
                    // the connection was closed on this side before the loop could read from it
                    this.LogInfo($"Receive loop not started: {err.Message}");
                }
            });

            //Send loop, so the handling of sending is on its own thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                SendLoop(stream);
            });
        }


        /// <summary>
        /// Also sets _dead, so ReceiveLoop's IOException path returns silently without calling
        /// OnDisconnected, and the server accept loop stops on its next error.
        /// </summary>
        public void StopListener()
        {
            UserRequestedCancel = true;

            _dead = true;
        }
        
        /// <summary> Handles incoming msgs </summary>
        protected void ReceiveLoop(NetworkStream stream)
        {
            MessageReceivedEventArgs e = null;
            // Holds the characters of the message in progress. The reader below decodes with
            // Encoding, detects a byte-order mark, uses a 1 MiB buffer and leaves the wrapped
            // stream open.
            var chars = new List<char>();
            //Blocking loop
            using (TcpStream tcpStream = new TcpStream(stream))
            using (var sr = new StreamReader(tcpStream, Encoding, true, 1048576, true))
            {
                try
                {
                    for (; ; )
                    {
                        //block on read
                        char ch = (char)sr.Read(); //reads one char
                        // A null character ends a frame; for example the bytes of "<A/>" followed
                        // by a 0 byte yield one message whose XML is "<A/>".
                        if (ch == '\0') //end of the message
                        {
                            try
                            {
                               
                                // Incremented before the args are built, so IDs on one connection
                                // run 1, 2, 3 and so on.
                                msgID++;
                                this.LogInfo($"[msg:{msgID}] Received new message with {chars.Count} chars\nRaised On Thread :{TCPUtils.ShowThreadInformationBrief()}");
                                e = new MessageReceivedEventArgs()
                                {
                                    MsgID = msgID,
                                    XML = new string(chars.ToArray())
                                };
                               
                                // With the queue enabled a message goes to both the queue and the
                                // event, and Add can block while the queue is full.
                                if (this.UseMessageIncomingQueue)
                                {
                                    MsgQueue_In.Add(e); 
                                }

                                //raise new message to subscribers on this thread
                                OnMessageReceived(this, e); 
                             
                            }
                            catch (Exception ee)
                            {
                                // A throwing subscriber or queue failure is only logged, and the
                                // loop goes on to read the next message.
                                this.LogError($"Error in inner loop:{ee}");
                            }
                            // Cleared even when handling failed, so a bad message does not spill
                            // into the next one.
                            chars.Clear();
                        }
                        else
                        {
                            chars.Add(ch); //add character to a list
                        }
                    }
                }
                catch (IOException err)
                {
                    // After StopListener the disconnection is expected and nothing is reported.
                    if (_dead)
                        return;

                    // Reached only when UserRequestedCancel was set without StopListener, because
                    // StopListener sets _dead too.
                    if (UserRequestedCancel)
                    {

                        this.LogInfo("User Initiated Disconnect");
                        OnDisconnected();
                        return;
                    }

                    this.LogError($"IOException:{err}");
                    OnError(this, err);

                }
                catch (Exception err)
                {
                    this.LogError($"Exception:{err}");
                    OnError(this, err);
                }
            }

            // Reached after any non-IO exception or an unrequested IOException, so reported errors
            // are followed by a disconnect notification.
            OnDisconnected();
        }

        
        /// <summary>
        /// Drains SendQueue while the socket reports connected; the 10 ms take timeout lets the
        /// loop re-check Connected instead of blocking on an empty queue. A write failure ends the
        /// loop and calls OnDisconnected, and frames still queued are not sent.
        /// </summary>
        protected void SendLoop(NetworkStream stream)
        {
            try
            {
                //Loop based on connection
                //do not block with while(true),will not exit loop when the remote end closes connection
                while (tcp.Connected)
                {
                    if (SendQueue.TryTake(out byte[] data, 10))
                    {
                        Console.WriteLine(GetType().Name + " Send " + data.Length + " bytes");
                        stream.Write(data, 0, data.Length);
                        stream.Flush();
                    }
                }
            }
            catch (Exception err)
            {
                OnDisconnected();
            }
        }

        /// <summary>
        /// For Server 
        /// </summary>
        public void SendMessageAsync<T>(T obj, string saveFilePath)
        {
            // This overload sends the serializer output as is, without the namespace stripping
            // done by the single-argument overload.
            string pXml = ToXml(obj);
            try
            {
                // Replaces any earlier copy of the file; failing to save is only logged and does
                // not stop the send.
                if (File.Exists(saveFilePath))
                {
                    File.Delete(saveFilePath);
                }
                File.WriteAllText(saveFilePath, pXml);
            }
            catch (Exception)
            {
                this.LogInfo("Could not log Message to : " + saveFilePath);
            }
            this.LogInfo($"Sending Message of type : {obj.GetType().Name} length:{pXml.Length}");
            SendMessageAsync(pXml);
        }
        /// <summary>
        /// For Client
        /// </summary>
        public void SendMessageAsync<T>(T obj)
        {
            // Strips prefixed namespace declarations before sending; element names keep their case
            // because camel-casing is off.
            var xml = XmlHelper.XmlToJavaStyle(typeof(T), ToXml<T>(obj), false);
            this.LogInfo($"Sending Message of type : {obj.GetType().Name} length:{xml.Length}");

            SendMessageAsync(xml);
        }

        /// <summary>
        /// Encodes the XML with the current Encoding, appends the null terminator ReceiveLoop
        /// splits on, and queues the bytes. The writer is disposed first so its buffered text is
        /// flushed into the memory stream before ToArray copies it.
        /// </summary>
        private void SendMessageAsync(string xml)
        {
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, Encoding, 1048576, false))
                {
                    sw.Write(xml);
                    sw.Write('\0');
                }
                SendQueue.Add(ms.ToArray());
            }
        }


        /// <summary>
        /// Virtual so TcpServer can stop its listener before the connection is released.
        /// </summary>
        public virtual void Dispose()
        {
            tcp?.Close();
            tcp?.Dispose();
            Stream?.Dispose();
        }

        /// <summary>
        /// The event's sender is always this instance, whatever sender is passed in.
        /// </summary>
        protected void RaiseError(object sender, Exception ex)
        {
            OnError(this, ex);
        }


        /// <summary>
        /// Called from both loops when a connection ends, so an override can run more than once per
        /// connection.
        /// </summary>
        protected virtual void OnDisconnected()
        {
        }

        /// <summary>
        /// Serializes msg with XmlSerializer into a string; serialization errors are rethrown to
        /// the caller.
        /// </summary>
        private static string ToXml<T>(T msg)
        {
            var sb = new StringBuilder();
            try
            {
                var cfg = new XmlWriterSettings();
                cfg.Encoding = Encoding.UTF8;
               
                using (var wr = XmlWriter.Create(sb, cfg))
                {
                    var xs = new XmlSerializer(typeof(T));
                    xs.Serialize(wr, msg);
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

    }


}
