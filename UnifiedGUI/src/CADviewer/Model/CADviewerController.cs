/*
 * Loads a viewer plug-in through MEF, gives it a native window hosted inside WPF, and forwards
 * viewer commands to it. CreateCADviewerController builds one shared instance. The private
 * constructor either uses the assembly named by a property or scans the working directory for
 * matching DLLs, composes itself so the imported renderer is filled in, checks the renderer's
 * version string, and only then creates the hosted panel. The factory keeps the instance only if
 * that panel exists, so a failed start caches nothing and the next call tries again. Every command
 * method wraps one renderer call, logs any exception and reports false instead of throwing.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;

using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using CADViewerContract;

namespace UnifiedGUI.CADviewer.Model
{
    /// <summary>
    /// Every renderer-facing member depends on _renderer, which is set only by composition in the
    /// constructor; the two flag properties are plain state for bindings and never reach the
    /// plug-in.
    /// </summary>
    class CADviewerController : PropertyNotifyBase, ICADviewerController
    {
        /// <summary>
        /// Holds the WinForms panel whose window handle the plug-in draws into; stays null unless
        /// the plug-in reported a usable version, and that null is what tells the factory to
        /// discard the instance.
        /// </summary>
        private WindowsFormsHost _host;
        private bool _isShowing;
        private bool _isBoxZoom;
        /// <summary>
        /// Stays null until a construction produces a host, so failed attempts are not cached.
        /// </summary>
        private static CADviewerController _instance;

        /// <summary>
        /// Returns the cached instance when there is one; otherwise builds a new controller and
        /// keeps it only if RendererView is non-null, returning null when the plug-in is
        /// unavailable or construction throws.
        /// </summary>
        public static CADviewerController CreateCADviewerController()
        {
            if (_instance == null)
            { 
                try
                {
                    CADviewerController cadviewerController = new CADviewerController();
                    // For example, a plug-in whose version starts with "Error" leaves _host null,
                    // so RendererView is null, _instance stays null and the caller gets null.
                    _instance = (cadviewerController.RendererView == null) ? null : cadviewerController;
                    return _instance;
                }
                catch (Exception e)
                {
                    // Falls through to the final return, which yields null here because _instance
                    // was not set.
                    ServiceLocator.Log.Exception("Failed to create the CADviewer controller", e);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Every exception inside the try is caught and logged rather than thrown, so a broken or
        /// absent plug-in shows up only as a null host.
        /// </summary>
        private CADviewerController()
        {
            // Declared outside the try so the CompositionException handler can log the scanned
            // folder; it stays null on the explicit-path branch, where that log then shows an
            // empty path.
            DirectoryCatalog catalogue = null;
            try
            {
                string viewer_path = ServiceLocator.SolreliaProps.GetProperty("Solrelia.Plugin");
                CompositionContainer container;
                // A blank or whitespace-only property means no plug-in was named, so the working
                // directory is scanned instead.
                if (string.IsNullOrWhiteSpace(viewer_path))
                {
                    // Scans the current working directory, not necessarily the executable's
                    // folder, for assemblies whose file name contains "View".
                    catalogue = new DirectoryCatalog(".", "*View*.dll");
                    ServiceLocator.Log.Debug("Looking for Viewer plug-in in: " + catalogue.FullPath);
                    container = new CompositionContainer(catalogue);
                }
                else
                {
                    // A relative property value is resolved against the working directory, so
                    // "plugins\viewer.dll" becomes "<working dir>\plugins\viewer.dll"; a rooted
                    // value replaces the "." because Path.Combine returns the second path when it
                    // is rooted.
                    string viewer_file = Path.GetFullPath(Path.Combine(".", viewer_path));
                    ServiceLocator.Log.Debug("Looking for Viewer plug-in: " + viewer_file);
                    AssemblyCatalog assembly_catalog = new AssemblyCatalog(viewer_file);
                    container = new CompositionContainer(assembly_catalog);
                }

                // Fills the [Import] property below; composition fails with a CompositionException
                // when exactly one ICADviewer export cannot be found.
                container.ComposeParts(this);
                // A version string starting with "Error" is taken to mean the plug-in cannot
                // render; the check is case-sensitive and any other text counts as a usable
                // version.
                string version = _renderer.GetVersion();
                bool is_error = version.StartsWith("Error");
                if (ServiceLocator.Log != null)
                {
                    if (is_error)
                    {
                        ServiceLocator.Log.Warning("Viewer plug-in not available (" + version + ")");
                    }
                    else
                    {
                        ServiceLocator.Log.Information("Viewer plug-in version: " + version);
                    }
                }
                // The host is built only for a usable plug-in, which is what lets the factory tell
                // success from failure.
                if (!is_error)
                {
                    // A WinForms Panel supplies the native window handle a non-WPF renderer needs,
                    // and WindowsFormsHost embeds it in the WPF tree.
                    Panel viewer_panel = new Panel();
                    _host = new WindowsFormsHost();
                    _host.Background = Brushes.CornflowerBlue;
                    _host.Child = viewer_panel;

                    // Reading Handle creates the panel's native window if needed. A false result
                    // is only logged: _host is already set, so the factory still keeps this
                    // instance even though nothing renders.
                    bool created_view = _renderer.CreateViewer(viewer_panel.Handle);
                    if (!created_view && ServiceLocator.Log != null)
                    {
                        ServiceLocator.Log.Error("Failed to render the viewer plug-in panel.");
                    }
                }
            }
            catch (System.Reflection.ReflectionTypeLoadException re)
            {
                System.Exception[] list = re.LoaderExceptions;
                if (ServiceLocator.Log != null)
                {
                    ServiceLocator.Log.Warning("Failed to load the viewer plug-in: "+re.Message);
                    foreach(System.Exception ex in list)
                    {
                        ServiceLocator.Log.Debug("Loader Exception: " + ex.Message);
                    }                    
                }
            }
            catch(System.ComponentModel.Composition.CompositionException ce)
            {
                if (ServiceLocator.Log != null)
                {
                    ServiceLocator.Log.Warning(string.Format("Failed to find the viewer plug-in (path={0})", catalogue != null ? catalogue.FullPath : ""));
                    ServiceLocator.Log.Debug("Exception: " + ce.Message);
                    foreach (CompositionError error in ce.Errors)
                    {
                        ServiceLocator.Log.Debug("CompositionError Message: " + error.Description);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (ServiceLocator.Log != null)
                {
                    ServiceLocator.Log.Exception("Failed to create the viewer plug-in.",e);
                }
            }            
        }

        /// <summary>
        /// Private import filled by ComposeParts in the constructor; it is still null if
        /// composition failed, but no host exists then, so the factory discards such instances.
        /// </summary>
        [Import]
        private CADViewerContract.ICADviewer _renderer { get; set; }

        /// <summary>
        /// The element to place in the WPF layout; null when no usable plug-in was found.
        /// </summary>
        public System.Windows.UIElement RendererView
        {
            get { return _host; }
        }
        
        /// <summary>
        /// Only stores the flag and raises PropertyChanged when the value actually changes;
        /// CADviewerModel listens for the "IsShowing" name and re-raises it as "IsViewing", so the
        /// string must stay in step with that listener.
        /// </summary>
        public bool IsShowing
        {
            get { return _isShowing; }
            set 
            { 
                if (_isShowing != value)
                {
                    _isShowing = value;
                    OnPropertyChanged("IsShowing");
                }
            }
        }

        /// <summary>
        /// Stored state for bindings only; setting it does not call BoxZoomMode on the renderer.
        /// </summary>
        public bool IsBoxZoom
        {
            get { return _isBoxZoom; }
            set
            {
                if( _isBoxZoom != value)
                {
                    _isBoxZoom = value;
                    OnPropertyChanged("IsBoxZoom");
                }
            }
        }

        /// <summary>
        /// Unlike the command methods below, gives no result; a failure is only logged.
        /// </summary>
        public void Clear()
        {
            try
            {
                _renderer.Clear();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to clear viewer", ex);
            }
        }

        /// <summary>
        /// Hands the callback to the plug-in; a failed registration is only logged, so the caller
        /// cannot tell it happened.
        /// </summary>
        public void RegisterEvent(EventHandler<CADviewerEventArgs> callback)
        {
            try
            {
                _renderer.RegisterEvent(callback);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to register viewer event", ex);
            }
        }

        /// <summary>
        /// Each method from here on forwards its arguments unchanged and returns the plug-in's own
        /// result, or false after logging when the plug-in throws, so false can mean either a
        /// refusal or a failure.
        /// </summary>
        public bool ComponentLoad(int id, string name, double[] transform, bool showOnLoad, string colour)
        {
            try
            {
                return _renderer.Load(id, name, transform, showOnLoad, colour);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to load components", ex);
                return false;
            }
        }

        /// <summary>
        /// Ids are passed straight through; an empty or null array is left to the plug-in to
        /// handle.
        /// </summary>
        public bool ComponentUnload(int[] ids)
        {
            try
            {
                return _renderer.Unload(ids);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to unload components", ex);
                return false;
            }
        }

        public bool ComponentHighlight(int[] ids)
        {
            try
            {
                return _renderer.Highlight(ids);
            }    
            catch(Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to highlight components", ex);
                return false;
            }        
        }

        public bool ComponentUnhighlight(int[] ids)
        {
            try
            { 
                return _renderer.Unhighlight(ids);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to unhighlight components", ex);
                return false;
            }        
        }

        public bool ComponentHide(int[] ids)
        {
            try
            {
                return _renderer.Hide(ids);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to hide components", ex);
                return false;
            }        
        }

        public bool ComponentShow(int[] ids)
        {
            try
            {
                return _renderer.Show(ids);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to show components", ex);
                return false;
            }        
        }

        public bool ComponentCentre(int[] ids)
        {
            try
            {
                return _renderer.Centre(ids);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to centre components", ex);
                return false;
            }
        }

        public bool ShowAll()
        {
            try
            {
                return _renderer.ShowAll();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to show all components", ex);
                return false;
            }
        }

        public bool FitAll()
        {
            try
            {
                return _renderer.FitAll();                
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call FitAll method",ex);
                return false;
            }
        }

        public bool SetCentreOfRotation()
        {
            try
            {
                return _renderer.SetCentreOfRotation();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetCentreOfRotation method", ex);
                return false;
            }
        }

        /// <summary>
        /// The mode number is not checked here; its meaning and valid range are up to the plug-in.
        /// </summary>
        public bool SetViewingMode(int mode)
        {
            try
            {
                return _renderer.SetViewingMode(mode) ;
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetViewingMode method", ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the plug-in to enter box-zoom mode; IsBoxZoom is not touched and keeps whatever
        /// callers last set.
        /// </summary>
        public bool BoxZoomMode()
        {
            try
            {
                return _renderer.BoxZoomMode();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call BoxZoomMode method", ex);
                return false;
            }
        }

        public bool SetCameraType(int type)
        {
            try
            {
                return _renderer.SetCameraType(type);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetCameraType method", ex);
                return false;
            }
        }

        public bool SetView(int type)
        {
            try
            {
                return _renderer.SetView(type);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetView method", ex);
                return false;
            }
        }

        public bool SaveHome()
        {
            try
            {
                return _renderer.SaveHome();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SaveHome method", ex);
                return false;
            }
        }

        public bool ReturnHome()
        {
            try
            {
                return _renderer.ReturnHome();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call ReturnHome method", ex);
                return false;
            }
        }

        public bool SetAxis(bool isOn)
        {
            try
            {
                return _renderer.SetAxis(isOn);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetAxis method", ex);
                return false;
            }
        }

        /// <summary>
        /// Maps to the plug-in's SetShowPmi; the log message names that call rather than this
        /// method.
        /// </summary>
        public bool SetPmi(bool isOn)
        {
            try
            {
                return _renderer.SetShowPmi(isOn);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetShowPmi method", ex);
                return false;                
            }
        }

        public bool HideHighlighted()
        {
            try
            {
                return _renderer.HideHighlighted();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call HideHighlighted method", ex);
                return false;
            }  
        }

        public bool ShowHighlighted()
        {
            try
            {
                return _renderer.ShowHighlighted();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call ShowHighlighted method", ex);
                return false;
            }  
        }

        public bool HideUnhighlighted()
        {
            try
            {
                return _renderer.HideUnhighlighted();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call HideUnhighlighted method", ex);
                return false;
            }  
        }

        /// <summary>
        /// Maps to MakeHighlightedPartsTransparent, as TransparentUnhighlighted below maps to
        /// MakeUnHighlightedPartsTransparent.
        /// </summary>
        public bool TransparentHighlighted()
        {
            try
            { 
                return _renderer.MakeHighlightedPartsTransparent();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call to MakeHighlightedPartsTransparent", ex);
                return false;
            }  
        }

        public bool TransparentUnhighlighted()
        {
            try
            {
                return _renderer.MakeUnHighlightedPartsTransparent();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call MakeUnHighlightedPartsTransparent method", ex);
                return false;
            }  
        }

        public bool HideTransparent()
        {
            try
            {
                return _renderer.HideTransparent();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call HideTransparent method", ex);
                return false;
            }  
        }

        public bool RemoveTransparency()
        {
            try
            {
                return _renderer.RemoveTransparency();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call RemoveTransparency method", ex);
                return false;
            }  
        }

        /// <summary>
        /// Receives the whole settings string at once; ViewerSettingsModel.ApplyChanges builds it
        /// as "KEY = value;" pairs.
        /// </summary>
        public bool SetEnvironment(string settings)
        {
            try
            {
                return _renderer.SetEnvironment(settings);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Exception thrown in call SetEnvironment method", ex);
                return false;
            }  
        }

    }
}
