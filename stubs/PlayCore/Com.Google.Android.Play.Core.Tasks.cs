// Stand-in for Play Core's Tasks: a task that ends with a result; its success listeners are called on the main thread.
using System.Collections.Generic;
using StandIn;

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener : global::Android.Runtime.IJavaObject
    {
        void OnSuccess(global::Java.Lang.Object result);
    }

    public abstract class Task : global::Java.Lang.Object
    {
        public abstract Task AddOnSuccessListener(IOnSuccessListener listener);
    }

    internal sealed class ResultTask : Task
    {
        readonly List<IOnSuccessListener> listeners = new List<IOnSuccessListener>();
        global::Java.Lang.Object result;
        bool done;

        internal static ResultTask Succeeded(global::Java.Lang.Object result)
        {
            var task = new ResultTask();
            task.Succeed(result);
            return task;
        }

        internal void Succeed(global::Java.Lang.Object value)
        {
            IOnSuccessListener[] waiting;
            lock (listeners) { result = value; done = true; waiting = listeners.ToArray(); listeners.Clear(); }
            foreach (var l in waiting) MainLoop.Post(() => l.OnSuccess(value));
        }

        public override Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            lock (listeners)
                if (!done) { listeners.Add(listener); return this; }
            MainLoop.Post(() => listener.OnSuccess(result));
            return this;
        }
    }
}
