/*
 * Shared helpers for the FennoRel tests. TempFolder gives each test its own temporary folder, with
 * writers for plain files and zips. LocalHttpServer is a loopback HTTP server that tests use
 * either as a target or as the process-wide proxy. The server accepts connections on a background
 * thread and handles one request per connection: it parses the request, records it, asks the
 * handler for a reply, then closes the connection. Tests that change WebRequest.DefaultWebProxy
 * join the LocalHttp collection, so two of them never change the proxy at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Backend.Tests.FennoRel
{
    /// <summary>
    /// A folder under the temp path that is deleted with its content on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The GUID keeps folders of tests running in parallel apart.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FennoRelTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string Combine(string relative)
        {
            return System.IO.Path.Combine(Path, relative);
        }

        public string WriteFile(string relative, string content)
        {
            string file = Combine(relative);
            // The parent folders are created first, so a nested path such as "a/b/two.txt" is
            // written in one call.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>
        /// Writes a zip whose entries are given as name, content pairs.
        /// </summary>
        public string WriteZip(string relative, params string[] entries)
        {
            string file = Combine(relative);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // Disposing the zip stream finishes the archive.
            using (var zip = new ZipOutputStream(File.Create(file)))
            {
                // Entries come in pairs, with entries[i] as the name and entries[i + 1] as its
                // content. For example, ("web.config", text, "ClientBin/app.xap", "xap") writes
                // two entries, so the array length must be even.
                for (int i = 0; i < entries.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(entries[i]));
                    byte[] data = Encoding.UTF8.GetBytes(entries[i + 1]);
                    zip.Write(data, 0, data.Length);
                    zip.CloseEntry();
                }
            }
            return file;
        }

        public void Dispose()
        {
            // The existence check keeps Dispose from throwing when a test has already deleted the
            // folder.
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
        }
    }

    /// <summary>
    /// Tests that use the local HTTP server or change WebRequest.DefaultWebProxy run one at a time.
    /// </summary>
    [CollectionDefinition("LocalHttp", DisableParallelization = true)]
    public class LocalHttpCollection
    {
    }

    internal sealed class HttpRequestRecord
    {
        public string Method;
        public string Target;
        public string Path;
        /// <summary>
        /// Header names are compared ignoring case, so lookups of Expect or Content-Length work
        /// whatever case the client sent.
        /// </summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
    }

    internal sealed class HttpReply
    {
        /// <summary>
        /// The defaults give an empty 200 text/plain reply, so handlers set only the fields they
        /// need.
        /// </summary>
        public int Status = 200;
        public string ContentType = "text/plain";
        public string Body = string.Empty;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    /// <summary>
    /// A minimal HTTP/1.1 server on 127.0.0.1 only. It answers each connection once and closes it,
    /// records every request, and accepts absolute request targets as sent to a proxy.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which the constructor reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<HttpRequestRecord, HttpReply> handler;
        private readonly List<HttpRequestRecord> requests = new List<HttpRequestRecord>();

        public LocalHttpServer(Func<HttpRequestRecord, HttpReply> handler)
        {
            this.handler = handler;
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public List<HttpRequestRecord> Requests
        {
            get
            {
                lock (requests)
                {
                    // A copy is returned under the lock, so callers can enumerate it while the
                    // server thread keeps adding.
                    return new List<HttpRequestRecord>(requests);
                }
            }
        }

        private void Loop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Dispose stops the listener, which makes this call throw and ends the loop.
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                using (client)
                {
                    try
                    {
                        // An IOException from a client that closes early is swallowed, so the loop
                        // goes on accepting.
                        Handle(client.GetStream());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void Handle(NetworkStream stream)
        {
            var head = new StringBuilder();
            // The head is read one byte at a time until the blank line, so no body bytes are taken
            // along with it. Each byte becomes one char, which only suits ASCII headers.
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return;
                }
                head.Append((char)b);
            }

            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            var request = new HttpRequestRecord { Method = requestLine[0], Target = requestLine[1] };
            request.Path = request.Target.StartsWith("http://") ? new Uri(request.Target).AbsolutePath : request.Target.Split('?')[0];
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                // The value is everything after the first colon, trimmed. A repeated header
                // overwrites the earlier value.
                request.Headers[lines[i].Substring(0, colon)] = lines[i].Substring(colon + 1).Trim();
            }

            string value;
            // A client sending Expect: 100-continue waits for this interim reply before it sends
            // the body.
            if (request.Headers.TryGetValue("Expect", out value) && value.Contains("100"))
            {
                Send(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }

            int length = request.Headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0;
            byte[] body = new byte[length];
            // A single Read may return fewer bytes than asked, so the loop continues. A closed
            // connection ends it early and leaves the rest of the body as zeros.
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            request.Body = Encoding.UTF8.GetString(body);

            lock (requests)
            {
                requests.Add(request);
            }

            HttpReply reply = handler(request);
            byte[] replyBody = Encoding.UTF8.GetBytes(reply.Body);
            var text = new StringBuilder();
            // Any status other than 200 gets the reason phrase "Error", for example "HTTP/1.1 404
            // Error".
            text.AppendFormat("HTTP/1.1 {0} {1}\r\n", reply.Status, reply.Status == 200 ? "OK" : "Error");
            // Connection: close tells the client not to reuse the connection, since Loop closes it
            // after this one reply.
            text.AppendFormat("Content-Type: {0}\r\nContent-Length: {1}\r\nConnection: close\r\n", reply.ContentType, replyBody.Length);
            foreach (var header in reply.Headers)
            {
                text.AppendFormat("{0}: {1}\r\n", header.Key, header.Value);
            }
            text.Append("\r\n");
            Send(stream, text.ToString());
            stream.Write(replyBody, 0, replyBody.Length);
            stream.Flush();
        }

        private static void Send(Stream stream, string text)
        {
            // The head is encoded as ASCII, while the body is sent separately as UTF-8.
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
