// Stand-in for the ZeroMQ library (namespace ZeroMQ) that AlertListener and AlertSubscriber use, which is
// not served here: only the members that they call, each handed on to NetMQ, a managed ZeroMQ.
using System;
using System.Collections.Generic;
using System.Text;
using NetMQ;
using NetMQ.Sockets;

namespace ZeroMQ
{
    public enum ZSocketType
    {
        ROUTER,
        SUB
    }

    public enum ZSocketOption
    {
        RCVTIMEO,
        SUBSCRIBE
    }

    public class ZContext : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ZError
    {
        /// <summary>
        /// What a receive that times out raises: no message came in time.
        /// </summary>
        public static readonly ZError EAGAIN = new ZError(11, "Resource temporarily unavailable");

        public ZError(int number, string text)
        {
            Number = number;
            Text = text;
        }

        public int Number { get; }
        public string Text { get; }
    }

    public class ZException : Exception
    {
        public ZException(ZError error) : base(error.Text)
        {
            Error = error;
        }

        public ZError Error { get; }
    }

    /// <summary>
    /// The frames of one received message, taken from the front.
    /// </summary>
    public class ZMessage : IDisposable
    {
        private readonly Queue<NetMQFrame> frames;

        internal ZMessage(NetMQMessage message)
        {
            frames = new Queue<NetMQFrame>(message);
        }

        public string PopString()
        {
            return Encoding.UTF8.GetString(frames.Dequeue().ToByteArray());
        }

        public void Dispose()
        {
        }
    }

    public class ZSocket : IDisposable
    {
        private readonly NetMQSocket socket;
        // In milliseconds; -1 waits for ever.
        private int receiveTimeout = -1;

        public ZSocket(ZContext context, ZSocketType socketType)
        {
            socket = socketType == ZSocketType.ROUTER ? (NetMQSocket)new RouterSocket() : new SubscriberSocket();
        }

        // RCVTIMEO, the only option that takes a number here.
        public void SetOption(ZSocketOption option, int value)
        {
            receiveTimeout = value;
        }

        // SUBSCRIBE, the only option that takes a text here.
        public void SetOption(ZSocketOption option, string value)
        {
            ((SubscriberSocket)socket).Subscribe(value);
        }

        public void Bind(string endpoint)
        {
            Call(() => socket.Bind(endpoint));
        }

        public void Connect(string endpoint)
        {
            Call(() => socket.Connect(endpoint));
        }

        public bool Unbind(string endpoint, out ZError error)
        {
            try
            {
                Call(() => socket.Unbind(endpoint));
                error = null;
                return true;
            }
            catch (ZException e)
            {
                error = e.Error;
                return false;
            }
        }

        /// <summary>
        /// Throws a ZException with EAGAIN when RCVTIMEO passes with no message.
        /// </summary>
        public ZMessage ReceiveMessage()
        {
            NetMQMessage message = null;
            if (receiveTimeout < 0)
            {
                message = socket.ReceiveMultipartMessage();
            }
            else if (!socket.TryReceiveMultipartMessage(TimeSpan.FromMilliseconds(receiveTimeout), ref message))
            {
                throw new ZException(ZError.EAGAIN);
            }
            return new ZMessage(message);
        }

        public void Dispose()
        {
            socket.Dispose();
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (NetMQException e)
            {
                throw new ZException(new ZError((int)e.ErrorCode, e.Message));
            }
        }
    }
}
