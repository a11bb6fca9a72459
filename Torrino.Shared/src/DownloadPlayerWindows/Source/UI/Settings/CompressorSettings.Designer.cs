using System;
using System.Text;
using System.Windows.Forms;

namespace DownloadPlayerWindows.Source.UI.Settings
{
    public partial class CompressorSettings : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompressorSettings));
            this.btnCompressorShow = new System.Windows.Forms.Button();
            this.btnCompressorSave = new System.Windows.Forms.Button();
            this.cboPresets = new System.Windows.Forms.ComboBox();
            this.chkCompressor = new System.Windows.Forms.CheckBox();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCompressorShow
            // 
            this.btnCompressorShow.Location = new System.Drawing.Point(12, 255);
            this.btnCompressorShow.Name = "btnCompressorShow";
            this.btnCompressorShow.Size = new System.Drawing.Size(120, 40);
            this.btnCompressorShow.TabIndex = 0;
            this.btnCompressorShow.Text = "Show";
            this.btnCompressorShow.UseVisualStyleBackColor = true;
            this.btnCompressorShow.Click += new System.EventHandler(this.btnCompressorShow_Click);
            // 
            // btnCompressorSave
            // 
            this.btnCompressorSave.Location = new System.Drawing.Point(658, 255);
            this.btnCompressorSave.Name = "btnCompressorSave";
            this.btnCompressorSave.Size = new System.Drawing.Size(120, 40);
            this.btnCompressorSave.TabIndex = 1;
            this.btnCompressorSave.Text = "Save";
            this.btnCompressorSave.UseVisualStyleBackColor = true;
            this.btnCompressorSave.Click += new System.EventHandler(this.btnCompressorSave_Click);
            // 
            // cboPresets
            // 
            this.cboPresets.FormattingEnabled = true;
            this.cboPresets.Location = new System.Drawing.Point(378, 204);
            this.cboPresets.Name = "cboPresets";
            this.cboPresets.Size = new System.Drawing.Size(400, 33);
            this.cboPresets.TabIndex = 4;
            this.cboPresets.SelectedIndexChanged += new System.EventHandler(this.cboPresets_SelectedIndexChanged);
            // 
            // chkCompressor
            // 
            this.chkCompressor.AutoSize = true;
            this.chkCompressor.Location = new System.Drawing.Point(12, 204);
            this.chkCompressor.Name = "chkCompressor";
            this.chkCompressor.Size = new System.Drawing.Size(245, 29);
            this.chkCompressor.TabIndex = 5;
            this.chkCompressor.Text = "Compressor Enabled";
            this.chkCompressor.UseVisualStyleBackColor = true;
            // 
            // lblInstructions
            // 
            this.lblInstructions.Location = new System.Drawing.Point(11, 18);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(777, 183);
            this.lblInstructions.TabIndex = 6;
            this.lblInstructions.Text = resources.GetString("lblInstructions.Text");
            // 
            // CompressorSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(790, 318);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.chkCompressor);
            this.Controls.Add(this.cboPresets);
            this.Controls.Add(this.btnCompressorSave);
            this.Controls.Add(this.btnCompressorShow);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CompressorSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Compressor Settings";
            this.Load += new System.EventHandler(this.CompressorSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCompressorShow;
        private System.Windows.Forms.Button btnCompressorSave;
        private System.Windows.Forms.ComboBox cboPresets;
        private System.Windows.Forms.CheckBox chkCompressor;
        private System.Windows.Forms.Label lblInstructions;
    }
}
