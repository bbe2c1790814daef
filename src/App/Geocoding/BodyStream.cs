using System;
using System.IO;

namespace App.Geocoding
{
    /// <summary>
    /// The body of a routing-server reply with what the reply said about itself: its format, the
    /// protocol version, and the routing network it was calculated on. Closing it runs the close
    /// actions once (e.g. closing the HTTP response).
    /// </summary>
    internal class BodyStream : Stream
    {
        private readonly Stream inner;
        private Action[] closeActions;

        public BodyStream(Stream inner, ContractionHierarchiesClient client, ResponseFormat format, Version serverVersion, params Action[] closeActions)
        {
            this.inner = inner;
            this.closeActions = closeActions;
            Client = client;
            Format = format;
            ServerVersion = serverVersion;
        }

        public ContractionHierarchiesClient Client { get; private set; }

        public ResponseFormat Format { get; private set; }

        public Version ServerVersion { get; private set; }

        /// <summary>
        /// The X-Network-Id of the reply, when it named one.
        /// </summary>
        public Guid? NetworkId { get; set; }

        public override bool CanRead
        {
            get { return inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return inner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return inner.Length; }
        }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && closeActions != null)
            {
                Action[] actions = closeActions;
                closeActions = null;
                inner.Dispose();
                foreach (Action action in actions)
                    action();
            }
            base.Dispose(disposing);
        }
    }
}
