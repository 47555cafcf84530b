/*
 * Form for the "PDA_08" key: on load it passes that key to InitialSetting, and the designer setup
 * removes its control, minimize and maximize boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public partial class Pda08Form : MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private BasicModul basicModul                       = new BasicModul();
        /// <summary>
        /// Key handed to InitialSetting when the form loads.
        /// </summary>
        private String gubunKey                             = "PDA_08";

        public Pda08Form()
        {
            InitializeComponent();
        }

        private void Pda08Form_Load(object sender, EventArgs e)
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
            // 
            // Pda08Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(663, 416);
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Pda08Form";
            this.Text = "PDA #08";
            this.Load += new System.EventHandler(this.Pda08Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
