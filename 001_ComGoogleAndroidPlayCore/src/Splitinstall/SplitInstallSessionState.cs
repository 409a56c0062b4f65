using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Google.Android.Play.Core.Splitinstall {

	/// <summary>
	/// DoNotGenerateAcw is set because the Java class already exists, so no Java callable wrapper
	/// is emitted for it.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/play/core/splitinstall/SplitInstallSessionState", DoNotGenerateAcw=true)]
	public abstract class SplitInstallSessionState : global::Java.Lang.Object {
		
		/// <summary>
		/// There is one peer-member table per Java class. The class name string must match the
		/// Register attribute above.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/google/android/play/core/splitinstall/SplitInstallSessionState", typeof (SplitInstallSessionState));

		/// <summary>
		/// The new modifier hides the base class handle so that callers get this Java class.
		/// </summary>
		internal static new nint class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override nint ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// This is used when wrapping an existing Java reference, and transfer decides whether the
		/// wrapper takes ownership of it.
		/// </summary>
		protected SplitInstallSessionState (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{}

		[global::Android.Runtime.RegisterAttribute (".ctor", "()V", "")]
		public unsafe SplitInstallSessionState () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already present when the Java side built this object first. Returning
			// here stops a second Java instance from being created.
			if (Handle != IntPtr.Zero)
				return;

			// StartCreateInstance allocates a Java object matching the runtime type, so a managed
			// subclass gets its own Java counterpart. SetHandle must come before
			// FinishCreateInstance, because FinishCreateInstance runs the Java "()V" constructor,
			// and anything that calls back into managed code during it needs this peer already
			// bound.
			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		static Delegate cb_hasTerminalStatus;
		/// <summary>
		/// The delegate is built on first request and then reused. The Register attribute names
		/// this method by string, so renaming it breaks the Java-to-managed binding.
		/// </summary>
		static Delegate GetHasTerminalStatusHandler ()
		{
			if (cb_hasTerminalStatus == null)
				cb_hasTerminalStatus = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_HasTerminalStatus);
			return cb_hasTerminalStatus;
		}

		static bool n_HasTerminalStatus (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because native__this belongs to the calling JNI frame, and the
			// wrapper must not delete it.
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.HasTerminalStatus;
		}

		/// <summary>
		/// Unlike the abstract members, this one has a concrete Java implementation, so it is
		/// virtual rather than abstract.
		/// </summary>
		public virtual unsafe bool HasTerminalStatus {
			[global::Android.Runtime.Register ("hasTerminalStatus", "()Z", "GetHasTerminalStatusHandler")]
			get {
				const string __id = "hasTerminalStatus.()Z";
				// For a managed subclass that calls base, InvokeVirtual goes to the Java
				// implementation instead of looping back into the managed override.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		static Delegate cb_bytesDownloaded;
		static Delegate GetBytesDownloadedHandler ()
		{
			if (cb_bytesDownloaded == null)
				cb_bytesDownloaded = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_BytesDownloaded);
			return cb_bytesDownloaded;
		}

		static long n_BytesDownloaded (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.BytesDownloaded ();
		}

		[global::Android.Runtime.Register ("bytesDownloaded", "()J", "GetBytesDownloadedHandler")]
		public abstract long BytesDownloaded ();

		/// <summary>
		/// Static factory; the arguments are passed to Java unchanged, in signature order.
		/// </summary>
		[global::Android.Runtime.Register ("create", "(IIIJJLjava/util/List;Ljava/util/List;)Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;", "")]
		public static unsafe Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState? Create (int sessionId, int status, int errorCode, long bytesDownloaded, long totalBytesToDownload, global::System.Collections.Generic.IList<string>? moduleNames, global::System.Collections.Generic.IList<string>? languages)
		{
			IntPtr native_moduleNames = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (moduleNames);
			IntPtr native_languages = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (languages);
			try {
				// There are seven slots, one per parameter of the JNI signature
				// "(IIIJJLjava/util/List;Ljava/util/List;)". Changing the count, order or types
				// here means the signature string must change too.
				JniArgumentValue* __args = stackalloc JniArgumentValue [7];
				__args [0] = new JniArgumentValue (sessionId);
				__args [1] = new JniArgumentValue (status);
				__args [2] = new JniArgumentValue (errorCode);
				// Both byte counts travel as Java long (J). Nothing here checks that
				// bytesDownloaded stays at or below totalBytesToDownload, for example 512 of 2048.
				__args [3] = new JniArgumentValue (bytesDownloaded);
				__args [4] = new JniArgumentValue (totalBytesToDownload);
				__args [5] = new JniArgumentValue (native_moduleNames);
				__args [6] = new JniArgumentValue (native_languages);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("create.(IIIJJLjava/util/List;Ljava/util/List;)Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;", __args);
				// The returned local ref is owned by the wrapper from here on, and a null Java
				// result yields null.
				return global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both local refs are released even if the call throws. Without this, every Create
				// call would use up a slot in the JNI local reference table.
				JNIEnv.DeleteLocalRef (native_moduleNames);
				JNIEnv.DeleteLocalRef (native_languages);
				// These keep the managed lists reachable until the native call has returned, so a
				// collection mid-call cannot finalize what the passed handles point at.
				global::System.GC.KeepAlive (moduleNames);
				global::System.GC.KeepAlive (languages);
			}
		}

		static Delegate cb_errorCode;
		static Delegate GetErrorCodeHandler ()
		{
			if (cb_errorCode == null)
				cb_errorCode = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_ErrorCode);
			return cb_errorCode;
		}

		static int n_ErrorCode (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ErrorCode ();
		}

		[global::Android.Runtime.Register ("errorCode", "()I", "GetErrorCodeHandler")]
		public abstract int ErrorCode ();

		static Delegate cb_languages;
		static Delegate GetLanguagesHandler ()
		{
			if (cb_languages == null)
				cb_languages = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Languages);
			return cb_languages;
		}

		static IntPtr n_Languages (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The new local ref is handed back to Java, and JNI frees it when the native method
			// returns.
			return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__this.Languages ());
		}

		[global::Android.Runtime.Register ("languages", "()Ljava/util/List;", "GetLanguagesHandler")]
		public virtual unsafe global::System.Collections.Generic.IList<string>? Languages ()
		{
			const string __id = "languages.()Ljava/util/List;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			// TransferLocalRef gives ownership of the returned local ref to the wrapper list.
			return global::Android.Runtime.JavaList<string>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_moduleNames;
		static Delegate GetModuleNamesHandler ()
		{
			if (cb_moduleNames == null)
				cb_moduleNames = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_ModuleNames);
			return cb_moduleNames;
		}

		static IntPtr n_ModuleNames (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__this.ModuleNames ());
		}

		[global::Android.Runtime.Register ("moduleNames", "()Ljava/util/List;", "GetModuleNamesHandler")]
		public virtual unsafe global::System.Collections.Generic.IList<string>? ModuleNames ()
		{
			const string __id = "moduleNames.()Ljava/util/List;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Android.Runtime.JavaList<string>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_resolutionIntent;
#pragma warning disable 0169
		/// <summary>
		/// These handlers are marked Obsolete so they can refer to the deprecated ResolutionIntent
		/// without raising an obsolete-use warning.
		/// </summary>
		[global::System.Obsolete]
		static Delegate GetResolutionIntentHandler ()
		{
			if (cb_resolutionIntent == null)
				cb_resolutionIntent = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_ResolutionIntent);
			return cb_resolutionIntent;
		}

		[global::System.Obsolete]
		static IntPtr n_ResolutionIntent (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.ResolutionIntent ());
		}
