/*
 * Sets up a fixed 663x416 window titled "PDA #03" without control box, minimize or maximize, and
 * hands the key "PDA_03" to the inherited InitialSetting during its Load event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public class Pda03Form : MainForm
    {
        private System.ComponentModel.IContainer components = null;

        BasicModul basicModul = new BasicModul();

        string gubunKey = "PDA_03";

        public Pda03Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired to Load in InitializeComponent, so the setup happens once, just before the first
        /// display.
        /// </summary>
        private void Pda03Form_Load(object sender, EventArgs e)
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
            this.Name = "Pda03Form";
            this.Text = "PDA #03";
            this.Load += new System.EventHandler(this.Pda03Form_Load);
            this.ResumeLayout(false);
        }
    }
}
