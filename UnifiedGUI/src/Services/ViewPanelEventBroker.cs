/*
 * Relays view requests to whichever handler has subscribed, through one shared instance.
 */
using System;

namespace UnifiedGUI.Services
{
    class ViewPanelEventBroker : IViewPanelService
    {
       private static readonly ViewPanelEventBroker _instance = new ViewPanelEventBroker();

        ViewPanelEventBroker() { }

        public static ViewPanelEventBroker Instance
        {
            get { return _instance; }
        }

        public event Func<String, Boolean, Object[], Object> ShowViewEvent;
        public object ShowView(String name, Boolean makeVisible, params Object[] data)
        {
            // With no subscriber, ShowView returns null and HasView returns false.
            if(ShowViewEvent != null)
            {
                return ShowViewEvent(name, makeVisible, data);
            }
            return null;
        }

        public event Func<String, Boolean> HasViewEvent;
        public Boolean HasView(String name)
        {
            return HasViewEvent != null && HasViewEvent(name);
        }
    }
}
