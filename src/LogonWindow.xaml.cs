using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using RestSharp;
using System.Net;
using System.Diagnostics;

namespace Plugin
{
	/// <summary>
	/// Class that defines the login to server window
	/// </summary>
	public partial class LogonWindow : Window
    {
        public LogonWindow(string ErrorMessage = "")
        {
            InitializeComponent();
			ErrorMessageLabel.Content = ErrorMessage;
			// Check if saved user settings was found.
			if (GarsazaModel.Instance.isSaved())
			{
				string savedServer = GarsazaModel.Instance.getServer();
				// Removes "https://" because of how the logon layout is
				if (savedServer.StartsWith("https://"))
				{
					savedServer = savedServer.Substring(8, savedServer.Length - 8);
				}
				Server.Text = savedServer;
				Username.Text = GarsazaModel.Instance.getUsername();
				Password.Password = GarsazaModel.Instance.getPassword();
				ProxyCheckBox.IsChecked = GarsazaModel.Instance.getProxyChecked();
			}
			// Set server to default address if no previous info was saved.
			else
            {
				Server.Text = "my.galrelor247.com";
            }

			// TAB order
			Server.TabIndex = 1;
			Username.TabIndex = 2;
			Password.TabIndex = 3;
			Ok.TabIndex = 4;
			// Focus is set to OK so that saved details can be submitted straight away.
			this.Ok.Focus();
			Cancel.TabIndex = 5;
			label1.TabIndex = 6;
			Checkbox.TabIndex = 7;
			ProxyCheckBox.TabIndex = 8;
		}

		// Logs on to the server when clicked
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			string Server = this.Server.Text;
			// Appends https:// in front if not http:// or https://
			if (!Server.StartsWith("https://") && !Server.StartsWith("http://"))
			{
				// A bare host name defaults to HTTPS.
				Server = "https://" + Server;
			}

			// logon builds its own client afterwards, so cookies from this probe are not kept.
			if (!Network.Instance.checkIfGarsazaServer(Server))
			{
				this.ErrorMessageLabel.Content = "Invalid Server URL";
				Mouse.OverrideCursor = null;
				return;
			}
			try
			{
				IRestResponse response = Network.Instance.logon(this.Username.Text, this.Password.Password, Server, this.ProxyCheckBox.IsChecked == true);
				// logon already throws on an empty body or a non-OK status, so a "Logged off"
				// reply is how rejected credentials show up here.
				if (response.Content.Contains("Logged off"))
				{
					this.ErrorMessageLabel.Content = "Unauthorized.";
				}
				else if (response.StatusCode == HttpStatusCode.OK)
				{
					// Logs on
					GarsazaModel.Instance.loggedOn = true;
					GarsazaModel.Instance.setServer(Server);
					// Starts timer to refresh session if there is activity
					LoginRefreshTimer.Instance.init(this.Username.Text, this.Password.Password, Server, this.ProxyCheckBox.IsChecked == true);
					// Saves settings if checked
					if (this.Checkbox.IsChecked == true)
					{
						GarsazaModel.Instance.saveSettings(this.Username.Text, this.Password.Password, Server, this.ProxyCheckBox.IsChecked == true);
					}


					this.Close();
				}
				else
				{
					this.ErrorMessageLabel.Content = response.StatusDescription;
				}
			}
			catch (Exception ex)
			{
				this.ErrorMessageLabel.Content = ex.Message;
			}
			// Reached on every path except the invalid-server return, which resets the cursor
			// itself.
			Mouse.OverrideCursor = null;
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		// Opens a login register URL
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Before any sign-in the saved server is empty, so the default sign-up page is opened.
			if (GarsazaModel.Instance.getServer() == "")
			{
				Process.Start(new ProcessStartInfo("https://my.galrelor247.com/garsaza/openid.jsp?a=signup"));
			}
			else
			{
				Process.Start(new ProcessStartInfo(GarsazaModel.Instance.getServer()  + "/garsaza/openid.jsp?a=signup"));
			}

			e.Handled = true;
		}
	}
}
