// Stand-in for the realm server: the HTTP side of the nhp and nhps transports, as fURLDriver and
// fURLOutputStream use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace RealmServerStandIn
{
    /// <summary>
    /// A request with the header Connection-Type: Connect opens a session: the response names it
    /// in its SessionId header and never ends, carrying chunk by chunk all that the realm sends to
    /// the session (after one byte that the client skips). Each POST with Connection-Type
    /// "Request:" and that id carries the client's next bytes to the session.
    /// </summary>
    internal class HttpBridge
    {
        private readonly RealmServer myRealm;
        private readonly Dictionary<string, Stream> myUpstreams = new Dictionary<string, Stream>();
        private long myLastId;

        public HttpBridge(RealmServer realm)
        {
            myRealm = realm;
        }

        /// <summary>
        /// Serves the requests of one HTTP connection (nhp or nhps) in turn.
        /// </summary>
        public void Serve(Stream stream, string clientHost, string protocol)
        {
            try
            {
                for (string request = readLine(stream); !string.IsNullOrEmpty(request); request = readLine(stream))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = readLine(stream); !string.IsNullOrEmpty(line); line = readLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                        {
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                    }
                    string type;
                    headers.TryGetValue("Connection-Type", out type);
                    if (type == "Connect")
                    {
                        connect(stream, clientHost, protocol);
                        return;
                    }
                    string expect;
                    if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = readBody(stream, headers);
                    Stream upstream = null;
                    lock (myUpstreams)
                    {
                        if (type != null && type.StartsWith("Request:"))
                        {
                            myUpstreams.TryGetValue(type.Substring("Request:".Length), out upstream);
                        }
                    }
                    // 205 tells the client that its session is gone.
                    string status = type == null ? "400 Bad Request" : "205 Reset Content";
                    try
                    {
                        if (upstream != null)
                        {
                            upstream.Write(body, 0, body.Length);
                            upstream.Flush();
                            status = "200 OK";
                        }
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                    }
                    write(stream, "HTTP/1.1 " + status + "\r\nContent-Length: 0\r\n\r\n");
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
            finally
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Runs a session whose output is this connection's response; the client's bytes come
        /// through a pipe that the session's POSTs feed. The session ends when the client drops
        /// this connection, or the session ends it.
        /// </summary>
        private void connect(Stream stream, string clientHost, string protocol)
        {
            string id = "nirvana" + Interlocked.Increment(ref myLastId);
            AnonymousPipeServerStream upstream = new AnonymousPipeServerStream(PipeDirection.Out);
            Stream input = new AnonymousPipeClientStream(PipeDirection.In, upstream.ClientSafePipeHandle);
            lock (myUpstreams)
            {
                myUpstreams[id] = upstream;
            }
            write(stream, "HTTP/1.1 200 OK\r\nSessionId: " + id + "\r\nContent-Type: application/octet-stream\r\nCache-Control: no-cache\r\nTransfer-Encoding: chunked\r\n\r\n");
            ChunkedStream downstream = new ChunkedStream(stream);
            downstream.WriteByte(0);
            downstream.Flush();
            ClientConnection session = new ClientConnection(myRealm, new DuplexStream(input, downstream, () =>
            {
                lock (myUpstreams)
                {
                    myUpstreams.Remove(id);
                }
                upstream.Dispose();
            }), clientHost, protocol);
            new Thread(session.Run) { IsBackground = true, Name = "RealmServer session" }.Start();
            try
            {
                while (stream.Read(new byte[1], 0, 1) > 0)
                {
                }
            }
            catch (Exception)
            {
                // The connection was dropped.
            }
            session.Close();
        }

        private static void write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// One header line without its line end; null at the end of the stream.
        /// </summary>
        private static string readLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                {
                    return line.Length == 0 ? null : line.ToString();
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        /// <summary>
        /// The body, by its Content-Length or in chunks.
        /// </summary>
        private static byte[] readBody(Stream stream, Dictionary<string, string> headers)
        {
            string value;
            if (headers.TryGetValue("Content-Length", out value))
            {
                byte[] body = new byte[int.Parse(value)];
                stream.ReadExactly(body, 0, body.Length);
                return body;
            }
            MemoryStream chunks = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out value) && value.Contains("chunked"))
            {
                for (int size = chunkSize(readLine(stream)); size > 0; size = chunkSize(readLine(stream)))
                {
                    byte[] chunk = new byte[size];
                    stream.ReadExactly(chunk, 0, size);
                    chunks.Write(chunk, 0, size);
                    readLine(stream);
                }
                while (!string.IsNullOrEmpty(readLine(stream)))
                {
                }
            }
            return chunks.ToArray();
        }

        private static int chunkSize(string line)
        {
            return Convert.ToInt32(line.Split(';')[0].Trim(), 16);
        }

        /// <summary>
        /// Writes each flush as one chunk of a chunked response; disposing it ends the response.
        /// </summary>
        private class ChunkedStream : Stream
        {
            private readonly Stream myInner;
            private readonly MemoryStream myBuffer = new MemoryStream();

            public ChunkedStream(Stream inner)
            {
                myInner = inner;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                myBuffer.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                if (myBuffer.Length > 0)
                {
                    myBuffer.Write(Encoding.ASCII.GetBytes("\r\n"));
                    byte[] head = Encoding.ASCII.GetBytes((myBuffer.Length - 2).ToString("X") + "\r\n");
                    byte[] chunk = new byte[head.Length + myBuffer.Length];
                    head.CopyTo(chunk, 0);
                    myBuffer.ToArray().CopyTo(chunk, head.Length);
                    myBuffer.SetLength(0);
                    myInner.Write(chunk, 0, chunk.Length);
                }
                myInner.Flush();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    try
                    {
                        write(myInner, "0\r\n\r\n");
                    }
                    catch (Exception)
                    {
                        // The client has gone.
                    }
                    myInner.Dispose();
                }
                base.Dispose(disposing);
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
