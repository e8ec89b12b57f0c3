namespace WPFControls.Service.Dialogs.Views
{
    using System.Windows;

    /// <summary>
    /// Asks for a user name and a password; Accept is true only when closed with OK.
    /// </summary>
    public partial class CredentialsDialog : Window
    {
        public CredentialsDialog()
        {
            InitializeComponent();
        }

        public string UserName
        {
            get { return UserNameBox.Text; }
            set { UserNameBox.Text = value; }
        }

        public string Password
        {
            get { return PasswordBox.Password; }
            set { PasswordBox.Password = value; }
        }

        public bool Accept { get; private set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Accept = true;
            DialogResult = true;
        }
    }
}
