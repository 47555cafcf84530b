/*
 * Sets up a 284x264 window titled with its class name that keeps the default buttons, and gives
 * the key "PDA_16" to the inherited InitialSetting while loading.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public class Pda16Form : MainForm
    {
        private System.ComponentModel.IContainer components = null;

        BasicModul basicModul = new BasicModul();

        string gubunKey = "PDA_16";

        public Pda16Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load is hooked up in InitializeComponent, so this runs after construction and before the
        /// form first appears on screen.
        /// </summary>
        private void Pda16Form_Load(object sender, EventArgs e)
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
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Name = "Pda16Form";
            this.Text = "Pda16Form";
            this.Load += new System.EventHandler(this.Pda16Form_Load);
            this.ResumeLayout(false);
        }
    }
}
