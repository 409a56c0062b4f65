/*
 * Keeps orders in sync with the server in the background and receives device location updates.
 * After boot, BootCompleted calls SyncService.DefineJob, which schedules a persisted JobScheduler
 * job. When the job runs, SyncService uploads every order that is neither a draft nor synced. It
 * then marks each order the server returns as synced. If the system stops the job early while
 * unsynced orders remain, OnStopJob schedules it again. The two location receivers turn a
 * broadcast into a Position and pass it to LocationUpdate, and RoamingService is a sticky, unbound
 * service with no work of its own.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Locations;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CRM.Repositories;
using Plugin.Geolocator.Abstractions;
using CRM.CrossDevice;
using CRM.Extensions;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Xamarin.Essentials;
using Permissions = Xamarin.Essentials.Permissions;

namespace CRM.Droid
{
    /// <summary>
    /// Runs on boot to schedule the sync job again, because nothing else restarts the job chain
    /// after a reboot. Any exception is swallowed so the receiver returns normally.
    /// </summary>
    [BroadcastReceiver(Name = "in.live.BootCompleted", Enabled = true, DirectBootAware = true, Exported = true)]
    [IntentFilter(new string[] { Intent.ActionBootCompleted })]
    public class BootCompleted : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                SyncService.DefineJob(context);
            }
            catch (Exception e)
            {
            }
        }
    }

    [BroadcastReceiver(Name = "in.live.PeriodicLocationUpdate", Enabled = true, DirectBootAware = true)]
    public class PeriodicLocationUpdate : BroadcastReceiver
    {
        /// <summary>
        /// Uses the current device position only when permission and location services allow it,
        /// and otherwise does nothing.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            // OnReceive returns before this task completes, so the permission check and position
            // lookup run after the broadcast is already finished.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Only the when-in-use location permission is checked, and a missing grant
                    // ends the task without a lookup.
                    var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                    if (status != PermissionStatus.Granted)
                        return;

                    // With location services off there is no fallback, and no update is made.
                    if (CrossGeolocator.Current.IsGeolocationEnabled)
                    {
                        var position = await CrossGeolocator.Current.GetPositionAsync();

                        new LocationUpdate().Update(position);
                    }
                }
                catch (Exception e)
                {
                }
            });
        }
    }

    [BroadcastReceiver(Name = "in.live.LocationChange", Enabled = true)]
    public class LocationChange : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    Position position = null;

                    // Expects an Android Location under the extra key "location". When one is
                    // present it is converted without a new lookup, and when it is absent a fresh
                    // fix is requested.
                    var location = (Android.Locations.Location)intent.Extras.Get("location");

                    if (location != null)
                    {
                        position = Plugin.Geolocator.GeolocationUtils.ToPosition(location);
                    }
                    else
                    {
                        position = await CrossGeolocator.Current.GetPositionAsync();
                    }

                    new LocationUpdate().Update(position);
                }
                catch (Exception e)
                {
                }
            });
        }
    }

    /// <summary>
    /// Stores the last position passed to this instance and ignores an update whose latitude and
    /// longitude both exactly equal the stored ones.
    /// </summary>
    public class LocationUpdate
    {
        private Plugin.Geolocator.Abstractions.Position currentPosition;

        public void Update(Position position)
        {
            // For example, stored 52.1, 4.3 and new 52.1, 4.3 returns early, while new 52.1000001,
            // 4.3 differs and replaces the stored position.
            if (currentPosition != null && currentPosition.Latitude == position.Latitude && currentPosition.Longitude == position.Longitude)
                return;

            currentPosition = position;
        }
    }

    [Service(DirectBootAware = true, Exported = true, Enabled = true)]
    public class RoamingService : Service
    {
        public override void OnCreate()
        {
            base.OnCreate();
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Sticky asks Android to recreate the service after it is killed for memory.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means clients cannot bind to this service.
            return null;
        }
    }

    [Service(Enabled = true, Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class SyncService : JobService
    {
        /// <summary>
        /// Returns true because the upload continues on a background task. JobFinished with false
        /// then tells the scheduler the work is done and needs no retry.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParameters)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (CRMApp.db == null)
                        return;

                    // Selects finished orders not yet uploaded, so drafts are never sent.
                    var result = await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == false);

                    if (result != null && result.Count() > 0)
                    {
                        var list = result.Select(x => x.ToOrderModel()).ToList();
                        // The whole batch is sent in one call with the current user's credentials,
                        // and the response lists the orders the server accepted.
                        var updates = await OrderApi.UpdateOrder(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.UserKind, list);

                        if (updates != null && updates.Count > 0)
                        {
                            foreach (var item in updates)
                            {
                                // Each returned item is matched to a local order by UniqueId. An
                                // order absent from the response keeps Sync false and is sent
                                // again on the next run.
                                var order = (await CRMApp.db.Orders.QueryAsync(x => x.UniqueId == item.UniqueId)).FirstOrDefault();

                                if (order != null)
                                {
                                    // The order number comes from the server, and setting Sync
                                    // excludes the order from later queries.
                                    order.OrderNumber = item.OrderNumber;
                                    order.Sync = true;
                                    order.SyncOn = DateTime.Now;

                                    await CRMApp.db.Orders.UpdateAsync(order);
                                }
                            }
                        }
                    }

                    this.JobFinished(jobParameters, false);
                }
                catch (Exception e)
                {
                }
            });

            return true;
        }

        /// <summary>
        /// Called when the system stops the job early. It returns false so the scheduler does not
        /// retry on its own, and it reschedules through DefineJob only if unsynced orders remain.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParameters)
        {
            Task.Run(async () =>
            {
                if (CRMApp.db == null)
                    return;

                var result = await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == false);

                if (result != null && result.Any())
                {
                    DefineJob(BaseContext);
                }
            });

            return false;
        }

        public static void DefineJob(Context context)
        {
            const int INTERVAL = 60000;
            const int DISPATCHING_TIME_DELTA = 15;
            // The job may start after INTERVAL, which is 60000 ms or 60 s, and must run by
            // DEADLINE, which is 60000 + 15 = 60015 ms.
            const int DEADLINE = INTERVAL + DISPATCHING_TIME_DELTA;

            var scheduler = (JobScheduler)context.GetSystemService(JobSchedulerService);
            var component = new ComponentName(context, Java.Lang.Class.FromType(typeof(SyncService)));
            // Job id 1 is fixed, so scheduling again replaces any pending sync job instead of
            // adding a second one.
            var job = new JobInfo.Builder(1, component)
                               .SetMinimumLatency(INTERVAL)
                               .SetOverrideDeadline(DEADLINE)
                               .SetRequiredNetworkType(NetworkType.Any)
                               .SetPersisted(true)
                               .Build();

            scheduler.Schedule(job);
        }
    }
}
