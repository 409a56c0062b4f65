// Stand-in for Mono.Android's Android.App.Job: the job scheduler runs a job of the app after the delay it asks
// for, on the main loop, once the phone has a network if the job wants one (at the latest at its deadline).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.App.Job
{
    public enum NetworkType { None = 0, Any = 1, Unmetered = 2 }

    public sealed class JobInfo : Java.Lang.Object
    {
        JobInfo() { }
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public long MinLatencyMillis { get; private set; }
        public long MaxExecutionDelayMillis { get; private set; }
        public NetworkType NetworkType { get; private set; }
        public bool IsPersisted { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly JobInfo job = new JobInfo();
            public Builder(int jobId, ComponentName jobService) { job.Id = jobId; job.Service = jobService; job.MaxExecutionDelayMillis = -1; }
            public Builder SetMinimumLatency(long minLatencyMillis) { job.MinLatencyMillis = minLatencyMillis; return this; }
            public Builder SetOverrideDeadline(long maxExecutionDelayMillis) { job.MaxExecutionDelayMillis = maxExecutionDelayMillis; return this; }
            public Builder SetRequiredNetworkType(NetworkType networkType) { job.NetworkType = networkType; return this; }
            public Builder SetPersisted(bool isPersisted) { job.IsPersisted = isPersisted; return this; }
            /// <summary>
            /// Build returns the builder's own JobInfo, so later setter calls change jobs already
            /// built; Android makes a new one on each call.
            /// </summary>
            public JobInfo Build() => job;
        }
    }

    public sealed class JobParameters : Java.Lang.Object
    {
        internal JobParameters(JobInfo job) { Job = job; }
        internal JobInfo Job { get; }
        internal bool Finished { get; set; }
    }

    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        readonly Dictionary<int, long> scheduled = new Dictionary<int, long>();
        long lastScheduling;

        internal JobScheduler() { }

        /// <summary>Schedules the job; one scheduled earlier with the same id and not yet run is replaced.</summary>
        public virtual int Schedule(JobInfo job)
        {
            long scheduling;
            lock (scheduled) scheduled[job.Id] = scheduling = ++lastScheduling;
            var deadline = job.MaxExecutionDelayMillis < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(job.MaxExecutionDelayMillis);
            MainLoop.Post(() => Due(job, scheduling, deadline), TimeSpan.FromMilliseconds(job.MinLatencyMillis));
            return ResultSuccess;
        }

        void Due(JobInfo job, long scheduling, DateTime deadline)
        {
            lock (scheduled) if (!scheduled.TryGetValue(job.Id, out var current) || current != scheduling) return;
            if (job.NetworkType != NetworkType.None && !Phone.Online && DateTime.UtcNow < deadline)
            {
                MainLoop.Post(() => Due(job, scheduling, deadline), TimeSpan.FromSeconds(1));
                return;
            }
            lock (scheduled) scheduled.Remove(job.Id);
            var service = (JobService)Activator.CreateInstance(job.Service.Type);
            service.Scheduler = this;
            service.OnCreate();
            var parameters = new JobParameters(job);
            // OnStopJob is never called here, not even when the network drops while the job runs,
            // unlike Android.
            if (!service.OnStartJob(parameters)) service.Finish(parameters, false);
        }

        internal void Finished(JobService service, JobParameters parameters, bool wantsReschedule)
        {
            service.OnDestroy();
            if (wantsReschedule) Schedule(parameters.Job);
        }
    }

    public abstract class JobService : Service
    {
        internal JobScheduler Scheduler;

        public JobService() { }

        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        public sealed override IBinder OnBind(Intent intent) => null;

        /// <summary>The job's work is done; it may be called from any thread.</summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) => MainLoop.Post(() => Finish(@params, wantsReschedule));

        internal void Finish(JobParameters parameters, bool wantsReschedule)
        {
            if (parameters.Finished) return;
            parameters.Finished = true;
            Scheduler?.Finished(this, parameters, wantsReschedule);
        }
    }
}
