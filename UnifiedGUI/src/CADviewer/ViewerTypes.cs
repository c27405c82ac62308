namespace UnifiedGUI.CADviewer
{
    #region Inner Types

    /// <summary>
    /// The mouse modes of the viewer, sent through SetViewingMode and kept as an int in the
    /// CADviewer.ViewMode property.
    /// </summary>
    public static class ViewMode
    {
        public const int Rotate = 0;
        public const int Pan = 1;
        public const int Zoom = 2;
    }

    /// <summary>
    /// The camera types that the plug-in's SetCameraType takes, kept as an int in the
    /// CADviewer.CameraType property.
    /// </summary>
    public static class CameraType
    {
        public const int Perspective = 1;
        public const int Orthographic = 2;
    }

    /// <summary>
    /// The standard views, numbered as the plug-in's SetView takes them.
    /// </summary>
    public enum eView
    {
        FRONT = 0,
        BACK = 1,
        LEFT = 2,
        RIGHT = 3,
        TOP = 4,
        BOTTOM = 5,
        ISOMETRIC = 6
    }
    #endregion Inner Types
}
