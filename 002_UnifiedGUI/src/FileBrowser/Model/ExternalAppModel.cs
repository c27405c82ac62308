using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.Framework;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.FileBrowser.Model
{
    #region Inner Types

    /// <summary>
    /// The ways files can be displayed
    /// </summary>
    public enum FileViewEnum
    {
        Icon,
        List,
        Details
    }

    /// <summary>
    /// An interface to the model that defines the external application manager
    /// </summary>
    public interface IExternalAppModel
    {
        /// <summary>Gets the collection of external apps</summary>
        ObservableCollection<ExtAppItem> ExternalApps { get; }

        ExtAppItem GetAppFromName(string name);
    }

    #endregion Inner Types
}
