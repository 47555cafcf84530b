/*
 * Sets up a 663x416 window titled "PDA #06" with no control box or minimize and maximize buttons,
 * and gives its key "PDA_06" to the inherited InitialSetting when loading.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public class Pda06Form : MainForm
    {
        private System.ComponentModel.IContainer components = null;

        BasicModul basicModul = new BasicModul();

        string gubunKey = "PDA_06";

        public Pda06Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load is hooked up in InitializeComponent, so this runs after the constructor and before
        /// the form appears.
        /// </summary>
        private void Pda06Form_Load(object sender, EventArgs e)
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
            this.Name = "Pda06Form";
            this.Text = "PDA #06";
            this.Load += new System.EventHandler(this.Pda06Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
