using System;
using System.Windows;
using SharedLibrary.Types.oAuth2;

namespace elbeVio
{
    /// <summary>
    /// The sign-in window: on success it keeps the user's values and opens the Utility Setting
    /// window; otherwise it says why and stays. Closed without a sign-in, it ends the program.
    /// </summary>
    public partial class Login : Window
    {
        private bool _bSignedIn;

        public Login(string message)
        {
            InitializeComponent();
            _lblMessage.Text = message;
        }

        private void _btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_txtEmail.Text) || string.IsNullOrEmpty(_txtPassword.Password))
            {
                _lblMessage.Text = "Please enter your e-mail and password.";
                return;
            }

            try
            {
                Status status = SignIn.Request(_txtEmail.Text.Trim(), _txtPassword.Password);
                if (status == null || !status.IsSignedIn || !status.IsValidUser || status.Token == null)
                {
                    _lblMessage.Text = status?.Reason ?? "Sign in failed.";
                    return;
                }

                SignIn.Save(status.Token);
                _bSignedIn = true;
                new UtilitySetting().Show();
                Close();
            }
            catch (Exception ex)
            {
                _lblMessage.Text = "Sign in failed: " + ex.Message;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!_bSignedIn)
                Application.Current.Shutdown();
        }
    }
}
