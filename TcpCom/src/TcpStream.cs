using System.IO;
using System.Net.Sockets;

namespace TcpCom
{
    /// <summary>
    /// The stream the receive loop reads the network stream through. Disposing it leaves the
    /// network stream open, since the connection owns that.
    /// </summary>
    public class TcpStream : Stream
    {
        readonly NetworkStream stream;

        public TcpStream(NetworkStream stream)
        {
            this.stream = stream;
        }

        public override bool CanRead => stream.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => stream.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>
        /// A closed connection reads as an IOException, so the receive loop ends instead of
        /// reading an endless run of end-of-stream characters.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = stream.Read(buffer, offset, count);
            if (n == 0 && count > 0)
                throw new IOException("Connection closed by the remote end");
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
        public override void Flush() => stream.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
