/*
 * Polls a list of browsers every five seconds on a System.Timers timer and raises events when a
 * browser type becomes active or stops being active. Each tick builds the set of types whose
 * IsActive returns true and compares it under a shared lock with the set from the previous tick.
 * It raises OnBrowserActive for types that appeared and BrowserClosed for types that vanished,
 * then keeps the new set. Stop clears the remembered set, so after a restart or UpdateBrowserList
 * every running browser is reported again as started.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Service
{
    public class BrowserObserverService
    {
        private readonly IAbLog _log;
        
        /// <summary>
        /// Events carry only the type, so several browsers of the same type count as one.
        /// </summary>
        public delegate void BrowserTypeDelegate(BrowserType browserType);
        public event BrowserTypeDelegate OnBrowserActive;
        public event BrowserTypeDelegate BrowserClosed;
        /// <summary>
        /// Elapsed runs on thread pool threads, so ticks can overlap each other and calls from
        /// other threads; _lock keeps them apart.
        /// </summary>
        private readonly Timer _timer = new Timer();
        private readonly object _lock = new object();
        private HashSet<BrowserType> _activeBrowserTypes = new HashSet<BrowserType>();
        /// <summary>
        /// Poll period in milliseconds; the first tick comes one interval after Start.
        /// </summary>
        private readonly int _interval = 5000;

        /// <summary>
        /// The caller's list itself is kept, and UpdateBrowserList changes it in place, so the
        /// caller sees the new contents too.
        /// </summary>
        private readonly List<IBrowser> _browsers;

        public BrowserObserverService(IAbLog log, List<IBrowser> browsers)
        {
            _log = log;
            _browsers = browsers;
            _timer.Elapsed += TimerTick;
            _timer.Interval = _interval;
        }
        
        ~BrowserObserverService()
        {
            _timer.Stop();
        }

        public void Start()
        {
            _timer.Start();
            _log.Info("BrowserObserverService has been started");
        }

        public void Stop()
        {
            _timer.Stop();
            Reset();
        }

        /// <summary>
        /// The list is swapped under the lock, so a tick that is already running never enumerates
        /// it while it is cleared and refilled.
        /// </summary>
        public void UpdateBrowserList(IEnumerable<IBrowser> browsers)
        {
            // Stopping first keeps new ticks from starting during the swap; a tick already running
            // is held off by the lock.
            Stop();
            lock (_lock)
            {
                _browsers.Clear();
                _browsers.AddRange(browsers);
            }
            Start();
        }

        public void Reset()
        {
            lock (_lock)
            {
                _activeBrowserTypes.Clear();
            }
        }

        public bool IsActive()
        {
            // Tells whether polling is running, not whether any browser is.
            return _timer.Enabled;
        }

        private void TimerTick(object sender, ElapsedEventArgs e) // passes every 5 seconds
        {
            // The lock spans the poll too, so a tick from before a Reset cannot store its old
            // state after it.
            lock (_lock)
            {
                var currentActiveBrowserTypes = new HashSet<BrowserType>();
                foreach (var browser in _browsers)
                {
                    if (browser.IsActive())
                    {
                        currentActiveBrowserTypes.Add(browser.BrowserType);
                    }
                }

                AnalyzeNewActiveBrowsers(currentActiveBrowserTypes);
            }
        }

        private void AnalyzeNewActiveBrowsers(HashSet<BrowserType> browserTypes)
        {
            // This re-enters the lock TimerTick already holds; Monitor locks are reentrant per
            // thread, so it does not block.
            lock (_lock)
            {
                foreach (var newActiveBrowserType in browserTypes)
                {
                    // Example: previous {A}, current {A, B} raises OnBrowserActive for B; previous
                    // {A, B}, current {B} raises BrowserClosed for A.
                    if (!_activeBrowserTypes.Contains(newActiveBrowserType))
                    {
                        _log.Info($"Browser {newActiveBrowserType} has been started");
                        // Handlers run on the timer thread with _lock held, so other ticks and
                        // Reset wait until they return.
                        OnBrowserActive?.Invoke(newActiveBrowserType);
                    }
                }

                foreach (var activeBrowserType in _activeBrowserTypes)
                {
                    if (!browserTypes.Contains(activeBrowserType))
                    {
                        // means given browserType is not active anymore
                        _log.Info($"Browser {activeBrowserType} has been closed");
                        BrowserClosed?.Invoke(activeBrowserType);
                    }
                }

                // The set is replaced rather than edited, which lets the loop above enumerate the
                // old set without changing it.
                _activeBrowserTypes = browserTypes;
            }
        }
    }
}
