/*
 * Collects one email address and raises AddBuddy once for each Add click whose text passes the
 * one-@ pattern. Text that fails the pattern is ignored without any message.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Hydrurga
{
	public partial class FormAddBuddy : Form
	{
		#region event

		public delegate bool AddBuddyHandler(object sender, string EmailAddress);

		public event AddBuddyHandler AddBuddy;
		
		#endregion event

		private static Regex rEmailAddress = new Regex(@"[^@]+@[^@]+", RegexOptions.ExplicitCapture);

		public Model Model;

		public FormAddBuddy()
		{
			InitializeComponent();
		}

		private void ButtonAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
				string emailAddress = TextBoxEmailAddress.Text;
				if (emailAddress is null) return;

				Match match = rEmailAddress.Match(emailAddress);
				if (!match.Success) return;

				// The dialog stays open after adding. The handler's result is ignored; an exception
				// is shown.
				AddBuddy?.Invoke(this, emailAddress);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Hydrurga");
			}
		}

		private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
			// Only this button ends the dialog, since Add leaves it open for further entries.
			Close();
		}

	}
}
