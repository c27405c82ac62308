using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

using Coin.OpenInventor.Draggers;
using CADViewerContract;
using Coin.OpenInventor;
using msclr.interop;

namespace clrSOLVOFENViewClass
{
    public unsafe partial class CadViewerAdapter
    {
        /// <summary>
        /// Camera direction then up vector of each standard view, in the order FRONT, BACK, LEFT,
        /// RIGHT, TOP, BOTTOM, ISOMETRIC that SetView takes (0 to 6).
        /// </summary>
        private static readonly float[,] standardViews =
        {
            { 0, 0, -1, 0, 1, 0 },
            { 0, 0, 1, 0, 1, 0 },
            { 1, 0, 0, 0, 1, 0 },
            { -1, 0, 0, 0, 1, 0 },
            { 0, -1, 0, 0, 0, -1 },
            { 0, 1, 0, 0, 0, 1 },
            { -0.57735f, -0.57735f, -0.57735f, -0.40825f, 0.8165f, -0.40825f },
        };

        /// <summary>
        /// The version is the plug-in assembly's; it never starts with "Error", which the host
        /// reads as an unavailable viewer.
        /// </summary>
        public CadViewerAdapter()
        {
            _version = typeof(CadViewerAdapter).Assembly.GetName().Version.ToString();
        }

        public virtual string GetVersion()
        {
            return _version;
        }

        /// <summary>
        /// Builds the viewer in the host window. The scene root's user data holds a GCHandle to
        /// this adapter, which the static wrappers read back; parts go under _mainSep. The load
        /// queue, its mutex and its worker are made here, so nothing is loaded before this.
        /// </summary>
        public virtual bool CreateViewer(IntPtr handle)
        {
            bool rvalue = false;

            this._mainWindow = (HWND__*)handle.ToPointer();
            this._pViewer = SoWinViewerWrapper.create(this._mainWindow);
            if (this._pViewer != null)
            {
                this._pScene = SoNodeUtilities.CreateSeparator();
                GCHandle gch = GCHandle.Alloc(this);
                SoNodeWrapper.setData((SoFieldContainer*)this._pScene, GCHandle.ToIntPtr(gch).ToPointer());
                this._mainSep = SoNodeUtilities.CreateSeparator();
                SoNodeUtilities.AddChild((SoGroup*)this._pScene, (SoNode*)this._mainSep);
                SoWinViewerWrapper.setSceneGraph(this._pViewer, (SoNode*)this._pScene);
                SoWinViewerWrapper.setEventCallback(this._pViewer, callbackWrapper);
                SoDraggerWrapper.setManipCallback(this._pViewer, setManip);

                this._pCam = SoWinViewerWrapper.getCamera(this._pViewer);
                this.savedHomePosCamera = (SoCamera*)SoNodeWrapper.copy((SoNode*)this._pCam);
                this.viewerEnvironment = (VSGViewerEnvironment.ViewerEnvironment*)Marshal.AllocHGlobal(sizeof(VSGViewerEnvironment.ViewerEnvironment));
                SoWinViewerWrapper.getEnvironment(this._pViewer, this.viewerEnvironment);
                this.bounding_box = (float*)Marshal.AllocHGlobal(6 * sizeof(float));
                this.showPmi = true;

                this.load_size_max = 64;
                this.load_info_array = (VSGLoadItemInfo.LoadInfo**)Marshal.AllocHGlobal(this.load_size_max * sizeof(VSGLoadItemInfo.LoadInfo*));
                this.viewerMutex = new Mutex();
                this.backgroundWorker1 = new BackgroundWorker();
                this.InitializeBackgoundWorker();
                rvalue = true;
            }
            return rvalue;
        }

