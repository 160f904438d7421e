/*
 * Runs a loopback TCP server on a port chosen by the operating system, publishes that port through
 * the configuration manager, and accepts clients on a long-running task. Messages framed as
 * "<length>:<payload>" raise EventReceived with the payload. The accept loop and the asynchronous
 * read callbacks share _tcpListener, _stream and _buffer. After each message the read is re-armed.
 * A read that finds no data restarts the whole listener, which takes a new port and rewrites the
 * port file.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    public class Listener : IListener, IDisposable
    {
        private readonly IConfigurationManager _configurationManager;
        private TcpListener _tcpListener;
        private NetworkStream _stream;
        /// <summary>
        /// A single 1024-byte buffer is reused for every read, across all connections.
        /// </summary>
        private readonly Byte[] _buffer;

        public event EventHandler<EventArgs> ClientConnected;

        public event EventHandler<MessageEventArgs> EventReceived;

        public Listener(IConfigurationManager configurationManager)
        {
            this._configurationManager = configurationManager;
            this._buffer = new Byte[1024];
        }

        public void StartListening()
        {
            try
            {
                // Stopping first makes repeated calls replace the old listener and stream.
                this.StopListening();

                // Start listening on random port
                this._tcpListener = new TcpListener(IPAddress.Loopback, 0);
                this._tcpListener.Start();
                // Port 0 lets the operating system pick a free port; the real number is read back
                // from LocalEndpoint.
                var port = NetworkHelpers.GetPort(this._tcpListener.LocalEndpoint);
                Tracer.Trace($"{nameof(this.StartListening)} | AEIIMCDExternalAgent is listening on port {port}...");

                // Write port to file for Zalbevan plugin
                this._configurationManager.ServerPort = port;

                // Start receiving connections
                Helpers.StartNewTask(this.Receive, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                Tracer.Error($"{nameof(this.StartListening)} - Failed to start listener", ex);
            }
        }

        /// <summary>
        /// The zero-byte request only waits on the stream; OnRead does the actual reading into the
        /// buffer.
        /// </summary>
        private void Read() => this._stream.BeginRead(this._buffer, 0, 0, this.OnRead, null);

        private void OnRead(IAsyncResult result)
        {
            try
            {
                this._stream.EndRead(result);

                // No data after the wait is treated as the end of the connection.
                if (this._stream.DataAvailable)
                {
                    var messageSb = new StringBuilder(this._buffer.Length);
                    Int32 total = 0;

                    // Only bytes already buffered are drained, in chunks of up to 1024 bytes.
                    while (this._stream.DataAvailable)
                    {
                        Int32 bytesReceived = this._stream.Read(this._buffer, 0, this._buffer.Length);
                        Tracer.Trace($"{nameof(this.OnRead)} - Read {bytesReceived} bytes");
                        messageSb.Append(Encoding.UTF8.GetString(this._buffer, 0, bytesReceived));
                        total += bytesReceived;
                    }

                    Tracer.Trace($"{nameof(this.OnRead)} - Received {total} bytes:");

                    // Get the message and the length header
                    var message = messageSb.ToString();
                    var lengthIndex = message.IndexOf(':');

                    // Check if received message is what we expect
                    if (lengthIndex <= 0)
                    {
                        Tracer.Warning($"{nameof(this.OnRead)} - Ignoring unexpected data received");
                    }
                    // Check the payload length header
                    else if (!Int32.TryParse(message.Substring(0, lengthIndex), out _))
                    {
                        Tracer.Warning($"{nameof(this.OnRead)} - Ignoring unexpected data received");
                    }
                    else
                    {
                        // Extract actual payload without length info:
                        var payload = message.Substring(lengthIndex + 1);
                        this.EventReceived?.Invoke(this, new MessageEventArgs(payload));
                    }

                    // The read is re-armed after every message, ignored ones included.
                    this.Read();
                }
                else
                {
                    Tracer.Warning($"{nameof(this.OnRead)} - Stream data not available, receive loop will not be restarted");
                    this.StartListening();
                }
            }
            catch (Exception ex)
            {
                // After an exception no new read is started, so this connection is no longer read.
                Tracer.Error($"{nameof(this.OnRead)} - Error reading from network stream", ex);
            }
        }

        public void StopListening()
        {
            try
            {
                if (this._tcpListener != null)
                {
                    this._stream?.Dispose();
                    this._tcpListener.Stop();
                    // Nulling the field makes later StopListening and Dispose calls no-ops.
                    this._tcpListener = null;
                    Tracer.Trace($"{nameof(this.StopListening)} - Connection stopped");
                }
            }
            catch (Exception ex)
            {
                Tracer.Error($"{nameof(this.StopListening)} - Failed to stop connection", ex);
            }
        }

        public void Dispose()
        {
            try
            {
                this.StopListening();
            }
            catch (Exception ex)
            {
                Tracer.Error($"{nameof(this.Dispose)} - Failed to dispose of local listener ", ex);
            }
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    // Blocking statement waiting for AE Plugin to call ;)
                    var tcpClient = this._tcpListener.AcceptTcpClient();

                    // Start reading for messages
                    this._stream?.Dispose();
                    this._stream = tcpClient.GetStream();
                    // Each new connection replaces the shared stream, so only the most recent
                    // client keeps being read; the earlier client's stream, which owns its
                    // socket, is closed.
                    this.Read();

                    Tracer.Trace($"{nameof(this.Receive)} | Connection accepted");

                    this.ClientConnected?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // The Interrupted code marks a deliberate stop; any other exception is logged as
                // an unexpected stop.
                if (ex is SocketException socketException && socketException.ErrorCode == (Int32)SocketError.Interrupted) // Thrown when our listener is stopped
                {
                    Tracer.Error(ex, $"{nameof(this.Receive)} - Failed to receive data");
                }
                else
                {
                    Tracer.Error($"{nameof(this.Receive)} - TCP Listener stopped unexpectedly", ex);
                }
            }
        }
    }
}
