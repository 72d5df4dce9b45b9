using System.Windows.Forms;

namespace Hydrurga
{
	partial class FormAddBuddy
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
			// 
			// ButtonAdd
			// 
			ButtonAdd.Location = new System.Drawing.Point(124, 51);
			ButtonAdd.Name = "ButtonAdd";
			ButtonAdd.Size = new System.Drawing.Size(75, 23);
			ButtonAdd.TabIndex = 2;
			ButtonAdd.Text = "Add";
			ButtonAdd.UseVisualStyleBackColor = true;
			ButtonAdd.Click += ButtonAdd_Click;
			// 
			// ButtonClose
			// 
			ButtonClose.Location = new System.Drawing.Point(205, 51);
			ButtonClose.Name = "ButtonClose";
			ButtonClose.Size = new System.Drawing.Size(75, 23);
			ButtonClose.TabIndex = 3;
			ButtonClose.Text = "Close";
			ButtonClose.UseVisualStyleBackColor = true;
			ButtonClose.Click += ButtonCancel_Click;
			// 
			// FormAddBuddy
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(292, 85);
			ControlBox = false;
			Controls.Add(ButtonClose);
			Controls.Add(ButtonAdd);
			Controls.Add(TextBoxEmailAddress);
			Controls.Add(LabelEmailAddress);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Name = "FormAddBuddy";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "add buddy";
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label LabelEmailAddress;
		private System.Windows.Forms.TextBox TextBoxEmailAddress;
		private System.Windows.Forms.Button ButtonAdd;
		private System.Windows.Forms.Button ButtonClose;
	}
}
