/*
 * Configuration definition for a translator. It holds display text and icons, the read and write
 * CAD system, family and file filters, and its translator type. It says whether it is a read leg,
 * a write leg or direct, and holds pages of options. It raises DefinitionChanged and is cloneable
 * and disposable.
 */
using System;
using System.Collections.ObjectModel;
using UnifiedGUI.CADverter.Model;

namespace UnifiedGUI.Services
{
    public interface IConfigDefinition : ICloneable, IDisposable
    {
        event Action DefinitionChanged;

        string Title { get; }
        string Help { get; }
        string Icon { get; }
        string IconWrite { get; }

        string Name { get; }
        string CADSystem { get; }
        string CADSystemWrite { get; }
        string CADFamily { get; }
        string CADFamilyWrite { get; }
        string Filter { get; }
        string FilterWrite { get; }
        string ExcludeWrite { get; }
        TranslatorType TranslatorType { get; }

        bool IsReadLeg { get; }
        bool IsWriteLeg { get; }
        bool IsDirect { get; }

        ObservableCollection<IConfigPage> Pages { get; }

        string GetFileExtension();
        string FileFilterWrite();

        bool AcceptFamily(string family);
    }
}
