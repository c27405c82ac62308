/*
 * Declares named highlight colours and the contract a viewer component offers to the rest of the
 * program. Callers load each component under an integer id with a transform and colour, then pass
 * arrays of those ids to unload, highlight, hide, show or centre it. The remaining calls act on
 * the whole view, and every call except Clear and RegisterEvent returns a bool.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CADViewerContract;

namespace UnifiedGUI.CADviewer.Model
{
    #region Inner Types

    public enum HighlightColourValue
    {
        RED,
        GREEN,
        BLUE,
        YELLOW,
        PURPLE,
        CYAN,
        WHITE
    }

    /// <summary>
    /// An interface to the model that defines a Viewer Component
    /// </summary>
    public interface ICADviewerController : INotifyPropertyChanged
    {
        UIElement RendererView { get; }

        bool IsShowing { get; set; }

        bool IsBoxZoom { get; set; }

        void Clear();

        void RegisterEvent(EventHandler<CADviewerEventArgs> callback);

        /// <summary>
        /// The transform is passed as a flat double array and the colour as a string, not as a
        /// HighlightColourValue.
        /// </summary>
        bool ComponentLoad(int id, string name, double[] transform, bool showOnLoad, string colour);

        bool ComponentUnload(int[] ids);

        bool ComponentHighlight(int[] ids);

        bool ComponentUnhighlight(int[] ids);

        bool ComponentHide(int[] ids);

        bool ComponentShow(int[] ids);

        bool ComponentCentre(int[] ids);

        bool ShowAll();

        bool FitAll();

        bool SetCentreOfRotation();

        bool SetViewingMode(int mode);

        bool BoxZoomMode();

        bool SetCameraType(int type);

        bool SetView(int type);

        bool SaveHome();

        bool ReturnHome();

        bool SetAxis(bool isOn);

        bool SetPmi(bool isOn);

        bool HideHighlighted();

        bool ShowHighlighted();

        bool HideUnhighlighted();

        bool TransparentHighlighted();

        bool TransparentUnhighlighted();

        bool HideTransparent();

        bool RemoveTransparency();

        bool SetEnvironment(string settings);
    }
    #endregion Inner Types
}
