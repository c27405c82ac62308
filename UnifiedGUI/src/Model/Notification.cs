/*
 * Immutable notification with a title, a message, and an activation name plus arguments.
 */
namespace UnifiedGUI.Model
{
    public class Notification
    {
        public Notification (string title, string message, string activationName, params object[] activationData)
        {
            Title = title;
            Message = message;
            ActivationName = activationName;
            // Stores the params array exactly as it was passed, so callers can also supply an
            // array directly.
            ActivationData = activationData;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string ActivationName { get; private set; }
        public object[] ActivationData { get; private set; }
    }
}