#pragma warning restore 0169

		[global::Android.Runtime.Register ("resolutionIntent", "()Landroid/app/PendingIntent;", "GetResolutionIntentHandler")]
		[global::System.Obsolete ("deprecated")]
		public abstract global::Android.App.PendingIntent? ResolutionIntent ();

		static Delegate cb_sessionId;
		static Delegate GetSessionIdHandler ()
		{
			if (cb_sessionId == null)
				cb_sessionId = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_SessionId);
			return cb_sessionId;
		}

		static int n_SessionId (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.SessionId ();
		}

		[global::Android.Runtime.Register ("sessionId", "()I", "GetSessionIdHandler")]
		public abstract int SessionId ();

		static Delegate cb_status;
		static Delegate GetStatusHandler ()
		{
			if (cb_status == null)
				cb_status = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_Status);
			return cb_status;
		}

		static int n_Status (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Status ();
		}

		[global::Android.Runtime.Register ("status", "()I", "GetStatusHandler")]
		public abstract int Status ();

		static Delegate cb_totalBytesToDownload;
		static Delegate GetTotalBytesToDownloadHandler ()
		{
			if (cb_totalBytesToDownload == null)
				cb_totalBytesToDownload = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_TotalBytesToDownload);
			return cb_totalBytesToDownload;
		}

		static long n_TotalBytesToDownload (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.TotalBytesToDownload ();
		}

		[global::Android.Runtime.Register ("totalBytesToDownload", "()J", "GetTotalBytesToDownloadHandler")]
		public abstract long TotalBytesToDownload ();

		[global::Android.Runtime.Register ("zzd", "(Landroid/os/Bundle;)Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;", "")]
		public static unsafe Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState? Zzd (global::Android.OS.Bundle? p0)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null bundle is passed to Java as a null reference.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("zzd.(Landroid/os/Bundle;)Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;", __args);
				return global::Java.Lang.Object.GetObject<Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// This keeps the bundle's peer alive until the static call has finished.
				global::System.GC.KeepAlive (p0);
			}
		}
	}

	[global::Android.Runtime.Register ("com/google/android/play/core/splitinstall/SplitInstallSessionState", DoNotGenerateAcw=true)]
	internal class SplitInstallSessionStateInvoker : SplitInstallSessionState {
		public SplitInstallSessionStateInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		/// <summary>
		/// It keeps its own peer members keyed to the invoker type, so ThresholdType reports the
		/// invoker rather than the abstract base.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/google/android/play/core/splitinstall/SplitInstallSessionState", typeof (SplitInstallSessionStateInvoker));

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		[global::Android.Runtime.Register ("bytesDownloaded", "()J", "GetBytesDownloadedHandler")]
		public override unsafe long BytesDownloaded ()
		{
			const string __id = "bytesDownloaded.()J";
			// InvokeAbstract always dispatches virtually on the Java object, which supplies the
			// real implementation.
			var __rm = _members.InstanceMethods.InvokeAbstractInt64Method (__id, this, null);
			return __rm;
		}

		[global::Android.Runtime.Register ("errorCode", "()I", "GetErrorCodeHandler")]
		public override unsafe int ErrorCode ()
		{
			const string __id = "errorCode.()I";
			var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
			return __rm;
		}

		[global::Android.Runtime.Register ("resolutionIntent", "()Landroid/app/PendingIntent;", "GetResolutionIntentHandler")]
		[global::System.Obsolete ("deprecated")]
		public override unsafe global::Android.App.PendingIntent ResolutionIntent ()
		{
			const string __id = "resolutionIntent.()Landroid/app/PendingIntent;";
			var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::Android.App.PendingIntent> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
		}

		[global::Android.Runtime.Register ("sessionId", "()I", "GetSessionIdHandler")]
		public override unsafe int SessionId ()
		{
			const string __id = "sessionId.()I";
			var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
			return __rm;
		}

		[global::Android.Runtime.Register ("status", "()I", "GetStatusHandler")]
		public override unsafe int Status ()
		{
			const string __id = "status.()I";
			var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
			return __rm;
		}

		[global::Android.Runtime.Register ("totalBytesToDownload", "()J", "GetTotalBytesToDownloadHandler")]
		public override unsafe long TotalBytesToDownload ()
		{
			const string __id = "totalBytesToDownload.()J";
			var __rm = _members.InstanceMethods.InvokeAbstractInt64Method (__id, this, null);
			return __rm;
		}

	}
}
