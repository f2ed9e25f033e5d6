/*
 * Watches one drive letter through a WMI event query and raises DiskSpaceChangedEvent with the
 * drive and its current free space when a modification to that volume meets the threshold
 * condition. The constructor starts the watcher. If starting fails, it only logs, and the object
 * stays inactive and never raises events. Dispose uses an atomic flag so that unsubscribing and
 * stopping happen at most once, and only after a successful start. The watcher itself is disposed
 * every time.
 */
using Google.Draroro.Utils;
using Google.Play.Games.Logging;
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace Google.Draroro.HardwareInfo
{
    public sealed class DiskSpaceEventNotifier : IDisposable
    {
        public enum Comparison
        {
            MoreThan,
            LessThan
        }

        public sealed class DiskSpaceChangedEventArgs : EventArgs
        {
            public DiskSpaceChangedEventArgs(string driveLetter, ulong freeSpace)
            {
                DriveLetter = driveLetter;
                FreeSpace = freeSpace;
            }

            public string DriveLetter { get; }

            public ulong FreeSpace { get; }
        }

        public event EventHandler<DiskSpaceChangedEventArgs> DiskSpaceChangedEvent;

        private static readonly Logger _log = Logger.ForEnclosingType();
        private readonly string _driveLetter;
        private readonly ManagementEventWatcher _eventWatcher;
        /// <summary>
        /// Set only after Start succeeds. Dispose reads it to decide whether there is anything to
        /// stop.
        /// </summary>
        private AtomicBoolean _eventWatcherActive;

        public DiskSpaceEventNotifier(string driveLetter, Comparison comparison, ulong freeSpaceThreshold)
        {
            _driveLetter = Require.NotNull(driveLetter, null);
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not itself doubled. A plain letter such as "D" passes through
            // unchanged.
            string escapedDriveLetter = driveLetter.Replace("\\", "\\\\").Replace("'", "\\'");

            // Build the WQL expression from the provided parameters
            string queryString =
                "SELECT * FROM __InstanceModificationEvent " +
                $"WITHIN 30 WHERE TargetInstance isa 'Win32_Volume' " +
                $"AND TargetInstance.DriveLetter = '{escapedDriveLetter}:' " +
                $"AND TargetInstance.FreeSpace {(comparison == Comparison.MoreThan ? '>' : '<')} " +
                $"{freeSpaceThreshold}";
            // WITHIN 30 makes WMI poll for volume changes every 30 seconds. A ":" is appended to
            // the letter, so callers pass the bare letter.
            _eventWatcher = new ManagementEventWatcher(queryString);
            try
            {
                _eventWatcher.Start();
                _eventWatcher.EventArrived += OnEventArrived;
                // Reached only when Start did not throw. After a failure the flag stays false, and
                // Dispose skips Stop.
                _eventWatcherActive.GetAndSet(true);
            }
            catch (ManagementException ex)
            {
                _log.Warn($"Could not start disk space monitoring notifier. exception: {ex:full}");
            }
            catch (COMException ex)
            {
                _log.Warn($"Could not start disk space monitoring notifier. exception: {ex:full}");
            }
        }

        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent["TargetInstance"] is ManagementBaseObject mbo)
            {
                // The handler runs on a thread that WMI delivers the event on, not on the thread
                // that built the notifier.
                DiskSpaceChangedEventArgs args = new DiskSpaceChangedEventArgs(_driveLetter, (ulong)mbo["FreeSpace"]);
                DiskSpaceChangedEvent?.Invoke(this, args);
            }
        }

        public void Dispose()
        {
            // GetAndSet returns the previous value. A second Dispose therefore sees false and does
            // not unsubscribe or stop again.
            if (_eventWatcherActive.GetAndSet(false))
            {
                _eventWatcher.EventArrived -= OnEventArrived;
                try
                {
                    _eventWatcher.Stop();
                }
                catch (COMException ex)
                {
                    _log.Warn($"Could not stop disk space monitoring notifier. exception: {ex:full}");
                }
            }
            // Runs whether or not the watcher ever started, so the WMI resources are released
            // either way.
            _eventWatcher.Dispose();
        }
    }
}
