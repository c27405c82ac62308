/*
 * Names the event kinds a viewer reports, each with a fixed explicit integer value.
 */
namespace CADViewerContract
{
    public enum CADviewerEventType
    {
        Highlight = 1,
        Unhighlight = 2,
        Hide = 3,
        Show = 4,
        /// <summary>
        /// The numbering skips 5, so no member has that value.
        /// </summary>
        Properties = 6,
        Help = 7,
        Loaded = 8,
        NotLoaded = 9,
        Cleared = 10,
        Export = 11,
        Settings = 12,
        Transparent = 13,
        Opaque = 14,
        BoxZoomCompleted = 15,
        MemoryUsageExceedsThreshold = 16,
        Pick = 17,
        Select = 18,
        Drag = 19,
        DragBegin = 20,
        PickPMI = 21,
        TransPress = 22,
        RightPickID = 23,
        RightPIDDeselect = 24,
    }
}