        /// <summary>
        /// Queues the model for LoadLoop and returns at once; Loaded or NotLoaded follows for the
        /// id. An empty file name queues a move of the loaded model to the new transform, which
        /// raises no event. The strings are copied by CreateLoadInfo, so the context may free them.
        /// </summary>
        public virtual bool Load(int id, string fileName, double[] transform, bool showOnLoad, string colour)
        {
            using (marshal_context context = new marshal_context())
            {
                char* file;
                char* col;
                context._clean_up_list.AddLast(new HGlobalStringHandle(&file, fileName));
                context._clean_up_list.AddLast(new HGlobalStringHandle(&col, colour));
                fixed (double* trans = transform)
                {
                    VSGLoadItemInfo.LoadInfo* info = SoNodeUtilities.CreateLoadInfo(id, file, trans, showOnLoad, col);

                    this.viewerMutex.WaitOne();
                    if (this.load_size == this.load_size_max)
                    {
                        this.load_size_max *= 2;
                        this.load_info_array = (VSGLoadItemInfo.LoadInfo**)Marshal.ReAllocHGlobal(new IntPtr(this.load_info_array),
                            new IntPtr(this.load_size_max * sizeof(VSGLoadItemInfo.LoadInfo*))).ToPointer();
                    }
                    this.load_info_array[this.load_size++] = info;
                    this.busy_flag = 1;
                    this.viewerMutex.ReleaseMutex();
                }
            }
            return true;
        }

        /// <summary>
        /// Works the load queue on backgroundWorker1 until it is cancelled. Each item is loaded
        /// under the mutex and reported after it is released, so the host may call back in. The
        /// queue is emptied (busy_flag 0) once every item is done.
        /// </summary>
        private void LoadLoop(object sender, DoWorkEventArgs e)
        {
            this.load_loop_initialised = true;
            while (!this.backgroundWorker1.CancellationPending)
            {
                VSGLoadItemInfo.LoadInfo* info = null;
                bool loaded = false;

                this.viewerMutex.WaitOne();
                if (this.next_load_ind < this.load_size)
                {
                    info = this.load_info_array[this.next_load_ind++];
                    loaded = this.LoadItem(info);
                }
                else
                {
                    this.next_load_ind = 0;
                    this.load_size = 0;
                    this.busy_flag = 0;
                }
                this.viewerMutex.ReleaseMutex();

                if (info == null)
                {
                    Thread.Sleep(10);
                    continue;
                }
                int[] ids = new int[] { info->id };
                bool move = info->fileName == null || info->fileName[0] == '\0';
                SoNodeUtilities.DeleteLoadInfo(info);
                if (!move)
                {
                    this.RaiseEvent(loaded ? CADviewerEventType.Loaded : CADviewerEventType.NotLoaded, ids);
                }
            }
        }

        /// <summary>
        /// Called by LoadLoop with the mutex held. A move needs the part to be loaded already.
        /// </summary>
        private bool LoadItem(VSGLoadItemInfo.LoadInfo* info)
        {
            SoSeparator* pis;
            if (info->fileName == null || info->fileName[0] == '\0')
            {
                pis = SoNodeUtilities.GetTopLevelPartInstanceSeparatorById(this._mainSep, info->id);
                if (pis != null)
                {
                    SoNodeUtilities.SetTransform(pis, info->transform);
                }
            }
            else
            {
                pis = SoNodeUtilities.ReadPartInstance(info);
                if (pis != null)
                {
                    SoNodeUtilities.SetVisibility((SoNode*)SoNodeUtilities.GetPartInstancePmiSeparator(pis), this.showPmi);
                    SoNodeUtilities.AddChild((SoGroup*)this._mainSep, (SoNode*)pis);
                }
            }
            return pis != null;
        }

        private void RaiseEvent(CADviewerEventType type, int[] ids)
        {
            if (this._callback != null)
            {
                this._callback(this, new CADviewerEventArgs(type, ids));
            }
        }

        /// <summary>
        /// Ids of the parts under _mainSep; the caller holds the mutex.
        /// </summary>
        private int[] GetPartIds()
        {
            int count = SoNodeUtilities.GetNumChildren((SoGroup*)this._mainSep);
            int[] ids = new int[count];
            for (int c = 0; c < count; c++)
            {
                ids[c] = SoNodeUtilities.GetPartInstanceId((SoSeparator*)SoNodeUtilities.GetChild((SoGroup*)this._mainSep, c));
            }
            return ids;
        }

