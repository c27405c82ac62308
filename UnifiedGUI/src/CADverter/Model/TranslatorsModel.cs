using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// The installed translators, one per definition file in the translators folder of
    /// Paths.BinPath: "&lt;system&gt;_Read.xml" is a read leg, "Write_&lt;system&gt;.xml" a write
    /// leg and "&lt;read&gt;_&lt;write&gt;.xml" a direct translator. Each translator gets the
    /// default option set and the user's option sets for it, read from Paths.UserConfigPath. The
    /// PSO legs (PSO_Read, Write_PSO) serve the structure steps and are kept out of the lists and
    /// the lookups by system.
    /// </summary>
    internal class TranslatorsModel : ITranslators
    {
        #region Fields

        public const string DEFINITIONS_FOLDER = "translators";
        private const string PSO_READ = "PSO_Read";
        private const string PSO_WRITE = "Write_PSO";
        private const string LAUNCHER = "cad_run.cmd";

        private readonly string _userConfigPath;
        private readonly List<ICADverter> _readLegs = new List<ICADverter>();
        private readonly List<ICADverter> _writeLegs = new List<ICADverter>();
        private readonly List<ICADverter> _directTranslators = new List<ICADverter>();
        private readonly List<ICADverter> _psoLegs = new List<ICADverter>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Reads the definitions and the user's option sets. The user folder gets the options DTD
        /// from the definitions folder when it has none, as the option sets are checked against
        /// it. A definition that cannot be read is logged and left out.
        /// </summary>
        public TranslatorsModel(string definitionsPath, string userConfigPath)
        {
            _userConfigPath = userConfigPath;

            string dtd = Path.Combine(userConfigPath, UserOptionsModel.USER_CONFIG_DTD);
            if (!File.Exists(dtd) && File.Exists(Path.Combine(definitionsPath, UserOptionsModel.USER_CONFIG_DTD)))
            {
                File.Copy(Path.Combine(definitionsPath, UserOptionsModel.USER_CONFIG_DTD), dtd);
            }

            // The readers find their DTDs beside the file, from its name up to the last '\'.
            var userOptions = new List<UserOptionsModel>();
            foreach (string file in Directory.GetFiles(userConfigPath, "*.xml").OrderBy(f => f))
            {
                var options = new UserOptionsModel(userConfigPath + "\\" + Path.GetFileName(file), false);
                if (options.CADverter != null)
                {
                    userOptions.Add(options);
                }
            }

            if (!Directory.Exists(definitionsPath))
            {
                ServiceLocator.Log.Warning("No translator definitions in: " + definitionsPath);
                return;
            }

            string launcher = Path.Combine(Paths.BinPath, LAUNCHER);
            foreach (string file in Directory.GetFiles(definitionsPath, "*.xml").OrderBy(f => f))
            {
                ConfigDefinitionsModel definition;
                try
                {
                    definition = new ConfigDefinitionsModel(definitionsPath + "\\" + Path.GetFileName(file));
                }
                catch (Exception e)
                {
                    ServiceLocator.Log.Exception("Failed to read translator definition: " + file, e);
                    continue;
                }

                var options = new List<IUserOptions> { new UserOptionsModel(definition.Name, null, null) };
                options.AddRange(userOptions.Where(o => o.CADverter == definition.Name));
                var cadverter = new CADverterModel(definition.Name, launcher, definition, options.ToArray());

                if (definition.Name == PSO_READ || definition.Name == PSO_WRITE)
                {
                    _psoLegs.Add(cadverter);
                }
                else if (definition.IsReadLeg)
                {
                    _readLegs.Add(cadverter);
                }
                else if (definition.IsWriteLeg)
                {
                    _writeLegs.Add(cadverter);
                }
                else
                {
                    _directTranslators.Add(cadverter);
                }
            }
        }

        /// <summary>
        /// The translators installed with the program, and the user's option sets.
        /// </summary>
        public static ITranslators CreateInstance()
        {
            return new TranslatorsModel(Paths.BinPath + "\\" + DEFINITIONS_FOLDER, Paths.UserConfigPath);
        }

        #endregion Constructors

        #region ITranslators

        public bool HasTranslators
        {
            get { return _readLegs.Count > 0 || _writeLegs.Count > 0 || _directTranslators.Count > 0; }
        }

        public List<ICADverter> ReadLegs
        {
            get { return _readLegs; }
        }

        public List<ICADverter> WriteLegs
        {
            get { return _writeLegs; }
        }

        public List<ICADverter> DirectTranslators
        {
            get { return _directTranslators; }
        }

        /// <summary>
        /// File Browser filters of the read legs, "STEP,stp,step" giving "STEP,*.stp;*.step".
        /// </summary>
        public string[] GetFilters()
        {
            var filters = new List<string>();
            foreach (var cadverter in _readLegs)
            {
                string filter = cadverter.ConfigDefinition.Filter;
                if (!string.IsNullOrEmpty(filter))
                {
                    string[] list = filter.Split(',');
                    filters.Add(list[0] + "," + string.Join(";", list.Skip(1).Select(e => e.StartsWith("_") ? e : "*." + e)));
                }
            }
            return filters.ToArray();
        }

        /// <summary>
        /// The first read leg that accepts a CAD family of the file.
        /// </summary>
        public ICADverter GetReadLegForFile(string fileName)
        {
            foreach (string family in CADverterService.GetFileCADFamily(fileName))
            {
                var cadverter = _readLegs.FirstOrDefault(c => c.AcceptFamily(family));
                if (cadverter != null)
                {
                    return cadverter;
                }
            }
            return null;
        }

        public ICADverter GetReadLegForName(string CADFormat)
        {
            return _readLegs.FirstOrDefault(c => c.ConfigDefinition.CADSystem == CADFormat);
        }

        public ICADverter GetWriteLegForName(string CADFormat)
        {
            return _writeLegs.FirstOrDefault(c => c.ConfigDefinition.CADSystem == CADFormat);
        }

        /// <summary>
        /// The write leg whose title is the given name, as direct translator groups are named.
        /// </summary>
        public ICADverter GetWriteLegTitleForName(string title)
        {
            return _writeLegs.FirstOrDefault(c => c.Name == title);
        }

        public ICADverter GetDirectTranslator(string readFormat, string writeFormat)
        {
            return _directTranslators.FirstOrDefault(c => c.ConfigDefinition.CADSystem == readFormat && c.ConfigDefinition.CADSystemWrite == writeFormat);
        }

        public ICADverter GetCADverterFromName(string CADName)
        {
            return AllCADverters().FirstOrDefault(c => c.CADverterName == CADName);
        }

        public ICADverter GetPSOWrite()
        {
            return _psoLegs.FirstOrDefault(c => c.CADverterName == PSO_WRITE);
        }

        public ICADverter GetPSORead()
        {
            return _psoLegs.FirstOrDefault(c => c.CADverterName == PSO_READ);
        }

        public string GetReadCADverterName(string CADFormat)
        {
            return GetReadLegForName(CADFormat)?.CADverterName;
        }

        public string GetWriteCADverterName(string CADFormat)
        {
            return GetWriteLegForName(CADFormat)?.CADverterName;
        }

        public string GetDirectCADverterName(string readFormat, string writeFormat)
        {
            return GetDirectTranslator(readFormat, writeFormat)?.CADverterName;
        }

        /// <summary>
        /// Option sets of all translators share the user folder, one file per name, so the name
        /// is made a file name and numbered while it is taken: "New Option", "New Option (2)", ...
        /// </summary>
        public string GetValidUserConfigName(string name)
        {
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalidChar, '_');
            }

            string result = name;
            for (int count = 2; IsUserConfigNameUsed(result); ++count)
            {
                result = name + " (" + count.ToString() + ")";
            }
            return result;
        }

        /// <summary>
        /// The commands of the translator's option set of that name, or null.
        /// </summary>
        public string[] GetUserConfigCommands(ICADverter cadverter, string configName)
        {
            var options = cadverter?.ConfigOptions.FirstOrDefault(o => o.Name == configName);
            return options?.GetCommands();
        }

        #endregion ITranslators

        #region Private methods

        private IEnumerable<ICADverter> AllCADverters()
        {
            return _readLegs.Concat(_writeLegs).Concat(_directTranslators).Concat(_psoLegs);
        }

        private bool IsUserConfigNameUsed(string name)
        {
            return File.Exists(Path.Combine(_userConfigPath, name + ".xml"))
                || AllCADverters().Any(c => c.ConfigOptions.Any(o => o.Name == name));
        }

        #endregion Private methods
    }
}
