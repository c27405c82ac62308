using System;

namespace CADViewerContract
{
    public interface ICADviewer
    {
        void Clear();

        /// <summary>
        /// Takes the handle of the host window that the viewer is shown in.
        /// </summary>
        bool CreateViewer(IntPtr handle);

        /// <summary>
        /// Get CADViewer version string.
        /// </summary>
        string GetVersion();

        /// <summary>
        /// The id is the host's key for this model. The int[] arguments below and the event IDs
        /// refer to these ids.
        /// </summary>
        bool Load(int id, string fileName, double[] transform, bool showOnLoad, string colour);
        bool Unload(int[] ids);
        bool Highlight(int[] ids);
        bool Unhighlight(int[] ids);
        bool Hide(int[] ids);
        bool Show(int[] ids);
        bool ShowAll();
        bool Centre(int[] ids);
        /// <summary>
        /// Events arrive through this callback, carrying the event type and the affected ids.
        /// </summary>
        void RegisterEvent(EventHandler<CADviewerEventArgs> callback);
        bool FitAll();
        bool SetCentreOfRotation();
        /// <summary>
        /// OBSOLETE, use SetCameraType
        /// 0=Spin around entire model.
        ///        +1=Spin around part you   select.
        ///        +2=Spin around midpoint of   edge you select.
        ///        +3=Spin around intersection   of planes.
        /// </summary>
        bool SetViewingMode(int mode);
        /// <summary>
        /// The end of a box zoom is reported as a BoxZoomCompleted event.
        /// </summary>
        bool BoxZoomMode();
        bool SetShowPmi(bool on);
        bool SetView(int type);
        bool SaveHome();
        /// <summary>
        /// Goes back to the view last stored by SaveHome.
        /// </summary>
        bool ReturnHome();
        bool SetAxis(bool isOn);
        bool HideHighlighted();
        bool ShowHighlighted();
        bool HideUnhighlighted();
        bool MakeHighlightedPartsTransparent();
        bool MakeUnHighlightedPartsTransparent();
        bool HideTransparent();
        bool RemoveTransparency();
        /// <summary>
        /// Set CADViewer environment. Currently accepting:
        /// - "shaded": shade model;
        /// - "wire": display nodes as wireframe.
        /// - "edge": display this edges.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        bool SetEnvironment(string settings);
        /// <summary>
        /// Barrel roll the CAD with different view manipulation:
        /// 0 for full spin
        /// 1 for spin around part
        /// 2 for spin around edge mid point
        /// 3 for spin around plane
        /// 4 for only dolly
        /// </summary>
        /// <param name="cameraType"></param>
        /// <returns></returns>
        bool SetCameraType(int cameraType);
    }
}
