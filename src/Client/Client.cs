/*
 * Opens a TCP connection on a background thread, sends a JSON authorization message, and then logs
 * whatever text the server sends until the socket closes. Awake starts the thread. Connection
 * fills the shared MyClient state, calls Authorize, and then loops, issuing one asynchronous read
 * at a time and blocking on an auto-reset wait handle until the read callback (ReadAuth, then
 * Read) signals it. Both callbacks collect UTF-8 text into the shared StringBuilder, chain further
 * reads while DataAvailable is true, and treat a zero-byte read as the connection ending. Outgoing
 * text goes through Send, which chains writes onto one task so they are issued in call order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using SimpleJSON;
using Newtonsoft.Json;

namespace Client
{
    public class Client : MonoBehaviour
    {
        /// <summary>
        /// Connection target and user name handed to Connection by ConnectButton_Click.
        /// </summary>
        private string address = "127.0.0.1";
        private int port = 9000;
        private string userName = "Unity";

        /// <summary>
        /// Set to true only by ReadAuth when the server's reply has status "authorized". It is
        /// written on the read-callback thread and read by Authorize on the connection thread and
        /// by SendTextBox_KeyDown.
        /// </summary>
        private bool connected;
        private Thread client;
        private MyClient obj;
        private System.Threading.Tasks.Task send;

        /// <summary>
        /// Per-connection state shared by the connection thread and the read and write callbacks.
        /// Because it is a struct held in the field obj, every member is reached through that
        /// field, and Connection replaces the whole value each time it runs.
        /// </summary>
        private struct MyClient
        {
            public string username;
            public string key;
            public TcpClient client;
            public NetworkStream stream;
            public byte[] buffer;
            public StringBuilder data;
            /// <summary>
            /// Created as auto-reset, so each Set releases exactly one WaitOne. This pairs one
            /// finished batch of reads with one pass of the waiting loop.
            /// </summary>
            public EventWaitHandle handle;
        }

        void Awake()
        {
            ConnectButton_Click();
        }

        void Log(string msg = "")
        {
            Debug.Log(msg);
        }

        string ErrorMsg(string msg)
        {
            return string.Format("ERROR: {0}", msg);
        }

        string SystemMsg(string msg)
        {
            return string.Format("SYSTEM: {0}", msg);
        }

        /// <summary>
        /// Completion callback for the main read loop. bytes stays 0 when the client is no longer
        /// connected or EndRead throws, and that case falls through to the close branch. While more
        /// data is waiting, the method re-arms itself without signalling, so a reply longer than
        /// the buffer arrives over several callbacks but is logged as one string.
        /// </summary>
        void Read(IAsyncResult result)
        {
            int bytes = 0;
            if (obj.client.Connected == true)
            {
                try
                {
                    bytes = obj.stream.EndRead(result);
                }
                catch (Exception ex)
                {
                    Log(ErrorMsg(ex.Message));
                }
            }

            if (bytes > 0)
            {
                obj.data.AppendFormat("{0}", Encoding.UTF8.GetString(obj.buffer, 0, bytes));
                try
                {
                    if (obj.stream.DataAvailable == true)
                    {
                        obj.stream.BeginRead(obj.buffer, 0, obj.buffer.Length, new AsyncCallback(Read), null);
                    }
                    else
                    {
                        Log(obj.data.ToString());
                        obj.data.Clear();
                        // Wakes Connection so it can issue the next BeginRead; without this the
                        // connection thread would block forever.
                        obj.handle.Set();
                    }
                }
                catch (Exception ex)
                {
                    obj.data.Clear();
                    Log(ErrorMsg(ex.Message));
                    obj.handle.Set();
                }
            }
            else
            {
                // A zero-byte read means the peer closed or the read failed. Closing here makes
                // Connection's loop condition false after the Set below, so the thread exits.
                obj.client.Close();
                obj.handle.Set();
            }
        }

        /// <summary>
        /// Does the same chunk gathering as Read, but parses the collected text as JSON instead of
        /// logging it. A parse failure lands in the catch, which clears the text and signals, so
        /// Authorize issues another read.
        /// </summary>
        void ReadAuth(IAsyncResult result)
        {
            int bytes = 0;

            if (obj.client.Connected == true)
            {
                try
                {
                    bytes = obj.stream.EndRead(result);
                }
                catch (Exception ex)
                {
                    Log(ErrorMsg(ex.Message));
                }
            }

            if (bytes > 0)
            {
                obj.data.AppendFormat("{0}", Encoding.UTF8.GetString(obj.buffer, 0, bytes));
                try
                {
                    if (obj.stream.DataAvailable == true)
                    {
                        obj.stream.BeginRead(obj.buffer, 0, obj.buffer.Length, new AsyncCallback(ReadAuth), null);
                    }
                    else
                    {
                        JSONNode ServerMsg;

                        ServerMsg = SimpleJSON.JSONNode.Parse(obj.data.ToString());
                        if (ServerMsg["status"] && ServerMsg["status"].Value == "authorized")
                        {
                            connected = true;
                        }
                        // Cleared whether or not the reply authorized, so the next reply is parsed
                        // on its own.
                        obj.data.Clear();
                        obj.handle.Set();
                    }
                }
                catch (Exception ex)
                {
                    obj.data.Clear();
                    Log(ErrorMsg(ex.Message));
                    obj.handle.Set();
                }
            }
            else
            {
                obj.client.Close();
                obj.handle.Set();
            }
        }

        /// <summary>
        /// Sends username and key as JSON, then keeps reading replies until ReadAuth sets connected
        /// or the socket stops being connected. It returns true only in the first case, so replies
        /// other than "authorized" are ignored and the loop waits for the next one.
        /// </summary>
        bool Authorize()
        {
            bool status = false;

            Dictionary<string, string> _data = new Dictionary<string, string>();
            _data.Add("username", obj.username);
            _data.Add("key", obj.key);

            // Send only queues the write, so the read below may be started before the message has
            // gone out.
            Send(BaseUtils.DictionaryToJson(_data).ToString());

            while (obj.client.Connected == true)
            {
                try
                {
                    obj.stream.BeginRead(obj.buffer, 0, obj.buffer.Length, new AsyncCallback(ReadAuth), null);
                    obj.handle.WaitOne();

                    if (connected)
                    {
                        status = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Log(ErrorMsg(ex.Message));
                }
            }

            if (!connected)
            {
                Log(SystemMsg("Unauthorized"));
            }

            return status;
        }

        /// <summary>
        /// Runs on the background thread. Connect blocks, and the receive buffer is sized from the
        /// socket's ReceiveBufferSize. Any exception during setup or authorization is logged and
        /// ends the thread. After successful authorization, reads repeat until the client
        /// disconnects.
        /// </summary>
        void Connection(IPAddress ip, int port, string username, string key)
        {
            try
            {
                obj = new MyClient();
                obj.username = username;
                obj.key = key;
                obj.client = new TcpClient();
                obj.client.Connect(ip, port);
                obj.stream = obj.client.GetStream();
                obj.buffer = new byte[obj.client.ReceiveBufferSize];
                obj.data = new StringBuilder();
                obj.handle = new EventWaitHandle(false, EventResetMode.AutoReset);

                if (Authorize())
                {
                    while (obj.client.Connected == true)
                    {
                        try
                        {
                            obj.stream.BeginRead(obj.buffer, 0, obj.buffer.Length, new AsyncCallback(Read), null);
                            obj.handle.WaitOne();
                        }
                        catch (Exception ex)
                        {
                            Log(ErrorMsg(ex.Message));
                        }
                    }
                    obj.client.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ErrorMsg(ex.Message));
            }
        }

        private void ConnectButton_Click()
        {
            IPAddress ip = null;
            // Resolves the host name synchronously on the calling thread and uses the first
            // address returned.
            ip = Dns.Resolve(address).AddressList[0];

            client = new Thread(new ThreadStart(() => Connection(ip, port, userName, "")));
            // A background thread does not keep the process alive when the application exits.
            client.IsBackground = true;
            client.Start();
        }

        void Write(IAsyncResult result)
        {
            if (obj.client.Connected == true)
            {
                try
                {
                    obj.stream.EndWrite(result);
                }
                catch (Exception ex)
                {
                    Log(ErrorMsg(ex.Message));
                }
            }
        }

        void BeginWrite(string msg)
        {
            byte[] data = Encoding.UTF8.GetBytes(msg);

            if (obj.client.Connected == true)
            {
                try
                {
                    obj.stream.BeginWrite(data, 0, data.Length, new AsyncCallback(Write), null);
                }
                catch (Exception ex)
                {
                    Log(ErrorMsg(ex.Message));
                }
            }
        }

        /// <summary>
        /// When no send is pending, or the last one has finished, a new task is started. Otherwise
        /// the write is chained with ContinueWith, so BeginWrite calls happen in the order Send was
        /// called. Each task finishes once its write has been started, not when the bytes are
        /// delivered.
        /// </summary>
        void Send(string msg)
        {
            if (send == null || send.IsCompleted == true)
            {
                send = Task.Factory.StartNew(() => BeginWrite(msg));
            }
            else
            {
                send = send.ContinueWith((antecendent) => BeginWrite(msg));
            }
        }

        private void SendTextBox_KeyDown()
        {
            {
                // Sends the fixed test text only after authorization has succeeded.
                if (connected)
                {
                    Send("Test unity");
                }
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
        }
    }
}
