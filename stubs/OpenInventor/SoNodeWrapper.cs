// Stand-in for the native renderer bindings: node user data and camera copies.
namespace Coin.OpenInventor
{
    public static unsafe class SoNodeWrapper
    {
        public static void* getData(SoFieldContainer* node)
        {
            return SceneTable.Get<SoRecord>(node).Data.ToPointer();
        }

        public static void setData(SoFieldContainer* node, void* data)
        {
            SceneTable.Get<SoRecord>(node).Data = new System.IntPtr(data);
        }

        /// <summary>A new camera node with the values of the given one.</summary>
        public static SoNode* copy(SoNode* node)
        {
            CameraRecord camera = new CameraRecord();
            camera.CopyFrom(SceneTable.Get<CameraRecord>(node));
            return SceneTable.Add<SoNode>(camera);
        }

        public static void copyFieldValues(SoFieldContainer* to, SoFieldContainer* from)
        {
            SceneTable.Get<CameraRecord>(to).CopyFrom(SceneTable.Get<CameraRecord>(from));
        }
    }

    public static unsafe class SoWinWrapper
    {
        /// <summary>The viewer's popup menu belongs to its native window, which this stand-in does
        /// not make, so every item reads as missing: -1, as Win32 answers for such an item.</summary>
        public static int EnableMenuItem(HMENU__* menu, uint item, uint enable)
        {
            return -1;
        }
    }

    public static unsafe class SoGuiTopLevelDialogWrapper
    {
        public static void hide(SoTopLevelDialog* dialog)
        {
            SoRecord record = SceneTable.Get<SoRecord>(dialog);
            if (record != null)
                record.Visible = false;
        }
    }
}
