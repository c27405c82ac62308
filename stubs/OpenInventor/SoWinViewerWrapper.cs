// Stand-in for the native renderer bindings: the examiner viewer, kept as a record with its scene,
// camera, modes and environment. There is no native window, so nothing is drawn and no mouse event
// (pick, drag, spin) ever arrives.
using VSGViewerEnvironment;

namespace Coin.OpenInventor
{
    public static unsafe class SoWinViewerWrapper
    {
        public static SoWinExaminerViewer* create(HWND__* parent)
        {
            ViewerRecord viewer = new ViewerRecord();
            viewer.Window = new System.IntPtr(parent);
            viewer.Camera = new CameraRecord();
            SceneTable.Add<SoCamera>(viewer.Camera);
            return SceneTable.Add<SoWinExaminerViewer>(viewer);
        }

        public static void setSceneGraph(SoWinExaminerViewer* viewer, SoNode* root)
        {
            SceneTable.Get<ViewerRecord>(viewer).Scene = SceneTable.Get<SoRecord>(root);
        }

        /// <summary>Keeps the callback that mouse picks, selections and drags would call with the
        /// scene root.</summary>
        public static void setEventCallback(SoWinExaminerViewer* viewer, SoEventCallback callback)
        {
            SceneTable.Get<ViewerRecord>(viewer).EventCallback = callback;
        }

        public static SoCamera* getCamera(SoWinExaminerViewer* viewer)
        {
            return (SoCamera*)SceneTable.Get<ViewerRecord>(viewer).Camera.Handle;
        }

        public static void SetToPerspectiveCamera(SoWinExaminerViewer* viewer, SoCamera* home)
        {
            SetCameraType(viewer, home, 1);
        }

        public static void SetToOrthographicCamera(SoWinExaminerViewer* viewer, SoCamera* home)
        {
            SetCameraType(viewer, home, 2);
        }

        /// <summary>A change of type puts a new camera node in the viewer; the home camera is
        /// changed in place.</summary>
        private static void SetCameraType(SoWinExaminerViewer* viewer, SoCamera* home, int type)
        {
            ViewerRecord record = SceneTable.Get<ViewerRecord>(viewer);
            if (record.Camera.Type != type)
            {
                CameraRecord camera = new CameraRecord();
                camera.CopyFrom(record.Camera);
                camera.Type = type;
                SceneTable.Add<SoCamera>(camera);
                record.Camera = camera;
            }
            CameraRecord homeCamera = SceneTable.Get<CameraRecord>(home);
            if (homeCamera != null)
                homeCamera.Type = type;
        }

        /// <summary>A spin animation is started by a flick of the mouse, so none runs here.</summary>
        public static int isSpinAnimation(SoWinExaminerViewer* viewer)
        {
            return 0;
        }

        /// <summary>Points the camera at the middle of the visible part instances of the scene, far
        /// enough back to hold them all.</summary>
        public static void viewAll(SoWinExaminerViewer* viewer)
        {
            ViewerRecord record = SceneTable.Get<ViewerRecord>(viewer);
            float[] box = null;
            float* part = stackalloc float[6];
            foreach (SoRecord group in record.Scene.Children)
            {
                foreach (SoRecord child in group.Children)
                {
                    if (!(child is PartRecord) || !child.Visible)
                        continue;
                    SoNodeUtilities.GetBoundingBox((SoNode*)child.Handle, part);
                    if (box == null)
                        box = new float[] { part[0], part[1], part[2], part[3], part[4], part[5] };
                    for (int b = 0; b < 3; b++)
                    {
                        box[b] = System.Math.Min(box[b], part[b]);
                        box[b + 3] = System.Math.Max(box[b + 3], part[b + 3]);
                    }
                }
            }
            if (box == null)
                return;
            float dx = box[3] - box[0], dy = box[4] - box[1], dz = box[5] - box[2];
            record.Camera.FocalDistance = System.Math.Max(1, (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz));
            SoNodeUtilities.SetCameraFocalPoint((SoCamera*)record.Camera.Handle,
                (box[0] + box[3]) / 2, (box[1] + box[4]) / 2, (box[2] + box[5]) / 2);
        }

        /// <summary>Shows or hides the axis cross in the corner of the view.</summary>
        public static void setFeedbackVisibility(SoWinExaminerViewer* viewer, bool on)
        {
            SceneTable.Get<ViewerRecord>(viewer).Feedback = on;
        }

        /// <summary>In seek mode the next pick becomes the centre of rotation.</summary>
        public static void setSeekMode(SoWinExaminerViewer* viewer, bool on)
        {
            SceneTable.Get<ViewerRecord>(viewer).Seek = on;
        }

        public static void setViewingMode(SoWinExaminerViewer* viewer, int mode)
        {
            SceneTable.Get<ViewerRecord>(viewer).ViewingMode = mode;
        }

        public static void getEnvironment(SoWinExaminerViewer* viewer, ViewerEnvironment* environment)
        {
            ViewerRecord record = SceneTable.Get<ViewerRecord>(viewer);
            environment->lightIntensity = record.LightIntensity;
            for (int c = 0; c < 6; c++)
            {
                if (c < 3)
                    environment->highlightColour[c] = record.HighlightColour[c];
                environment->backgroundColours[c] = record.BackgroundColours[c];
            }
        }

        public static void setEnvironment(SoWinExaminerViewer* viewer, ViewerEnvironment* environment)
        {
            ViewerRecord record = SceneTable.Get<ViewerRecord>(viewer);
            record.LightIntensity = environment->lightIntensity;
            for (int c = 0; c < 6; c++)
            {
                if (c < 3)
                    record.HighlightColour[c] = environment->highlightColour[c];
                record.BackgroundColours[c] = environment->backgroundColours[c];
            }
        }
    }
}
