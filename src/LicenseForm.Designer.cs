namespace StdbUpdateUsingCabs
{
    partial class LicenseForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            this.licenseRichTextBox = new System.Windows.Forms.RichTextBox();
            this.agreeButton = new System.Windows.Forms.Button();
            this.disagreeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // licenseRichTextBox
            // 
            this.licenseRichTextBox.Location = new System.Drawing.Point(12, 12);
            this.licenseRichTextBox.Name = "licenseRichTextBox";
            this.licenseRichTextBox.ReadOnly = true;
            this.licenseRichTextBox.Size = new System.Drawing.Size(460, 300);
            this.licenseRichTextBox.TabIndex = 0;
            this.licenseRichTextBox.Text = "";
            // 
            // agreeButton
            // 
            this.agreeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.agreeButton.Location = new System.Drawing.Point(132, 324);
            this.agreeButton.Name = "agreeButton";
            this.agreeButton.Size = new System.Drawing.Size(99, 29);
            this.agreeButton.TabIndex = 1;
            this.agreeButton.Text = "同意する";
            this.agreeButton.UseVisualStyleBackColor = true;
            // 
            // disagreeButton
            // 
            this.disagreeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.disagreeButton.Location = new System.Drawing.Point(253, 324);
            this.disagreeButton.Name = "disagreeButton";
            this.disagreeButton.Size = new System.Drawing.Size(99, 29);
            this.disagreeButton.TabIndex = 2;
            this.disagreeButton.Text = "同意しない";
            this.disagreeButton.UseVisualStyleBackColor = true;
            // 
            // LicenseForm
            // 
            this.AcceptButton = this.agreeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.disagreeButton;
            this.ClientSize = new System.Drawing.Size(484, 365);
            this.Controls.Add(this.disagreeButton);
            this.Controls.Add(this.agreeButton);
            this.Controls.Add(this.licenseRichTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "使用許諾";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.RichTextBox licenseRichTextBox;
        private System.Windows.Forms.Button agreeButton;
        private System.Windows.Forms.Button disagreeButton;
    }
}
