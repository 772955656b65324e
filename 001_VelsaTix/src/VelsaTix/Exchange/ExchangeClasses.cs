#region Using Directives

using System;
using System.Text;

using System.Net;
using System.Net.Sockets;

#endregion

namespace VelsaTix.Exchange
{
    public class SocketObject
    {
        public SocketObject()
        {
        }

        public SocketObject(int Port)
        {
            m_MyConfig = SocketConfiguration.GetInstance(Port);
        }

        public SocketObject(string IPAddress, int Port)
        {
            m_MyConfig = SocketConfiguration.GetInstance(IPAddress, Port);
        }

        public SocketObject(Socket s)
        {
            m_ClientSocket = s;
            // Blocks until the peer sends, so Message is already filled when the listener raises
            // OnDataArrival.
            ReadMessage();
        }

        private SocketConfiguration m_MyConfig = null;
        private string m_strMessage = string.Empty;
        private Socket m_ClientSocket = null;
        private Exception m_MyLastException = null;        

        public string Message
        {
            get { return m_strMessage;}
        }

        public Exception LastException
        {
            get { return m_MyLastException; }
        }

        public event SocketErrorHandler OnError;

        private void ReadMessage()
        {
            // Receive is repeated until the length header and the stated payload have arrived,
            // up to 128000 bytes. A message longer than the buffer is not reassembled.
            byte[] b = new byte[128000];                        // FIRST - READ THE REQUEST
            try
            {
                int n = m_ClientSocket.Receive(b);              // Read the message
                int nMore = n;
                while (nMore > 0 && n < b.Length && (n < 6 || n < 6 + Convert.ToInt32(Encoding.ASCII.GetString(b, 0, 6))))
                {
                    nMore = m_ClientSocket.Receive(b, n, b.Length - n, SocketFlags.None);
                    n += nMore;
                }
                string MessageReceived = Encoding.ASCII.GetString(b, 0, n); // convert the message to an ASCII-compliant string
                
                // A message of six characters or fewer, meaning an empty payload, is ignored and
                // Message keeps its previous value.
                if (MessageReceived != string.Empty && MessageReceived.Length > 6)   // we attach a 'length header', eg. the first 6 bytes include the length (as mnemonic string of '0's), used by the Receiving process
                {                    
                    // read the first N bytes first;
                    string strLengthHeader = MessageReceived.Substring(0, 6);
                    // A header that is not six digits makes Convert throw, and a payload shorter
                    // than the stated length makes Substring throw. Both go to OnError and leave
                    // Message unchanged.
                    int nLength = Convert.ToInt32(strLengthHeader);
                    
                    // then read the actual XML
                    MessageReceived = MessageReceived.Substring(6, nLength); // the first 'n' bytes are the 'length' header
                    
                    // make sure that there is a message
                    if (MessageReceived != string.Empty)
                    {
                        m_strMessage = MessageReceived;
                    }
                }
            }
            catch (Exception err)
            {
                m_MyLastException = err;
                RaiseEventError();
            }
        }

        /// <summary>
        /// Sends a six-digit character count followed by the text, so "hello" goes out as
        /// "000005hello". ASCII uses one byte per character, so the count matches the bytes sent.
        /// Counts above 999999 give a longer header.
        /// </summary>
        public void SendMessage(string Message)
        {
            // make sure that the ClientSocket is defined
            if (m_ClientSocket == null)
            {
                m_ClientSocket = new Socket(AddressFamily.InterNetwork, 
                    SocketType.Stream, ProtocolType.Tcp);
            }

             // and make sure there is a valid connection
            if (!m_ClientSocket.Connected)
            {
                // create a new client socket ...
                m_ClientSocket = new Socket(AddressFamily.InterNetwork, 
                    SocketType.Stream, ProtocolType.Tcp);                

                // ... and connect to the remote host
                try
                {
                    m_ClientSocket.Connect(m_MyConfig.GetIpEndPoint());
                }
                catch (Exception err)
                {
                    m_MyLastException = err;
                    RaiseEventError();
                    return;
                }

                // make sure that the connection was successfull
                if (!m_ClientSocket.Connected)
                {
                    m_MyLastException = new Exception("The client socket was closed");
                    RaiseEventError();
                    return;
                }
            }
            
            // then send the output XML up:
            // FIRST: We need to prepend a 'length header', eg. the first 6 bytes include the length (as mnemonic string of '0's), used by the Receiving process
            string MessageSend = string.Format("{0,6:000000}", Message.Length) + Message;

            // SECOND: Convert the string it into a Byte-array
            Byte[] byData = Encoding.ASCII.GetBytes(MessageSend);
            
            // THIRD: and finally, Send it
            int nBytesSent = m_ClientSocket.Send(byData); 
        }

