/*
 * Connects to one server port over TCP and exchanges UTF-16LE text. The constructor retries the
 * connection, Send encodes and writes, Receive gathers bytes by polling until a closing № arrives,
 * and Request pairs the two. WhileWaiting runs between polls, so a caller on a UI thread can pump
 * messages there.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MartPdaServer.Tests
{
    /// <summary>
    /// Talks to a MART_PDA_SERVER port as the handheld terminal does: UTF-16LE text, upload frames
    /// between º and №, replies read up to their closing №.
    /// </summary>
    public sealed class Terminal : IDisposable
    {
        private readonly TcpClient client;
        /// <summary>
        /// By default each poll waits 20 ms; callers may replace it.
        /// </summary>
        public Action WhileWaiting = () => Thread.Sleep(20);

        public Terminal(int port)
        {
            // The server may not be listening yet, so the connection is retried every 200 ms for
            // up to 30 seconds before the last SocketException is rethrown.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException)
                {
                    if (DateTime.Now > until) throw;
                    Thread.Sleep(200);
                }
            }
        }

        public static string Upload(string body)
        {
            return "[UPLOAD]º" + body + "№";
        }

        public void Send(string text)
        {
            // Encoding.Unicode is UTF-16LE, two bytes per character.
            byte[] data = Encoding.Unicode.GetBytes(text);
            client.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>The next reply without its º…№ frame; a [TEMPERROR] sent behind the frame stays.</summary>
        public string Receive(int seconds = 30)
        {
            NetworkStream stream = client.GetStream();
            byte[] received = new byte[0];
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                // Drains everything already buffered before decoding, appending each read to
                // received.
                while (stream.DataAvailable)
                {
                    byte[] buffer = new byte[65536];
                    int read = stream.Read(buffer, 0, buffer.Length);
                    Array.Resize(ref received, received.Length + read);
                    Array.Copy(buffer, 0, received, received.Length - read, read);
                }
                // An odd byte count means a character is split; masking with ~1 decodes only whole
                // pairs, so 7 bytes give 3 characters and the last byte is decoded on a later
                // pass.
                string text = Encoding.Unicode.GetString(received, 0, received.Length & ~1);
                // Any № ends the wait, and every º and № in the whole text is stripped, not only
                // those of the first frame.
                if (text.Contains("№")) return text.Replace("º", "").Replace("№", "");
                // The timeout message carries whatever text arrived so far.
                if (DateTime.Now > until) throw new TimeoutException("no reply, got: " + text);
                WhileWaiting();
            }
        }

        public string Request(string text)
        {
            Send(text);
            return Receive();
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
