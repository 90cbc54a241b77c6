// Stand-in for the .NET Framework's Windows Runtime interop (System.Runtime.WindowsRuntime), which
// .NET 10 no longer has: tasks as Windows Runtime asynchronous operations and back, buffers as byte
// arrays, random-access streams as .NET streams, and token-based event registration.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// Any IAsyncAction other than AsyncAction throws InvalidCastException here, where the
        /// library accepts any implementation.
        /// </summary>
        public static Task AsTask(this IAsyncAction source)
        {
            return ((AsyncAction)source).Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((AsyncOperation<TResult>)source).Task;
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static IAsyncAction AsAsyncAction(this Task source)
        {
            return new AsyncAction(source);
        }

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
        {
            return new AsyncOperation<TResult>(source);
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// Any IBuffer other than Windows.Storage.Streams.Buffer throws InvalidCastException here,
        /// where the library copies from any IBuffer.
        /// </summary>
        public static byte[] ToArray(this IBuffer source)
        {
            return (byte[])((global::Windows.Storage.Streams.Buffer)source).Bytes.Clone();
        }
    }

    public struct EventRegistrationToken
    {
        private readonly long value;

        internal EventRegistrationToken(long value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// The handlers of one event, each under the token it was added with.
    /// </summary>
    public sealed class EventRegistrationTokenTable<T> where T : class
    {
        private readonly Dictionary<EventRegistrationToken, T> handlers = new Dictionary<EventRegistrationToken, T>();
        private long lastToken;

        public T InvocationList => (T)(object)Delegate.Combine(handlers.Values.Cast<Delegate>().ToArray());

        public EventRegistrationToken AddEventHandler(T handler)
        {
            EventRegistrationToken token = new EventRegistrationToken(++lastToken);
            handlers.Add(token, handler);
            return token;
        }

        public void RemoveEventHandler(T handler)
        {
            foreach (KeyValuePair<EventRegistrationToken, T> pair in handlers)
            {
                if (Equals(pair.Value, handler))
                {
                    handlers.Remove(pair.Key);
                    return;
                }
            }
        }

        public static EventRegistrationTokenTable<T> GetOrCreateEventRegistrationTokenTable(ref EventRegistrationTokenTable<T> refEventTable)
        {
            return refEventTable ??= new EventRegistrationTokenTable<T>();
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        /// <summary>
        /// Only a RandomAccessStream is accepted, and its own stream is returned unwrapped, where
        /// the library wraps any IRandomAccessStream.
        /// </summary>
        public static Stream AsStreamForRead(this IRandomAccessStream windowsRuntimeStream)
        {
            return ((RandomAccessStream)windowsRuntimeStream).Stream;
        }
    }
}
