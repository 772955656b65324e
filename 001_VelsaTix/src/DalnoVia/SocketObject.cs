using System;

namespace DalnoVia
{
	using System.Net.Sockets;
	using System.IO;
	using System.Net;
	using System.Text;

	/// <summary>
	/// SyvonixVista SocketDataArrival
	/// </summary>
	/// <param name="sender">Sender of the event (SocketListener in general)</param>
	/// <param name="s">The Socket object who received the message</param>
	public delegate void SocketDataArrival(object sender, SocketObject s);

	/// <summary>
	/// SyvonixVista SocketErrorHandler
	/// </summary>
	/// <param name="sender">SocketListener in general</param>
	/// <param name="e">Handled Exception</param>
	public delegate void SocketErrorHandler(object sender, Exception e);

	/// <summary>
	/// One side of an ASCII exchange where each message is six decimal digits giving the body
	/// length, then the body. Built from an accepted socket, it reads at once. Built with an
	/// address or port, it connects on first send.
	/// </summary>
	public class SocketObject
	{
		#region attributes

		private SocketConfiguration m_MyConfig;

		private Socket m_ClientSocket;
		private string m_strMessage = string.Empty;
		private Exception m_MyLastException;
		#endregion attributes

		#region public functions

		public SocketObject()
		{

		}
		public SocketObject(int Port)
		{
			m_MyConfig = SocketConfiguration.GetInstance(Port);
		}

		public SocketObject(string IPAddress,int Port)
		{
			m_MyConfig = SocketConfiguration.GetInstance(IPAddress,Port);
		}

		/// <summary>
		/// Reads during construction, before any OnError handler can be attached, so callers must
		/// check Message and LastException.
		/// </summary>
		public SocketObject(Socket s)
		{
			m_ClientSocket = s;
			ReadMessage();
		}

		public string Message
		{
			get
			{
				return m_strMessage;
			}
		}

		public Exception LastException
		{
			get
			{
				return m_MyLastException;
			}
		}

		/// <summary>
		/// Reads until the six-digit prefix plus the declared body has arrived, the peer closes, or
		/// the 128000-byte buffer fills. For "000005hello", reading stops at 11 bytes.
		/// </summary>
		private void ReadMessage()
		{
			byte[] bufferMessage = new byte[128000];
			try
			{
				int bytes = m_ClientSocket.Receive(bufferMessage);
				while (bytes > 0 && bytes < bufferMessage.Length)
				{
					// A non-numeric prefix throws FormatException, which ends up in LastException.
					if (bytes >= 6 && bytes >= 6 + Convert.ToInt32(Encoding.ASCII.GetString(bufferMessage, 0, 6)))
					{
						break;
					}
					int received = m_ClientSocket.Receive(bufferMessage, bytes, bufferMessage.Length - bytes, SocketFlags.None);
					if (received == 0)
					{
						break;
					}
					bytes += received;
				}
				string strMessage = System.Text.Encoding.ASCII.GetString(bufferMessage,0,bytes);
				// A six-byte message with an empty body leaves Message unchanged. If fewer bytes
				// arrived than declared, Substring throws.
				if((strMessage != string.Empty)
					&&(strMessage.Length > 6))
				{
					string strLength = strMessage.Substring(0,6);
					int nLength = Convert.ToInt32(strLength);
					strMessage = strMessage.Substring(6, nLength);
					if (strMessage != string.Empty)
					{
						m_strMessage = strMessage;
					}
				}
		
			}
			catch(Exception ex)
			{
				m_MyLastException = ex;
				RaiseEventError();
			}
		}

		public void SendMessage(string Message)
		{
			// m_MyConfig is set only by the address and port constructors, which the connect below
			// relies on.
			if (m_ClientSocket == null)
			{
				m_ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			}

			//no connection
			if(m_ClientSocket.Connected == false)
			{
				//create a new one
				m_ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				//try to connect to the remote server
				try
				{
					m_ClientSocket.Connect(m_MyConfig.GetIpEndPoint());
				}
				catch(Exception ex)
				{
					m_MyLastException = ex;
					RaiseEventError();
					return;
				}
				
				//no connection
				if(m_ClientSocket.Connected == false)
				{
					m_MyLastException = new Exception("The client socket was closed");
					RaiseEventError();
					return;
				}
			}
			
			//we need to send the length of the message to the server
			string strLengthMessage = string.Format("{0,6:000000}",Message.Length) + Message;
			byte[] buffer = Encoding.ASCII.GetBytes(strLengthMessage);
			m_ClientSocket.Send(buffer);
		}

		/// <summary>
		/// Sends the message and get response.
		/// </summary>
		/// <param name="Message">The message.</param>
		public string SendMessageAndGetResponse(string Message)
		{
			// Cleared first so that a failed read returns an empty string, not the previous reply.
			m_strMessage = string.Empty;
			SendMessage(Message);
			ReadMessage();
			return m_strMessage;
		}

		/// <summary>
		/// Closes this instance.
		/// </summary>
		public void Close()
		{
			if (m_ClientSocket != null)
			{
				if (m_ClientSocket.Connected)
				{
					m_ClientSocket.Shutdown(SocketShutdown.Both);
				}

				m_ClientSocket.Close();
			}
		}

		#endregion public functions

		#region Events

		private void RaiseEventError()
		{
			if(OnError != null)
			{
				OnError(this,m_MyLastException);
			}
		}
		
		/// <summary>
		/// Occurs when [on error].
		/// </summary>
		public event SocketErrorHandler OnError;

		#endregion Events
	}
}
