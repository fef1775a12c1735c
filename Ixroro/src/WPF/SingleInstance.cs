/*
 * Keeps a WPF application to one running copy through a named event. Make builds the name from the
 * application assembly's module ScopeName, plus the user's SID in ForEveryUser mode. If the event
 * already exists, it signals the event and exits; otherwise it creates the event and registers a
 * thread-pool wait that shows the main window at each signal.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace Ixroro.WPF
{
    public static class SingleInstance
    {
        static void OtherInstanceAttemptedToStart(object state, bool timedOut)
        {
            // The wait callback runs on a thread-pool thread, so Show is dispatched to the UI
            // thread; exceptions from Show are ignored.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Application.Current.MainWindow.Show();
                }
                catch
                {
                }
            }));
        }

        internal static void Make(SingleInstanceModes singleInstanceModes)
        {
            var dllName = Application.Current.GetType().Assembly.ManifestModule.ScopeName;
            var identity = WindowsIdentity.GetCurrent();
            var securityIdentifier = identity == null ? string.Empty : identity.User.ToString();
            var identifier = string.Format("{0}{1}", dllName, singleInstanceModes == SingleInstanceModes.ForEveryUser ? securityIdentifier : string.Empty);
            try
            {
                // OpenExisting throws when no such event exists, and the catch treats any
                // exception as meaning this is the first copy.
                using (var eventWaitHandle = EventWaitHandle.OpenExisting(identifier))
                {
                    eventWaitHandle.Set();
                }
                Environment.Exit(0);
            }
            catch
            {
                using (var eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, identifier))
                {
                    ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, OtherInstanceAttemptedToStart, null, Timeout.Infinite, false);
                }
            }
        }

        public static void Make()
        {
            Make(SingleInstanceModes.ForEveryUser);
        }
    }
}
