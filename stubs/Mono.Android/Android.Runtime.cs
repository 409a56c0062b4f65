// Stand-in for Mono.Android's Android.Runtime: handle ownership, the binding attributes, the JNI helpers
// generated bindings call, JavaCast, and ResourceIdManager.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable, Java.Interop.IJavaPeerable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>The object already is the managed peer, so the cast is a type check.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
            => instance == null ? null : instance as TResult ?? throw new InvalidCastException($"{instance.GetType()} is no {typeof(TResult)}");
    }

    /// <summary>Resource ids are fixed when the app is built here, so there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg) => dlg ?? throw new ArgumentNullException(nameof(dlg));
    }

    public static class JNIEnv
    {
        // A local reference keeps its object alive until it is deleted.
        static readonly Dictionary<IntPtr, object> locals = new Dictionary<IntPtr, object>();

        public static IntPtr ToLocalJniHandle(IJavaObject value)
        {
            if (value == null) return IntPtr.Zero;
            lock (locals) locals[value.Handle] = value;
            return value.Handle;
        }

        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (locals) locals.Remove(handle);
        }
    }

    /// <summary>A list handed across as a handle.</summary>
    public sealed class JavaList<T> : Java.Lang.Object
    {
        readonly IList<T> items;
        JavaList(IList<T> items) { this.items = items; }
        public static IntPtr ToLocalJniHandle(IList<T> items) => items == null ? IntPtr.Zero : JNIEnv.ToLocalJniHandle(new JavaList<T>(items));
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => Java.Lang.Object.GetObject<JavaList<T>>(handle, transfer)?.items;
    }
}
