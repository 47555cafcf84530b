/*
 * Reads the store code, store name, port and PDA number from one ini section, shows them on the
 * window, and then starts a TCP listener on that port. InitialSetting must run after
 * InitializeComponent, because it writes to the labels and then clicks the start button itself.
 * The click checks the settings, starts the listener and hands the blocking accept to a separate
 * thread. That thread stores the accepted socket in a field the form shares.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.IO.Ports;


namespace MART_PDA_SERVER
{
    public partial class ChildForm : Form
    {
        /// <summary>
        /// Empty until InitialSetting fills it, and the start button refuses to run while it is
        /// still empty.
        /// </summary>
        protected string cdStore = "";
        protected string nmStore = "";
        /// <summary>
        /// Kept as text from the ini file and only converted to a number after IsNumeric accepts
        /// it.
        /// </summary>
        protected string port = "";
        protected string noPda = "";
        string dsline = "";

        private DBTools dbTools = new DBTools();
        private BasicModul basicModul = new BasicModul();
        /// <summary>
        /// Created by the start click and then read by the accept thread, so the click must finish
        /// Start before that thread runs.
        /// </summary>
        private TcpListener ServerTCPListner;
        /// <summary>
        /// Set from the accept thread, and stays null until a client connects.
        /// </summary>
        private Socket TCPListnerAcceptSocket;
        private DataTable listDataTable = new DataTable();

        private int dbRowLength = 0;
        private int dbRowIndex = 0;
        private int rowStringLength = 20;
        private string fixDateTime = "";

        private string tempError = "";
        private string alertMessage = "";
        string parityStringStart = "º";
        string parityStringEnd = "№";
        string sendRowString = "";

        private DataTable dataTable;
        private DataTable masterDataTable;
        private CheckBox viewGridCheckBox;
        private Panel mainPanel;
        protected Button clearButton;
        protected Label noPdaLabel;
        private Label noPdaCapLabel;
        private Label portCapLabel;
        protected Label portLabel;
        protected Button startButton;
        private DataColumn dataColumn4;
        private StatusStrip statusStrip;
        protected ToolStripStatusLabel nmStoreToolStripStatusLabel;
        private DataColumn dataColumn3;
        private DataColumn dataColumn2;
        private DataGridView dataGridView;
        private DataSet dataSet;
        private DataColumn dataColumn1;
        private System.ComponentModel.IContainer components = null;

        public ChildForm()
        {
            InitializeComponent();
        }

        private void ChildForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// gubunKey names the ini section and also sets the window title, so "Store_1" shows as
        /// "Store #1".
        /// </summary>
        protected void InitialSetting(string gubunKey)
        {
            cdStore = basicModul.ReadIni(gubunKey, "매장코드");
            nmStore = basicModul.ReadIni(gubunKey, "매장명");
            port = basicModul.ReadIni(gubunKey, "포트");
            noPda = basicModul.ReadIni(gubunKey, "PDA번호");

            noPdaLabel.Text = noPda;
            portLabel.Text = port;
            nmStoreToolStripStatusLabel.Text = "[" + cdStore + "]" + nmStore;
            this.Text = gubunKey.Replace("_", " #");

            // Clicking the button in code sends startup through the same checks as a manual click.
            startButton.PerformClick();
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // The store code is checked before the port, so only the first problem found is
            // reported.
            if (cdStore == "")
            {
                MessageBox.Show("매장코드를 입력하세요!!"
                    + "\n\n설치된 폴더의 config파일을 메모장으로 열어서"
                    + "\n\n매장코드등의 정보를 입력하세요."
                    + "\n");
                return;
            }
            else if (port == "" || !basicModul.IsNumeric(port))
            {
                MessageBox.Show("사용할 서버포트 번호를 입력하세요!!"
                    + "\n\n설치된 폴더의 config파일을 메모장으로 열어서"
                    + "\n\n포트값(추천 4000)을 입력하십시오.\n");
                return;
            }

            // If Start fails, for example because the port is already in use, the button stays
            // enabled so the user can try again.
            try
            {
                ServerTCPListner = new TcpListener(basicModul.ToInt(port));
                ServerTCPListner.Start();
            }
            catch
            {
                MessageBox.Show("서버소켓 구동에 실패하였습니다.\n\n다시 실행해 주십시오");
                return;
            }

            new Thread(new ThreadStart(WaitingFromClientConnect)).Start();

            // 로그기록
            expression("서버시작", "서버", " [상점코드]" + cdStore + " [포트]" + port + " [현IP]" + basicModul.localIP()
                + " [현재폴더]" + StaticClass.currentPath);

            // The button is disabled only after a successful start, so another click cannot open a
            // second listener on the same port.
            startButton.Enabled = false;
        }

        public void WaitingFromClientConnect()
        {
            // Runs on its own thread, so the window stays responsive while AcceptSocket waits;
            // only the first connection is accepted. Closing the window stops the listener, which
            // ends a wait that is still open.
            try
            {
                // Any exception is swallowed, so the thread ends quietly and the socket field
                // stays unset.
                TCPListnerAcceptSocket = ServerTCPListner.AcceptSocket();
            }
            catch
            {
            }
        }
    }
}