        /// <summary>
        /// Turns a part state (a NativeDefines.PART_ flag) on or off for the given ids, or for
        /// every part when ids is null, taking only the parts whose state masked by mask equals
        /// match. The ids whose state changed are reported as one event of the given type. False
        /// when a given id is not loaded.
        /// </summary>
        private bool ChangeParts(int[] ids, int mask, int match, int flag, bool on, CADviewerEventType type)
        {
            bool rvalue = true;
            List<int> changed = new List<int>();

            this.viewerMutex.WaitOne();
            foreach (int id in ids ?? this.GetPartIds())
            {
                SoNode* part = (SoNode*)SoNodeUtilities.GetTopLevelPartInstanceSeparatorById(this._mainSep, id);
                if (part == null)
                {
                    rvalue = false;
                    continue;
                }
                int state = SoNodeUtilities.GetPartState(part);
                if ((state & mask) == match && ((state & flag) != 0) != on)
                {
                    SoNodeUtilities.SetPartState(part, flag, on);
                    changed.Add(id);
                }
            }
            this.viewerMutex.ReleaseMutex();

            if (changed.Count > 0)
            {
                this.RaiseEvent(type, changed.ToArray());
            }
            return rvalue;
        }

        public virtual bool Unload(int[] ids)
        {
            bool rvalue = true;

            this.viewerMutex.WaitOne();
            foreach (int id in ids)
            {
                SoSeparator* pis = SoNodeUtilities.GetTopLevelPartInstanceSeparatorById(this._mainSep, id);
                if (pis == null)
                {
                    rvalue = false;
                }
                else
                {
                    SoNodeUtilities.RemoveChild((SoGroup*)this._mainSep, (SoNode*)pis);
                }
            }
            this.viewerMutex.ReleaseMutex();
            return rvalue;
        }

        /// <summary>
        /// Drops the loads still queued, so none lands in the next model, removes every part and
        /// reports Cleared.
        /// </summary>
        public virtual void Clear()
        {
            this.viewerMutex.WaitOne();
            while (this.next_load_ind < this.load_size)
            {
                SoNodeUtilities.DeleteLoadInfo(this.load_info_array[this.next_load_ind++]);
            }
            SoNodeUtilities.RemoveAllChildren((SoGroup*)this._mainSep);
            this.viewerMutex.ReleaseMutex();

            this.RaiseEvent(CADviewerEventType.Cleared, new int[0]);
        }

        public virtual bool Highlight(int[] ids)
        {
            return this.ChangeParts(ids, 0, 0, NativeDefines.PART_HIGHLIGHTED, true, CADviewerEventType.Highlight);
        }

        public virtual bool Unhighlight(int[] ids)
        {
            return this.ChangeParts(ids, 0, 0, NativeDefines.PART_HIGHLIGHTED, false, CADviewerEventType.Unhighlight);
        }

        public virtual bool Hide(int[] ids)
        {
            return this.ChangeParts(ids, 0, 0, NativeDefines.PART_VISIBLE, false, CADviewerEventType.Hide);
        }

        public virtual bool Show(int[] ids)
        {
            return this.ChangeParts(ids, 0, 0, NativeDefines.PART_VISIBLE, true, CADviewerEventType.Show);
        }

        public virtual bool ShowAll()
        {
            return this.ChangeParts(null, 0, 0, NativeDefines.PART_VISIBLE, true, CADviewerEventType.Show);
        }

        public virtual bool HideHighlighted()
        {
            return this.ChangeParts(null, NativeDefines.PART_HIGHLIGHTED, NativeDefines.PART_HIGHLIGHTED, NativeDefines.PART_VISIBLE, false, CADviewerEventType.Hide);
        }

        public virtual bool ShowHighlighted()
        {
            return this.ChangeParts(null, NativeDefines.PART_HIGHLIGHTED, NativeDefines.PART_HIGHLIGHTED, NativeDefines.PART_VISIBLE, true, CADviewerEventType.Show);
        }

