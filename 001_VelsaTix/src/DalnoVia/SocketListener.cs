using System;

namespace DalnoVia
{
	using System;
	using System.Net.Sockets;
	using System.Net;

	/// <summary>
	/// Manage a low level socket .Net
	/// </summary>
	public class SocketListener
	{
		#region attributes

		private const int DEFAULT_QUEUE_SIZE = 15;
		private int m_nQueueSize = DEFAULT_QUEUE_SIZE;

		private SocketConfiguration m_MyConfig;

		private Socket m_SocketListener;
		private Exception m_MyLastException;

		#endregion attributes

		#region public functions

		public SocketListener(int Port)
		{
			m_MyConfig = SocketConfiguration.GetInstance(Port);
		}

		public SocketListener(string IPAddress,int Port)
		{
			m_MyConfig = SocketConfiguration.GetInstance(IPAddress,Port);
		}

		/// <summary>
		/// Run the listener
		/// </summary>
		public void Listen()
		{
			if (m_SocketListener != null)
			{
				try
				{
					m_SocketListener.Shutdown(SocketShutdown.Both);
				}
				catch{}
				m_SocketListener.Close();
				m_SocketListener = null;
			}

			m_SocketListener = new Socket(AddressFamily.InterNetwork,SocketType.Stream, ProtocolType.Tcp);
			m_SocketListener.Bind(m_MyConfig.GetIpEndPoint());
			m_SocketListener.Listen(m_nQueueSize);
			
			m_SocketListener.BeginAccept(new AsyncCallback(ConnectionAcceptCallback),m_SocketListener);
		}

		private void ConnectionAcceptCallback(IAsyncResult asyncResult)
		{
			try
			{
				Socket s = (Socket)asyncResult.AsyncState;
				//-1 means that the socket was already close
				if(s.Handle.ToInt32() != -1)
				{
					//recover the client socket
					Socket send = s.EndAccept(asyncResult);
					RaiseEventDataArrival(new SocketObject(send));
				}
				
			}
			catch(Exception ex)
			{
				m_MyLastException = ex;
				RaiseEventError();
			}
			// After StopListen there is no listener left: the service stays stopped
			if (m_SocketListener != null)
			{
				m_SocketListener.BeginAccept(new AsyncCallback(ConnectionAcceptCallback),m_SocketListener);
			}
	
		}

		/// <summary>
		/// Stops the listen.
		/// </summary>
		public void StopListen()
		{
			if (m_SocketListener != null)
			{
				if (m_SocketListener.Handle.ToInt32() != -1)
				{
					try
					{
						m_SocketListener.Shutdown(SocketShutdown.Both);
					}
					catch{}
					m_SocketListener.Close();
				}
				m_SocketListener = null;
			}
		}

		#endregion publi functions

		#region events
		private void RaiseEventError()
		{
			if(OnError != null)
			{
				OnError(this,m_MyLastException);
			}
		}

		private void RaiseEventDataArrival(SocketObject s)
		{
			if(OnDataArrival != null)
			{
				OnDataArrival(this,s);
			}
		}
		
		/// <summary>
		/// Occurs when [on error].
		/// </summary>
		public event SocketErrorHandler OnError;

		/// <summary>
		/// Occurs when [on data arrival].
		/// </summary>
		public event SocketDataArrival OnDataArrival;

		#endregion events

	}
}
