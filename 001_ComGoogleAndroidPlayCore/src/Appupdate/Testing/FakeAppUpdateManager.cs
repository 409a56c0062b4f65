/*
 * Exposes a Java class to C# so that C# code can create instances, call their methods and override
 * them. Each Java method appears as a C# member that packs its arguments into JNI values and
 * invokes the Java method by a "name.signature" id through the shared static _members table. All
 * state lives in the Java object; the wrapper holds only its handle and the static callback
 * caches. For overridable members, a lazily built static delegate lets Java call back into a
 * managed subclass: the n_ callback finds the managed peer and runs the virtual member. The
 * Context constructor must run first, because every call needs the Java handle it creates.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Google.Android.Play.Core.Appupdate.Testing {
	/// <summary>
	/// DoNotGenerateAcw=true means no Java callable wrapper is produced for this type itself. The
	/// Register name binds it to the existing Java class, so every handle it holds points at an
	/// object of that class or of a Java subclass.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/play/core/appupdate/testing/FakeAppUpdateManager", DoNotGenerateAcw=true)]
	public class FakeAppUpdateManager : global::Java.Lang.Object, global::Com.Google.Android.Play.Core.Appupdate.IAppUpdateManager {
		/// <summary>
		/// Each cb_ field caches the delegate that its Get...Handler method builds on the first
		/// request. Later registrations reuse the same delegate instead of wrapping the callback
		/// again. The fields are static, so one cache serves all instances, and each stays null
		/// until the runtime asks for that handler.
		/// </summary>
		static Delegate cb_getAppUpdateInfo;
		static Delegate cb_isConfirmationDialogVisible;
		static Delegate cb_isImmediateFlowVisible;
		static Delegate cb_isInstallSplashScreenVisible;
		static Delegate cb_getTypeForUpdateInProgress;
		static Delegate cb_completeUpdate;
		static Delegate cb_downloadCompletes;
		static Delegate cb_downloadFails;
		static Delegate cb_downloadStarts;
		static Delegate cb_installCompletes;
		static Delegate cb_installFails;
		static Delegate cb_registerListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_;
		static Delegate cb_setBytesDownloaded_J;
		static Delegate cb_setClientVersionStalenessDays_Ljava_lang_Integer_;
		static Delegate cb_setInstallErrorCode_I;
		static Delegate cb_setTotalBytesToDownload_J;
		static Delegate cb_setUpdateAvailable_I;
		static Delegate cb_setUpdateAvailable_II;
		static Delegate cb_setUpdateNotAvailable;
		static Delegate cb_setUpdatePriority_I;
		static Delegate cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_I;
		static Delegate cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_I;
		static Delegate cb_unregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_;
		static Delegate cb_userAcceptsUpdate;
		static Delegate cb_userCancelsDownload;
		static Delegate cb_userRejectsUpdate;
		/// <summary>
		/// This is the raw JNI handle of the bound Java class, taken from _members. The "new"
		/// keyword hides the base member of the same name, so code in this type resolves its own
		/// class and not the base class's.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns this type's member table, so lookups made through the base Java.Lang.Object use
		/// this class's Java methods and not those of java/lang/Object.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// The Java class at which this binding stops. The runtime compares an instance's actual
		/// type with these threshold members to tell a plain instance of this binding from a
		/// managed subclass.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// The managed counterpart of ThresholdClass, read from the same _members table so that the
		/// two always describe the same binding.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java reference that already exists, without creating a new Java object. The
		/// transfer value decides whether this wrapper takes over the reference or leaves it with
		/// the caller. The runtime uses this constructor when a Java object reaches C# and no live
		/// wrapper exists for it.
		/// </summary>
		protected FakeAppUpdateManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Creates a new Java object through its (Context) constructor. The base call is given
		/// IntPtr.Zero, so no handle is bound until the body below supplies one.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe FakeAppUpdateManager (global::Android.Content.Context context) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle here means the runtime has already bound this wrapper to a Java
			// instance, for example while activating a peer for an object that Java constructed.
			// Returning early keeps a second Java object from being created for the same wrapper.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// One slot matches the single Context parameter in (Landroid/content/Context;)V.
				// Because of stackalloc, the buffer lives only for this call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null context is sent as a Java null (IntPtr.Zero). Otherwise the context
				// wrapper's existing handle is passed as it is.
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				// Passing GetType() and not typeof(FakeAppUpdateManager) lets a managed subclass
				// get an instance of its own Java type. __r holds a local reference to the newly
				// allocated object.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;)V", GetType (), __args);
				// The handle is bound before FinishCreateInstance, so any call that reaches
				// managed code while the Java constructor runs finds this wrapper.
				// TransferLocalRef gives the wrapper ownership of that local reference.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Completes construction with the same signature and arguments. It runs the Java
				// constructor when StartCreateInstance only allocated the object.
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;)V", this, __args);
			} finally {
				// Keeps the managed context reachable until the JNI calls return, so its finalizer
				// cannot release the handle stored in __args while Java may still read it. It runs
				// in finally, so it also covers the case where construction throws.
				GC.KeepAlive (context);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// The runtime calls this, through the name given as the third Register argument on
		/// AppUpdateInfo, when a managed subclass overrides the getter. It builds the marshaling
		/// delegate once and returns the cached one afterwards.
		/// </summary>
		static Delegate GetGetAppUpdateInfoHandler ()
		{
			if (cb_getAppUpdateInfo == null)
				cb_getAppUpdateInfo = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAppUpdateInfo);
			return cb_getAppUpdateInfo;
		}

		/// <summary>
		/// Entry point from Java into managed code for getAppUpdateInfo. JNI supplies jnienv and
		/// native__this, and the returned IntPtr must be a JNI reference that Java can use.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static IntPtr n_GetAppUpdateInfo (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer applies because the JNI caller owns native__this. GetObject returns
			// the managed peer already tied to that Java object, so the subclass override is what
			// runs next.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed Task into a new local reference for Java; a null Task becomes
			// IntPtr.Zero.
			return JNIEnv.ToLocalJniHandle (__this.AppUpdateInfo);
		}
#pragma warning restore 0169

		/// <summary>
		/// Every read calls Java getAppUpdateInfo() again and wraps whatever Task comes back;
		/// nothing is cached on the C# side.
		/// </summary>
		public virtual unsafe global::Com.Google.Android.Play.Core.Tasks.Task AppUpdateInfo {
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
			[global::Android.Runtime.Register ("getAppUpdateInfo", "()Lcom/google/android/play/core/tasks/Task;", "GetGetAppUpdateInfoHandler")]
			get {
				// The id joins the Java method name and its JNI signature with a dot. "()" means
				// no parameters, and the L...; part names the return class. Both must match the
				// Java method exactly, or the lookup fails.
				const string __id = "getAppUpdateInfo.()Lcom/google/android/play/core/tasks/Task;";
				// Virtual dispatch lets a Java override run. The args are null because the method
				// takes no parameters.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// TransferLocalRef lets the wrapper take over and release the local reference in
				// __rm. A Java null comes back as a C# null.
				return global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Builds the cached delegate on first use; it backs managed overrides of
		/// IsConfirmationDialogVisible.
		/// </summary>
		static Delegate GetIsConfirmationDialogVisibleHandler ()
		{
			if (cb_isConfirmationDialogVisible == null)
				cb_isConfirmationDialogVisible = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsConfirmationDialogVisible);
			return cb_isConfirmationDialogVisible;
		}

		/// <summary>
		/// Java calls this when a managed subclass overrides isConfirmationDialogVisible. The C#
		/// bool is returned to Java as the JNI boolean result.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static bool n_IsConfirmationDialogVisible (IntPtr jnienv, IntPtr native__this)
		{
			// Looks up the managed peer without taking ownership of native__this, then reads the
			// possibly overridden property.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsConfirmationDialogVisible;
		}
#pragma warning restore 0169

		/// <summary>
		/// Queries Java on each read. The trailing Z in "()Z" marks a boolean result, which is why
		/// the boolean invoker is used.
		/// </summary>
		public virtual unsafe bool IsConfirmationDialogVisible {
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
			[global::Android.Runtime.Register ("isConfirmationDialogVisible", "()Z", "GetIsConfirmationDialogVisibleHandler")]
			get {
				const string __id = "isConfirmationDialogVisible.()Z";
				// The JNI boolean arrives already converted, so it is returned directly with no
				// wrapping or reference handling.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Same lazy caching as the other handlers; this one routes Java calls to an overridden
		/// IsImmediateFlowVisible.
		/// </summary>
		static Delegate GetIsImmediateFlowVisibleHandler ()
		{
			if (cb_isImmediateFlowVisible == null)
				cb_isImmediateFlowVisible = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsImmediateFlowVisible);
			return cb_isImmediateFlowVisible;
		}

		/// <summary>
		/// Callback for managed overrides of isImmediateFlowVisible. It takes no arguments beyond
		/// the environment and the target object.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static bool n_IsImmediateFlowVisible (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsImmediateFlowVisible;
		}
#pragma warning restore 0169

		/// <summary>
		/// Asks the Java object each time whether its immediate flow is visible; the value is not
		/// stored in C#.
		/// </summary>
		public virtual unsafe bool IsImmediateFlowVisible {
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
			[global::Android.Runtime.Register ("isImmediateFlowVisible", "()Z", "GetIsImmediateFlowVisibleHandler")]
			get {
				const string __id = "isImmediateFlowVisible.()Z";
				// No arguments are needed for "()Z", so null is passed in place of an argument
				// buffer.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Created on the first request and reused afterwards; it serves overrides of
		/// IsInstallSplashScreenVisible.
		/// </summary>
		static Delegate GetIsInstallSplashScreenVisibleHandler ()
		{
			if (cb_isInstallSplashScreenVisible == null)
				cb_isInstallSplashScreenVisible = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsInstallSplashScreenVisible);
			return cb_isInstallSplashScreenVisible;
		}

		/// <summary>
		/// Java reaches this when a managed subclass overrides isInstallSplashScreenVisible; the
		/// result passes straight back.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static bool n_IsInstallSplashScreenVisible (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsInstallSplashScreenVisible;
		}
#pragma warning restore 0169

		/// <summary>
		/// Each read is a JNI boolean call to isInstallSplashScreenVisible; the result reflects the
		/// Java object's current state.
		/// </summary>
		public virtual unsafe bool IsInstallSplashScreenVisible {
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
			[global::Android.Runtime.Register ("isInstallSplashScreenVisible", "()Z", "GetIsInstallSplashScreenVisibleHandler")]
			get {
				const string __id = "isInstallSplashScreenVisible.()Z";
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for overrides of TypeForUpdateInProgress. Its delegate returns IntPtr because
		/// the Java method returns an object.
		/// </summary>
		static Delegate GetGetTypeForUpdateInProgressHandler ()
		{
			if (cb_getTypeForUpdateInProgress == null)
				cb_getTypeForUpdateInProgress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTypeForUpdateInProgress);
			return cb_getTypeForUpdateInProgress;
		}

		/// <summary>
		/// Returns a JNI reference, not an int, because the Java method returns java.lang.Integer.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static IntPtr n_GetTypeForUpdateInProgress (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// A null Integer from the override becomes IntPtr.Zero, which Java sees as null.
			return JNIEnv.ToLocalJniHandle (__this.TypeForUpdateInProgress);
		}
#pragma warning restore 0169

		/// <summary>
		/// Returns a boxed Java Integer rather than int because the signature
		/// "()Ljava/lang/Integer;" allows null. Check for null before reading the value.
		/// </summary>
		public virtual unsafe global::Java.Lang.Integer TypeForUpdateInProgress {
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
			[global::Android.Runtime.Register ("getTypeForUpdateInProgress", "()Ljava/lang/Integer;", "GetGetTypeForUpdateInProgressHandler")]
			get {
				const string __id = "getTypeForUpdateInProgress.()Ljava/lang/Integer;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// Wraps the returned Integer and releases the local reference. If Java returns the
				// boxed value 2, IntValue() on the result gives 2; a Java null gives a C# null.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Integer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for overrides of CompleteUpdate; its Func type mirrors (env, this)
		/// returning a reference.
		/// </summary>
		static Delegate GetCompleteUpdateHandler ()
		{
			if (cb_completeUpdate == null)
				cb_completeUpdate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_CompleteUpdate);
			return cb_completeUpdate;
		}

		/// <summary>
		/// Callback that runs an overridden CompleteUpdate and hands its Task back to Java.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static IntPtr n_CompleteUpdate (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Task is returned as a new local reference; a null result becomes IntPtr.Zero.
			return JNIEnv.ToLocalJniHandle (__this.CompleteUpdate ());
		}
#pragma warning restore 0169

		/// <summary>
		/// Invokes Java completeUpdate() and wraps the Task it returns. Nothing happens on the C#
		/// side beyond the call and the wrapping.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("completeUpdate", "()Lcom/google/android/play/core/tasks/Task;", "GetCompleteUpdateHandler")]
		public virtual unsafe global::Com.Google.Android.Play.Core.Tasks.Task CompleteUpdate ()
		{
			const string __id = "completeUpdate.()Lcom/google/android/play/core/tasks/Task;";
			// Virtual invocation with no argument buffer, because the signature has no parameters.
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			// The local reference to the Task passes to the wrapper, which releases it.
			return global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for overrides of DownloadCompletes. Action rather than Func because the Java
		/// method returns void.
		/// </summary>
		static Delegate GetDownloadCompletesHandler ()
		{
			if (cb_downloadCompletes == null)
				cb_downloadCompletes = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_DownloadCompletes);
			return cb_downloadCompletes;
		}

		/// <summary>
		/// Finds the managed peer and runs the overridden DownloadCompletes. There is no result to
		/// marshal.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_DownloadCompletes (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.DownloadCompletes ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java downloadCompletes(). It takes no arguments and returns nothing; any effect is
		/// on the Java object's state.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("downloadCompletes", "()V", "GetDownloadCompletesHandler")]
		public virtual unsafe void DownloadCompletes ()
		{
			// "()V" means no parameters and a void result, so the void invoker is used with a null
			// argument buffer.
			const string __id = "downloadCompletes.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Builds and caches the delegate that routes Java downloadFails calls to a managed
		/// override.
		/// </summary>
		static Delegate GetDownloadFailsHandler ()
		{
			if (cb_downloadFails == null)
				cb_downloadFails = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_DownloadFails);
			return cb_downloadFails;
		}

		/// <summary>
		/// Callback for overrides of downloadFails; only the environment and target reference
		/// arrive.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_DownloadFails (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.DownloadFails ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java downloadFails(). The C# side only forwards the call.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("downloadFails", "()V", "GetDownloadFailsHandler")]
		public virtual unsafe void DownloadFails ()
		{
			const string __id = "downloadFails.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Lazily created delegate for overrides of DownloadStarts.
		/// </summary>
		static Delegate GetDownloadStartsHandler ()
		{
			if (cb_downloadStarts == null)
				cb_downloadStarts = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_DownloadStarts);
			return cb_downloadStarts;
		}

		/// <summary>
		/// Entry point that lets Java reach an overridden DownloadStarts.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_DownloadStarts (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.DownloadStarts ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java downloadStarts() with no arguments; the effect happens inside the Java
		/// object.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("downloadStarts", "()V", "GetDownloadStartsHandler")]
		public virtual unsafe void DownloadStarts ()
		{
			const string __id = "downloadStarts.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached delegate for overrides of InstallCompletes, built on first request.
		/// </summary>
		static Delegate GetInstallCompletesHandler ()
		{
			if (cb_installCompletes == null)
				cb_installCompletes = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_InstallCompletes);
			return cb_installCompletes;
		}

		/// <summary>
		/// Callback for a managed override of installCompletes; it returns nothing to Java.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_InstallCompletes (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.InstallCompletes ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards to Java installCompletes(). A Java subclass override runs through virtual
		/// dispatch.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("installCompletes", "()V", "GetInstallCompletesHandler")]
		public virtual unsafe void InstallCompletes ()
		{
			const string __id = "installCompletes.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Creates and stores the delegate once for overrides of InstallFails.
		/// </summary>
		static Delegate GetInstallFailsHandler ()
		{
			if (cb_installFails == null)
				cb_installFails = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_InstallFails);
			return cb_installFails;
		}

		/// <summary>
		/// Callback that resolves the managed peer and runs its InstallFails.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_InstallFails (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.InstallFails ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java installFails(), which takes no parameters and returns void.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("installFails", "()V", "GetInstallFailsHandler")]
		public virtual unsafe void InstallFails ()
		{
			const string __id = "installFails.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for overrides of RegisterListener. Its delegate takes a third IntPtr for the
		/// listener reference.
		/// </summary>
		static Delegate GetRegisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_Handler ()
		{
			if (cb_registerListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_ == null)
				cb_registerListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RegisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_);
			return cb_registerListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_;
		}

		/// <summary>
		/// Java hands the listener over as a raw JNI reference in native_listener.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_RegisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the listener without taking ownership, because the JNI caller owns
			// native_listener. A Java null arrives as a C# null.
			var listener = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Install.IInstallStateUpdatedListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			__this.RegisterListener (listener);
		}
#pragma warning restore 0169

		/// <summary>
		/// Passes the listener to Java registerListener. The cast to Java.Lang.Object means the
		/// listener must be a Java-bound object; any other implementation of the interface makes
		/// the cast throw InvalidCastException.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("registerListener", "(Lcom/google/android/play/core/install/InstallStateUpdatedListener;)V", "GetRegisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_Handler")]
		public virtual unsafe void RegisterListener (global::Com.Google.Android.Play.Core.Install.IInstallStateUpdatedListener listener)
		{
			const string __id = "registerListener.(Lcom/google/android/play/core/install/InstallStateUpdatedListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener is sent as a Java null. Otherwise the listener's existing handle
				// is used as it is.
				__args [0] = new JniArgumentValue ((listener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the listener wrapper alive until Java has received its handle, even if the
				// call throws.
				global::System.GC.KeepAlive (listener);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for SetBytesDownloaded overrides; the long in the Func type matches the J in the
		/// signature.
		/// </summary>
		static Delegate GetSetBytesDownloaded_JHandler ()
		{
			if (cb_setBytesDownloaded_J == null)
				cb_setBytesDownloaded_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_SetBytesDownloaded_J);
			return cb_setBytesDownloaded_J;
		}

		/// <summary>
		/// Receives the byte count as a 64-bit long directly from JNI; no conversion is needed.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetBytesDownloaded_J (IntPtr jnienv, IntPtr native__this, long bytesDownloaded)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetBytesDownloaded (bytesDownloaded);
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards the count to Java setBytesDownloaded. The value is passed as it is, with no
		/// range check in C#.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setBytesDownloaded", "(J)V", "GetSetBytesDownloaded_JHandler")]
		public virtual unsafe void SetBytesDownloaded (long bytesDownloaded)
		{
			const string __id = "setBytesDownloaded.(J)V";
			// One slot for the single long parameter declared by "(J)V".
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// For SetBytesDownloaded(1048576), slot 0 carries the 64-bit value 1048576, which Java
			// reads as a long because of the J in the signature.
			__args [0] = new JniArgumentValue (bytesDownloaded);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for overrides of SetClientVersionStalenessDays; the number arrives as an object
		/// reference, so the delegate takes an IntPtr.
		/// </summary>
		static Delegate GetSetClientVersionStalenessDays_Ljava_lang_Integer_Handler ()
		{
			if (cb_setClientVersionStalenessDays_Ljava_lang_Integer_ == null)
				cb_setClientVersionStalenessDays_Ljava_lang_Integer_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetClientVersionStalenessDays_Ljava_lang_Integer_);
			return cb_setClientVersionStalenessDays_Ljava_lang_Integer_;
		}

		/// <summary>
		/// The staleness value comes in as a reference to a java.lang.Integer, not as a primitive
		/// int.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetClientVersionStalenessDays_Ljava_lang_Integer_ (IntPtr jnienv, IntPtr native__this, IntPtr native_clientVersionStaleness)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the Integer without taking ownership. A Java null stays null, so an override
			// must handle both cases.
			var clientVersionStaleness = global::Java.Lang.Object.GetObject<global::Java.Lang.Integer> (native_clientVersionStaleness, JniHandleOwnership.DoNotTransfer);
			__this.SetClientVersionStalenessDays (clientVersionStaleness);
		}
#pragma warning restore 0169

		/// <summary>
		/// Takes a boxed Java Integer because the Java parameter type allows null. new
		/// Java.Lang.Integer(7) sends the boxed 7; null sends a Java null.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setClientVersionStalenessDays", "(Ljava/lang/Integer;)V", "GetSetClientVersionStalenessDays_Ljava_lang_Integer_Handler")]
		public virtual unsafe void SetClientVersionStalenessDays (global::Java.Lang.Integer clientVersionStaleness)
		{
			const string __id = "setClientVersionStalenessDays.(Ljava/lang/Integer;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null value becomes IntPtr.Zero (Java null) and not the number 0.
				__args [0] = new JniArgumentValue ((clientVersionStaleness == null) ? IntPtr.Zero : ((global::Java.Lang.Object) clientVersionStaleness).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the Integer wrapper alive until Java has read its handle.
				global::System.GC.KeepAlive (clientVersionStaleness);
			}
		}

#pragma warning disable 0169
		static Delegate GetSetInstallErrorCode_IHandler ()
		{
			if (cb_setInstallErrorCode_I == null)
				cb_setInstallErrorCode_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetInstallErrorCode_I);
			return cb_setInstallErrorCode_I;
		}

		/// <summary>
		/// The error code arrives as a plain 32-bit int from JNI.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetInstallErrorCode_I (IntPtr jnienv, IntPtr native__this, int installErrorCode)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetInstallErrorCode (installErrorCode);
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards the code to Java setInstallErrorCode as it is; C# does not check which values
		/// are meaningful.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setInstallErrorCode", "(I)V", "GetSetInstallErrorCode_IHandler")]
		public virtual unsafe void SetInstallErrorCode (int installErrorCode)
		{
			const string __id = "setInstallErrorCode.(I)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// For SetInstallErrorCode(5), slot 0 holds the int 5 that "(I)V" expects.
			__args [0] = new JniArgumentValue (installErrorCode);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for SetTotalBytesToDownload overrides, taking a long like the bytes-downloaded
		/// handler.
		/// </summary>
		static Delegate GetSetTotalBytesToDownload_JHandler ()
		{
			if (cb_setTotalBytesToDownload_J == null)
				cb_setTotalBytesToDownload_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_SetTotalBytesToDownload_J);
			return cb_setTotalBytesToDownload_J;
		}

		/// <summary>
		/// Callback that passes the total size to the managed override.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetTotalBytesToDownload_J (IntPtr jnienv, IntPtr native__this, long totalBytesToDownload)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetTotalBytesToDownload (totalBytesToDownload);
		}
#pragma warning restore 0169

		/// <summary>
		/// Sends the total to Java setTotalBytesToDownload. It is a separate value from the one set
		/// by SetBytesDownloaded; this code does not compare the two.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setTotalBytesToDownload", "(J)V", "GetSetTotalBytesToDownload_JHandler")]
		public virtual unsafe void SetTotalBytesToDownload (long totalBytesToDownload)
		{
			const string __id = "setTotalBytesToDownload.(J)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// For SetTotalBytesToDownload(2097152), slot 0 carries 2097152 as a 64-bit long.
			__args [0] = new JniArgumentValue (totalBytesToDownload);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for the one-argument SetUpdateAvailable. Each overload has its own handler and
		/// cb_ field, so overriding one does not reroute the other.
		/// </summary>
		static Delegate GetSetUpdateAvailable_IHandler ()
		{
			if (cb_setUpdateAvailable_I == null)
				cb_setUpdateAvailable_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetUpdateAvailable_I);
			return cb_setUpdateAvailable_I;
		}

		/// <summary>
		/// Callback for overrides of the "(I)V" overload, receiving only the version code.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetUpdateAvailable_I (IntPtr jnienv, IntPtr native__this, int availableVersionCode)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetUpdateAvailable (availableVersionCode);
		}
#pragma warning restore 0169

		/// <summary>
		/// One-argument overload: sends only the version code to Java setUpdateAvailable(int).
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setUpdateAvailable", "(I)V", "GetSetUpdateAvailable_IHandler")]
		public virtual unsafe void SetUpdateAvailable (int availableVersionCode)
		{
			const string __id = "setUpdateAvailable.(I)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// For SetUpdateAvailable(42), slot 0 carries 42.
			__args [0] = new JniArgumentValue (availableVersionCode);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for the two-argument SetUpdateAvailable; its Action type lists two ints after
		/// env and this.
		/// </summary>
		static Delegate GetSetUpdateAvailable_IIHandler ()
		{
			if (cb_setUpdateAvailable_II == null)
				cb_setUpdateAvailable_II = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, int>) n_SetUpdateAvailable_II);
			return cb_setUpdateAvailable_II;
		}

		/// <summary>
		/// Receives both ints in the order of the Java signature (II)V.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetUpdateAvailable_II (IntPtr jnienv, IntPtr native__this, int availableVersionCode, int appUpdateType)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetUpdateAvailable (availableVersionCode, appUpdateType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Two-argument overload that also passes an update type. Java selects the method by the
		/// "(II)V" signature in the id.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setUpdateAvailable", "(II)V", "GetSetUpdateAvailable_IIHandler")]
		public virtual unsafe void SetUpdateAvailable (int availableVersionCode, int appUpdateType)
		{
			const string __id = "setUpdateAvailable.(II)V";
			// Two slots, filled in parameter order. SetUpdateAvailable(42, 1) puts 42 in slot 0
			// and 1 in slot 1; swapping them would pass the values to the wrong Java parameters.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (availableVersionCode);
			__args [1] = new JniArgumentValue (appUpdateType);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached delegate for overrides of SetUpdateNotAvailable.
		/// </summary>
		static Delegate GetSetUpdateNotAvailableHandler ()
		{
			if (cb_setUpdateNotAvailable == null)
				cb_setUpdateNotAvailable = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_SetUpdateNotAvailable);
			return cb_setUpdateNotAvailable;
		}

		/// <summary>
		/// Callback for a managed SetUpdateNotAvailable override; it takes no extra arguments.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetUpdateNotAvailable (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetUpdateNotAvailable ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java setUpdateNotAvailable() with no arguments.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setUpdateNotAvailable", "()V", "GetSetUpdateNotAvailableHandler")]
		public virtual unsafe void SetUpdateNotAvailable ()
		{
			const string __id = "setUpdateNotAvailable.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for SetUpdatePriority overrides, taking one int.
		/// </summary>
		static Delegate GetSetUpdatePriority_IHandler ()
		{
			if (cb_setUpdatePriority_I == null)
				cb_setUpdatePriority_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetUpdatePriority_I);
			return cb_setUpdatePriority_I;
		}

		/// <summary>
		/// The priority arrives as a raw int from JNI.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_SetUpdatePriority_I (IntPtr jnienv, IntPtr native__this, int updatePriority)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetUpdatePriority (updatePriority);
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards the priority to Java setUpdatePriority. C# applies no range check; any limits
		/// are up to the Java side.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("setUpdatePriority", "(I)V", "GetSetUpdatePriority_IHandler")]
		public virtual unsafe void SetUpdatePriority (int updatePriority)
		{
			const string __id = "setUpdatePriority.(I)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// For SetUpdatePriority(4), slot 0 holds 4, matching "(I)V".
			__args [0] = new JniArgumentValue (updatePriority);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.play.core.appupdate.testing']/class[@name='FakeAppUpdateManager']/method[@name='startUpdateFlow' and count(parameter)=3 and parameter[1][@type='com.google.android.play.core.appupdate.AppUpdateInfo'] and parameter[2][@type='android.app.Activity'] and parameter[3][@type='com.google.android.play.core.appupdate.AppUpdateOptions']]"
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("startUpdateFlow", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Landroid/app/Activity;Lcom/google/android/play/core/appupdate/AppUpdateOptions;)Lcom/google/android/play/core/tasks/Task;", "")]
		public unsafe global::Com.Google.Android.Play.Core.Tasks.Task StartUpdateFlow (global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo p0, global::Android.App.Activity p1, global::Com.Google.Android.Play.Core.Appupdate.AppUpdateOptions p2)
		{
			// Not virtual, and Register names no handler, so a managed subclass cannot intercept
			// Java calls to startUpdateFlow. Each null argument is sent as a Java null.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				// The nonvirtual invoker runs this class's own Java implementation, even when the
				// instance belongs to a Java subclass that overrides it.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("startUpdateFlow.(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Landroid/app/Activity;Lcom/google/android/play/core/appupdate/AppUpdateOptions;)Lcom/google/android/play/core/tasks/Task;", this, __args);
				// Wraps the returned Task and takes over its local reference.
				return global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps all three argument wrappers reachable until the call has finished, so none
				// of their handles is released early.
				global::System.GC.KeepAlive (p0);
				global::System.GC.KeepAlive (p1);
				global::System.GC.KeepAlive (p2);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.play.core.appupdate.testing']/class[@name='FakeAppUpdateManager']/method[@name='startUpdateFlowForResult' and count(parameter)=4 and parameter[1][@type='com.google.android.play.core.appupdate.AppUpdateInfo'] and parameter[2][@type='android.app.Activity'] and parameter[3][@type='com.google.android.play.core.appupdate.AppUpdateOptions'] and parameter[4][@type='int']]"
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Landroid/app/Activity;Lcom/google/android/play/core/appupdate/AppUpdateOptions;I)Z", "")]
		public unsafe bool StartUpdateFlowForResult (global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo p0, global::Android.App.Activity p1, global::Com.Google.Android.Play.Core.Appupdate.AppUpdateOptions p2, int p3)
		{
			// Overload taking an Activity, options and an int. Like StartUpdateFlow it is
			// non-virtual, so Java never routes this signature to managed code.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				__args [3] = new JniArgumentValue (p3);
				// Calls the Java implementation directly and returns its boolean result unchanged.
				var __rm = _members.InstanceMethods.InvokeNonvirtualBooleanMethod ("startUpdateFlowForResult.(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Landroid/app/Activity;Lcom/google/android/play/core/appupdate/AppUpdateOptions;I)Z", this, __args);
				return __rm;
			} finally {
				// Only the three reference arguments need keeping alive; p3 was copied into __args
				// by value.
				global::System.GC.KeepAlive (p0);
				global::System.GC.KeepAlive (p1);
				global::System.GC.KeepAlive (p2);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.play.core.appupdate.testing']/class[@name='FakeAppUpdateManager']/method[@name='startUpdateFlowForResult' and count(parameter)=4 and parameter[1][@type='com.google.android.play.core.appupdate.AppUpdateInfo'] and parameter[2][@type='com.google.android.play.core.common.IntentSenderForResultStarter'] and parameter[3][@type='com.google.android.play.core.appupdate.AppUpdateOptions'] and parameter[4][@type='int']]"
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Lcom/google/android/play/core/common/IntentSenderForResultStarter;Lcom/google/android/play/core/appupdate/AppUpdateOptions;I)Z", "")]
		public unsafe bool StartUpdateFlowForResult (global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo p0, global::Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarter p1, global::Com.Google.Android.Play.Core.Appupdate.AppUpdateOptions p2, int p3)
		{
			// Same as the Activity overload, but takes an IIntentSenderForResultStarter. C# picks
			// between the two by the static type of p1.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// The cast requires p1 to be a Java-bound object. An interface implementation that
				// is not a Java.Lang.Object throws here before any JNI call.
				__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				__args [3] = new JniArgumentValue (p3);
				// Calls this class's Java implementation for this signature directly, without
				// virtual dispatch.
				var __rm = _members.InstanceMethods.InvokeNonvirtualBooleanMethod ("startUpdateFlowForResult.(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Lcom/google/android/play/core/common/IntentSenderForResultStarter;Lcom/google/android/play/core/appupdate/AppUpdateOptions;I)Z", this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (p0);
				global::System.GC.KeepAlive (p1);
				global::System.GC.KeepAlive (p2);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for the virtual (AppUpdateInfo, int, Activity, int) overload. The Func
		/// parameters follow env, this, info, int, activity, int, with a bool result.
		/// </summary>
		static Delegate GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_IHandler ()
		{
			if (cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_I == null)
				cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int, IntPtr, int, bool>) n_StartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_I);
			return cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_I;
		}

		/// <summary>
		/// The Java signature puts an int between the two references, so the parameters arrive as
		/// appUpdateInfo, p1, native_p2, appUpdateType.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static bool n_StartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_I (IntPtr jnienv, IntPtr native__this, IntPtr native_appUpdateInfo, int p1, IntPtr native_p2, int appUpdateType)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the info reference without owning it; null stays null.
			var appUpdateInfo = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo> (native_appUpdateInfo, JniHandleOwnership.DoNotTransfer);
			// Wraps the Activity reference the same way before the managed override runs.
			var p2 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p2, JniHandleOwnership.DoNotTransfer);
			// Overload resolution picks the virtual Activity overload here because the int sits in
			// second place.
			return __this.StartUpdateFlowForResult (appUpdateInfo, p1, p2, appUpdateType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Virtual overload with the int second: (info, 5, activity, 1) selects it, while (info,
		/// activity, options, 1) selects the non-virtual overload above.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;ILandroid/app/Activity;I)Z", "GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_IHandler")]
		public virtual unsafe bool StartUpdateFlowForResult (global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo appUpdateInfo, int p1, global::Android.App.Activity p2, int appUpdateType)
		{
			const string __id = "startUpdateFlowForResult.(Lcom/google/android/play/core/appupdate/AppUpdateInfo;ILandroid/app/Activity;I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((appUpdateInfo == null) ? IntPtr.Zero : ((global::Java.Lang.Object) appUpdateInfo).Handle);
				// The plain int p1 goes into slot 1, between the two references, as the signature
				// requires.
				__args [1] = new JniArgumentValue (p1);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				__args [3] = new JniArgumentValue (appUpdateType);
				// Virtual dispatch, so a Java subclass override of this exact signature runs.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				// Keeps the two reference wrappers alive; the ints need nothing because they were
				// copied into the buffer.
				global::System.GC.KeepAlive (appUpdateInfo);
				global::System.GC.KeepAlive (p2);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for the virtual overload that takes IntentSenderForResultStarter. It has the
		/// same delegate shape as the Activity version and a separate cache field.
		/// </summary>
		static Delegate GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_IHandler ()
		{
			if (cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_I == null)
				cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int, IntPtr, int, bool>) n_StartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_I);
			return cb_startUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_I;
		}

		/// <summary>
		/// Callback for that overload; the third reference is the intent sender starter, not an
		/// Activity.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static bool n_StartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_I (IntPtr jnienv, IntPtr native__this, IntPtr native_appUpdateInfo, int p1, IntPtr native_p2, int appUpdateType)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var appUpdateInfo = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo> (native_appUpdateInfo, JniHandleOwnership.DoNotTransfer);
			// Wraps native_p2 as the starter interface without taking ownership.
			var p2 = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarter> (native_p2, JniHandleOwnership.DoNotTransfer);
			return __this.StartUpdateFlowForResult (appUpdateInfo, p1, p2, appUpdateType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Virtual counterpart that takes the starter. Like its siblings, it returns Java's boolean
		/// unchanged.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;ILcom/google/android/play/core/common/IntentSenderForResultStarter;I)Z", "GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_IHandler")]
		public virtual unsafe bool StartUpdateFlowForResult (global::Com.Google.Android.Play.Core.Appupdate.AppUpdateInfo appUpdateInfo, int p1, global::Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarter p2, int appUpdateType)
		{
			const string __id = "startUpdateFlowForResult.(Lcom/google/android/play/core/appupdate/AppUpdateInfo;ILcom/google/android/play/core/common/IntentSenderForResultStarter;I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((appUpdateInfo == null) ? IntPtr.Zero : ((global::Java.Lang.Object) appUpdateInfo).Handle);
				__args [1] = new JniArgumentValue (p1);
				// A null starter becomes a Java null. Otherwise the starter must be a
				// Java.Lang.Object, or the cast throws.
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				__args [3] = new JniArgumentValue (appUpdateType);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				// Keeps the info and starter wrappers alive until the call returns.
				global::System.GC.KeepAlive (appUpdateInfo);
				global::System.GC.KeepAlive (p2);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Handler for UnregisterListener overrides; it has the same shape as the register handler.
		/// </summary>
		static Delegate GetUnregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_Handler ()
		{
			if (cb_unregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_ == null)
				cb_unregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_UnregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_);
			return cb_unregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_;
		}

		/// <summary>
		/// Receives the listener to remove as a JNI reference.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_UnregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps that reference without ownership; the override sees null if Java passed null.
			var listener = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Install.IInstallStateUpdatedListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			__this.UnregisterListener (listener);
		}
#pragma warning restore 0169

		/// <summary>
		/// Passes the listener to Java unregisterListener. The same Java.Lang.Object cast rule
		/// applies as in RegisterListener.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("unregisterListener", "(Lcom/google/android/play/core/install/InstallStateUpdatedListener;)V", "GetUnregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_Handler")]
		public virtual unsafe void UnregisterListener (global::Com.Google.Android.Play.Core.Install.IInstallStateUpdatedListener listener)
		{
			const string __id = "unregisterListener.(Lcom/google/android/play/core/install/InstallStateUpdatedListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener is sent as a Java null.
				__args [0] = new JniArgumentValue ((listener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the listener wrapper alive through the call.
				global::System.GC.KeepAlive (listener);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached delegate for overrides of UserAcceptsUpdate.
		/// </summary>
		static Delegate GetUserAcceptsUpdateHandler ()
		{
			if (cb_userAcceptsUpdate == null)
				cb_userAcceptsUpdate = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_UserAcceptsUpdate);
			return cb_userAcceptsUpdate;
		}

		/// <summary>
		/// Callback that runs a managed UserAcceptsUpdate override.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_UserAcceptsUpdate (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UserAcceptsUpdate ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java userAcceptsUpdate() with no arguments.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("userAcceptsUpdate", "()V", "GetUserAcceptsUpdateHandler")]
		public virtual unsafe void UserAcceptsUpdate ()
		{
			const string __id = "userAcceptsUpdate.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached delegate for overrides of UserCancelsDownload.
		/// </summary>
		static Delegate GetUserCancelsDownloadHandler ()
		{
			if (cb_userCancelsDownload == null)
				cb_userCancelsDownload = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_UserCancelsDownload);
			return cb_userCancelsDownload;
		}

		/// <summary>
		/// Callback that lets Java reach an overridden UserCancelsDownload.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_UserCancelsDownload (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UserCancelsDownload ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java userCancelsDownload(); the C# side only forwards the call.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("userCancelsDownload", "()V", "GetUserCancelsDownloadHandler")]
		public virtual unsafe void UserCancelsDownload ()
		{
			const string __id = "userCancelsDownload.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached delegate for overrides of UserRejectsUpdate.
		/// </summary>
		static Delegate GetUserRejectsUpdateHandler ()
		{
			if (cb_userRejectsUpdate == null)
				cb_userRejectsUpdate = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_UserRejectsUpdate);
			return cb_userRejectsUpdate;
		}

		/// <summary>
		/// Callback that runs a managed UserRejectsUpdate override.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		static void n_UserRejectsUpdate (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Appupdate.Testing.FakeAppUpdateManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UserRejectsUpdate ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls Java userRejectsUpdate() with no arguments and no result.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The type is preserved.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "The type is preserved.")]
		[global::Android.Runtime.Register ("userRejectsUpdate", "()V", "GetUserRejectsUpdateHandler")]
		public virtual unsafe void UserRejectsUpdate ()
		{
			const string __id = "userRejectsUpdate.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		/// <summary>
		/// The static member table, created once when the type initializes, from the Java class
		/// name and the managed type. Every Invoke call above looks up its Java method through it
		/// by id string, and class_ref and the threshold members read from it, so all instances
		/// share one table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/play/core/appupdate/testing/FakeAppUpdateManager", typeof (FakeAppUpdateManager));
	}
}
