// Stand-in for Mono.Android's Java.Lang: the peer base of every Java-side object, Class and Integer.
// There is no Java VM here: a handle is a number this host hands out, and it finds its object again.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, Java.Interop.IJavaPeerable
    {
        static long lastHandle;
        static readonly Dictionary<IntPtr, WeakReference<Object>> peers = new Dictionary<IntPtr, WeakReference<Object>>();
        static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("java/lang/Object", typeof(Object));
        IntPtr handle;

        internal static IntPtr NewHandle() => (IntPtr)Interlocked.Increment(ref lastHandle);

        public Object() : this(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { }

        /// <summary>A zero handle gets a new one; another names the object that handle belongs to.</summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) => SetHandle(handle, transfer);

        public IntPtr Handle => handle;

        public virtual Java.Interop.JniPeerMembers JniPeerMembers => members;
        protected virtual IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
        protected virtual Type ThresholdType => members.ManagedPeerType;

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            lock (peers)
            {
                if (handle != IntPtr.Zero) peers.Remove(handle);
                handle = value != IntPtr.Zero ? value : NewHandle();
                peers[handle] = new WeakReference<Object>(this);
            }
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            if (handle == IntPtr.Zero) return null;
            lock (peers)
                if (peers.TryGetValue(handle, out var weak) && weak.TryGetTarget(out var target))
                    return target as T ?? throw new InvalidCastException($"object {handle} is a {target.GetType()}, not a {typeof(T)}");
            throw new ArgumentException($"no Java object has handle {handle}", nameof(handle));
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
            => GetObject<T>(handle, transfer);

        public void Dispose()
        {
            lock (peers) peers.Remove(handle);
        }
    }

    /// <summary>A class object: here the managed type it stands for.</summary>
    public sealed class Class : Object
    {
        internal Type Type { get; }
        Class(Type type) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
        public override string ToString() => "class " + Type.FullName;
    }

    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public override string ToString() => value.ToString();
    }
}
