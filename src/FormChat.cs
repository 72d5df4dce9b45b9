/*
 * Shows one conversation: sent messages and those passed to Append go into a read-only view, each
 * as a coloured header of address and local time followed by the text in black. Model, Buddy and
 * Smtp must be assigned before sending.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Hydrurga
{
	public partial class FormChat : Form
	{
		public Model Model;

		public Buddy Buddy;

		public Smtp Smtp;

		public FormChat()
		{
			InitializeComponent();
		}

		private void ButtonSend_Click(object sender, EventArgs e)
		{
			try
			{
				Smtp.SendText(Buddy, TextBoxInput.Text);
				// The echo happens only after SendText returns. If it throws, the error is shown and
				// the input is kept.
				AppendColorText($"{Model.Self.Address} {DateTime.Now.ToString("HH:mm:ss")}\r\n", Color.Green);
				AppendColorText($"{TextBoxInput.Text}\r\n\r\n", Color.Black);
				TextBoxInput.Text = "";
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Hydrurga");
			}
		}

		/// <param name="Buddy"></param>
		/// <param name="Text"></param>
		public void Append(Buddy Buddy, string Text)
		{
			AppendColorText($"{Buddy.EmailAddress} {DateTime.Now.ToString("HH:mm:ss")}\r\n", Color.Blue);
			AppendColorText($"{Text}\r\n\r\n", Color.Black);
		}

		/// <param name="Text"></param>
		/// <param name="Color"></param>
		private void AppendColorText(string Text, Color Color)
		{
			int start = RichTextBoxView.TextLength;

			// Collapsing the selection to the end before setting SelectionColor makes the appended
			// text take that colour: green for own headers, blue for the buddy's.
			RichTextBoxView.Select(start, 0);
			RichTextBoxView.SelectionColor = Color;
			RichTextBoxView.AppendText(Text);
			RichTextBoxView.ScrollToCaret();
		}

		private void TextBoxInput_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == (Keys.Control | Keys.Enter))
			{
				e.Handled = true;
				// Suppressing the key press keeps Ctrl+Enter from adding a line break to the
				// multiline input before it is sent.
				e.SuppressKeyPress = true;
				ButtonSend_Click(this, null);
			}
		}
	}
}
