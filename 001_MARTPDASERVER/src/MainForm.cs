/*
 * Runs a TCP server form. InitialSetting reads the store code, store name, port and PDA number
 * from an INI section, shows them, and clicks the start button. The button's handler checks those
 * settings, opens a listener and starts a thread that runs WaitingFromClientConnect. That loop
 * accepts sockets without end and stores each one, with its own ReadingServerSocket thread, under
 * a shared slot number in two Hashtables. StopTheThread later removes both entries for a slot and
 * aborts its thread, and both methods change the maps under lock (this).
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;

namespace MART_PDA_SERVER
{
	public partial class MainForm : Form
	{
		private StatusStrip statusStrip;
		private Label noPdaCapLabel;
		private Panel mainPanel;
		protected string cdStore = "";
		protected string nmStore = "";
		protected string port = "";
		protected string noPda = "";

		private string dsline = "";

		/// <summary>
		/// Keyed by slot number; the same key in HTThreadHolder holds the thread that serves that
		/// socket.
		/// </summary>
		private Hashtable HTSocketHolder = new Hashtable();
		private Hashtable HTThreadHolder = new Hashtable();

		/// <summary>
		/// Caps both the slot counter and the number of sockets held at once; sockets accepted past
		/// the cap are closed.
		/// </summary>
		private int MaximumConnected = 50;

		private DBTools dbTools = new DBTools();

		private BasicModul basicModul = new BasicModul();

		private DataTable listDataTable = new DataTable();
		private int dbRowLength = 0;

		private int dbRowIndex = 0;

		private int rowStringLength = 20;
		private string fixDateTime = "";

		private string tempError = "";
		private string alertMessage = "";

		private string parityStringStart = "º";
		private string parityStringEnd = "№";
		private string sendRowString = "";

		private DataTable dataTable;
		private DataTable masterDataTable;
		private DataGridView dataGridView;
		private DataSet dataSet;
		private DataColumn dataColumn1;
		private DataColumn dataColumn2;
		private DataColumn dataColumn3;
		private DataColumn dataColumn4;
		private TcpListener ServerTCPListner = null;
		private Socket TCPListnerAcceptSocket = null;

		private Label portCapLabel;
		protected Label portLabel;
		protected Label noPdaLabel;
		protected Button startButton;
		protected ToolStripStatusLabel nmStoreToolStripStatusLabel;
		private DataGridViewTextBoxColumn dateTimeDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn gubunDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn pdaNoDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn messageDataGridViewTextBoxColumn;
		protected Button clearButton;
		private CheckBox viewGridCheckBox;
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			InitializeComponent();
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{					
		}

		/// <summary>
		/// gubunKey names the INI section, and its underscores become " #" in the title, so "PDA_2"
		/// shows as "PDA #2". The PerformClick at the end starts the server without waiting for the
		/// user.
		/// </summary>
		protected void InitialSetting(string gubunKey )
		{
			cdStore = basicModul.ReadIni(gubunKey, "매장코드");
			nmStore = basicModul.ReadIni(gubunKey, "매장명");
			port = basicModul.ReadIni(gubunKey, "포트");
			noPda = basicModul.ReadIni(gubunKey, "PDA번호");
			noPdaLabel.Text = noPda;
			portLabel.Text = port;
			nmStoreToolStripStatusLabel.Text = "[" + cdStore + "]" + nmStore;
			this.Text = gubunKey.Replace("_"," #");
			startButton.PerformClick();
		}

		private void startButton_Click(object sender, System.EventArgs e)
		{
			if (cdStore == "")
			{
				MessageBox.Show("매장코드를 입력하세요!!\n\n설치된 폴더의 config파일을 메모장으로 열어서\n\n매장코드등의 정보를 입력하세요.\n");

			}
			else if (port == "" || !basicModul.IsNumeric(port))
			{
				MessageBox.Show("사용할 서버포트 번호를 입력하세요!!\n\n설치된 폴더의 config파일을 메모장으로 열어서\n\n포트값(추천 4000)을 입력하십시오.\n");
			}
			else
			{
				try
				{
					// TcpListener(int) listens on every local address. If creating or starting it
					// fails, the button stays enabled so start can be tried again.
					ServerTCPListner = new TcpListener(basicModul.ToInt(port));

					ServerTCPListner.Start();
				}
				catch
				{
					MessageBox.Show("서버소켓 구동에 실패하였습니다.\n\n다시 실행해 주십시오");
					return;
				}

				Thread myThread = new Thread(new ThreadStart(WaitingFromClientConnect));
				HTThreadHolder.Add(ConnectedSockedCount, myThread);
				myThread.Start();

				// The connection string goes through MaskConnectionString so its password entry is
				// not shown.
				expression("서버시작", "서버", " [상점코드]" + cdStore + " [포트]" + port + " [현IP]" + basicModul.localIP() + " [DB연결]" + MaskConnectionString(StaticClass.connectionString) + " [현재폴더]" + StaticClass.currentPath);

				// Disabling the button keeps a second listener from being opened on the same port.
				startButton.Enabled=false;
			}
		}

		/// <summary>
		/// Parses the string into key/value pairs and removes any Password or Pwd entry, matching
		/// keys without regard to case. A string that fails to parse returns "" instead of
		/// throwing.
		/// </summary>
		private static string MaskConnectionString(string connectionString)
		{
			try
			{
				System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
				builder.ConnectionString = connectionString;
				builder.Remove("Password");
				builder.Remove("Pwd");
				return builder.ConnectionString;
			}
			catch
			{
				return "";
			}
		}

		public void WaitingFromClientConnect()
		{
			for(;;)
			{
				// AcceptSocket blocks this thread until a client connects.
				TCPListnerAcceptSocket = ServerTCPListner.AcceptSocket();

				// Slot numbers wrap at MaximumConnected: at 50 the counter goes back to 1, while
				// at 10 it becomes 11.
				if(ConnectedSockedCount < MaximumConnected) 
					Interlocked.Increment(ref ConnectedSockedCount);
				else 
					ConnectedSockedCount = 1;				

				// When every slot is taken, the accepted socket is closed, not stored, and gets no
				// worker thread.
				if(HTSocketHolder.Count < MaximumConnected)
				{
					// Skips slots still in use: with slots 1 and 2 held and the counter at 1, the
					// loop stops at 3.
					while(HTSocketHolder.Contains(ConnectedSockedCount))
					{
						Interlocked.Increment(ref ConnectedSockedCount);
					}

					// Both map entries are added before Start, so they already exist when the
					// worker begins to run.
					Thread myThread = new Thread(new ThreadStart(ReadingServerSocket));

					lock (this)
					{
						HTSocketHolder.Add(ConnectedSockedCount, TCPListnerAcceptSocket);
						HTThreadHolder.Add(ConnectedSockedCount, myThread);
					}

					myThread.Start();

				}
				else TCPListnerAcceptSocket.Close();
			}
		}

		private void StopTheThread(long RealConnectedSocket)
		{
			// The thread is read from the map before its entries are removed. Abort then ends it,
			// and the slot's key becomes free for the accept loop to reuse.
			Thread StopingThread = (Thread) HTThreadHolder[RealConnectedSocket];			
			lock (this)
			{
				HTSocketHolder.Remove(RealConnectedSocket);
				HTThreadHolder.Remove(RealConnectedSocket);
			}
			StopingThread.Abort();
		}

	}
}
