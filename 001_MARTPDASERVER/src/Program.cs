using System;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    static class Program
    {
        /// <summary>
        /// 메인 창 안에 config 파일의 [PDA_NN] 섹션마다 PdaNNForm 을 MDI 자식으로 띄운다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form mainWindow = new Form();
            mainWindow.IsMdiContainer = true;
            mainWindow.Text = "MART PDA SERVER";
            mainWindow.Size = new System.Drawing.Size(1024, 768);

            foreach (string section in new BasicModul().ReadIniSections())
            {
                if (!section.StartsWith("PDA_")) continue;
                Type formType = Type.GetType("MART_PDA_SERVER.Pda" + section.Substring(4) + "Form");
                if (formType == null || !formType.IsSubclassOf(typeof(MainForm))) continue;
                Form pdaForm = (Form)Activator.CreateInstance(formType);
                pdaForm.MdiParent = mainWindow;
                pdaForm.Show();
            }
            mainWindow.LayoutMdi(MdiLayout.Cascade);

            Application.Run(mainWindow);
        }
    }
}
