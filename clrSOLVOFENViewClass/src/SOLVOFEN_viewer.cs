/*
 * Adapts a Coin/Open Inventor examiner viewer to the ICADviewer contract, which it is exported for
 * through MEF, and keeps the native viewer, scene, camera and menu pointers together with the
 * viewer's state as public fields. Instance methods switch the camera type, show or hide per-part
 * PMI and start a background load loop. Static callbacks get back the adapter from a GCHandle
 * pointer kept in a native node's data (or in dialog user data) and pass native events on to the
 * registered managed handler or to instance methods. Marshalling helpers hand out unmanaged UTF-16
 * strings that are freed when disposed. Module-load exception types and a lock-guarded stack run
 * registered handlers when the domain unloads or the process exits.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Coin.OpenInventor.Draggers;
using CADViewerContract;
using System.ComponentModel.Composition;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using Coin.OpenInventor;
using clrSOLVOFENViewClass;

namespace clrSOLVOFENViewClass
{
    [Export(typeof(ICADviewer))]
    public unsafe partial class CadViewerAdapter : ICADviewer, IDisposable
    {
        /// <summary>
        /// Keeps a single subscriber and replaces any earlier one. callbackWrapper calls _callback
        /// directly, so it must be set before native events arrive.
        /// </summary>
        public virtual void RegisterEvent(EventHandler<CADviewerEventArgs> callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// An argument of 1 selects a perspective camera and 2 an orthographic one, both built from
        /// savedHomePosCamera. Any other value changes nothing and returns false. After a switch
        /// _pCam is read again from the viewer, so later camera work acts on the camera the viewer
        /// now uses.
        /// </summary>
        public virtual bool SetCameraType(int cameraType)
        {
            bool rvalue = false;

            if (cameraType == 1)
            {
                SoWinViewerWrapper.SetToPerspectiveCamera(this._pViewer, this.savedHomePosCamera);
                this._pCam = SoWinViewerWrapper.getCamera(this._pViewer);
                rvalue = true;
            }
            if (cameraType == 2)
            {
                SoWinViewerWrapper.SetToOrthographicCamera(this._pViewer, this.savedHomePosCamera);
                this._pCam = SoWinViewerWrapper.getCamera(this._pViewer);
                rvalue = true;
            }
            return rvalue;
        }

        /// <summary>
        /// Call this once with backgroundWorker1 already built. A second call adds LoadLoop to
        /// DoWork again, and RunWorkerAsync throws InvalidOperationException while the worker is
        /// still running.
        /// </summary>
        public void InitializeBackgoundWorker()
        {
            backgroundWorker1.DoWork += new DoWorkEventHandler(
            this.LoadLoop);

            backgroundWorker1.RunWorkerAsync();
            backgroundWorker1.WorkerSupportsCancellation = true;
         
        }

        /// <summary>
        /// For each id it finds the top-level part-instance separator under _mainSep, takes that
        /// instance's PMI separator and makes it invisible. An empty array does nothing, and the
        /// result is true whatever happens.
        /// </summary>
        public bool HidePartsPmi(int[] ids)
        {
            for (int p = 0; p < ids.Length; p++)
            {
                    int id = ids[p];

                    SoSeparator* pis = SoNodeUtilities.GetTopLevelPartInstanceSeparatorById(this._mainSep, id);
                    SoSeparator* pmi = SoNodeUtilities.GetPartInstancePmiSeparator(pis);
                    SoNodeUtilities.SetVisibility((SoNode*)pmi, false);            
            }
            return true;

        }


        /// <summary>
        /// Mirror of HidePartsPmi that makes each listed part's PMI separator visible again,
        /// returning true in every case.
        /// </summary>
        public bool ShowPartsPmi(int[] ids)
        {
            for (int p = 0; p < ids.Length; p++)
            {
                    int id = ids[p];

                    SoSeparator* pis = SoNodeUtilities.GetTopLevelPartInstanceSeparatorById(this._mainSep, id);
                    SoSeparator* pmi = SoNodeUtilities.GetPartInstancePmiSeparator(pis);
                    SoNodeUtilities.SetVisibility((SoNode*)pmi, true);
            }
            return true;

        }

        /// <summary>
        /// Reports busy_flag as stored, and this method does not change it.
        /// </summary>
        public int IsBusy()
        {
            return busy_flag;
        }

        public bool FullScreen()  
        {
            return false;
            
        }
        
 
         /// <summary>
         /// The scene node's data has to hold a GCHandle to this adapter, and that handle gives
         /// back the instance. The single id is wrapped in a one-element array, then actionType
         /// picks the event type. For example, 66262 with id 7 raises Select with ids {7}. Codes
         /// 66268, 66269 and 66270 all raise PickPMI, codes not listed raise nothing, and the
         /// result is 0 in every case.
         /// </summary>
         public static int callbackWrapper(SoNode* pScene, int actionType, int id)
         {
             IntPtr data = new IntPtr(SoNodeWrapper.getData((SoFieldContainer*)pScene));
             System.Runtime.InteropServices.GCHandle gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(data);
             CadViewerAdapter thisPtr = (CadViewerAdapter)gch.Target;

            int[] ids = new int[1];
            ids[0] = id;

            switch (actionType)
            {

                case 66261:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.Pick, ids));
                        break;
                    }
                case 66262:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.Select, ids));
                        break;
                    }
                case 66263:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.Drag, ids));
                        break;
                    }
                case 66264:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.DragBegin, ids));
                        break;
                    }
                case 66268:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.PickPMI, ids));
                        break;
                    }
                case 66269:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.PickPMI, ids));
                        break;
                    }
                case 66270:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.PickPMI, ids));
                        break;
                    }
                case 66267:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.TransPress, ids));
                        break;
                    }
                case 66271:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.RightPickID, ids));
                        break;
                    }
                case 66272:
                    {
                        thisPtr._callback(thisPtr, new CADviewerEventArgs(CADviewerEventType.RightPIDDeselect, ids));
                        break;
                    }

            }
             
            
         
            return 0;
        }

         
        
        /// <summary>
        /// manip is written only when outtran is nonzero or the viewer reports a spin animation. In
        /// any other case the flag keeps its earlier value and isManip is dropped.
        /// </summary>
        public static void setManip(SoNode* node, [MarshalAs(UnmanagedType.U1)] bool isManip, int outtran){
            
            CadViewerAdapter thisPtr = (CadViewerAdapter)
                System.Runtime.InteropServices.GCHandle.FromIntPtr(
                    new IntPtr(SoNodeWrapper.getData((SoFieldContainer*)node))).Target;
            
            
                if (outtran != 0 || SoWinViewerWrapper.isSpinAnimation(thisPtr._pViewer) != 0)
                {
                    thisPtr.manip = isManip;
                }
      
        }

    
          /// <summary>
          /// Like callbackWrapper, this gets the adapter back from the GCHandle in the node's data
          /// and forwards the call to the instance.
          /// </summary>
          public static void HideTransparentWrapper(SoNode* root)
         {
             IntPtr data = new IntPtr(SoNodeWrapper.getData((SoFieldContainer*)root));
             System.Runtime.InteropServices.GCHandle gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(data);
             ((CadViewerAdapter)gch.Target).HideTransparent();
          }

         
        /// <summary>
        /// Here user_data is the GCHandle pointer itself, not a node. Environment settings are
        /// reset before the dialog is hidden, so cancelling throws away edits made in the dialog.
        /// </summary>
        public static void dialogCancelButtonWrapper(void* user_data)
        {
            IntPtr dp = new IntPtr(user_data);

            System.Runtime.InteropServices.GCHandle gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(dp);

            CadViewerAdapter thisPtr = (CadViewerAdapter)gch.Target;

            thisPtr.resetEnvironmentSettings();

            SoGuiTopLevelDialogWrapper.hide(thisPtr.envDlg);
        }
        
        /// <summary>
        /// Both menu items are always grayed or enabled together, according to isEnabled.
        /// </summary>
        public static void setEnabledHlightSpecificMenu(SoNode* pScene, [MarshalAs(UnmanagedType.U1)] bool isEnabled){
            CadViewerAdapter thisPtr = (CadViewerAdapter)
                 System.Runtime.InteropServices.GCHandle.FromIntPtr(
                     new IntPtr(SoNodeWrapper.getData((SoFieldContainer*)pScene))).Target;
            if (!isEnabled)
            {
                SoWinWrapper.EnableMenuItem(thisPtr._root, 39602u, NativeDefines.MF_GRAYED);
                SoWinWrapper.EnableMenuItem(thisPtr._root, 39486u, NativeDefines.MF_GRAYED);
            }
            else
            {
                SoWinWrapper.EnableMenuItem(thisPtr._root, 39602u, NativeDefines.MF_ENABLED);
                SoWinWrapper.EnableMenuItem(thisPtr._root, 39486u, NativeDefines.MF_ENABLED); 
            }


        }

        /// <summary>
        /// Follows the standard dispose pattern, and SuppressFinalize is called once cleanup has
        /// run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path does any work. Called with false, nothing is released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing == true)
            {
                this.DisposeManagedResources();
            }
        }

        public HWND__* _mainWindow;
        public SoWinExaminerViewer* _pViewer;
        public SoSeparator* _pScene;
        public SoSeparator* _mainSep;
        public SoGroup* _highlightGroup;
        /// <summary>
        /// Kept in step with the viewer by SetCameraType after every type switch.
        /// </summary>
        public SoCamera* _pCam;
        /// <summary>
        /// Passed as the source camera to both camera-type switches.
        /// </summary>
        public SoCamera* savedHomePosCamera;
        public SoCamera* preTypeToggleCamera;
        
        /// <summary>
        /// Menu handle whose items setEnabledHlightSpecificMenu grays or enables.
        /// </summary>
        public HMENU__* _root;

        public EventHandler<CADviewerEventArgs> _callback;
        public Int32 load_settings;
        /// <summary>
        /// Value returned unchanged by IsBusy.
        /// </summary>
        public Int32 busy_flag;
        public float* click_position;
        public long clickTime;// NB before SOLVOFEN had clicktime as a double.
        // load areas
        public VSGLoadItemInfo.LoadInfo** load_info_array;
        public Int32 load_size;
        public Int32 load_size_max;
        public Int32 next_load_ind;
        public bool load_loop_initialised;
        // set the zoom area 
        public Int32 x1;
        public Int32 x2;
        public Int32 y1;
        public Int32 y2;

        public bool boxZoom;
        /// <summary>
        /// Written only by setManip, and only under its outtran or spin-animation condition.
        /// </summary>
        public bool manip;
        public bool axes_added;
        public bool showPmi;
        public bool heightAngleMoved;
        public float* bounding_box;
        // environment dialog control
        public bool env_open;
        public VSGViewerEnvironment.ViewerEnvironment* viewerEnvironment;
        public SbThread* bgThread;
        /// <summary>
        /// Dialog hidden by dialogCancelButtonWrapper once settings are reset.
        /// </summary>
        public SoTopLevelDialog* envDlg;
        /// <summary>
        /// Must be assigned before InitializeBackgoundWorker, which dereferences it.
        /// </summary>
        public BackgroundWorker backgroundWorker1;

        public string _version;

        // Static variables must be accessed via Mutex.
        public Mutex viewerMutex;

        // For exploded views
        public bool explosionTransformSceneLoaded;
        public SoSFFloat* explosionValueField;
        public float explosionValueMax;
        public SoSeparator* explosionTransformScene;
        public bool mouseWheelToExplode;
    }
}

namespace msclr.interop
{
    /// <summary>
    /// Base type for the marshalling helpers such as HGlobalStringHandle, with a static flag set to
    /// true.
    /// </summary>
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    /// <summary>
    /// Holds objects for cleanup in _clean_up_list. Dispose walks the list and disposes every entry
    /// that implements IDisposable, skipping the rest. The list is never cleared, so a second
    /// Dispose disposes the same entries again.
    /// </summary>
    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void CleanUp()
        {
            foreach (object obj in this._clean_up_list)
            {
                IDisposable disp_obj = obj as IDisposable;
                if (disp_obj != null)
                    disp_obj.Dispose();
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Copies the string into unmanaged memory as UTF-16 and writes the address to the caller's
    /// char pointer. A null string gives IntPtr.Zero. That pointer is valid only until this handle
    /// is disposed.
    /// </summary>
    internal unsafe class HGlobalStringHandle : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public HGlobalStringHandle(char** _to_object, string _from_object)
        {
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }

        private void FreeString()
        {
            // The zero check and the reset afterwards turn a repeated Dispose, for example from
            // marshal_context disposing twice, into a no-op instead of a double free.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The string is freed whatever the disposing flag, because the memory is unmanaged and not
        /// reached through other managed objects.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this.FreeString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace c
{
    /// <summary>
    /// Serializable exception for a C++ module that failed to load. It has message and
    /// inner-exception constructors and a serialization constructor.
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Message prefix for a failure that happened while the first load failure was being
        /// handled.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        { 
        }

        public ModuleLoadException(string message) : base(message)
        {
        }

        /// <summary>
        /// Needed for deserialization so that a serialized instance can be rebuilt.
        /// </summary>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {   
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Slots: {0} exception type, {1} message, {2} primary (inner) exception text, {3} nested
        /// exception text.
        /// </summary>
        private const string formatString = "\n" + "{0}: {1}\n" + "--- Start of primary exception ---\n" + "{2}\n" + "--- End of primary exception ---\n" + "\n" + "--- Start of nested exception ---\n" + "{3}\n" + "--- End of nested exception ---\n";

        private Exception _nestedException;

        /// <summary>
        /// Second exception, kept next to InnerException so that both failures are reported.
        /// </summary>
        public Exception NestedException
        {
            get
            {
                return _nestedException;
            }
            set
            {
                _nestedException = value;
            }
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }

        /// <summary>
        /// A missing inner or nested exception becomes an empty string, so the format always gets
        /// four non-null arguments and the section markers always appear.
        /// </summary>
        public override string ToString()
        {
            Exception innerException = InnerException;
            string innerExceptionString = innerException != null ? innerException.ToString() : string.Empty;
            Exception nestedException = NestedException;
            string nestedExceptionString = nestedException != null ? nestedException.ToString() : string.Empty;
            return string.Format(formatString, GetType(), (Message) != null ? (Message) : string.Empty, (innerExceptionString) != null ? (innerExceptionString) : string.Empty, (nestedExceptionString) != null ? (nestedExceptionString) : string.Empty);
        }

        /// <summary>
        /// Stores NestedException under the key "NestedException". The deserializing constructor
        /// below reads the same key, so the two names must match.
        /// </summary>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(Exception));
        }

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }
    }

    /// <summary>
    /// Process-wide stack of cleanup handlers. Handlers are added under _lock and run when the
    /// domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        private static object _lock = new object();
        /// <summary>
        /// Built by the static initializer. Its constructor is where the unload and exit events get
        /// subscribed, so there is one subscription per domain.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// PrepareDelegate compiles the handler ahead of time so that it can run in the constrained
        /// region during unload. Monitor.Enter with a ref flag lets the finally block release the
        /// lock only if it was taken.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool acquired = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref acquired);
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (acquired == true)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
            : base()
        {
            // One handler serves both events. If both are raised, every registered handler runs
            // once for each event.
            EventHandler domainUnloadAndProcessExit = new EventHandler(this.SingletonDomainUnload);

            AppDomain.CurrentDomain.DomainUnload += domainUnloadAndProcessExit;
            AppDomain.CurrentDomain.ProcessExit += domainUnloadAndProcessExit;
        }


        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool acquired = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref acquired);
                // A Stack enumerates from its top, so handlers run in the reverse of the order
                // they were added. The lock is held throughout, so an AddHandler call made at the
                // same time waits.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (acquired == true)
                {
                    Monitor.Exit(_lock);
                }
            }
        }
    }

}
