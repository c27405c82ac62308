/*
 * Describes one export job as a persisted activity that runs in two phases: a read phase that
 * turns the source into structure and viewer files, then a write phase that exports the viewer
 * file to the target file. GetCommands picks the phase from Status, which the first constructor
 * sets to Structure so reading comes first. GetSaveData writes a comma-joined record whose last
 * five fields the array constructor reads back from the end, and Reset clears the read result and
 * cached config options so the job can run again.
 */
using System;
using System.Collections.Generic;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Services;

#nullable enable
namespace UnifiedGUI.CADverter.Model
{
  internal class ExportActivityModel : ActivityModel, IStructureActivity
  {
    private readonly int _parentID;
    private readonly ExportContentType _contentType;
    private readonly string _configName;
    /// <summary>
    /// Null until the write phase fetches the translator's user options for the named config, or
    /// until loaded from save data; Reset sets it back to null.
    /// </summary>
    private string[]? _configOptions;

    /// <summary>
    /// Stays None until the read phase reports, and may then be set only once per run through
    /// FullReadResult.
    /// </summary>
    private CADverterResult _structureResult;

    public ExportActivityModel(string xmlFileName, string CADFormat, string configName, string? exportFileName, int parentID, ExportContentType contentType)
          : base(exportFileName, CADFormat, null)
    {
      _parentID = parentID;
      Status = ActivityStatus.Structure;
      _contentType = contentType;
      _configName = configName;
    }

    /// <summary>
    /// Element 0 holds the activity type written first by GetSaveData, elements 1 to 8 (or 1 to 9
    /// in a 15-element record) go to the base class, and the final five are this class's own
    /// fields.
    /// </summary>
    public ExportActivityModel(string[] data) : base(
      data[1],
      data[2],
      data[3],
      data[4],
      data[5],
      data[6],
      data[7],
      data[8],
      data.Length == 15 ? data[9] : null)
    {
      if (data.Length != 14 && data.Length != 15)
      {
        throw new ArgumentException("Invalid arguments for ExportActivityModel: " + data);
      }

      // The own fields are counted from the end so both record lengths share one layout: 14
      // elements gives idx 9, and 15 elements gives idx 10.
      int idx = data.Length - 5;
      if (!Enum.TryParse(data[idx], out _structureResult))
      {
        throw new Exception("Invalid Structure Result: " + data[idx]);
      }

      _parentID = int.Parse(data[idx + 1]);

      if (!Enum.TryParse(data[idx + 2], out _contentType))
      {
        throw new Exception("Invalid Content Type: " + data[idx + 2]);
      }
      _configName = data[idx + 3];
      // An empty options field, as GetSaveData writes for null or empty options, leaves
      // _configOptions null so the write phase fetches them again.
      if (!string.IsNullOrEmpty(data[idx + 4]))
      {
        _configOptions = data[idx + 4].Split(';');
      }
    }

    public CADverterResult FullReadResult
    {
      get => _structureResult;
      set
      {
        // A second result in the same run is logged and dropped; Reset returns the field to None
        // so a later run can set it.
        if (_structureResult == CADverterResult.None)
        {
          _structureResult = value;
          OnPropertyChanged("FullReadResult");
        }
        else
        {
          ServiceLocator.Log.Debug("Cannot set FullReadResult more than once!");
        }
      }
    }

    public override string Action => "Export";
    public override string Config => string.IsNullOrWhiteSpace(_configName) ? "<default>" : _configName;
    public override string[]? ConfigOptions => _configOptions;
    public override int ReadID => _parentID;

    public override void Reset()
    {
      base.Reset();
      _structureResult = CADverterResult.None;
      _configOptions = null;
    }

    public override bool IsMatched(ActivityType type, string? fileName, string? translatorName, string? config, string[]? options, int parentID)
    {
      // Never matches, so no lookup by type, file, translator, config and parent ever returns an
      // existing export activity.
      return false;
    }

    public override string[] GetCommands()
    {
      List<string> commands;
      if (Status == ActivityStatus.Structure)
      {
        commands = GeneratePSOReadCommands();
      }
      else if (Status == ActivityStatus.Initialising)
      {
        commands = GenerateExportWriteCommands();
      }
      else
      {
        // Only the Structure (read) and Initialising (write) states have a command set here.
        throw new Exception("GetCommands for components must supply name!");
      }
      return commands.ToArray();
    }

    public override string GetSaveData()
    {
      string[] data = new string[]
      {
        ActivityType.Export.ToString(),
        base.GetSaveData(),
        _structureResult.ToString(),
        _parentID.ToString(),
        _contentType.ToString(),
        _configName,
        (_configOptions != null && _configOptions.Length != 0) ? string.Join(";", _configOptions) : "",
      };
      return string.Join(",", data);
    }

    public string[] GetPSOReadCommands()
    {
      return GeneratePSOReadCommands().ToArray();
    }

    public string[] GetExportWriteCommands()
    {
      return GenerateExportWriteCommands().ToArray();
    }

    private List<string> GeneratePSOReadCommands()
    {
      List<string> commands = GetCommands(ServiceLocator.Cache.GetStructureFile(ID), ServiceLocator.Cache.GetViewerFile(ID), "PSO_Read");
      // Any content type other than StructureOnly or GeometryOnly adds no flag, so the default
      // read is used.
      if (_contentType == ExportContentType.StructureOnly)
      {
        commands.Add("struct_read");
      }
      else if (_contentType == ExportContentType.GeometryOnly)
      {
        commands.Add("no_struct");
      }
      commands.Add("progress_file");
      // XML progress is used only when XML logs are on and the system is not SurfDB; otherwise a
      // plain progress file is named.
      if (UseXMLLogs && System != "SurfDB")
      {
        commands.Add(SingleCommand(ServiceLocator.Cache.GetStructureProgressXMLFile(ID)));
        commands.Add("progress_xml");
      }
      else
      {
        commands.Add(SingleCommand(ServiceLocator.Cache.GetStructureProgressFile(ID)));
      }
      return commands;
    }

    private List<string> GenerateExportWriteCommands()
    {
      List<string> commands = GetCommands(ServiceLocator.Cache.GetViewerFile(ID), FileName, CADverterName);
      if (!string.IsNullOrWhiteSpace(_configName))
      {
        // List.Insert needs at least six entries here, so the base command list must be that long
        // before the config flag and its quoted name go into positions 6 and 7.
        commands.Insert(6, "-c");
        commands.Insert(7, SingleCommand(_configName));
        // Options are fetched once and then reused, and they are also what GetSaveData stores.
        if (_configOptions == null)
        {
          StoreConfigOptions();
        }
      }
      commands.Add("progress_file");
      if (UseXMLLogs && System != "SurfDB")
      {
        commands.Add(SingleCommand(ServiceLocator.Cache.GetProgressXMLFile(ID, true)));
        commands.Add("progress_xml");
      }
      else
      {
        commands.Add(SingleCommand(ServiceLocator.Cache.GetProgressFile(ID, true)));
      }
      return commands;
    }

    private void StoreConfigOptions()
    {
      _configOptions = ServiceLocator.Translators.GetUserConfigCommands(CADverter, _configName);
    }
  }
}
