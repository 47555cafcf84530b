/*
 * Defines the PDA #07 server window as a MainForm subclass that hands the key "PDA_07" to
 * InitialSetting when the form loads. The close, minimize and maximize boxes are hidden, and no
 * controls of its own are added.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace MART_PDA_SERVER
{
    public class Pda07Form : MainForm
    {
		private System.ComponentModel.IContainer components = null;

        private BasicModul basicModul = new BasicModul();
        /// <summary>
        /// InitialSetting receives this key only after the Load event that InitializeComponent
        /// wires, not in the constructor.
        /// </summary>
        private string gubunKey = "PDA_07";

        public Pda07Form()
        {
            InitializeComponent();
        }

        private void Pda07Form_Load(object sender, System.EventArgs e)
        {
            InitialSetting(gubunKey);
        }
		//================================================================================
        // Dispose
        //================================================================================
        protected override void Dispose(bool disposing)
        {
            // The components field declared here is never assigned, so only MainForm's disposal
            // does any work.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드 
        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
			this.SuspendLayout();
			// 
			// Pda07Form
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(663, 416);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Pda07Form";
			this.Text = "PDA #07";
			this.Load += new System.EventHandler(this.Pda07Form_Load);
			this.ResumeLayout(false);
        }
        #endregion

    }
}
