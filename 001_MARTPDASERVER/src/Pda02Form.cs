/*
 * Sets up a fixed 663x416 window titled "PDA #02" with no control box or minimize and maximize
 * buttons, and passes its key "PDA_02" to the inherited InitialSetting when it loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public class Pda02Form : MainForm
    {
        BasicModul basicModul = new BasicModul();
        string gubunKey = "PDA_02";

        private System.ComponentModel.IContainer components = null;

        public Pda02Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load is wired in InitializeComponent, so this runs after construction and before the
        /// form is first shown.
        /// </summary>
        private void Pda02Form_Load(object sender, EventArgs e)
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
            this.Name = "Pda02Form";
            this.Text = "PDA #02";
            this.Load += new System.EventHandler(this.Pda02Form_Load);
            this.ResumeLayout(false);
        }
    }
}
