/*
 * Runs a one-shot updater window that logs into an FTP server, downloads an XML list of files,
 * optionally asks for a password, then fetches the listed files and swaps them into the program
 * folder. startUpdate fills the shared fields fileList and updatePassword, and updateProcess then
 * makes three passes over fileList: download, back up, then replace. A failing step stops the run
 * at that point. The error branches and the success path all enable timer, whose tick starts
 * MART_PDA_SERVER.exe and closes the form. Application.DoEvents follows label changes so the text
 * repaints while the UI thread is blocked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Reflection;
using MART_PDA_SERVER;

namespace UPDATER_SERVER
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel passwordPanel;
		private System.Windows.Forms.Button passwordButton;
		private System.Windows.Forms.Label passwordCapLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label informationLabel;
		private System.Windows.Forms.Timer timer_formLoad;
		private System.Windows.Forms.Panel innerPanel;
		private System.Windows.Forms.ProgressBar statusProgressBar;
		private System.Windows.Forms.Panel outerPanel;
		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Folder that holds the running assembly, with no trailing separator; every local path
		/// below is built from it.
		/// </summary>
		private string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		
		private bool dateCompareBool = true;
		/// <summary>
		/// Stored lowercased from the XML; an empty value skips the password prompt and starts the
		/// update at once.
		/// </summary>
		private string updatePassword = "";
		private string serverURL = "";
		/// <summary>
		/// First the folder that receives the XML list, then reassigned per entry in updateProcess
		/// to the download folder for that entry.
		/// </summary>
		private string localPath = "";
		/// <summary>
		/// FILE entries download here first and are later moved into currentPath.
		/// </summary>
		private string normalPath = "\\Update01\\";
		/// <summary>
		/// UPDATE_FILE entries download here and are left in place; the later passes ignore them.
		/// </summary>
		private string selfPath = "\\Update02\\";
		/// <summary>
		/// Holds the copy of each FILE entry that it replaces, overwriting the previous backup.
		/// </summary>
		private string backupPath = "\\LastBackup\\";
		private string subUrl = "/Update/Mart/Pda/MART_PDA_SERVER/";
		private string updateInfoFileName = "UpdateFiles.xml";
		/// <summary>
		/// One entry per FILE or UPDATE_FILE element, in document order.
		/// </summary>
		private FileList[] fileList;

		private FtpClient ftpClient = new FtpClient();
		private FileTools fileTools = new FileTools();
		private BasicModul basicModul = new BasicModul();
		
		public MainForm()	{
			InitializeComponent();
		}
		
		private void MainForm_Load(object sender, System.EventArgs e)	{
			Screen mainScreen = Screen.PrimaryScreen;
			int scrHeight = mainScreen.Bounds.Height;   // 화면 세로 해상도
			int scrWidth = mainScreen.Bounds.Width;     // 화면 가로 해상도
			int winHeight = this.Height;                // 폼 Height
			int winWidth = this.Width;                  // 폼 Width
			this.Location = new Point((scrWidth - winWidth) / 2, (scrHeight - winHeight) / 2);      // 화면 중앙에 오도록 설정
			this.Refresh();
			Application.DoEvents();
		}

		private void timer_formLoad_Tick(object sender, System.EventArgs e){
			try {
				// Disabled before the long startUpdate call so the tick cannot fire again,
				// including through the DoEvents calls inside it.
				timer_formLoad.Enabled = false;
				startUpdate();
			}
			catch(Exception)	{
			}
		}
		
		private void startUpdate(){
			int i;

            // When the key is missing or empty, a default host is used and written back, so the
            // next run reads it from the INI.
            serverURL = basicModul.ReadIni("공통", "UPDATE_URL");
			localPath = currentPath + "\\";
			if (string.IsNullOrEmpty(serverURL)) {
                serverURL = "update.example";
                basicModul.WriteIni("공통", "UPDATE_URL", serverURL);
			}
			try	{
				ftpClient.Server = serverURL;
				ftpClient.RemotePath = subUrl;
				ftpClient.Username = "ftpuser";
				ftpClient.Password = "YOUR_FTP_PASSWORD";
				ftpClient.Timeout = 50;
				ftpClient.Port = 21;
				ftpClient.Login();
			}
			catch {
				informationLabel.Text = "FTP세팅 실패!!";
				Application.DoEvents();
				timer.Enabled = true;
				return;
			}

			try	{
				ftpClient.Download(updateInfoFileName, localPath + updateInfoFileName);
			}
			catch(Exception)	{
				informationLabel.Text = "파일목록 다운로드 실패!!";
				Application.DoEvents();
				timer.Enabled = true;
				return;
			}
			
			try	{
                XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(localPath + updateInfoFileName);
				XmlNodeList sheetNodes = xmlDocument.GetElementsByTagName("SHEET");
				if (sheetNodes.Count > 0) {
					// A SHEET without DATE_COMPARE or PASSWORD gives a null attribute, and the
					// NullReferenceException lands in the catch below.
					if (sheetNodes[0].Attributes["DATE_COMPARE"].Value.ToLower() == "false") dateCompareBool = false;
					updatePassword = sheetNodes[0].Attributes["PASSWORD"].Value.ToLower();
                }
				else {
					informationLabel.Text = "파일목록에서 <SHEET>검색실패!!";
					Application.DoEvents();
					timer.Enabled = true;
					return;
				}
                // The XPath union returns both element kinds in document order, so index i in
                // fileNodes lines up with fileList[i].
                XmlNodeList fileNodes = sheetNodes[0].SelectNodes("FILE|UPDATE_FILE");
				fileList = new FileList[fileNodes.Count];
                for (i = 0; i < fileNodes.Count; ++i)	{
					// Takes the element's text node; an empty element has no FirstChild and throws
					// into the catch below.
					if (fileNodes[i].Name == "FILE") fileList[i] = new FileList("FILE", fileNodes[i].FirstChild.Value);
					else if (fileNodes[i].Name == "UPDATE_FILE") fileList[i] = new FileList("UPDATE_FILE", fileNodes[i].FirstChild.Value);
				}
			}
			catch(Exception)	{
				informationLabel.Text = "파일목록에서 정보추출 실패!";
				Application.DoEvents();
				timer.Enabled = true;
				return;
			}

			// The list file is removed only after parsing succeeded; the error paths above leave
			// it on disk.
			fileTools.DeleteFile(localPath + updateInfoFileName);
			// With a password set, the run pauses here, and updateProcess is reached only through
			// checkPassword.
			if (updatePassword != "")	{
				passwordPanel.Visible = true;
				outerPanel.Visible = false;
				passwordTextBox.Focus();
				Application.DoEvents();
				this.Refresh();
			}
			else updateProcess();
		}

		private void setDisplay(string displayText, int progressMaximum) {
			informationLabel.Text = displayText + " ...";
			statusProgressBar.Value = 0;
			// The bar's maximum is the size value from updateProcess, so each file starts from an
			// empty bar.
			statusProgressBar.Maximum = progressMaximum;
			statusProgressBar.Invalidate();
			Application.DoEvents();
		}

		private void updateProcess() {
			try {
                if (!Directory.Exists(currentPath + normalPath)) Directory.CreateDirectory(currentPath + normalPath);
                if (!Directory.Exists(currentPath + selfPath)) Directory.CreateDirectory(currentPath + selfPath);
                if (!Directory.Exists(currentPath + backupPath)) Directory.CreateDirectory(currentPath + backupPath);
                int i;
                // First pass downloads every entry with a non-empty name; an exception on any file
                // stops the run before anything in currentPath is touched.
                for (i = 0; i < fileList.Length; ++i)	{
					if (fileList[i].fileName != "")	{
						if (fileList[i].gubun == "FILE") localPath = currentPath + normalPath;
						else if (fileList[i].gubun == "UPDATE_FILE") localPath = currentPath + selfPath;
						string serverFileName = fileList[i].fileName;
						string localFileName = combineInside(localPath, fileList[i].fileName);
						// If the reported size cannot be converted, the fallback is 0.
						int fileSize = basicModul.ToInt(ftpClient.GetFileSize(serverFileName), 0);
						setDisplay(serverFileName, fileSize);
						ftpClient.Download(serverFileName, localFileName, statusProgressBar);
					}
                }
            }
            catch (Exception ex) {
				informationLabel.Text = "다운로드 에러!" + ex.Message;
				Application.DoEvents();
				timer.Enabled = true;
				return;
            }
            
			try	{
				// Second pass moves the current copy of each FILE entry into LastBackup; entries
				// with no current copy are skipped.
				for (int i = 0; i < fileList.Length; ++i)	{
					if (fileList[i].gubun == "FILE") {
						string currentPathFileName = combineInside(currentPath + "\\", fileList[i].fileName);
						string lastBackupFileName = combineInside(currentPath + backupPath, fileList[i].fileName);
						
                        FileInfo currentFileInfo = new FileInfo(currentPathFileName);
						if (currentFileInfo.Exists)	{
                            FileInfo backupFileInfo = new FileInfo(lastBackupFileName);
							// The old backup is deleted first because MoveTo throws when the
							// destination already exists.
							backupFileInfo.Delete();
							currentFileInfo.MoveTo(lastBackupFileName);
						}
					}
                }
			}
            catch (Exception ex) {
				informationLabel.Text = "파일백업 에러!" + ex.Message;
				Application.DoEvents();
				timer.Enabled = true;
				return;
            }
			
			try {
				// Third pass moves each downloaded FILE entry from Update01 over the copy in
				// currentPath, using the same delete-then-move order.
				for (int i = 0; i < fileList.Length; ++i) {
					if (fileList[i].gubun == "FILE") {
						string normalPathFileName = combineInside(currentPath + normalPath, fileList[i].fileName);
						string currentPathFileName = combineInside(currentPath + "\\", fileList[i].fileName);
						
						FileInfo normalFileInfo = new FileInfo(normalPathFileName);
						if (normalFileInfo.Exists)	{
							FileInfo toCopyFileInfo = new FileInfo(currentPathFileName);
							toCopyFileInfo.Delete();
							normalFileInfo.MoveTo(currentPathFileName);
						}
					}
                }
			}
			catch(Exception ex) {
				informationLabel.Text = "파일복사 에러!" + ex.Message;
				Application.DoEvents();
                timer.Enabled = true;
                return;
            }

			informationLabel.Text = "업데이트 성공!";
			informationLabel.Invalidate();
			timer.Enabled = true;
		}

		/// <summary>
		/// Resolves fileName under baseFolder and throws IOException unless the result stays
		/// strictly inside it. For example, base C:\App\Update01 with "sub\a.dll" gives
		/// C:\App\Update01\sub\a.dll, while "..\a.dll" resolves to C:\App\a.dll and throws. An
		/// empty name resolves to the base itself and also throws, so an empty FILE entry makes the
		/// backup pass fail.
		/// </summary>
		private static string combineInside(string baseFolder, string fileName) {
			string basePath = Path.GetFullPath(baseFolder);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(basePath + fileName);
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length == basePath.Length)
				throw new IOException("잘못된 파일 이름: " + fileName);
			return fullPath;
		}

		private void timer_Tick(object sender, System.EventArgs e) {
			// Reached about a second after timer is enabled, whichever way the update ended.
			basicModul.ExecuteProgram("MART_PDA_SERVER.exe", ProcessWindowStyle.Normal);
			this.Close();
		}

		private void passwordTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Enter) {
				checkPassword();
			}
		}

		private void passwordButton_Click(object sender, EventArgs e) {
			checkPassword();
		}
		
		private void checkPassword() {
			// Both sides are lowercased, so the comparison ignores case.
			if (passwordTextBox.Text.ToLower() != updatePassword)	{
				MessageBox.Show("비밀번호가 일치하지 않습니다.");
				this.passwordTextBox.Focus();
				this.passwordTextBox.SelectAll();
			}
			else {
				this.passwordPanel.Visible = false;
				this.outerPanel.Visible = true;
				this.passwordTextBox.Focus();
				Application.DoEvents();
				updateProcess();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.passwordPanel = new System.Windows.Forms.Panel();
            this.passwordButton = new System.Windows.Forms.Button();
            this.passwordCapLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.informationLabel = new System.Windows.Forms.Label();
            this.timer_formLoad = new System.Windows.Forms.Timer(this.components);
            this.innerPanel = new System.Windows.Forms.Panel();
            this.statusProgressBar = new System.Windows.Forms.ProgressBar();
            this.outerPanel = new System.Windows.Forms.Panel();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.passwordPanel.SuspendLayout();
            this.innerPanel.SuspendLayout();
            this.outerPanel.SuspendLayout();
            this.SuspendLayout();
            this.passwordPanel.BackColor = System.Drawing.Color.Tomato;
            this.passwordPanel.Controls.Add(this.passwordButton);
            this.passwordPanel.Controls.Add(this.passwordCapLabel);
            this.passwordPanel.Controls.Add(this.passwordTextBox);
            this.passwordPanel.Location = new System.Drawing.Point(12, 12);
            this.passwordPanel.Name = "passwordPanel";
            this.passwordPanel.Size = new System.Drawing.Size(200, 72);
            this.passwordPanel.TabIndex = 2;
            this.passwordPanel.Visible = false;
            this.passwordButton.BackColor = System.Drawing.SystemColors.Control;
            this.passwordButton.Location = new System.Drawing.Point(22, 40);
            this.passwordButton.Name = "passwordButton";
            this.passwordButton.Size = new System.Drawing.Size(158, 25);
            this.passwordButton.TabIndex = 2;
            this.passwordButton.Text = "입       력";
            this.passwordButton.UseVisualStyleBackColor = false;
            this.passwordButton.Click += new System.EventHandler(this.passwordButton_Click);
            this.passwordCapLabel.Location = new System.Drawing.Point(20, 11);
            this.passwordCapLabel.Name = "passwordCapLabel";
            this.passwordCapLabel.Size = new System.Drawing.Size(66, 17);
            this.passwordCapLabel.TabIndex = 3;
            this.passwordCapLabel.Text = "비밀번호";
            this.passwordTextBox.Location = new System.Drawing.Point(90, 8);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(78, 21);
            this.passwordTextBox.TabIndex = 0;
            this.passwordTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.passwordTextBox_KeyDown);
            this.informationLabel.Font = new System.Drawing.Font("굴림", 8F);
            this.informationLabel.ForeColor = System.Drawing.Color.White;
            this.informationLabel.Location = new System.Drawing.Point(8, 41);
            this.informationLabel.Name = "informationLabel";
            this.informationLabel.Size = new System.Drawing.Size(185, 24);
            this.informationLabel.TabIndex = 0;
            this.informationLabel.Text = "업데이트 사항 체크 ...";
            this.timer_formLoad.Enabled = true;
            this.timer_formLoad.Interval = 1000;
            this.timer_formLoad.Tick += new System.EventHandler(this.timer_formLoad_Tick);
            this.innerPanel.BackColor = System.Drawing.Color.White;
            this.innerPanel.Controls.Add(this.statusProgressBar);
            this.innerPanel.Location = new System.Drawing.Point(2, 2);
            this.innerPanel.Name = "innerPanel";
            this.innerPanel.Size = new System.Drawing.Size(196, 34);
            this.innerPanel.TabIndex = 1;
            this.statusProgressBar.Location = new System.Drawing.Point(5, 12);
            this.statusProgressBar.Name = "statusProgressBar";
            this.statusProgressBar.Size = new System.Drawing.Size(185, 12);
            this.statusProgressBar.TabIndex = 0;
            this.outerPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.outerPanel.Controls.Add(this.informationLabel);
            this.outerPanel.Controls.Add(this.innerPanel);
            this.outerPanel.Location = new System.Drawing.Point(12, 12);
            this.outerPanel.Name = "outerPanel";
            this.outerPanel.Size = new System.Drawing.Size(200, 72);
            this.outerPanel.TabIndex = 3;
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(223, 97);
            this.Controls.Add(this.outerPanel);
            this.Controls.Add(this.passwordPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "라이브 업데이트";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.passwordPanel.ResumeLayout(false);
            this.passwordPanel.PerformLayout();
            this.innerPanel.ResumeLayout(false);
            this.outerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
