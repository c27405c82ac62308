/*
 * One translator: its names, family and read and write images. It holds the user configurations
 * with a settable active one and its config definition, and can test whether it accepts a family.
 */
using System;
using System.Collections.ObjectModel;

namespace UnifiedGUI.Services
{
    public interface ICADverter
    {
        string CADverterName { get; }
        string Name { get; }
        string Family { get; }
        string ReadName { get; }
        Uri Image { get; }
        Uri ImageWrite { get; }
        IUserOptions ActiveConfig { get; set; }
        ObservableCollection<IUserOptions> ConfigOptions { get; }
        IConfigDefinition ConfigDefinition { get; }

        bool AcceptFamily(string family);
    }
}
