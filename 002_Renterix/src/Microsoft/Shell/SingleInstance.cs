/*
 * Enforces a single instance per user by combining a named mutex with .NET Remoting over an IPC
 * channel. InitializeAsFirstInstance decides by mutex ownership. The first instance publishes a
 * service object; a later one connects to that object and sends its command line. The call arrives
 * in IpcRemoteService, which queues ActivateFirstInstance onto the first instance's WPF
 * dispatcher, so the application's handler runs on its UI thread. Cleanup releases the mutex and
 * unregisters the channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Lets only one instance of an application run per user. The first instance holds a named
    /// mutex and serves an IPC channel; a later instance hands its command line to the first one
    /// over that channel, which calls <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/>.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private const string ChannelNameSuffix = "SingleInstanceChannel";
        private const string RemoteServiceName = "SingleInstanceService";

        private static Mutex _singleInstanceMutex;
        private static IpcServerChannel _channel;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // Appending the user name gives each user separate names: "CalneRia" for user U gives
            // the mutex "CalneRiaU" and the channel "CalneRiaU.SingleInstanceChannel".
            string applicationIdentifier = uniqueName + Environment.UserName;
            string channelName = applicationIdentifier + "." + ChannelNameSuffix;

            bool firstInstance;
            // firstInstance comes back true only when this call created the mutex and so owns it.
            // The static field keeps the mutex referenced until Cleanup.
            _singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                CreateRemoteService(channelName);
            }
            else
            {
                SignalFirstInstance(channelName, Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        /// <summary>
        /// Each field is set to null after it is released, so a second call does nothing.
        /// </summary>
        public static void Cleanup()
        {
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
            if (_channel != null)
            {
                ChannelServices.UnregisterChannel(_channel);
                _channel = null;
            }
        }

        private static void CreateRemoteService(string channelName)
        {
            IDictionary properties = new Dictionary<string, string>();
            properties["name"] = channelName;
            properties["portName"] = channelName;
            properties["exclusiveAddressUse"] = "false";
            _channel = new IpcServerChannel(properties, null);
            // The true argument turns on security for the channel.
            ChannelServices.RegisterChannel(_channel, true);
            // Publishes one service object under RemoteServiceName, which is the last part of the
            // ipc URL that SignalFirstInstance builds.
            RemotingServices.Marshal(new IpcRemoteService(), RemoteServiceName);
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            IpcClientChannel secondInstanceChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(secondInstanceChannel, true);
            string remotingServiceUrl = "ipc://" + channelName + "/" + RemoteServiceName;
            // Connect only makes a proxy and does not contact the first instance; the
            // InvokeFirstInstance call below is what crosses the channel.
            IpcRemoteService firstInstanceService = (IpcRemoteService)RemotingServices.Connect(typeof(IpcRemoteService), remotingServiceUrl);
            if (firstInstanceService != null)
            {
                firstInstanceService.InvokeFirstInstance(args);
            }
        }

        private static void ActivateFirstInstance(IList<string> args)
        {
            if (Application.Current != null)
            {
                ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
            }
        }

        private class IpcRemoteService : MarshalByRefObject
        {
            public void InvokeFirstInstance(IList<string> args)
            {
                if (Application.Current != null)
                {
                    // Remoting calls arrive on a thread other than the UI thread, so the work is
                    // queued onto the dispatcher. BeginInvoke also lets the remote call return
                    // without waiting for the application's handler.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<IList<string>>(ActivateFirstInstance), args);
                }
            }

            /// <summary>
            /// The service lives as long as the first instance does.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                // A null lease never expires, so Remoting does not disconnect the published object
                // when the default lease time runs out.
                return null;
            }
        }
    }
}
