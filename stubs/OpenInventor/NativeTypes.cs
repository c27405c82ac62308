// Stand-in for the native renderer bindings: the native types that the viewer plug-in points at.
// They are opaque: the memory behind a pointer to one of them, allocated by SceneTable, holds the
// index of the node in its table.

namespace Coin.OpenInventor
{
    public struct SoFieldContainer { }
    public struct SoNode { }
    public struct SoGroup { }
    public struct SoSeparator { }
    public struct SoCamera { }
    public struct SoWinExaminerViewer { }
    public struct SoTopLevelDialog { }
    /// <summary>The host's window handle, only kept by the viewer.</summary>
    public struct HWND__ { }
    public struct HMENU__ { }
    public struct SoSFFloat { }
    public struct SbThread { }

    public static class NativeDefines
    {
        public const uint MF_ENABLED = 0x0;
        public const uint MF_GRAYED = 0x1;

        /// <summary>Part instance states read by SoNodeUtilities.GetPartState.</summary>
        public const int PART_VISIBLE = 0x1;
        public const int PART_HIGHLIGHTED = 0x2;
        public const int PART_TRANSPARENT = 0x4;
    }

    /// <summary>Called by the viewer for its pick / select / drag events with the scene root.</summary>
    public unsafe delegate int SoEventCallback(SoNode* pScene, int actionType, int id);
}

namespace Coin.OpenInventor.Draggers
{
    /// <summary>Called by a transform manipulator when it is grabbed or let go.</summary>
    public unsafe delegate void SoManipCallback(SoNode* node, bool isManip, int outtran);

    public static unsafe class SoDraggerWrapper
    {
        /// <summary>Keeps the callback for the manipulators of the viewer; they move only under the
        /// mouse, which this stand-in has none of.</summary>
        public static void setManipCallback(SoWinExaminerViewer* viewer, SoManipCallback callback)
        {
            SceneTable.Get<ViewerRecord>(viewer).ManipCallback = callback;
        }
    }
}

namespace VSGLoadItemInfo
{
    /// <summary>One queued load: made by SoNodeUtilities.CreateLoadInfo, which copies the strings.</summary>
    public unsafe struct LoadInfo
    {
        public int id;
        public char* fileName;
        public char* colour;
        public int showOnLoad;
        public fixed double transform[12];
    }
}

namespace VSGViewerEnvironment
{
    /// <summary>Lights, highlight colour and background (lower then upper RGB), values 0..1.</summary>
    public unsafe struct ViewerEnvironment
    {
        public float lightIntensity;
        public fixed float highlightColour[3];
        public fixed float backgroundColours[6];
    }
}
