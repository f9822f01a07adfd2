/*
 * Wraps one CSCore audio endpoint so that volume, mute and session access can survive its COM
 * objects going stale. Every volume and mute access goes through WithRetry. On a first exception,
 * RefreshDevice rebuilds the device, endpoint volume and session manager from the stored Id, and
 * the action runs once more. A second exception raises DeviceDisconnect and returns a default.
 * Volume writes are coalesced through nextVolume and a single background task. New sessions are
 * wrapped by AudioSession.BuildSession and raised through SessionAdded, with the notification
 * registered again on each refresh.
 */
using CSCore.CoreAudioAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace PritaNoService.Util.VolumeUtils
{
    public class AudioDevice : IAudioDevice, IDisposable
    {
        /// <summary>
        /// Tolerance for SetVolume's loop: it stops once the reported volume is within 0.002 of the
        /// target, for example a target of 0.5 and a reading of 0.5015.
        /// </summary>
        private const float VOLUME_THRESHOLD = 0.002f;

        public string Name { get; private set; }
        public string Id { get; private set; }
        public DataFlow DataFlow { get; private set; }

        public float Volume {
            get
            {
                // If the retry also fails, the getter returns 0 and DeviceDisconnect has already
                // fired.
                return WithRetry(() => endpointVolume.Volume);
            }
            set
            {
                // Returns at once. The value is clamped to 0..1, so 1.3 becomes 1 and -0.2 becomes
                // 0, and the background task applies it later.
                QueueVolumeChange(Clamp(value, 0, 1));
            }
        }

        public bool IsMuted {
            get
            {
                return WithRetry(() => endpointVolume.IsMuted);
            }
            set
            {
                // The lambda reads the endpointVolume field at each call, so a retry writes to the
                // refreshed object. After a second failure the mute state is left unchanged.
                WithRetry(() => endpointVolume.IsMuted = value);
            }
        }

        public event EventHandler<IAudioSession> SessionAdded;
        public event EventHandler<IAudioDevice> DeviceDisconnect;

        private IDeviceEnumerator deviceEnumerator;
        private MMDevice device;
        private IEndpointVolume endpointVolume;
        private AudioSessionManager2 sessionManager;
        private float nextVolume;
        private Task setVolumeTask = null;

        public AudioDevice(MMDevice device, IDeviceEnumerator deviceEnumerator)
        {
            this.device = device;
            this.deviceEnumerator = deviceEnumerator;
            // Both objects are created on a thread-pool thread, which is in the multithreaded
            // apartment by default. The constructor blocks until each exists, and any failure
            // arrives wrapped in an AggregateException.
            this.endpointVolume = Task.Run(() => deviceEnumerator.GetEndpointVolume(device)).Result;
            this.sessionManager = Task.Run(() => AudioSessionManager2.FromMMDevice(device)).Result;
            this.Name = device.FriendlyName;
            this.Id = device.DeviceID;
            this.DataFlow = device.DataFlow;
            // Registration happens inside the constructor, so SessionAdded can fire before a
            // caller has subscribed to it.
            SetupSessionNotifications();

        }

        /// <summary>
        /// Releases whichever device, endpoint volume and session manager are current; after a
        /// refresh these are the replacements built by RefreshDevice.
        /// </summary>
        public void Dispose()
        {
            if (!this.device.IsDisposed)
            {
                this.device.Dispose();
            }
            if (!this.endpointVolume.IsDisposed)
            {
                this.endpointVolume.Dispose();
            }
            if (!this.sessionManager.IsDisposed)
            {
                this.sessionManager.Dispose();
            }
        }

        public void UpdateInformation()
        {
            // The name is re-read from the current MMDevice, which may be the one RefreshDevice
            // put in place.
            if (!this.Name.Equals(this.device.FriendlyName))
            {
                this.Name = this.device.FriendlyName;
            }
        }

        public IEnumerable<IAudioSession> GetAudioSessions()
        {
            List<IAudioSession> audioSessions = new List<IAudioSession>();
            // Sessions for which BuildSession returns null are skipped, and the enumerator is
            // released once the list is built.
            using (var sessionEnumerator = sessionManager.GetSessionEnumerator())
            {
                foreach (AudioSessionControl session in sessionEnumerator)
                {
                    var sessionControl = AudioSession.BuildSession(session);
                    if (sessionControl != null)
                    {
                        audioSessions.Add(sessionControl);
                    }
                }
            }
            return audioSessions;
        }

        private void QueueVolumeChange(float volume)
        {
            this.nextVolume = volume;
            // Only one setter task runs at a time; while it runs, later calls just overwrite
            // nextVolume. Setting 0.2, 0.5 and 0.8 in quick succession ends with the device at
            // 0.8.
            if (setVolumeTask == null || setVolumeTask.IsCompleted)
            {
                this.setVolumeTask = Task.Run(SetVolume);
            }
        }

        private void SetVolume()
        {
            WithRetry(() => {
                // Each pass rereads both nextVolume and the device's volume, so the loop ends only
                // when the device reports a value within VOLUME_THRESHOLD of the latest target.
                while(Math.Abs(nextVolume - endpointVolume.Volume) > VOLUME_THRESHOLD)
                {
                    var toSet = nextVolume;
                    endpointVolume.Volume = Math.Max(0, Math.Min(toSet, 1));
                }
            });
        }

        /// <summary>
        /// The closures read the fields at call time, so the second attempt after RefreshDevice
        /// uses the new COM objects. Only one retry is made, and DeviceDisconnect passes this
        /// device as both sender and argument.
        /// </summary>
        private void WithRetry(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                try
                {
                    PritaNo.Logger.Write("Caught exception changing device setting. Retrying with refrehed device.");
                    PritaNo.Logger.Write(e.ToString());
                    RefreshDevice();
                    action();
                    return;
                }
                catch (Exception f)
                {
                    PritaNo.Logger.Write("Caught exception changing device setting after retry. Disconnecting.");
                    PritaNo.Logger.Write(f.ToString());
                    DeviceDisconnect?.Invoke(this, this);
                    return;
                }
            }
        }

        /// <summary>
        /// Same retry path as the Action form, returning false when the second attempt also fails.
        /// </summary>
        private bool WithRetry(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                try
                {
                    PritaNo.Logger.Write("Caught exception changing device setting. Retrying with refrehed device.");
                    PritaNo.Logger.Write(e.ToString());
                    RefreshDevice();
                    return action();
                }
                catch (Exception f)
                {
                    PritaNo.Logger.Write("Caught exception changing device setting after retry. Disconnecting.");
                    PritaNo.Logger.Write(f.ToString());
                    DeviceDisconnect?.Invoke(this, this);
                    return false;
                }
            }
        }

        /// <summary>
        /// Same retry path for float reads, returning 0 when the second attempt also fails; the
        /// Volume getter relies on this.
        /// </summary>
        private float WithRetry(Func<float> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                try
                {
                    PritaNo.Logger.Write("Caught exception changing device setting. Retrying with refrehed device.");
                    PritaNo.Logger.Write(e.ToString());
                    RefreshDevice();
                    return action();
                }
                catch (Exception f)
                {
                    PritaNo.Logger.Write("Caught exception changing device setting after retry. Disconnecting.");
                    PritaNo.Logger.Write(f.ToString());
                    DeviceDisconnect?.Invoke(this, this);
                    return 0;
                }
            }
        }

        private void RefreshDevice()
        {
            MMDevice oldDevice = device;
            IEndpointVolume oldEndpointVolume = endpointVolume;
            AudioSessionManager2 oldSessionManager = sessionManager;
            MMDevice newDevice = deviceEnumerator.GetMMDeviceById(Id);
            if(newDevice == null)
            {
                //Null can occur during a device swap, and should cause a retry
                throw new Exception("Failed to get device by Id: " + Id);
            }
            // The new objects are built and assigned before the old ones are released, and the
            // session notification is registered on the new session manager.
            device = newDevice;
            endpointVolume = deviceEnumerator.GetEndpointVolume(device);
            sessionManager = AudioSessionManager2.FromMMDevice(device);
            SetupSessionNotifications();
            // Errors while disposing the old set are swallowed, so a refresh that gets this far
            // still succeeds and the retried action runs.
            try
            {
                if (!oldDevice.IsDisposed)
                {
                    oldDevice.Dispose();
                }
                if (!oldEndpointVolume.IsDisposed)
                {
                    oldEndpointVolume.Dispose();
                }
                if (!oldSessionManager.IsDisposed)
                {
                    oldSessionManager.Dispose();
                }
            }
            catch (Exception e)
            {
                //Do nothing if this occurs
            }
        }

        private void SetupSessionNotifications()
        {
            // Each call builds a fresh notification object; sessions for which BuildSession
            // returns null are not reported.
            AudioSessionNotification sessionNotification = new AudioSessionNotification();
            sessionNotification.SessionCreated += (object obj, SessionCreatedEventArgs createdArgs) =>
            {
                var session = AudioSession.BuildSession(createdArgs.NewSession);
                if (session != null)
                {
                    SessionAdded?.Invoke(this, session);
                }
            };
            RegisterSessionNotification(sessionManager, sessionNotification);
        }

        private void RegisterSessionNotification(AudioSessionManager2 audioSessionManager2, IAudioSessionNotification audioSessionNotification)
        {
            // Registration runs in the multithreaded apartment: on the calling thread if it is
            // already MTA, otherwise on a thread-pool thread.
            RunInMTAThread(() =>
            {
                audioSessionManager2.RegisterSessionNotificationNative(audioSessionNotification);
            });
            // The session list is read once right after registration; the result is not used here,
            // so the list and its sessions are released again.
            using (var sessionEnumerator = audioSessionManager2.GetSessionEnumerator())
            {
                foreach (var session in sessionEnumerator.ToArray())
                {
                    session.Dispose();
                }
            }
        }

        private void RunInMTAThread(Action action)
        {
            // Already in the MTA, so the action runs inline with no thread switch.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                action();
                return;
            }

            using (var waitHandle = new ManualResetEvent(false))
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        // Set in finally so the waiting thread is released even if the action
                        // throws.
                        waitHandle.Set();
                    }
                });
                // Blocks the caller until the pool thread has finished the action.
                waitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Checks the lower bound first, then the upper. For example, Clamp(1.3f, 0, 1) returns 1
        /// and Clamp(0.4f, 0, 1) returns 0.4.
        /// </summary>
        private T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}