        public string SendMessageAndGetResponse(string Message)
        {
            m_strMessage = string.Empty;
            SendMessage(Message);
            // Reads the reply on the same socket. If reading fails, an empty string is returned.
            ReadMessage();
            return m_strMessage;
        }

        public void Close()
        {
            if (m_ClientSocket != null)
            {
                // Shutdown throws on a socket that is not connected, so it is only called when
                // Connected.
                if (m_ClientSocket.Connected)
                {
                    m_ClientSocket.Shutdown(SocketShutdown.Both);
                }

                m_ClientSocket.Close();
            }
        }

        /// <summary>
        /// With no subscriber the error is dropped, but LastException still holds it.
        /// </summary>
        private void RaiseEventError()
        {
            if (OnError != null)
            {
                OnError(this, m_MyLastException);
            }
        }
    }

    public class SocketListener
    {
        private const int DEFAULT_QUEUE_SIZE = 15;
        private SocketConfiguration m_MyConfig = null;
        private Socket m_SocketListener = null;
        private bool m_bStopped = false;
        private int m_nQueueSize = DEFAULT_QUEUE_SIZE;
        private Exception m_MyLastException = null;

        public SocketListener(int Port) 
        {
            m_MyConfig = SocketConfiguration.GetInstance(Port);
        }

        public SocketListener(string IPAddress, int Port)
        {
            m_MyConfig = SocketConfiguration.GetInstance(IPAddress, Port);
        }

        public event SocketErrorHandler OnError;
        public event SocketDataArrival OnDataArrival;

        /// <summary>
        /// Any previous listener is closed first so the endpoint is free to bind again.
        /// </summary>
        public void Listen()
        {
            m_bStopped = false;

            // shutdown any currently-listening interface
            if (m_SocketListener != null)
            {
                // shut down the socket: Shutdown throws on a listening socket, which is not connected
                try
                {
                    m_SocketListener.Shutdown(SocketShutdown.Both);
                }
                catch {}
                m_SocketListener.Close();

                m_SocketListener = null;
            }

            // create the idle listener:
            m_SocketListener = new Socket(AddressFamily.InterNetwork, 
                SocketType.Stream, ProtocolType.Tcp);

            // and bind it to the appropriate port
            m_SocketListener.Bind(m_MyConfig.GetIpEndPoint());
            m_SocketListener.Listen(m_nQueueSize);

            // then begin to (asynchronously) accept connections
            m_SocketListener.BeginAccept(new AsyncCallback(ConnectionAcceptCallback), 
                m_SocketListener);
        }

        /// <summary>
        /// Runs on a thread-pool thread, and the SocketObject constructor reads the message here,
        /// so a slow sender delays the next accept.
        /// </summary>
        private void ConnectionAcceptCallback(IAsyncResult asyncResult)
        {            
            try
            {
                // store a handle to the 'master listener' socket
                Socket SocketListener = (Socket)asyncResult.AsyncState;

                // make sure that the socket is still alive
                if (SocketListener.Handle.ToInt32() != -1)
                {
                    // record the client socket that connected
                    Socket SocketClient = SocketListener.EndAccept(asyncResult);

                    // and raise an event to signify that the message has arrived
                    RaiseEventDataArrival(new SocketObject(SocketClient));
                }
            }
            catch (Exception err)
            {
                m_MyLastException = err;
                RaiseEventError();
            }

            // invoke the next wait in line
            if (m_SocketListener != null)
            {
                // Accepting is re-armed after errors too, so one failed connection does not stop
                // the listener.
                m_SocketListener.BeginAccept(new AsyncCallback(ConnectionAcceptCallback), 
                    m_SocketListener);
            }
            else if (!m_bStopped)
            {
                Listen();
            }

            
        }

        public void StopListen()
        {
            m_bStopped = true;
            if (m_SocketListener != null)
            {
                if (m_SocketListener.Handle.ToInt32() != -1)
                {
                    // Shutdown can throw on a listening socket because it is not connected.
                    // Swallowing that lets Close still run.
                    try 
                    {
                        m_SocketListener.Shutdown(SocketShutdown.Both);
                    }
                    catch {}

                    m_SocketListener.Close();
                }

                m_SocketListener = null;
            }
        }

        private void RaiseEventError()
        {
            if (OnError != null)
            {
                OnError(this, m_MyLastException);
            }
        }

        private void RaiseEventDataArrival(SocketObject s)
        {
            if (OnDataArrival != null)
            {
                OnDataArrival(this, s);
            }
        }
    }    
}
