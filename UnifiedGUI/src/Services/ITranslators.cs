/*
 * Catalogue of translators split into read legs, write legs and direct translators. Translators
 * can be looked up by file name, CAD format, title, or a read and write format pair. It also gives
 * file filters and the CADverter names for formats. It can validate a user configuration name and
 * fetch the commands of a named configuration for a given translator.
 */
using System.Collections.Generic;

namespace UnifiedGUI.Services
{
    public interface ITranslators
    {
        bool HasTranslators { get; }
        List<ICADverter> ReadLegs { get; }
        List<ICADverter> WriteLegs { get; }
        List<ICADverter> DirectTranslators { get; }

        string[] GetFilters();
        ICADverter GetReadLegForFile(string fileName);
        ICADverter GetReadLegForName(string CADFormat);
        ICADverter GetWriteLegForName(string CADFormat);
        ICADverter GetWriteLegTitleForName(string title);
        ICADverter GetDirectTranslator(string readFormat, string writeFormat);
        ICADverter GetCADverterFromName(string CADName);
        ICADverter GetPSOWrite();
        ICADverter GetPSORead();
        string GetReadCADverterName(string CADFormat);
        string GetWriteCADverterName(string CADFormat);
        string GetDirectCADverterName(string readFormat, string writeFormat);

        string GetValidUserConfigName(string name);
        string[] GetUserConfigCommands(ICADverter cadverter, string configName);
    }
}
