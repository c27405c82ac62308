/*
 * Shows or checks named views; the two events match the two methods' signatures, so a subscriber
 * can answer them.
 */
using System;

namespace UnifiedGUI.Services
{
    public interface IViewPanelService
    {
        object ShowView(string name, bool makeVisible, params object[] data);
        bool HasView(string name);

        event Func<string, bool, object[], object> ShowViewEvent;
        event Func<string, bool> HasViewEvent;
    }
}
