/*
 * Sets up a 663x416 window titled "PDA #10" without control box, minimize or maximize, and passes
 * the key "PDA_10" to the inherited InitialSetting on its Load event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public class Pda10Form : MainForm
    {
        private System.ComponentModel.IContainer components = null;

        BasicModul basicModul = new BasicModul();

        string gubunKey = "PDA_10";

        public Pda10Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the Load event wired in InitializeComponent, after construction and before the
        /// form is first shown.
        /// </summary>
        private void Pda10Form_Load(object sender, EventArgs e)
        {
            InitialSetting(gubunKey);
        }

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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(663, 416);
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Pda10Form";
            this.Text = "PDA #10";
            this.Load += new System.EventHandler(this.Pda10Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
