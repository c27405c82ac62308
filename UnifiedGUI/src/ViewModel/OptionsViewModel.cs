/*
 * Edits three notification preferences on private copies taken from UIPropertyData at
 * construction, so the stored settings stay unchanged while the user toggles options. OK is
 * enabled only while at least one copy differs from its stored value. Running it writes all three
 * values back and then closes the dialog with a true result. The class raises no change
 * notifications, so the view shows only values that bindings themselves wrote.
 */
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.ViewModel
{
    internal class OptionsViewModel
    {
        private RelayCommand _OKCommand;

        private bool _isShowingBatchMessage;
        private bool _isNotifyingBatch;
        private bool _isNotifyingCADverter;

        public OptionsViewModel()
        {
            // A one-time snapshot: later changes to UIPropertyData do not reach these fields, but
            // HasChanged compares them against the live stored values.
            _isShowingBatchMessage = UIPropertyData.IsShowingBatchMessage;
            _isNotifyingBatch = UIPropertyData.IsNotifyingBatchResults;
            _isNotifyingCADverter = UIPropertyData.IsNotifyingCADverterIssues;
        }

        public bool IsShowingBatchMessage
        {
            get { return _isShowingBatchMessage; }
            set { _isShowingBatchMessage = value; }
        }
        public bool IsNotifyingBatch
        {
            get { return _isNotifyingBatch; }
            set { _isNotifyingBatch = value; }
        }
        public bool IsNotifyingCADverter
        {
            get { return _isNotifyingCADverter; }
            set { _isNotifyingCADverter = value; }
        }

        public RelayCommand OKCommand
        {
            get
            {
                if (_OKCommand == null)
                {
                    _OKCommand = new RelayCommand(param =>
                    {
                        OnOK();
                    },
                    param =>
                    {
                        return HasChanged();
                    }
                    );
                }
                return _OKCommand;
            }
        }

        /// <summary>
        /// Because it compares with the stored values, toggling a box on and then off again makes
        /// this false and disables OK again.
        /// </summary>
        private bool HasChanged()
        {
            return _isShowingBatchMessage != UIPropertyData.IsShowingBatchMessage ||
                _isNotifyingBatch != UIPropertyData.IsNotifyingBatchResults ||
                _isNotifyingCADverter != UIPropertyData.IsNotifyingCADverterIssues;
        }
        private void OnOK()
        {
            // This is the only place in the class that writes the edited values back; the values
            // are stored before the dialog result is set.
            UIPropertyData.IsShowingBatchMessage = _isShowingBatchMessage;
            UIPropertyData.IsNotifyingBatchResults = _isNotifyingBatch;
            UIPropertyData.IsNotifyingCADverterIssues = _isNotifyingCADverter;

            ServiceLocator.Dialog.SetDialogResult(this, true);
        }
    }
}
