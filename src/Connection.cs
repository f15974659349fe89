using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace ShootOut {
    /// <summary>
    /// Holds at most one TCP peer, reached through Listen or Connect. All socket work runs on
    /// Windows Forms timers, so the events are raised on the UI thread.
    /// </summary>
    public class Connection {
        public const int PORT = 5151;
        /// <summary>
        /// Interval in milliseconds for both the listen and the poll timer: 100 ms gives up to ten
        /// checks a second.
        /// </summary>
        private const int POLL_TIMEOUT = 100;

        // A listener for accepting connections
        private TcpListener listener;
        // A connection to use in this session
        private TcpClient connection;
        // A NetworkStream that comes with the connection
        private NetworkStream stream;
        // The timer that trigger listening for clients
        private Timer listenTimer;
        // The timer that polls the connection for messages
        private Timer pollConnectionTimer;
        // Text received after the last whole message
        private string received = "";

        /// <summary>
		/// NetMessage event.
		/// </summary>
        public event NetMessageHandler NetMessage;

        /// <summary>
		/// NewConnection event.
		/// </summary>
        public event NewConnectionHandler NewConnection;

        /// <summary>
		/// ConnectionError event.
		/// </summary>
        public event ConnectionErrorHandler ConnectionError;

        /// <summary>
        /// Listens for connecting clients.
        /// </summary>
        public void Listen() {
            // Binds PORT on every local address. Start throws if the port is already in use.
            listener = new TcpListener(PORT);
            listener.Start();
            listenTimer = new Timer();
            listenTimer.Interval = POLL_TIMEOUT;
            listenTimer.Enabled = true;
            listenTimer.Tick += new EventHandler(listenTimer_Tick);
        }

        /// <summary>
        /// Connects to a specified host.
        /// </summary>
        /// <param name="host">The host to connect to.</param>
        public bool Connect(string host) {
            // One connection per instance: a second call returns false and leaves the existing
            // connection as it is.
            if (connection == null) {
                try {
                    Ping pingsender = new Ping();
                    // Waits at most 25 ms. A host name that can't be resolved throws, and the
                    // outer catch returns false.
                    PingReply reply = pingsender.Send(host, 25);
                    // A ping that times out may be a slow or ICMP-blocking host: TCP decides
                    if (reply.Status == IPStatus.Success || reply.Status == IPStatus.TimedOut) {
                        try {
                            connection = new TcpClient(host, PORT);
                            stream = connection.GetStream();
                            // Keeps a Read on the UI thread from blocking for more than 10 ms.
                            stream.ReadTimeout = 10;
                        } catch (SocketException) {
                            return false;
                        }
                        // The poll timer reads the stream, so it is started only after the stream
                        // exists.
                        pollConnectionTimer = new Timer();
                        pollConnectionTimer.Enabled = true;
                        pollConnectionTimer.Interval = POLL_TIMEOUT;
                        pollConnectionTimer.Tick += new EventHandler(pollConnectionTimer_Tick);
                        return true;
                    }
                } catch (Exception) {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// NetMessage event handler
        /// </summary>
        /// <param name="message">The message</param>
        private void onNetMessage(string message)
        {
            if (NetMessage != null)
            {
                NetMessage(message);
            }
        }

        /// <summary>
        /// ConnectionError event handler
        /// </summary>
        private void onConnectionError()
        {
            if (ConnectionError != null)
            {
                ConnectionError();
            }
        }

        /// <summary>
        /// NewConnection event handler
        /// </summary>
        private void OnNewConnection()
        {
            if (NewConnection != null)
            {
                NewConnection();
            }
        }

        /// <summary>
        /// listenTimer.Tick event handler, checks for clients.
        /// </summary>
        private void listenTimer_Tick(object sender, EventArgs e)
        {
            // Pending does not block, so the accept below returns at once and does not stall the
            // UI thread.
            if (listener.Pending())
            {
                connection = listener.AcceptTcpClient();
            }
            if (connection != null)
            {
                // Only the first accepted client is used; after this the listener is no longer
                // checked.
                listenTimer.Enabled = false;
                stream = connection.GetStream();
                stream.ReadTimeout = 10;
                pollConnectionTimer = new Timer();
                pollConnectionTimer.Interval = POLL_TIMEOUT;
                pollConnectionTimer.Enabled = true;
                pollConnectionTimer.Tick += new EventHandler(pollConnectionTimer_Tick);
                // Raised after the stream and poll timer are set up, so handlers can Send at once.
                OnNewConnection();
            }
        }

        /// <summary>
        /// pollConnectionTimer.Tick event handler, checks status of connection and gives network messages when applicable.
        /// </summary>
        private void pollConnectionTimer_Tick(object sender, EventArgs e)
        {
            // At most 1024 bytes are read per tick. A longer burst is read over several ticks and
            // joined in received.
            Byte[] bytes = new Byte[1024];
            // -1 means nothing was read this tick; 0 means the connection closed or failed.
            int len = -1;
            try {
                // A closed or reset connection also polls readable, and then reads 0 bytes or throws
                if (stream.DataAvailable || connection.Client.Poll(0, SelectMode.SelectRead)) {
                    len = stream.Read(bytes, 0, bytes.Length);
                }
            } catch (System.IO.IOException) {
                len = 0;
            }
            if (len == 0) {
                // Polling stops for good, so ConnectionError is raised only once per connection.
                pollConnectionTimer.Enabled = false;
                this.onConnectionError();
            } else if (len != -1) {
                // A read whose first byte is zero is dropped whole.
                if (bytes[0] != 0) {
                    // Only whole messages, each ending in a line break, are passed on; the rest waits for the next read
                    received += Encoding.ASCII.GetString(bytes, 0, len);
                    // Example: received "a\nb\nc" gives end 4; "a\nb\n" is passed on and "c" is
                    // kept.
                    int end = received.LastIndexOf("\n") + 1;
                    if (end > 0) {
                        String msg = received.Substring(0, end);
                        received = received.Substring(end);
                        this.onNetMessage(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the connection has been established.
        /// </summary>
        /// <returns>If the connection has been established.</returns>
        public bool IsConnected()
        {
            // Only tells whether a TcpClient was obtained. It stays true after the peer has
            // closed.
            if (connection == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message.
        /// </summary>
        /// <param name="msg">The message to send.</param>
        public void Send(string msg)
        {
            try
            {
                // Before a connection exists, the message is silently dropped.
                if (this.IsConnected())
                {
                    // A line break ends each message, as TCP keeps no message boundaries
                    byte[] bytes = Encoding.ASCII.GetBytes(msg + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (System.IO.IOException)
            {
                this.onConnectionError();
            }
        }

        /// <summary>
		/// NetMessage event handler.
		/// </summary>
        public delegate void NetMessageHandler(string message);

        /// <summary>
		/// NewConnection event handler.
		/// </summary>
        public delegate void NewConnectionHandler();

        /// <summary>
		/// ConnectionError event handler.
		/// </summary>
        public delegate void ConnectionErrorHandler();
    }
}
