/*
 * Holds a fixed name and data pair for external view data; the data comes from the constructor's
 * action argument.
 */
namespace UnifiedGUI.VEDriveCommon.Model
{
    internal class ExternalViewData : UnifiedGUI.Model.IExternalViewData
    {
        public ExternalViewData(string name, string action)
        {
            Name = name;
            Data = action;
        }

        public string Name { get; private set; }

        public string Data { get; private set; }
    }
}