        public virtual bool HideUnhighlighted()
        {
            return this.ChangeParts(null, NativeDefines.PART_HIGHLIGHTED, 0, NativeDefines.PART_VISIBLE, false, CADviewerEventType.Hide);
        }

        public virtual bool MakeHighlightedPartsTransparent()
        {
            return this.ChangeParts(null, NativeDefines.PART_HIGHLIGHTED, NativeDefines.PART_HIGHLIGHTED, NativeDefines.PART_TRANSPARENT, true, CADviewerEventType.Transparent);
        }

        public virtual bool MakeUnHighlightedPartsTransparent()
        {
            return this.ChangeParts(null, NativeDefines.PART_HIGHLIGHTED, 0, NativeDefines.PART_TRANSPARENT, true, CADviewerEventType.Transparent);
        }

        public virtual bool HideTransparent()
        {
            return this.ChangeParts(null, NativeDefines.PART_TRANSPARENT, NativeDefines.PART_TRANSPARENT, NativeDefines.PART_VISIBLE, false, CADviewerEventType.Hide);
        }

        public virtual bool RemoveTransparency()
        {
            return this.ChangeParts(null, 0, 0, NativeDefines.PART_TRANSPARENT, false, CADviewerEventType.Opaque);
        }

        /// <summary>
        /// Puts the middle of the parts' bounds (left in bounding_box) at the camera's focal
        /// point. False when none of the ids is loaded.
        /// </summary>
        public virtual bool Centre(int[] ids)
        {
            bool rvalue = false;
            float* box = stackalloc float[6];

            this.viewerMutex.WaitOne();
            foreach (int id in ids)
            {
                SoSeparator* pis = SoNodeUtilities.GetTopLevelPartInstanceSeparatorById(this._mainSep, id);
                if (pis == null)
                {
                    continue;
                }
                SoNodeUtilities.GetBoundingBox((SoNode*)pis, box);
                for (int b = 0; b < 3; b++)
                {
                    this.bounding_box[b] = rvalue ? Math.Min(this.bounding_box[b], box[b]) : box[b];
                    this.bounding_box[b + 3] = rvalue ? Math.Max(this.bounding_box[b + 3], box[b + 3]) : box[b + 3];
                }
                rvalue = true;
            }
            this.viewerMutex.ReleaseMutex();

            if (rvalue)
            {
                SoNodeUtilities.SetCameraFocalPoint(this._pCam, (this.bounding_box[0] + this.bounding_box[3]) / 2,
                    (this.bounding_box[1] + this.bounding_box[4]) / 2, (this.bounding_box[2] + this.bounding_box[5]) / 2);
            }
            return rvalue;
        }

