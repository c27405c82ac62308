using System;

namespace UnifiedGUI.PDMExchange.Model
{
    /// <summary>
    /// Raised when the user signs in to or out of PDM-Exchange.
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool isSignedIn)
        {
            IsSignedIn = isSignedIn;
        }

        /// <summary>Gets a flag to indicate if the user is now signed in</summary>
        public bool IsSignedIn { get; private set; }
    }
}
