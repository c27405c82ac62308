using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    #region Inner Types

    
    /// <summary>
    /// Interface to a activity model
    /// </summary>
    public interface IActivityModel
    {
        /// <summary>Gets the action</summary>
        string Action { get; }
        
        /// <summary>Is this activity currently in a state where it can be stopped?</summary>
        bool CanStop { get; }
        
        /// <summary>Gets the configuration name</summary>
        string Config { get; }
        
        /// <summary>Gets the CADverter model</summary>
        ICADverter CADverter { get; }
        
        /// <summary>Gets the CADverter name</summary>
        string CADverterName { get; }
        
        /// <summary>Gets the configuration options</summary>
        string[] ConfigOptions { get; }
        
        /// <summary>Gets the created date, as a formatted string</summary>
        string DateText { get; }

        /// <summary>Gets the display name of the activity (filename without path)</summary>
        string DisplayName { get; }
        
        /// <summary>Gets the file name</summary>
        string FileName { get; }
        
        /// <summary>Gets the output name</summary>
        string OutputName { get; }
        
        /// <summary>Gets a collection of output filenames with their result</summary>
        KeyValuePair<string, CADverterResult>[] OutputResults { get; }

        /// <summary>
        /// Date holds the raw creation time; DateText is the same value already formatted for
        /// display.
        /// </summary>
        System.DateTime Date { get; }
        bool HasCompleted { get; }
        int ID { get; }
        bool IsRead { get; }
        bool IsWrite { get; }
        bool IsDirect { get; }
        bool IsStructure { get; }
        bool IsExport { get; }
        bool IsDordeRio { get; }
        bool IsXR { get; }
        bool IsInternal { get; }
        bool HasRemoteOutput { get; }
        bool IsUserDefined { get; }
        /// <summary>
        /// Locked is the only flag here that callers may set; all the other Is... flags are
        /// read-only.
        /// </summary>
        bool Locked { get; set; }
        string ModelName { get; }
        string Options { get; }
        int ReadID { get; }
        /// <summary>
        /// Result and Status are settable so that the code running the activity can record progress
        /// on the model itself.
        /// </summary>
        CADverterResult Result { get; set; }
        ActivityStatus Status { get; set; }
        string StatusImage { get; }
        string StatusText { get; }
        string System { get; }
        string SystemText { get; }

        /// <summary>
        /// GetCommands returns the command strings of the activity's options.
        /// </summary>
        string[] GetCommands();

        string GetSaveData();

        /// <summary>
        /// Takes pairs in the same shape as OutputResults: output file name with its result.
        /// </summary>
        void AdjustOutputFile(KeyValuePair<string, CADverterResult>[] outputFile);

        void Reset();

        void ResetResult();
        
        void SetKillFile(string killFile);

        void Kill();
        
        /// <summary>
        /// Does this file exist in the model?
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <returns>True if it exists, otherwise false</returns>
        bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID);

        /// <summary>
        /// Declared here as well, so that code holding only an IActivityModel can observe changes.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Looks up CADverters by their read system name. HasCADverter lets a caller test before
    /// calling GetCADverter.
    /// </summary>
    internal interface ICADverterGroup
    {
        bool HasCADverter(string readSystem);

        ICADverter GetCADverter(string readSystem);

        bool IsDropValid { get; set; }
    }

    /// <summary>
    /// Interface for service logic associated with a CADverter model
    /// </summary>
    public interface IComponentActivity : IActivityModel
    {
        IEnumerable<string> ComponentNames { get; }

        CADverterResult ComponentResult { get; set; }

        Process IVProcess { get; set; }

        Process XRProcess { get; set; }

        bool WaitForComponentResult(int timeout);

        /// <summary>
        /// The nullable return keeps null distinct from CADverterResult.None (0).
        /// </summary>
        CADverterResult? GetComponentResult(string name);

        void SetComponentResult(string name, CADverterResult result);
    }

    /// <summary>
    /// Interface for activity models that produce remote output
    /// </summary>
    internal interface IRemoteOutput
    {
        string[] OutputNames { get; }
        bool IsConnected();
        bool DownloadOutput(string outputName);
        /// <summary>
        /// The out message carries text back to the caller alongside the bool outcome.
        /// </summary>
        bool RequestCallback(out string message);
    }
    
    /// <summary>
    /// Interface for service logic associated with a structure read
    /// </summary>
    internal interface IStructureActivity : IActivityModel
    {
        CADverterResult FullReadResult { get; set; }
    }

    #endregion Inner Types
}
