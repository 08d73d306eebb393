/*
 * Wraps a stream in an asynchronous read loop that raises DataReceived for each chunk read and
 * StreamClosed at most once when the connection ends. Start calls the derived DoStart, which hands
 * a stream to the protected overload; that overload allocates the buffer and issues the first
 * BeginRead, and each callback issues the next one. Read failures, end of stream, Close and
 * Dispose all end in Cleanup. One reentrant lock guards all state, so handlers can send or close
 * on the same thread without deadlock.
 */
using System;
using System.IO;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    public abstract class BaseStreamHandler : IConnection
    {
        private readonly object _lockObject;

        private event EventHandler<StreamDataEventArgs> _dataReceived;
        private event EventHandler<StreamCloseEventArgs> _streamClosed;
        private Stream _stream;
        private bool _dispose;
        private byte[] _buffer;
        private bool _started;
        private bool _closed;

        /// <summary>
        /// Subscriptions made after the handler has closed are silently ignored, because Cleanup
        /// has already raised its final event and cleared the lists.
        /// </summary>
        public event EventHandler<StreamDataEventArgs> DataReceived
        {
            add
            {
                lock (_lockObject)
                {
                    if (!_closed)
                        _dataReceived += value;
                }
            }
            remove { _dataReceived -= value; }
        }

        public event EventHandler<StreamCloseEventArgs> StreamClosed
        {
            add
            {
                lock (_lockObject)
                {
                    if (!_closed) 
                        _streamClosed += value;
                }
            }
            remove { _streamClosed -= value; }
        }

        /// <summary>
        /// Lets derived classes synchronize on the same lock as the read loop and cleanup.
        /// </summary>
        protected object LockObject => _lockObject;

        protected BaseStreamHandler()
        {
            _lockObject = new object();
        }

        /// <summary>
        /// Returns whether the connection is still open. A failure inside DoStart becomes a
        /// CannotConnect close instead of an exception, and a call after Close or Dispose returns
        /// false.
        /// </summary>
        public bool Start()
        {
            lock (_lockObject)
            {
                if (!_started)
                {
                    try
                    {
                        DoStart();
                    }
                    catch (Exception)
                    {
                        Cleanup(StreamCloseReason.CannotConnect);
                    }
                }

                return !_closed;
            }
        }

        protected abstract void DoStart();

        /// <summary>
        /// _started is set before the first read, so a second call returns early. A stream that
        /// cannot read stays open for Send but never raises DataReceived.
        /// </summary>
        protected void DoStart(Stream stream, int bufferSize = 4096, bool dispose = true)
        {
            lock (_lockObject)
            {
                if (_started) return;

                _stream = stream;
                _dispose = dispose;

                _buffer = new byte[bufferSize];

                _started = true;

                try
                {
                    if (_stream.CanRead)
                        _stream.BeginRead(_buffer, 0, _buffer.Length, OnDataReceived, null);
                }
                catch (Exception)
                {
                    Cleanup(StreamCloseReason.Unexpected);
                }
            }
        }

        /// <summary>
        /// The closed check drops callbacks that finish after Cleanup, and a count of zero means
        /// end of stream, treated as a remote close. Handlers run under the lock and get the shared
        /// buffer, which the next BeginRead overwrites, so they must copy bytes, for example with
        /// CopyData, before returning; a 10-byte read gives index 0 and count 10.
        /// </summary>
        private void OnDataReceived(IAsyncResult ar)
        {
            try
            {
                int count;
                lock (_lockObject)
                {
                    if (_closed) return;

                    try
                    {
                        count = _stream.EndRead(ar);
                    }
                    catch (ObjectDisposedException)
                    {
                        Cleanup(StreamCloseReason.Disposed);
                        return;
                    }
                    catch (Exception)
                    {
                        Cleanup(StreamCloseReason.RemoteClosed);
                        return;
                    }

                    if (count == 0)
                    {
                        Cleanup(StreamCloseReason.RemoteClosed);
                        return;
                    }

                    FireDataReceived(new StreamDataEventArgs(_buffer, 0, count));

                    _stream.BeginRead(_buffer, 0, _buffer.Length, OnDataReceived, null);
                }
            }
            catch (Exception)
            {
                Cleanup(StreamCloseReason.Unexpected);
            }
        }

        protected void FireDataReceived(StreamDataEventArgs args)
        {
            _dataReceived?.Invoke(this, args);
        }

        public virtual void Send(byte[] data, int offset, int count)
        {
            lock (_lockObject)
            {
                if(_stream.CanWrite)
                    _stream.Write(data, offset, count);
            }
        }

        public virtual void Send(byte[] data)
        {
            Send(data, 0, data.Length);
        }

        /// <summary>
        /// Closes the stream only when it was handed over with dispose set; errors while closing
        /// are swallowed.
        /// </summary>
        protected virtual void DoCleanup()
        {
            if (_stream != null && _dispose)
            {
                try
                {
                    _stream.Close();
                    _stream.Dispose();
                }
                catch (Exception)
                {
                    // Do Nothing
                }
            }
        }

        /// <summary>
        /// _closed is set first, so repeated or reentrant calls return at once; StreamClosed fires
        /// once, then both handler lists are dropped.
        /// </summary>
        protected void Cleanup(StreamCloseReason reason)
        {
            lock (_lockObject)
            {
                if (_closed) return;

                _closed = true;

                try
                {
                    DoCleanup();
                }
                catch (Exception)
                {
                    // Do Nothing
                }

                _buffer = null;

                _streamClosed?.Invoke(this, new StreamCloseEventArgs(reason, _stream));
                _streamClosed = null;
                _dataReceived = null;
            }
        }

        public void Close()
        {
            Cleanup(StreamCloseReason.Closed);
        }

        public void Dispose()
        {
            Cleanup(StreamCloseReason.Disposed);
        }
    }
}
