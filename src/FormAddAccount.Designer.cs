using System.Windows.Forms;

namespace Hydrurga
{
	partial class FormAddAccount
	{
		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナーで生成されたコード

		/// <summary>
		/// デザイナー サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディターで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			LabelEmailAddress = new Label();
			TextBoxEmailAddress = new TextBox();
			ButtonAdd = new Button();
			ButtonClose = new Button();
			LabelPassword = new Label();
			TextBoxPassword = new TextBox();
			LabelSmtp = new Label();
			TextBoxSmtpAddress = new TextBox();
			LabelPop3Address = new Label();
			TextBoxPop3Address = new TextBox();
			SuspendLayout();
			// 
			// LabelEmailAddress
			// 
			LabelEmailAddress.AutoSize = true;
			LabelEmailAddress.Location = new System.Drawing.Point(12, 9);
			LabelEmailAddress.Name = "LabelEmailAddress";
			LabelEmailAddress.Size = new System.Drawing.Size(89, 12);
			LabelEmailAddress.TabIndex = 0;
			LabelEmailAddress.Text = "email address:";
			// 
			// TextBoxEmailAddress
			// 
			TextBoxEmailAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			TextBoxEmailAddress.Location = new System.Drawing.Point(14, 24);
			TextBoxEmailAddress.Name = "TextBoxEmailAddress";
			TextBoxEmailAddress.Size = new System.Drawing.Size(266, 21);
			TextBoxEmailAddress.TabIndex = 1;
			TextBoxEmailAddress.Leave += TextBoxEmailAddress_Leave;
			// 
			// ButtonAdd
			// 
			ButtonAdd.Location = new System.Drawing.Point(124, 168);
			ButtonAdd.Name = "ButtonAdd";
			ButtonAdd.Size = new System.Drawing.Size(75, 23);
			ButtonAdd.TabIndex = 8;
			ButtonAdd.Text = "Add";
			ButtonAdd.UseVisualStyleBackColor = true;
			ButtonAdd.Click += ButtonAdd_Click;
			// 
			// ButtonClose
			// 
			ButtonClose.Location = new System.Drawing.Point(205, 168);
			ButtonClose.Name = "ButtonClose";
			ButtonClose.Size = new System.Drawing.Size(75, 23);
			ButtonClose.TabIndex = 9;
			ButtonClose.Text = "Close";
			ButtonClose.UseVisualStyleBackColor = true;
			ButtonClose.Click += ButtonCancel_Click;
			// 
			// LabelPassword
			// 
			LabelPassword.AutoSize = true;
			LabelPassword.Location = new System.Drawing.Point(12, 48);
			LabelPassword.Name = "LabelPassword";
			LabelPassword.Size = new System.Drawing.Size(59, 12);
			LabelPassword.TabIndex = 2;
			LabelPassword.Text = "password:";
			// 
			// TextBoxPassword
			// 
			TextBoxPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			TextBoxPassword.Location = new System.Drawing.Point(14, 63);
			TextBoxPassword.Name = "TextBoxPassword";
			TextBoxPassword.Size = new System.Drawing.Size(266, 21);
			TextBoxPassword.TabIndex = 3;
			// 
			// LabelSmtp
			// 
			LabelSmtp.AutoSize = true;
			LabelSmtp.Location = new System.Drawing.Point(12, 87);
			LabelSmtp.Name = "LabelSmtp";
			LabelSmtp.Size = new System.Drawing.Size(83, 12);
			LabelSmtp.TabIndex = 4;
			LabelSmtp.Text = "smtp address:";
			// 
			// TextBoxSmtpAddress
			// 
			TextBoxSmtpAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			TextBoxSmtpAddress.Location = new System.Drawing.Point(14, 102);
			TextBoxSmtpAddress.Name = "TextBoxSmtpAddress";
			TextBoxSmtpAddress.Size = new System.Drawing.Size(266, 21);
			TextBoxSmtpAddress.TabIndex = 5;
			// 
			// LabelPop3Address
			// 
			LabelPop3Address.AutoSize = true;
			LabelPop3Address.Location = new System.Drawing.Point(12, 126);
			LabelPop3Address.Name = "LabelPop3Address";
			LabelPop3Address.Size = new System.Drawing.Size(83, 12);
			LabelPop3Address.TabIndex = 6;
			LabelPop3Address.Text = "pop3 address:";
			// 
			// TextBoxPop3Address
			// 
			TextBoxPop3Address.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			TextBoxPop3Address.Location = new System.Drawing.Point(14, 141);
			TextBoxPop3Address.Name = "TextBoxPop3Address";
			TextBoxPop3Address.Size = new System.Drawing.Size(266, 21);
			TextBoxPop3Address.TabIndex = 7;
			// 
			// FormAddAccount
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(292, 201);
			ControlBox = false;
			Controls.Add(ButtonClose);
			Controls.Add(ButtonAdd);
			Controls.Add(TextBoxPop3Address);
			Controls.Add(TextBoxPassword);
			Controls.Add(LabelPop3Address);
			Controls.Add(LabelPassword);
			Controls.Add(TextBoxSmtpAddress);
			Controls.Add(TextBoxEmailAddress);
			Controls.Add(LabelSmtp);
			Controls.Add(LabelEmailAddress);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Name = "FormAddAccount";
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "add account";
			ResumeLayout(false);
			PerformLayout();
		}

		private System.Windows.Forms.Label LabelEmailAddress;
		private System.Windows.Forms.TextBox TextBoxEmailAddress;
		private System.Windows.Forms.Button ButtonAdd;
		private System.Windows.Forms.Button ButtonClose;
		private System.Windows.Forms.Label LabelPassword;
		private System.Windows.Forms.TextBox TextBoxPassword;
		private System.Windows.Forms.Label LabelSmtp;
		private System.Windows.Forms.TextBox TextBoxSmtpAddress;
		private System.Windows.Forms.Label LabelPop3Address;
		private System.Windows.Forms.TextBox TextBoxPop3Address;

		#endregion
	}
}