        public virtual bool FitAll()
        {
            this.viewerMutex.WaitOne();
            SoWinViewerWrapper.viewAll(this._pViewer);
            this.viewerMutex.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// Turns the camera to a standard view (see standardViews) and fits the model in it; any
        /// other type is refused.
        /// </summary>
        public virtual bool SetView(int type)
        {
            bool rvalue = false;

            if (type >= 0 && type < standardViews.GetLength(0))
            {
                fixed (float* view = &standardViews[type, 0])
                {
                    SoNodeUtilities.SetCameraOrientation(this._pCam, view, view + 3);
                }
                rvalue = this.FitAll();
            }
            return rvalue;
        }

        /// <summary>
        /// The next pick in the viewer becomes the centre of rotation.
        /// </summary>
        public virtual bool SetCentreOfRotation()
        {
            SoWinViewerWrapper.setSeekMode(this._pViewer, true);
            return true;
        }

        public virtual bool SetViewingMode(int mode)
        {
            SoWinViewerWrapper.setViewingMode(this._pViewer, mode);
            return true;
        }

        /// <summary>
        /// The mouse handling reads boxZoom; the zoom box itself is drawn with the mouse.
        /// </summary>
        public virtual bool BoxZoomMode()
        {
            this.boxZoom = true;
            return true;
        }

        public virtual bool SaveHome()
        {
            SoNodeWrapper.copyFieldValues((SoFieldContainer*)this.savedHomePosCamera, (SoFieldContainer*)this._pCam);
            return true;
        }

        public virtual bool ReturnHome()
        {
            SoNodeWrapper.copyFieldValues((SoFieldContainer*)this._pCam, (SoFieldContainer*)this.savedHomePosCamera);
            return true;
        }

        public virtual bool SetAxis(bool isOn)
        {
            SoWinViewerWrapper.setFeedbackVisibility(this._pViewer, isOn);
            this.axes_added = isOn;
            return true;
        }

        /// <summary>
        /// Shows or hides the PMI of every loaded part; parts loaded later follow showPmi.
        /// </summary>
        public virtual bool SetShowPmi(bool on)
        {
            this.showPmi = on;
            this.viewerMutex.WaitOne();
            int[] ids = this.GetPartIds();
            this.viewerMutex.ReleaseMutex();
            return on ? this.ShowPartsPmi(ids) : this.HidePartsPmi(ids);
        }

        /// <summary>
        /// Reads the "KEY = value;" pairs that the host sends: VIEWER_LIGHTS_INTENSITY (a number
        /// with a decimal point, as the host writes it), VIEWER_HIGHLIGHT_COLOUR (a colour name) and
        /// VIEWER_BACKGROUND_COLOURS (lower then upper colour as six 0-255 values). What is read
        /// is kept in viewerEnvironment and applied; false when any pair could not be read.
        /// </summary>
        public virtual bool SetEnvironment(string settings)
        {
            bool rvalue = true;

            foreach (string pair in settings.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyValue = pair.Split('=');
                string value = keyValue.Length == 2 ? keyValue[1].Trim() : string.Empty;

                switch (keyValue[0].Trim())
                {
                    case "VIEWER_LIGHTS_INTENSITY":
                        float intensity;
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out intensity))
                        {
                            this.viewerEnvironment->lightIntensity = intensity;
                        }
                        else
                        {
                            rvalue = false;
                        }
                        break;
                    case "VIEWER_HIGHLIGHT_COLOUR":
                        Color colour = Color.FromName(value);
                        if (colour.IsKnownColor)
                        {
                            this.viewerEnvironment->highlightColour[0] = colour.R / 255f;
                            this.viewerEnvironment->highlightColour[1] = colour.G / 255f;
                            this.viewerEnvironment->highlightColour[2] = colour.B / 255f;
                        }
                        else
                        {
                            rvalue = false;
                        }
                        break;
                    case "VIEWER_BACKGROUND_COLOURS":
                        string[] rgb = value.Split(',');
                        byte component;
                        for (int c = 0; c < 6; c++)
                        {
                            if (rgb.Length == 6 && byte.TryParse(rgb[c], out component))
                            {
                                this.viewerEnvironment->backgroundColours[c] = component / 255f;
                            }
                            else
                            {
                                rvalue = false;
                            }
                        }
                        break;
                    default:
                        rvalue = false;
                        break;
                }
            }
            SoWinViewerWrapper.setEnvironment(this._pViewer, this.viewerEnvironment);
            return rvalue;
        }

        /// <summary>
        /// Puts the viewer back to the settings last kept by SetEnvironment.
        /// </summary>
        public void resetEnvironmentSettings()
        {
            SoWinViewerWrapper.setEnvironment(this._pViewer, this.viewerEnvironment);
        }

        /// <summary>
        /// Stops LoadLoop and frees the GCHandle that the scene root carries. A viewer that was
        /// never created has neither.
        /// </summary>
        private void DisposeManagedResources()
        {
            if (this.backgroundWorker1 != null)
            {
                this.backgroundWorker1.CancelAsync();
                this.backgroundWorker1.Dispose();
                GCHandle.FromIntPtr(new IntPtr(SoNodeWrapper.getData((SoFieldContainer*)this._pScene))).Free();
            }
        }
    }
}
