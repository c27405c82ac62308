/*
 * Holds one configuration setting of a translator page: its type, the command text it writes, the
 * value the user chose and the values it can go back to. CommandValue turns the value into
 * command-line text and SetValueFromCommand parses that text back, so the two must stay in step
 * for each OptionType. Settings form a tree through Children: each change of value or enabled
 * state runs EnableChildren, which lets each child decide through SetWhenEnabled whether it is
 * active. For a mask-file setting, giving an existing file as the value loads it into named child
 * settings, and SaveMaskFile writes the changed children back out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    internal class ConfigPageDataModel : PropertyNotifyBase, IConfigPageData
    {
        private readonly string _name;
        private readonly string _description;
        private readonly OptionType _type;
        /// <summary>
        /// Dependent settings whose enabled state follows this setting's value.
        /// </summary>
        private readonly List<IConfigPageData> _children = new List<IConfigPageData>();
        /// <summary>
        /// Named choices, each with a command, used by Choice, ExtChoice and Menu types and by the
        /// mask file for entity types.
        /// </summary>
        private readonly ObservableCollection<IConfigDataItem> _items = new ObservableCollection<IConfigDataItem>();
        /// <summary>
        /// Value of the parent that enables this setting; when blank, any non-empty parent value
        /// other than "False" enables it.
        /// </summary>
        private readonly string _when;
        private readonly string _command;
        private readonly string _cmdTrue;
        private readonly string _cmdFalse;
        /// <summary>
        /// Three base values: _startValue comes from the definition's value, _defaultValue from its
        /// default, and _resetValue is the one Reset returns to.
        /// </summary>
        private readonly string _startValue;
        private readonly string _defaultValue;
        private readonly string _resetValue;
        /// <summary>
        /// Value last read by SetValueFromCommand, used by Reload; null until a command has set a
        /// value that differs from the reset value.
        /// </summary>
        private string _reloadValue;
        private string _userValue;
        private bool _isEnabled = true;

        /// <summary>
        /// Deep copy used by Clone: items and children are cloned one by one, and fields are copied
        /// directly without the Value setter, so no change events are raised.
        /// </summary>
        private ConfigPageDataModel(ConfigPageDataModel copy)
        {
            _cmdFalse = copy._cmdFalse;
            _cmdTrue = copy._cmdTrue;
            _command = copy._command;
            _defaultValue = copy._defaultValue;
            _description = copy._description;
            _isEnabled = copy._isEnabled;
            _name = copy._name;
            _reloadValue = copy._reloadValue;
            _resetValue = copy._resetValue;
            _startValue = copy._startValue;
            _type = copy._type;
            _userValue = copy._userValue;
            _when = copy._when;

            foreach (IConfigDataItem it in copy._items)
            {
                _items.Add(it.Clone() as IConfigDataItem);
            }
            foreach (IConfigPageData it in copy._children)
            {
                _children.Add(it.Clone() as IConfigPageData);
            }
        }

        public ConfigPageDataModel(string name, string description, OptionType type, string when, string command, string cTrue, string cFalse, string value, string defaultValue)
        {
            _name = name;
            _description = description;
            _type = type;
            _when = when;
            _command = command;
            _cmdTrue = cTrue;
            _cmdFalse = cFalse;
            _startValue = value;
            _defaultValue = defaultValue;

            // For Flag and Bool, the start and default values are normalised to "True" or "False"
            // in place; a bad start value stops loading, while a bad default only logs a warning
            // and is cleared.
            if (type == OptionType.Flag || type == OptionType.Bool)
            {
                if (!string.IsNullOrWhiteSpace(_startValue) && !IsBool(ref _startValue))
                {
                    throw new Exception("Invalid attribute setting, 'value=" + value + "' for config data item, name=" + name);
                }
                // A null or blank default counts as "off" and becomes "False".
                if (!IsBool(ref _defaultValue))
                {
                    ServiceLocator.Log.Warning("Invalid attribute setting, 'default=" + defaultValue + "' for config data item, name=" + name);
                    _defaultValue = "";
                }
            }
            if (!string.IsNullOrWhiteSpace(_when))
            {
                // A bool-like enabling value is normalised, so "on" matches the parent's "True";
                // other text is left as it is.
                IsBool(ref _when);
            }

            // The start value wins over the default; a blank reset value on a bool becomes
            // "False".
            _resetValue = _startValue ?? _defaultValue;
            // A start value of "" is not null, so it wins over the default; for Flag and Bool it
            // then becomes "False".
            if (string.IsNullOrWhiteSpace(_resetValue))
            {
                if (type == OptionType.Flag || type == OptionType.Bool)
                {
                    _resetValue = bool.FalseString;
                }
            }
            // Puts the reset value into effect through the Value setter, which raises the change
            // events.
            Reset();
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public OptionType Type
        {
            get { return _type; }
        }

        public string Value
        {
            get
            {
                return _userValue;
            }
            set
            {
                // A value of the wrong number format is silently ignored for Int, Float and
                // CatMod, while null or empty is always accepted; for example "1.5" is rejected
                // for Int but taken for Float.
                if (_userValue != value)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (_type == OptionType.Int && !IsInteger(value))
                        {
                            return;
                        }
                        if (_type == OptionType.Float && !IsFloat(value))
                        {
                            return;
                        }
                        if (_type == OptionType.CatMod && !IsInteger(value))
                        {
                            return;
                        }
                    }

                    // CanReset is read before and after the change, so its event is raised only
                    // when it actually flips.
                    bool can = CanReset;

                    _userValue = value;

                    if (CanReset != can)
                    {
                        OnPropertyChanged("CanReset");
                    }
                    // Children are re-evaluated before Value is announced, so they follow the new
                    // value.
                    EnableChildren();
                    OnPropertyChanged("Value");
                }

                // Runs even when the value did not change, so setting the same existing mask file
                // again reloads it into the children.
                if (_type == OptionType.MFile && File.Exists(_userValue))
                {
                    LoadMaskFile();
                }
            }
        }

        public string Command
        {
            get { return _command; }
        }

        public bool CanReset
        {
            get
            {
                // Compares without case, so "TRUE" against a reset value of "True" is not a
                // change; an empty value differs from any non-empty reset value.
                if (!string.IsNullOrEmpty(_userValue))
                {
                    return !_userValue.Equals(_resetValue, StringComparison.OrdinalIgnoreCase);
                }
                return !string.IsNullOrEmpty(_resetValue);
            }
        }

        public ObservableCollection<IConfigDataItem> Items
        {
            get { return _items; }
        }

        public List<IConfigPageData> Children
        {
            get { return _children; }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    // Disabling cascades: each child's own setter runs its EnableChildren in turn,
                    // so a whole branch follows.
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");

                    EnableChildren();
                }
            }
        }

        /// <summary>
        /// Builds the command-line text for the current value, using a tab between a command and
        /// its argument; null user values are handled only for Choice and ExtChoice.
        /// </summary>
        public string CommandValue()
        {
            switch (_type)
            {
                case OptionType.Text:
                    if (_command != null)
                    {
                        // After trimming, any inner space puts the value in quotes, so "my part"
                        // gives the command, a tab, then "\"my part\"".
                        string val = _userValue.Trim();
                        if (val.IndexOf(" ") > 0)
                        {
                            val = "\"" + val + "\"";
                        }
                        return _command + "\t" + val;
                    }
                    else
                    {
                        // With no command the value is raw command text: spaces outside double
                        // quotes become tabs, so a b "c d" becomes a, tab, b, tab, "c d".
                        char[] chList = _userValue.ToCharArray();
                        bool insideQuote = false;

                        for (int i = 0; i < chList.Length; ++i)
                        {
                            if (chList[i] == '"')
                            {
                                insideQuote = !insideQuote;
                            }
                            if (!insideQuote && chList[i] == ' ')
                            {
                                chList[i] = '\t';
                            }
                        }

                        return new string(chList);
                    }
                case OptionType.Password:
                    if (_command != null)
                    {
                        string val = _userValue.Trim();
                        if (val.IndexOf(" ") > 0)
                        {
                            val = "\"" + val + "\"";
                        }
                        return _command + "\t" + val;
                    }
                    else
                    {
                        char[] chList = _userValue.ToCharArray();
                        bool insideQuote = false;

                        for (int i = 0; i < chList.Length; ++i)
                        {
                            if (chList[i] == '"')
                            {
                                insideQuote = !insideQuote;
                            }
                            if (!insideQuote && chList[i] == ' ')
                            {
                                chList[i] = '\t';
                            }
                        }

                        return new string(chList);
                    }
                case OptionType.Int:
                case OptionType.Float:
                    return _command + "\t" + _userValue;
                case OptionType.Bool:
                    // Bool writes one of two commands, while Flag writes its command only when
                    // true and nothing otherwise.
                    return _userValue == bool.TrueString ? _cmdTrue : _cmdFalse;
                case OptionType.Flag:
                    return _userValue == bool.TrueString ? _command : "";
                case OptionType.Choice:
                case OptionType.ExtChoice:
                    if (_userValue == null)
                    {
                        return "";
                    }
                    // Spaces in the item's command become tabs; GetItemName turns them back when
                    // parsing.
                    return GetItemCommand(_userValue).Replace(' ', '\t');
                case OptionType.Menu:
                    {
                        // The menu value is a comma-separated list of item names, turned into
                        // their commands joined by spaces; an unknown name adds an empty command.
                        string[] menuItems = _userValue.Split(',');
                        string s = "";
                        for (int i = 0; i < menuItems.Length; ++i)
                        {
                            s = s + GetItemCommand(menuItems[i]) + " ";
                        }
                        return s.TrimEnd();
                    }
                case OptionType.File:
                case OptionType.RFile:
                case OptionType.WFile:
                case OptionType.MFile:
                case OptionType.Path:
                case OptionType.Paths:
                case OptionType.CatMod:
                case OptionType.FileList:
                case OptionType.TemplateList:
                case OptionType.TemplateSelection:
                    {
                        // Path-like values are quoted when they contain any space at all.
                        bool hasSpace = _userValue.IndexOf(" ") != -1;
                        return _command + "\t" + (hasSpace ? "\"" : "") + _userValue + (hasSpace ? "\"" : "");
                    }
                case OptionType.CatSet:
                    {
                        // Each space-separated entry gets its own copy of the command, so "A B"
                        // with command C gives C, tab, A, tab, C, tab, B.
                        string[] menuItems = _userValue.Split(' ');
                        string s = _command + "\t" + menuItems[0];
                        for (int i = 1; i < menuItems.Length; ++i)
                        {
                            s = s + "\t" + _command + "\t" + menuItems[i];
                        }
                        return s;
                    }
                case OptionType.Layers:
                    // Only the command is written; the value is not part of the output.
                    return _command;
            }

            return "";
        }

        public void AddOption(IConfigPageData data)
        {
            _children.Add(data);
            // The new child is enabled or disabled at once from the current value.
            EnableChildren();
        }

        public void AddItem(IConfigDataItem item)
        {
            _items.Add(item);
        }

        public void Reset()
        {
            Value = _resetValue;
        }

        /// <summary>
        /// Parses command-line text back into Value, the reverse of CommandValue; a command-based
        /// option whose text does not start with its command throws.
        /// </summary>
        public bool SetValueFromCommand(string command)
        {
            switch (_type)
            {
                case OptionType.Text:
                case OptionType.Password:
                    if (_command == null)
                    {
                        // Without a command, every tab becomes a space, the reverse of how
                        // CommandValue splits raw text.
                        Value = command.Replace('\t', ' ');
                    }
                    else
                    {
                        if (!command.StartsWith(_command))
                        {
                            throw new Exception("Invalid command line for option");
                        }
                        // Skips the command and the one separator character after it, so C, tab,
                        // "a b" gives "a b" once the quotes are trimmed.
                        string val = command.Substring(_command.Length + 1);
                        Value = val.Trim('"');
                    }
                    break;
                case OptionType.Int:
                case OptionType.Float:
                case OptionType.File:
                case OptionType.RFile:
                case OptionType.WFile:
                case OptionType.MFile:
                case OptionType.Path:
                case OptionType.Paths:
                case OptionType.CatMod:
                case OptionType.FileList:
                case OptionType.TemplateList:
                case OptionType.TemplateSelection:
                    {
                        if (!command.StartsWith(_command))
                        {
                            throw new Exception("Invalid command line for option");
                        }
                        string val = command.Substring(_command.Length + 1);
                        // The quotes are removed only when the value both starts and ends with
                        // one.
                        if (val.StartsWith("\"") && val.EndsWith("\""))
                        {
                            Value = val.Substring(1, val.Length - 2);
                        }
                        else
                        {
                            Value = val;
                        }
                        break;
                    }
                case OptionType.CatSet:
                    {
                        // Expects pairs of command and value separated by tabs; each pair must
                        // name this command (case ignored) and its values are joined with spaces.
                        string[] menuItems = command.Split('\t');
                        string s = "";

                        for (int i = 0; i < menuItems.Length; i += 2)
                        {
                            if (!menuItems[i].Equals(_command, StringComparison.InvariantCultureIgnoreCase))
                            {
                                throw new Exception("Invalid command line for option");
                            }
                            s = s + (i == 0 ? "" : " ") + menuItems[i + 1];
                        }

                        Value = s;
                    }
                    break;
                case OptionType.Bool:
                    // Any text other than the true command, case ignored, reads as "False".
                    Value = command.Equals(_cmdTrue, StringComparison.InvariantCultureIgnoreCase) ? bool.TrueString : bool.FalseString;
                    break;
                case OptionType.Flag:
                    Value = command.Equals(_command, StringComparison.InvariantCultureIgnoreCase) ? bool.TrueString : bool.FalseString;
                    break;
                case OptionType.Choice:
                case OptionType.ExtChoice:
                    Value = GetItemName(command);
                    break;
                case OptionType.Menu:
                    {
                        // Each space-separated command is mapped back to its item name and the
                        // names are joined with commas.
                        string[] menuItems = command.Split(' ');
                        string val = "";
                        for (int i = 0; i < menuItems.Length; ++i)
                        {
                            val = val + (i > 0 ? "," : "") + GetItemName(menuItems[i]);
                        }
                        Value = val;
                    }
                    break;
            }

            // store the reload value
            if (CanReset)
            {
                _reloadValue = Value;
                OnPropertyChanged("Value");
            }

            return true;
        }

        /// <summary>
        /// Called by the parent with its own value; with an enabling value set, the match is exact
        /// and case-sensitive.
        /// </summary>
        public void SetWhenEnabled(string value)
        {
            if (!string.IsNullOrWhiteSpace(_when))
            {
                IsEnabled = _when == value;
            }
            else
            {
                IsEnabled = !string.IsNullOrEmpty(value) && value != bool.FalseString;
            }
        }

        /// <summary>
        /// With no stored reload value, reloading is possible whenever the value differs from
        /// reset; an existing mask file can always be reloaded, which reads it again through the
        /// Value setter.
        /// </summary>
        public bool CanReload()
        {
            if (_reloadValue == null)
            {
                return CanReset;
            }
            return !_reloadValue.Equals(_userValue, StringComparison.OrdinalIgnoreCase) || (_type == OptionType.MFile && File.Exists(_userValue));
        }

        public void Reload()
        {
            // Falls back to the reset value when nothing has been loaded from a command.
            Value = _reloadValue ?? _resetValue;
        }

        public void Clear()
        {
            // Forgets the loaded value first, so later Reload calls fall back to the reset value.
            _reloadValue = null;
            Value = _resetValue;
        }

        /// <summary>
        /// Gathers every named child whose value differs from its reset value into a mask model and
        /// writes it to the file named by this setting's value; flag children must hold "True" or
        /// "False" and the layer child an integer.
        /// </summary>
        public void SaveMaskFile()
        {
            CADverterMaskModel model = new CADverterMaskModel();

            IConfigPageData config = GetChild("Entity Types Translated");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.SetEntityMask(config.Value, config.Items.ToArray());
                }
            }

            config = GetChild("Layers Translated");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.LayerMask = config.Value;
                }
            }

            config = GetChild("Filter Layers using filter");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.FilterMask = config.Value;
                }
            }

            config = GetChild("Convert NO SHOW Geometry");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.NoShowGeomMasked = bool.Parse(config.Value);
                }
            }

            config = GetChild("Convert NO SHOW Geometry to layer");
            if (config != null)
            {
                // The layer and the named drawing are written only when their parent flag was set
                // in this same call.
                if (config.CanReset && model.NoShowGeomMasked)
                {
                    model.SetNoShowGeomLay(int.Parse(config.Value));
                }
            }

            config = GetChild("Convert NO SHOW Structure");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.NoShowStructMasked = bool.Parse(config.Value);
                }
            }

            config = GetChild("Convert NO SHOW PMI");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.NoShowPMIMasked = bool.Parse(config.Value);
                }
            }

            config = GetChild("Convert ALL Drawings");
            if (config != null)
            {
                if (config.CanReset)
                {
                    model.DrawingMasked = bool.Parse(config.Value);
                }
            }

            config = GetChild("Convert Named Drawing");
            if (config != null)
            {
                if (config.CanReset && model.DrawingMasked)
                {
                    model.Drawing = config.Value;
                }
            }

            model.SaveMaskFile(_userValue);
        }

        public object Clone()
        {
            return new ConfigPageDataModel(this);
        }

        /// <summary>
        /// A disabled setting disables every child; an enabled one lets each child decide from this
        /// setting's current value.
        /// </summary>
        private void EnableChildren()
        {
            foreach (IConfigPageData opt in _children)
            {
                if (_isEnabled)
                {
                    opt.SetWhenEnabled(_userValue);
                }
                else
                {
                    opt.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Accepts true or false in any case, "on", "off", blank or null, and writes the normalised
        /// "True" or "False" back through value; any other text returns false and leaves value as
        /// it was.
        /// </summary>
        private bool IsBool(ref string value)
        {
            if (!bool.TryParse(value, out _))
            {
                if (string.IsNullOrWhiteSpace(value) || value.Equals("off", StringComparison.OrdinalIgnoreCase))
                {
                    value = bool.FalseString;
                }
                else if (value.Equals("on", StringComparison.OrdinalIgnoreCase))
                {
                    value = bool.TrueString;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Normalises the case, so "true" becomes "True" and later comparisons with
                // bool.TrueString work.
                value = bool.Parse(value).ToString();
            }

            return true;
        }

        private bool IsInteger(string value)
        {
            return int.TryParse(value, out _);
        }

        private bool IsFloat(string value)
        {
            return float.TryParse(value, out _);
        }

        /// <summary>
        /// Returns an empty string when no item has this name.
        /// </summary>
        private string GetItemCommand(string itemName)
        {
            foreach (IConfigDataItem it in _items)
            {
                if (it.Name == itemName)
                {
                    return it.Command;
                }
            }
            return "";
        }

        private string GetItemName(string itemCommand)
        {
            // Tabs become spaces and the ends are trimmed so output from CommandValue matches the
            // stored item command; with no match the name is empty.
            itemCommand = itemCommand.Replace('\t', ' ');
            itemCommand = itemCommand.Trim();

            foreach (IConfigDataItem it in _items)
            {
                if (it.Command == itemCommand)
                {
                    return it.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Reads the mask file named by the current value and pushes each masked setting into the
        /// matching child by name; children whose part is not masked keep their values.
        /// </summary>
        private void LoadMaskFile()
        {
            CADverterMaskModel model = new CADverterMaskModel();
            model.LoadMaskFile(_userValue);

            IConfigPageData config;

            // parse entity mask into valid mask settings
            if (model.IsEntityMasked)
            {
                config = GetChild("Entity Types Translated");
                if (config != null)
                {
                    config.Value = model.GetEntityMask(config.Items.ToArray());
                }
            }

            if (model.IsLayersMasked)
            {
                config = GetChild("Layers Translated");
                if (config != null)
                {
                    config.Value = model.LayerMask;
                }
            }

            if (model.IsLayerFilterMasked)
            {
                config = GetChild("Filter Layers using filter");
                if (config != null)
                {
                    config.Value = model.FilterMask;
                }
            }

            if (model.NoShowGeomMasked)
            {
                config = GetChild("Convert NO SHOW Geometry");
                if (config != null)
                {
                    config.Value = bool.TrueString;
                    // A negative mask encodes the target layer, so a mask of -3 gives layer 2
                    // (-(-3) - 1).
                    if (model.NoShowMask < 0)
                    {
                        config = GetChild("Convert NO SHOW Geometry to layer");
                        if (config != null)
                        {
                            config.Value = (-model.NoShowMask - 1).ToString();
                        }
                    }
                }
            }

            if (model.NoShowStructMasked)
            {
                config = GetChild("Convert NO SHOW Structure");
                if (config != null)
                {
                    config.Value = bool.TrueString;
                }
            }

            if (model.NoShowPMIMasked)
            {
                config = GetChild("Convert NO SHOW PMI");
                if (config != null)
                {
                    config.Value = bool.TrueString;
                }
            }

            if (model.DrawingMasked)
            {
                config = GetChild("Convert ALL Drawings");
                if (config != null)
                {
                    config.Value = bool.TrueString;
                    if (model.Drawing != null)
                    {
                        config = GetChild("Convert Named Drawing");
                        if (config != null)
                        {
                            config.Value = model.Drawing;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the children and their own children, two levels deep, comparing trimmed names
        /// exactly; returns null when nothing matches.
        /// </summary>
        private IConfigPageData GetChild(string name)
        {
            try
            {
                foreach (IConfigPageData it in _children)
                {
                    if (it.Name.Trim() == name)
                    {
                        return it;
                    }
                    foreach (IConfigPageData data in it.Children)
                    {
                        if (data.Name.Trim() == name)
                        {
                            return data;
                        }
                    }
                }
            }
            catch
            {
                ServiceLocator.Log.Warning("No setting is availabled for mask data: " + name);
            }
            return null;
        }
    }
}
