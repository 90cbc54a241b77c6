// Stand-in for the Windows Runtime's Windows.Foundation namespaces, which exist only on Windows.
// Plain: values are stored and handed back; an asynchronous operation wraps a task; a memory buffer
// reference hands out the pointer to its bytes through the project's IMemoryBufferByteAccess.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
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

    public interface IMemoryBufferReference : IDisposable
    {
    }

    /// <summary>
    /// A reference to bytes in pinned or native memory. Linux has no COM QueryInterface, so a cast to
    /// the interface whose Guid is IMemoryBufferByteAccess's is answered through
    /// IDynamicInterfaceCastable: an interface deriving from the requested one is emitted once, and
    /// its GetBuffer hands back this reference's pointer and capacity.
    /// </summary>
    internal sealed class MemoryBufferReference : IMemoryBufferReference, IDynamicInterfaceCastable
    {
        private static readonly Guid ByteAccessGuid = new Guid("5b0d3235-4dba-4d44-865e-8f1d0e4fd04d");
        private static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();

        internal MemoryBufferReference(IntPtr pointer, uint capacity)
        {
            Pointer = pointer;
            Capacity = capacity;
        }

        internal IntPtr Pointer { get; }
        internal uint Capacity { get; }

        public void Dispose()
        {
        }

        public bool IsInterfaceImplemented(RuntimeTypeHandle interfaceType, bool throwIfNotImplemented)
        {
            return Type.GetTypeFromHandle(interfaceType).GUID == ByteAccessGuid;
        }

        public RuntimeTypeHandle GetInterfaceImplementation(RuntimeTypeHandle interfaceType)
        {
            Type requested = Type.GetTypeFromHandle(interfaceType);
            lock (implementations)
            {
                if (!implementations.TryGetValue(requested, out Type implementation))
                {
                    implementation = implementations[requested] = EmitImplementation(requested);
                }
                return implementation.TypeHandle;
            }
        }

        /// <summary>
        /// Emits, in an assembly that ignores the access checks of the requested interface's
        /// assembly and of this one:
        /// [DynamicInterfaceCastableImplementation] interface : requested
        /// { void requested.GetBuffer(out byte* buffer, out uint capacity)
        ///   { buffer = reference.Pointer; capacity = reference.Capacity; } }
        /// </summary>
        private static Type EmitImplementation(Type requested)
        {
            AssemblyBuilder assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("MemoryBufferByteAccess"), AssemblyBuilderAccess.Run);
            ConstructorInfo ignoresAccessChecksTo = typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) });
            assembly.SetCustomAttribute(new CustomAttributeBuilder(ignoresAccessChecksTo, new object[] { requested.Assembly.GetName().Name }));
            assembly.SetCustomAttribute(new CustomAttributeBuilder(ignoresAccessChecksTo, new object[] { typeof(MemoryBufferReference).Assembly.GetName().Name }));
            TypeBuilder type = assembly.DefineDynamicModule("MemoryBufferByteAccess").DefineType("MemoryBufferByteAccess", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract, null, new[] { requested });
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(DynamicInterfaceCastableImplementationAttribute).GetConstructor(Type.EmptyTypes), new object[0]));

            MethodInfo getBuffer = requested.GetMethod("GetBuffer");
            MethodBuilder method = type.DefineMethod(getBuffer.Name, MethodAttributes.Private | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Final, typeof(void), getBuffer.GetParameters().Select(parameter => parameter.ParameterType).ToArray());
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, typeof(MemoryBufferReference));
            il.Emit(OpCodes.Call, typeof(MemoryBufferReference).GetProperty(nameof(Pointer), BindingFlags.Instance | BindingFlags.NonPublic).GetMethod);
            il.Emit(OpCodes.Stind_I);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, typeof(MemoryBufferReference));
            il.Emit(OpCodes.Call, typeof(MemoryBufferReference).GetProperty(nameof(Capacity), BindingFlags.Instance | BindingFlags.NonPublic).GetMethod);
            il.Emit(OpCodes.Stind_I4);
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(method, getBuffer);
            return type.CreateType();
        }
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

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets a dynamic assembly reach internal types of the named assembly; the runtime knows it by
    /// name. Used by MemoryBufferReference's emitted interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
