using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Implement this interface in your App class when using the <see cref="SingleInstanceApp{T}">SingleInstanceApp</see> helper class.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// This method will be called when another process signals that this application should show itself.
        /// </summary>
        /// <param name="args">An array containing the application's command line arguments.</param>
        /// <returns>True if the signal was handled, false otherwise.</returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
