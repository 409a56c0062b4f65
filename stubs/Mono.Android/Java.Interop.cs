// Stand-in for Java.Interop: the JNI member tables that generated bindings (001) call through.
// There is no Java VM here, so a call that would go into Java reports that; peers and handles work.
using System;
using Java.Lang;

namespace Java.Interop
{
    public interface IJavaPeerable { }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        readonly long primitive;
        readonly IntPtr reference;
        public JniArgumentValue(int value) { primitive = value; reference = IntPtr.Zero; }
        public JniArgumentValue(long value) { primitive = value; reference = IntPtr.Zero; }
        public JniArgumentValue(IntPtr value) { primitive = 0; reference = value; }
    }

    public sealed class JniType
    {
        /// <summary>
        /// The class reference is a fresh handle with no class lookup, so an unknown type name is
        /// never refused as it would be in Java.Interop.
        /// </summary>
        internal JniType(string name) { Name = name; PeerReference = new JniObjectReference(Java.Lang.Object.NewHandle()); }
        public string Name { get; }
        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerType = new JniType(jniPeerTypeName);
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public JniType JniPeerType { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }

        internal Exception NoJava(string id) => new NotSupportedException($"{JniPeerType.Name}.{id}: there is no Java VM on this host");

        public sealed unsafe class JniInstanceMethods
        {
            readonly JniPeerMembers members;
            internal JniInstanceMethods(JniPeerMembers members) { this.members = members; }

            /// <summary>
            /// Hands out a fresh handle and creates no Java object, so FinishCreateInstance has
            /// nothing left to run.
            /// </summary>
            public JniObjectReference StartCreateInstance(string signature, Type declaringType, JniArgumentValue* parameters) => new JniObjectReference(Java.Lang.Object.NewHandle());
            public void FinishCreateInstance(string signature, IJavaPeerable self, JniArgumentValue* parameters) { }
            public JniObjectReference InvokeVirtualObjectMethod(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public JniObjectReference InvokeNonvirtualObjectMethod(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public JniObjectReference InvokeAbstractObjectMethod(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public bool InvokeVirtualBooleanMethod(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public bool InvokeNonvirtualBooleanMethod(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public void InvokeVirtualVoidMethod(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public int InvokeAbstractInt32Method(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
            public long InvokeAbstractInt64Method(string id, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoJava(id);
        }

        public sealed unsafe class JniStaticMethods
        {
            readonly JniPeerMembers members;
            internal JniStaticMethods(JniPeerMembers members) { this.members = members; }
            public JniObjectReference InvokeObjectMethod(string id, JniArgumentValue* parameters) => throw members.NoJava(id);
        }
    }
}
