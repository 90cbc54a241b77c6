// Stand-in for the Windows Runtime's Windows.Foundation namespaces, which exist only on Windows.
// Plain: values are stored and handed back; an asynchronous operation wraps a task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
        }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height);
        }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
        }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
    }

    public interface IAsyncOperation<TResult>
    {
    }

    internal sealed class AsyncAction : IAsyncAction
    {
        internal AsyncAction(Task task)
        {
            Task = task;
        }

        internal Task Task { get; }
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal AsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }
    }
}

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }

    public sealed class PropertySet : Dictionary<string, object>, IPropertySet
    {
    }
}

namespace Windows.Foundation.Metadata
{
    public sealed class OverloadAttribute : Attribute
    {
        public OverloadAttribute(string method)
        {
        }
    }
}
