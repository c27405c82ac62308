using System;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// A File Browser menu entry that translates the selected files with one group of direct
    /// translators, the way a drop on the group's tile does.
    /// </summary>
    internal class ExternalMenuClass : IExternalMenu
    {
        private readonly IActivities _activities;
        private readonly Action<CADverterTranslationModel> _onTranslation;
        private readonly DirectCADverterGroup _group;

        public ExternalMenuClass(IActivities activities, ITranslators translators, Action<CADverterTranslationModel> onTranslation, DirectCADverterGroup group)
        {
            _activities = activities;
            _onTranslation = onTranslation;
            _group = group;
        }

        public string Name
        {
            get { return "Translate to " + _group.Name; }
        }

        /// <summary>
        /// Every selected file must have a CAD family that the group can translate.
        /// </summary>
        public bool CanExecute(string[] files)
        {
            if (files == null || files.Length == 0)
            {
                return false;
            }
            foreach (var file in files)
            {
                bool isValid = false;
                foreach (var cadName in CADverterService.GetFileCADFamily(file))
                {
                    isValid |= _group.HasCADverter(cadName);
                }
                if (!isValid)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each file goes to the translator of its first family that the group can translate.
        /// </summary>
        public void Execute(string[] files)
        {
            //While batch mode is on we only want to see 1 success dialog for the processing
            var isShowingBatchMessage = UIPropertyData.IsShowingBatchMessage;
            foreach (var file in files)
            {
                try
                {
                    foreach (var cadName in CADverterService.GetFileCADFamily(file))
                    {
                        var translator = _group.GetCADverter(cadName);
                        if (translator != null)
                        {
                            _onTranslation(new CADverterTranslationModel(_activities, null, translator, file));
                            UIPropertyData.IsShowingBatchMessage = false;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ServiceLocator.Log.Exception("Failed to process translation", ex);
                }
            }
            //put back the dialog mode where it was
            UIPropertyData.IsShowingBatchMessage = isShowingBatchMessage;
        }
    }
}
