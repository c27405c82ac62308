/*
 * Drives a sign-in form. The constructor prefills UserName from a stored property, and
 * LoginCommand is enabled only when a user name and a non-empty password are present. Running the
 * command performs the web login on a BackgroundWorker shown through a progress dialog. On success
 * the password box is cleared, the user name is saved under the same property key and the view
 * manager is told of the sign-in, so SetViewManager must be called before a login can succeed.
 * PasswordCommand opens the password reset address through the process service.
 */
using System.ComponentModel;
using System.Windows.Controls;
using UnifiedGUI.Framework;
using UnifiedGUI.DordeRio.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.DordeRio.ViewModel
{
    internal class LoginViewModel
    {
        #region Constructors and Destructor

        public LoginViewModel(IDialogService dialogService, IProcessService processService, IPropertyService propertyService, IWebService webService)
        {
            _dialogService = dialogService;
            _processService = processService;
            _propertyService = propertyService;
            _webService = webService;

            // The stored name is read under USER_NAME, the same key OnLogin writes after a
            // successful sign-in; a blank or whitespace value leaves UserName at its empty
            // default.
            string userName = _propertyService.Get<string>(USER_NAME);

            if (!string.IsNullOrWhiteSpace(userName))
            {
                UserName = userName;
            }
        }

        #endregion // Constructors and Destructor

        #region Methods

        public void SetViewManager(IViewManager viewManager)
        {
            _viewManager = viewManager;
        }

        /// <summary>
        /// The command parameter must be the PasswordBox. Its SecurePassword is read on the UI
        /// thread and passed to the worker thread.
        /// </summary>
        private void OnLogin(object p)
        {
            // Both locals are captured by the DoWork lambda and read after the dialog returns;
            // they keep these defaults if the worker never runs.
            bool isAuthenticated = false;
            string error = string.Empty;

            var password = (p as PasswordBox).SecurePassword;
            var worker = new BackgroundWorker();
            worker.DoWork += (s, a) =>
            {
                isAuthenticated = _webService.Login(UserName, password, out error);
            };

            // The dialog result and isAuthenticated must both be true; a false or null dialog
            // result sends control to the error branch even if the login call returned true.
            if (_dialogService.ShowProgressDialog(this, "Authenticating user. Please wait...", worker) == true && isAuthenticated)
            {
                (p as PasswordBox).Clear();
                _propertyService.Set(USER_NAME, UserName);
                _viewManager.SignedIn();
            }
            else
            {
                // When the login fails without the web service supplying error text, no message is
                // shown.
                if (!string.IsNullOrEmpty(error))
                {
                    _dialogService.ShowErrorMessage(this, "Sign in to Publish 3D Automated", error);
                }
            }
        }

        #endregion // Methods

        #region Properties

        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
            }
        }

        public RelayCommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                {
                    // CanExecute also casts the parameter to PasswordBox, so the command parameter
                    // must be that control here as well as in OnLogin.
                    _loginCommand = new RelayCommand(p => this.OnLogin(p), // Execute
                        p => (!string.IsNullOrWhiteSpace(UserName) && (p as PasswordBox).SecurePassword.Length > 0)); // CanExecute
                }

                return _loginCommand;
            }
        }

        public RelayCommand PasswordCommand
        {
            get
            {
                if (_passwordCommand == null)
                {
                    _passwordCommand = new RelayCommand(p => _processService.StartProcess(PASSWORD_RESET, string.Empty));
                }

                return _passwordCommand;
            }
        }

        #endregion // Properties

        #region Fields

        private const string USER_NAME = "Publish.UserName";
        private const string PASSWORD_RESET = @"http://www.vendor.example:13380/";

        private readonly IDialogService _dialogService;
        private readonly IProcessService _processService;
        private readonly IPropertyService _propertyService;
        private readonly IWebService _webService;

        private IViewManager _viewManager;

        /// <summary>
        /// Starts empty, so LoginCommand stays disabled until a name is typed or restored from the
        /// stored property.
        /// </summary>
        private string _userName = string.Empty;
        private RelayCommand _loginCommand;
        private RelayCommand _passwordCommand;

        #endregion // Fields
    }
}
