/*
 * Packs everything needed to reproduce one activity, and optionally its parent, into a zip audit
 * file. The view shows properties passed through from the activity, checks AuditFile with
 * GetError, and then calls Save. Save writes a temporary command file per activity, gathers it
 * with the activity's input and output files and its cache files, and queues a background ZipTask
 * that deletes the command files once it completes.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnifiedGUI.Data;
using UnifiedGUI.Services;
using UnifiedGUI.Framework;


namespace UnifiedGUI.CADverter.Model
{
    class AuditTrailModel
    {

        private string _auditFile;
        public string ModelName { get{ return _activity.ModelName; } }
        public string StatusImage { get { return _activity.StatusImage; } }
        public string Status { get { return _activity.StatusText; } }
        /// <summary>
        /// Read, structure and direct activities own their input file; write and export activities
        /// take it from the parent, or give an empty string when there is none.
        /// </summary>
        public string InputFile 
        {
            get
            {
                if (_activity.IsDirect || _activity.IsRead || _activity.IsStructure)
                    return _activity.FileName;
                else
                    return (_parent == null) ? "" : _parent.FileName;
            }
        }
        /// <summary>
        /// True for every kind of activity that writes an output file, not only write activities.
        /// </summary>
        public bool IsWrite { get { return _activity.IsWrite || _activity.IsDirect || _activity.IsExport; } }
        public string OutputFile 
        {
            get
            {
                if (_activity.IsDirect)
                    return (_activity as DirectActivityModel).OutputFileName;
                else
                    return _activity.FileName;
            }
        }
        public string AuditFile { get { return _auditFile; } set { _auditFile = value; } }

 
        private IActivityModel _activity;
        private IActivityModel _parent;

        public AuditTrailModel(IActivityModel activity, IActivityModel parent)
        {
            _activity = activity;
            _parent = parent;
            // The default is a zip named after the model in the user's Personal folder, e.g.
            // "part.zip"; ModelName reads _activity, so _activity must already be assigned.
            _auditFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ModelName + ".zip");
        }

        /// <summary>
        /// Check there is no error in the given property.
        /// </summary>
        /// <returns>the error message, or an empty string if there is no error</returns>
        public string GetError(string propertyName)
        {
            // Only AuditFile is checked: an existing file passes, otherwise its directory must
            // exist.
            if (propertyName == "AuditFile")
            {
                if (string.IsNullOrWhiteSpace(_auditFile))
                    return "Specify the full name for the Audit file.";
                else if (!File.Exists(_auditFile) && !Directory.Exists(Path.GetDirectoryName(_auditFile)))
                    return "The file name contains an invalid directory";
            }
            return "";
        }

        public void Save()
        {
            string cmdFile = CreateCommandFile(_activity);
            string cmdFileP = _parent != null ? CreateCommandFile(_parent) : "";

            List<string> fileNames = new List<string>();
            List<string> parentFileNames = new List<string>();

            fileNames.Add(cmdFile);
            if (File.Exists(_activity.FileName))
                fileNames.Add(_activity.FileName);

            if (_activity.IsDirect && File.Exists((_activity as DirectActivityModel).OutputFileName))
                fileNames.Add((_activity as DirectActivityModel).OutputFileName);

            foreach (string file in ServiceLocator.Cache.ListFiles(_activity.ID))
            {
                fileNames.Add(file);
            }

            if (_parent != null)
            {
                parentFileNames.Add(cmdFileP);

                if (File.Exists(_parent.FileName))
                    parentFileNames.Add(_parent.FileName);

                foreach (string file in ServiceLocator.Cache.ListFiles(_parent.ID))
                {
                    parentFileNames.Add(file);
                }
            }

            if (File.Exists(_auditFile))
                File.Delete(_auditFile);

            // One file group per activity, index 0 for the activity and index 1 for the parent,
            // each paired with that activity's Action as its title.
            string[][] filesarray = new string[_parent == null ? 1 : 2][];
            string[] zipTitlearray = new string[_parent == null ? 1 : 2];

            filesarray[0] = fileNames.ToArray();
            zipTitlearray[0] = _activity.Action;
            if(_parent != null)
            {
                filesarray[1] = parentFileNames.ToArray();
                zipTitlearray[1] = _parent.Action;
            }

            ZipTask zip = new ZipTask(_activity.DisplayName + ": Audit Trail", filesarray, zipTitlearray, _auditFile);

            // The command files are only needed until the zip is built; cmdFileP is empty when
            // there is no parent, so it is skipped.
            zip.Completed += (task) => {
                File.Delete(cmdFile);

                if (!string.IsNullOrEmpty(cmdFileP))
                    File.Delete(cmdFileP);
            };

            ServiceLocator.Status.AddBackgroundTask(zip);
        }

        /// <summary>
        /// The file name is made unique in the temp folder. Command lines are added by activity
        /// type, and DordeRio gets none. Config options are listed only for a named configuration,
        /// not the "&lt;default&gt;" or "&lt;user-defined&gt;" placeholders.
        /// </summary>
        private string CreateCommandFile(IActivityModel activity)
        {
            string commandFile = Paths.GetUniqueFileName(Path.Combine(Paths.TempPath, "cadverter" + activity.Action + ".txt"));

            string commandText = "CADverter " + activity.Action + " translation" + Environment.NewLine + Environment.NewLine;

            // Structure and export activities are written as two command lines, a read followed by
            // a write.
            if(activity.IsRead || activity.IsWrite || activity.IsDirect)
                commandText += string.Join(" ", activity.GetCommands()) + Environment.NewLine;
            else if(activity.IsStructure)
            {
                commandText += string.Join(" ", (activity as StructureActivityModel).GetStructureReadCommands()) + Environment.NewLine;
                commandText += string.Join(" ", (activity as StructureActivityModel).GetPSOWriteCommands()) + Environment.NewLine;
            }
            else if (activity.IsExport)
            {
                commandText += string.Join(" ", (activity as ExportActivityModel).GetPSOReadCommands()) + Environment.NewLine;
                commandText += string.Join(" ", (activity as ExportActivityModel).GetExportWriteCommands()) + Environment.NewLine;
            }

            string config = activity.Config;
            if (!string.IsNullOrEmpty(config) && config != "<default>" && config != "<user-defined>")
            {
                commandText += Environment.NewLine + "Options for Configuration settings: " + config + Environment.NewLine;
                commandText += string.Join(" ", activity.ConfigOptions) + Environment.NewLine;
            }

            File.WriteAllText(commandFile, commandText);

            return commandFile;
        }
    }
}
