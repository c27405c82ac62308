using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    #region Properties

    #region Enums

    /// <summary>
    /// A list of activity types
    /// </summary>
    public enum ActivityType
    {
        Read,
        Write,
        Structure,
        Export,
        VEDrive,
        PDMExchange,
        Direct,
        DordeRio
    }
    
    /// <summary>
    /// A list of activity states
    /// </summary>
    public enum ActivityStatus
    {
        Initialising,
        Running,
        Batched,
        Structure,
        Component,
        Ready,
        BatchHold
    }

    /// <summary>
    /// CADverter results
    /// </summary>
    public enum CADverterResult
    {
        None = 0,

        // These must relate to the CADverter & CADfix results
        Success = 1,
        /// <summary>
        /// Values follow on implicitly from Success = 1, so NoEntities = 2, ReadErrors = 3 and so
        /// on up to APIError = 15. Inserting or reordering a member here shifts every later number.
        /// </summary>
        NoEntities,
        ReadErrors,
        WriteErrors,
        RWErrors,
        Startup,
        License,
        Signal,
        Interrupted,
        Failed,
        NoOutput,
        FailedToOpenFile,
        InvalidResourse,
        InvalidInstall,

        /// <summary>
        /// APIError comes out as 15, one below the explicit InvalidData = 16, so any member added
        /// above it would take 16 and collide with InvalidData.
        /// </summary>
        APIError
        // These must relate to the CADverter results

        , InvalidData = 16, SaveAsExeIssue = 17
    }
    #endregion Enums

    /// <summary>
    /// Defines all CADverter translator family types (intended for file dropping)
    /// </summary>
    public enum TranslatorType
    {
        ReadLeg,
        WriteLeg,
        Direct
    }

    #endregion Properties
}
