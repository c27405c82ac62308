using System;

namespace UnifiedGUI.Services
{
    // Argument passed when a shutdown is requested.
    // Any component listening to the ShutdownRequested event can set 
    // CanShutdown to false to cancel a shut-down request.
    class RequestEventArgs: EventArgs
    {
        public RequestEventArgs()
        {
            CanShutdown = true;
        }

        public bool CanShutdown { get; set; }
    }

    class ShutdownService
    {
        private ShutdownService()
        {
        }

        /// <summary>
        /// Created eagerly by the static initializer; the private constructor prevents other
        /// instances.
        /// </summary>
        static readonly ShutdownService instance = new ShutdownService();

        public static ShutdownService Instance { get { return instance; } }

        // Event raised when RequestShutdown is called
        public event Action<RequestEventArgs> ShutdownRequested;

        // Event raised in response to a call to Shutdown
        public event Action ShuttingDown;

        // Will raise the ShutdownRequested event.
        // Any handlers of the event will then have an opportunity to 
        // query whether the application can be shut-down.
        public bool RequestShutdown()
        {
            // Defaults to allowed, so with no subscribers the request always succeeds. Each
            // handler may overwrite CanShutdown, so the last one to set it decides.
            var args = new RequestEventArgs();

            // Raise the event to ask whether Shutdown is ok
            if (ShutdownRequested != null)
                ShutdownRequested(args);

            return args.CanShutdown;
        }

        // This method will cause the application to shut-down.
        // Components should listen to this event to perform any actions that are necessary
        // before shuting down.
        public void Shutdown()
        {
            // Raise the event to notify components that the application is about to close
            if (ShuttingDown != null)
                ShuttingDown();
        }
    }
}
