/*
 * One named page of options held in an observable collection. It raises Changed and has settable
 * CanReset and CanReload flags next to Reset and Reload.
 */
using System;
using System.Collections.ObjectModel;

namespace UnifiedGUI.Services
{
    public interface IConfigPage : ICloneable, IDisposable
    {
        event Action Changed;

        string Name { get; }

        bool CanReset { get; set; }
        bool CanReload { get; set; }

        ObservableCollection<IConfigPageData> Options { get; }

        void AddOption(IConfigPageData data);

        void Reset();

        void Reload();

        void Clear();
    }
}
