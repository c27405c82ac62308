/*
 * Defines the kinds of option a configuration page can hold, and the contract for a single option.
 * An option is a typed string value tied to a command, with child options and selectable items. It
 * can be converted to and from command text, reset, reloaded and enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// Kinds of option, exposed through IConfigPageData.Type.
    /// </summary>
    public enum OptionType
    {
        Flag,
        Bool,
        Text,
        Int,
        Float,
        Choice,
        ExtChoice,
        Menu,
        Layers,
        File,
        RFile,
        WFile,
        MFile,
        Path,
        Paths,
        CatMod,
        CatSet,
        FileList,
        TemplateList,
        TemplateSelection,
        Password
    }

    public interface IConfigPageData : INotifyPropertyChanged, ICloneable
    {
        string Name { get; }
        string Description { get; }
        OptionType Type { get; }
        string Value { get; set; }
        string Command { get; }
        bool CanReset { get; }
        ObservableCollection<IConfigDataItem> Items { get; }
        List<IConfigPageData> Children { get; }

        bool IsEnabled { get; set; }

        string CommandValue();
        void AddOption(IConfigPageData data);
        void AddItem(IConfigDataItem item);
        void Reset();
        /// <summary>
        /// Returns a bool so the caller can tell whether the command text was applied.
        /// </summary>
        bool SetValueFromCommand(string command);
        void SetWhenEnabled(string value);
        bool CanReload();
        void Reload();
        void Clear();
        void SaveMaskFile();
    }
}
