using System.Windows.Forms;

namespace Hydrurga
{
	partial class FormChat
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
			splitContainer1 = new SplitContainer();
			RichTextBoxView = new RichTextBox();
			splitContainer2 = new SplitContainer();
			TextBoxInput = new TextBox();
			ButtonSend = new Button();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			splitContainer2.Panel1.SuspendLayout();
			splitContainer2.Panel2.SuspendLayout();
			splitContainer2.SuspendLayout();
			SuspendLayout();
			// 
			// splitContainer1
			// 
			splitContainer1.Dock = DockStyle.Fill;
			splitContainer1.Location = new System.Drawing.Point(0, 0);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Orientation = Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			splitContainer1.Panel1.Controls.Add(RichTextBoxView);
			// 
			// splitContainer1.Panel2
			// 
			splitContainer1.Panel2.Controls.Add(splitContainer2);
			splitContainer1.Size = new System.Drawing.Size(495, 461);
			splitContainer1.SplitterDistance = 343;
			splitContainer1.TabIndex = 0;
			// 
			// RichTextBoxView
			// 
			RichTextBoxView.BackColor = System.Drawing.SystemColors.Window;
			RichTextBoxView.Dock = DockStyle.Fill;
			RichTextBoxView.Location = new System.Drawing.Point(0, 0);
			RichTextBoxView.Name = "RichTextBoxView";
			RichTextBoxView.ReadOnly = true;
			RichTextBoxView.Size = new System.Drawing.Size(495, 343);
			RichTextBoxView.TabIndex = 0;
			RichTextBoxView.Text = "";
			// 
			// splitContainer2
			// 
			splitContainer2.Dock = DockStyle.Fill;
			splitContainer2.Location = new System.Drawing.Point(0, 0);
			splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			splitContainer2.Panel1.Controls.Add(TextBoxInput);
			// 
			// splitContainer2.Panel2
			// 
			splitContainer2.Panel2.Controls.Add(ButtonSend);
			splitContainer2.Size = new System.Drawing.Size(495, 114);
			splitContainer2.SplitterDistance = 377;
			splitContainer2.TabIndex = 0;
			// 
			// TextBoxInput
			// 
			TextBoxInput.AcceptsReturn = true;
			TextBoxInput.AcceptsTab = true;
			TextBoxInput.Dock = DockStyle.Fill;
			TextBoxInput.Location = new System.Drawing.Point(0, 0);
			TextBoxInput.Multiline = true;
			TextBoxInput.Name = "TextBoxInput";
			TextBoxInput.Size = new System.Drawing.Size(377, 114);
			TextBoxInput.TabIndex = 0;
			TextBoxInput.KeyDown += TextBoxInput_KeyDown;
			// 
			// ButtonSend
			// 
			ButtonSend.Dock = DockStyle.Fill;
			ButtonSend.Location = new System.Drawing.Point(0, 0);
			ButtonSend.Name = "ButtonSend";
			ButtonSend.Size = new System.Drawing.Size(114, 114);
			ButtonSend.TabIndex = 0;
			ButtonSend.Text = "Send";
			ButtonSend.UseVisualStyleBackColor = true;
			ButtonSend.Click += ButtonSend_Click;
			// 
			// FormChat
			// 
			AcceptButton = ButtonSend;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(495, 461);
			Controls.Add(splitContainer1);
			Name = "FormChat";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "chat";
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			splitContainer1.ResumeLayout(false);
			splitContainer2.Panel1.ResumeLayout(false);
			splitContainer2.Panel1.PerformLayout();
			splitContainer2.Panel2.ResumeLayout(false);
			splitContainer2.ResumeLayout(false);
			ResumeLayout(false);
		}

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.TextBox TextBoxInput;
		private System.Windows.Forms.Button ButtonSend;
		private System.Windows.Forms.RichTextBox RichTextBoxView;

		#endregion
	}
}
