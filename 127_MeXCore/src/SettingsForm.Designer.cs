namespace MeXCore
{
	partial class SettingsForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.deviceSettingsPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.okButton.Location = new System.Drawing.Point(92, 274);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 10;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// deviceSettingsPropertyGrid
			// 
			this.deviceSettingsPropertyGrid.Location = new System.Drawing.Point(12, 12);
			this.deviceSettingsPropertyGrid.Name = "deviceSettingsPropertyGrid";
			this.deviceSettingsPropertyGrid.Size = new System.Drawing.Size(237, 256);
			this.deviceSettingsPropertyGrid.TabIndex = 13;
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(261, 308);
			this.Controls.Add(this.deviceSettingsPropertyGrid);
			this.Controls.Add(this.okButton);
			this.Name = "SettingsForm";
			this.Text = "Settings";
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.PropertyGrid deviceSettingsPropertyGrid;
	}
}
