using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Geocoding;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// A read-only, seekable stream over one file inside a GBFS container, read through the native
    /// layer in blocks of the buffer size.
    /// </summary>
    internal class GBFSStream : Stream
    {
        private const int DefaultBufferSize = 4096;
        private const int SeekSet = 0;
        private const int SeekEnd = 2;

        private readonly IntPtr repository;
        private IntPtr file;
        private readonly long length;
        private long position;
        private readonly byte[] buffer;
        private long bufferStart;
        private int bufferCount;

        /// <summary>
        /// Opens an inner file of an opened repository.
        /// </summary>
        public GBFSStream(IntPtr repository, string name)
            : this(repository, name, DefaultBufferSize)
        {
        }

        public GBFSStream(IntPtr repository, string name, int bufferSize)
        {
            if (GeoBaseNative2.HasFile(repository, name) == 0)
                throw new FileNotFoundException(string.Format("{0} is not in the repository.", name), name);
            this.repository = repository;
            file = GeoBaseNative2.GetFileReader(repository, name);
            buffer = new byte[Math.Max(bufferSize, 1)];
            length = ReadLength();
        }

        /// <summary>
        /// Opens an inner file of the container file named by its path.
        /// </summary>
        public GBFSStream(string containerFile, string name)
        {
            string path = containerFile + "!" + name;
            if (NativeMethods.ParseResourceId(path) == 0)
                throw new FileNotFoundException(string.Format("{0} is not in {1}.", name, containerFile), path);
            file = NativeMethods.OpenNamedResource(path);
            buffer = new byte[DefaultBufferSize];
            length = ReadLength();
        }

        private long ReadLength()
        {
            NativeMethods.SetResourceValue(file, 0, SeekEnd);
            long result = NativeMethods.GetResourceFlags(file);
            NativeMethods.SetResourceValue(file, 0, SeekSet);
            return result;
        }

        public override bool CanRead
        {
            get { return file != IntPtr.Zero; }
        }

        public override bool CanSeek
        {
            get { return file != IntPtr.Zero; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return length; }
        }

        public override long Position
        {
            get { return position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] destination, int offset, int count)
        {
            if (file == IntPtr.Zero)
                throw new ObjectDisposedException("GBFSStream");
            int total = 0;
            while (count > 0 && position < length)
            {
                if (position < bufferStart || position >= bufferStart + bufferCount)
                    Fill();
                int available = (int)Math.Min(count, bufferStart + bufferCount - position);
                if (available <= 0)
                    break;
                Buffer.BlockCopy(buffer, (int)(position - bufferStart), destination, offset, available);
                position += available;
                offset += available;
                count -= available;
                total += available;
            }
            return total;
        }

        private void Fill()
        {
            NativeMethods.SetResourceValue(file, (uint)position, SeekSet);
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                bufferCount = (int)NativeMethods.GetResourceValue(file, pinned.AddrOfPinnedObject(), (uint)buffer.Length);
            }
            finally
            {
                pinned.Free();
            }
            bufferStart = position;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? position + offset : length + offset;
            if (target < 0)
                throw new IOException("Cannot seek before the start of the file.");
            position = target;
            return position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] source, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (file != IntPtr.Zero)
            {
                if (repository != IntPtr.Zero)
                    GeoBaseNative2.FreeFileReader(repository, file);
                else
                    NativeMethods.CloseResource(file);
                file = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }
    }
}
