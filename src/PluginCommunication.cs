/*
 * Keeps one TCP connection to the After Effects service on the loopback address, at the port read
 * from the communication file. Connect opens it and starts a background receive loop. Send writes
 * UTF-8 text that ends in the delimiter, while the loop cuts incoming text at each delimiter and
 * queues the pieces for SendAndReceive to take as replies. Caller threads and the loop share the
 * connection field under one lock, and Init must run before Connect. When the far end closes, the
 * loop clears the field and raises Disconnected, and Connect can then open a new connection.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// The link to the After Effects service: a loopback connection to the port that the service
    /// writes into the communication file. Messages in both directions end with
    /// AfterEffectsConstants.CommandDelimiter.
    /// </summary>
    public class PluginCommunication : IPluginCommunication
    {
        /// <summary>
        /// Guards tcpClient, which caller threads and the receive loop all read and replace.
        /// </summary>
        private readonly Object syncRoot = new Object();

        /// <summary>
        /// Unbounded queue: Receive adds every complete message, and SendAndReceive takes one per
        /// request.
        /// </summary>
        private readonly BlockingCollection<String> replies = new BlockingCollection<String>();

        private String communicationFilePath;

        private TcpClient tcpClient;

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        public void Init(String communicationFilePath) => this.communicationFilePath = communicationFilePath;

        /// <summary>
        /// A missing communication file or a refused connection leaves the link down, for the
        /// caller to try again.
        /// </summary>
        public void Connect()
        {
            lock (this.syncRoot)
            {
                // Already connected: returns without raising Connected again.
                if (this.tcpClient != null)
                {
                    return;
                }

                try
                {
                    // Besides a missing file or a refused port, text that is not a whole number
                    // also throws here and leaves the link down.
                    var port = Int32.Parse(File.ReadAllText(this.communicationFilePath).Trim());
                    var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, port);
                    this.tcpClient = client;
                    // The loop is given this client, so it can later tell whether it is still the
                    // current connection.
                    Helpers.StartNewTask(() => this.Receive(client), TaskCreationOptions.LongRunning);
                }
                catch (Exception ex)
                {
                    Tracer.Trace($"{nameof(this.Connect)} - After Effects service not reachable", ex);
                    return;
                }
            }

            Tracer.Trace($"{nameof(this.Connect)} - Connected");
            // Raised outside the lock, so other threads are not held up while handlers run.
            this.Connected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the link without raising Disconnected.
        /// </summary>
        public void Disconnect()
        {
            lock (this.syncRoot)
            {
                this.tcpClient?.Close();
                this.tcpClient = null;
            }
        }

        public void Send(String message)
        {
            lock (this.syncRoot)
            {
                if (this.tcpClient == null)
                {
                    Tracer.Warning($"{nameof(this.Send)} - Not connected, message dropped");
                    return;
                }

                try
                {
                    // The delimiter is added but not replaced inside the message, so a message
                    // that already holds #EOM# would be cut at that point by the far end.
                    var bytes = Encoding.UTF8.GetBytes(message + AfterEffectsConstants.CommandDelimiter);
                    this.tcpClient.GetStream().Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    Tracer.Error($"{nameof(this.Send)} - Failed to send", ex);
                }
            }
        }

        /// <summary>
        /// Returns the reply to the message, or an empty string when none comes within the time-out.
        /// </summary>
        public String SendAndReceive(String message, Int32 timeoutMs)
        {
            // Throws away replies still queued from earlier messages before sending.
            while (this.replies.TryTake(out _))
            {
            }

            this.Send(message);
            // Waits up to timeoutMs; with 2000 it blocks for about two seconds at most, then
            // returns String.Empty.
            return this.replies.TryTake(out var reply, timeoutMs) ? reply : String.Empty;
        }

        private void Receive(TcpClient client)
        {
            var buffer = new Byte[4096];
            // GetMaxCharCount(4096) is the most chars one decode of a full buffer can produce, so
            // chars always has room.
            var chars = new Char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            // The decoder keeps a multi-byte character split across two reads and completes it on
            // the next read.
            var decoder = Encoding.UTF8.GetDecoder();
            var received = new StringBuilder();
            try
            {
                var clientStream = client.GetStream();
                Int32 count;
                // Read returns 0 when the service closes the connection, which ends the loop.
                while ((count = clientStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    received.Append(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
                    var text = received.ToString();
                    Int32 end;
                    // For received text a#EOM#b#EOM#c this queues a and b, and keeps c to be
                    // joined with the next read.
                    while ((end = text.IndexOf(AfterEffectsConstants.CommandDelimiter, StringComparison.Ordinal)) >= 0)
                    {
                        this.replies.Add(text.Substring(0, end));
                        text = text.Substring(end + AfterEffectsConstants.CommandDelimiter.Length);
                    }

                    received.Clear().Append(text);
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace($"{nameof(this.Receive)} - Link closed", ex);
            }

            lock (this.syncRoot)
            {
                // A link closed by Disconnect is no longer the current one and raises nothing.
                if (this.tcpClient != client)
                {
                    return;
                }

                this.tcpClient.Close();
                this.tcpClient = null;
            }

            Tracer.Warning($"{nameof(this.Receive)} - Link to After Effects lost");
            // Raised outside the lock and after tcpClient is null, so a handler can call Connect
            // to open a new connection.
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
