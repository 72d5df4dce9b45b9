/*
 * Collects an email address, password, and SMTP and POP3 addresses for a new account. When the
 * address box loses focus, the server boxes are pre-filled from the Model.Config dictionaries or
 * from defaults on ports 25 and 110, so Model must be set first. Add checks the input, then raises
 * AddAccount and AddServer in that order.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Hydrurga
{
	public partial class FormAddAccount : Form
	{
		#region events

		public delegate bool AddAccountHandler(object sender, string EmailAddress, string Password);

		public event AddAccountHandler AddAccount;

		public delegate bool AddServerHandler(object sender, string ServerName, string SmtpAddress, string Pop3Address);

		public event AddServerHandler AddServer;

		#endregion

		private static Regex rEmailAddress = new Regex(@"[^@]+@[^@]+", RegexOptions.ExplicitCapture);

		public Model Model;

		public FormAddAccount()
		{
			InitializeComponent();
		}

		private void ButtonAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
				string emailAddress = TextBoxEmailAddress.Text;
				string password = TextBoxPassword.Text;

				if (emailAddress is null) return;

				Match match = rEmailAddress.Match(emailAddress);
				if (!match.Success) return;

				// A handler that returns false, or any exception here or below, leaves the dialog
				// open with its input; the exception is shown.
				if (AddAccount?.Invoke(this, emailAddress, password) == false) return;

				string serverName = EmailAddressParser.GetServerName(emailAddress);

				// With no subscriber, ?. yields null, which does not equal false, so an unhandled
				// event counts as success.
				if (AddServer?.Invoke(this, serverName, TextBoxSmtpAddress.Text, TextBoxPop3Address.Text) == false) return;

				// This is reached only after both events have run and succeeded.
				Dispose();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Hydrurga");
			}
		}

		private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
			Dispose();
		}

		private void TextBoxEmailAddress_Leave(object sender, System.EventArgs e)
		{
			string emailAddress = TextBoxEmailAddress.Text;

			// メールアドレス形式が正しそうなら、smtp、pop3 設定値の初期値を入力する。
			if (emailAddress.Contains("@"))
			{
				string serverName = EmailAddressParser.GetServerName(emailAddress);

				if (Model.Config.SmtpDict.ContainsKey(serverName))
				{
					TextBoxSmtpAddress.Text = Model.Config.SmtpDict[serverName];
				}
				else
				{
					// This is the fallback when the configuration has no entry: a derived name of
					// example.com gives smtp.example.com:25 here and pop.example.com:110 below.
					TextBoxSmtpAddress.Text = $"smtp.{serverName}:25";
				}

				if (Model.Config.Pop3Dict.ContainsKey(serverName))
				{
					TextBoxPop3Address.Text = Model.Config.Pop3Dict[serverName];
				}
				else
				{
					TextBoxPop3Address.Text = $"pop.{serverName}:110";
				}
			}
		}
	}
}
