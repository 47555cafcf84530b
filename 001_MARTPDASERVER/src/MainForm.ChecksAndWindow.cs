/*
 * Handles a PDA server window's month-close check, store audit-date lookup, shutdown and on-screen
 * log. checkCloseMonth and checkSilsa run inside a SqlConnection and SqlTransaction that the
 * caller supplies, and they call dbTools for every query. On any error code other than "0000" they
 * close the open reader and the connection, then throw an Exception whose message is gubun
 * followed by the error text. expression is the shared logging path: it writes each event to a log
 * file and, while the view box is checked, also appends it to listDataTable, which the grid shows
 * and which keeps only the newest 20 rows. Closing the form runs endSocket, which closes connected
 * sockets, aborts live worker threads and stops the listener, and then logs the shutdown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Threading;

namespace MART_PDA_SERVER
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Static, so one count is shared by every MainForm instance, including the PDA forms
		/// derived from it.
		/// </summary>
		private static long ConnectedSockedCount = 0;  // 접속자수

        /// <summary>
        /// 판매전표 났을 경우.
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <param name="sqlTransaction"></param>
        /// <param name="gubun"></param>
        /// <param name="closeMonth"></param>
        /// <param name="dr"></param>
        private void checkCloseMonth(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string gubun, string closeMonth,
                                        DataRow dr)
        {
            SqlDataReader dataReader = null;
            string sql = "";
            string errorCode = "";
            string errorDesc = "";
            string[] paramVariable;
            string[] paramValue;

            // Only a row with YN_CLOSE = 'Y' can match, so ynClose below becomes "Y" when the
            // store's month is closed and stays empty when the month has no row or is still open.
            sql = "  SELECT  TOP 1 YN_CLOSE"
                + "      FROM  SL_STOCK_MONTH"
                + "     WHERE  CD_STORE = @cdStore"
                + "      AND  YM_STOCK = @ymStock"
                + "      AND  YN_CLOSE = 'Y'  ";

            paramVariable = new string[] { "cdStore", "ymStock" };
            // cdStore is read from the slip row and closeMonth from the caller; every later
            // statement in this method uses the same store value.
            paramValue = new string[] { dr["cdStore"].ToString(), closeMonth };
            dataReader = dbTools.DBExecuteDataReaderTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

            // Closing the connection before throwing also ends the caller's transaction, so
            // nothing done in it so far is kept once this exception is raised.
            if (errorCode != "0000")
            {
                if (!dataReader.IsClosed) dataReader.Close();
                sqlConnection.Close();
                throw new Exception(gubun + errorDesc);
            }

            string ynClose = "";

            if (dataReader.Read())
            {
                ynClose = dataReader["YN_CLOSE"].ToString();
            }
            dataReader.Close();

            // The reopening steps below run only when the month is closed. They join the caller's
            // transaction, which the caller commits together with the slip it then stores.
            if (ynClose == "Y")
            {
                // Looks for a code-kind '60' entry that already records this month for the store,
                // so a month reopened more than once gets only one entry.
                sql = "  SELECT  T1.CD_CODE"
                    + "     FROM  MS_CODE T1"
                    + "    WHERE  T1.CD_STORE = @cdStore"
                    + "      AND  T1.CD_KIND = '60'"
                    + "      AND  T1.NM_CODE1 = @closeMonth ";

                paramVariable = new string[] { "cdStore", "closeMonth" };
                paramValue = new string[] { dr["cdStore"].ToString(), closeMonth };
                dataReader = dbTools.DBExecuteDataReaderTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

                if (errorCode != "0000")
                {
                    if (!dataReader.IsClosed) dataReader.Close();
                    sqlConnection.Close();
                    throw new Exception(gubun + errorDesc);
                }

                bool isExist = false;

                if (dataReader.Read())
                    isExist = true;

                dataReader.Close();

                if (!isExist)
                {
                    // Computes the next code as the largest kind-60 code plus one, left-padded
                    // with zeros to four characters. With 0007 as the maximum, 7+1=8 gives
                    // REPLICATE('0',3)+'8' = "0008"; with no rows, ISNULL yields 0 and the result
                    // is "0001".
                    sql = "  SELECT  REPLICATE('0', 4-DATALENGTH(CONVERT(VARCHAR(4), ISNULL(MAX(T1.CD_CODE),0)+1))) + CONVERT(VARCHAR(4), ISNULL(MAX(T1.CD_CODE),0)+1) AS NEW_CD_CODE"
                        + "     FROM  MS_CODE T1"
                        + "     WHERE  T1.CD_STORE = @cdStore"
                        + "      AND  T1.CD_KIND = '60' ";

                    paramVariable = new string[] { "cdStore" };
                    paramValue = new string[] { dr["cdStore"].ToString() };
                    dataReader = dbTools.DBExecuteDataReaderTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

                    if (errorCode != "0000")
                    {
                        if (!dataReader.IsClosed) dataReader.Close();
                        sqlConnection.Close();
                        throw new Exception(gubun + errorDesc);
                    }

                    string newCdCode = "";

                    if (dataReader.Read())
                        newCdCode = dataReader["NEW_CD_CODE"].ToString();

                    dataReader.Close();

                    sql = "  INSERT  INTO MS_CODE"
                        + "           (CD_STORE,      CD_KIND,       CD_CODE,        NM_CODE1,               NM_CODE2,      NM_CODE3,                DS_STATUS,     CD_SAWON_CHG,  DT_CHANGE)"
                        + "   VALUES (@cdStore,      '60',          @cdCode,        @nmCode1,              @nmCode2,      @nmCode3,                '0',           @cdSawonChg,   @dtChange) ";

                    paramVariable = new string[] { "cdStore", "cdCode", "nmCode1", "nmCode2", "nmCode3", "cdSawonChg", "dtChange" };
                    // NM_CODE1 holds the reopened month, NM_CODE2 the fixed label, NM_CODE3 the
                    // slip date of the detail row, and CD_SAWON_CHG the uploading staff id from
                    // the slip header. The lookup above matches on NM_CODE1, so changing this
                    // order breaks duplicate detection.
                    paramValue = new string[] { dr["cdStore"].ToString(), newCdCode, closeMonth, "판매전표", dr[dr.Table.Columns.Contains("ymdSale") ? "ymdSale" : "ymdBuy"].ToString(),
                                                masterDataTable.Rows[0][masterDataTable.Columns.Contains("id") ? "id" : "cdSawon"].ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                    dbTools.DBExecuteSQLTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

                    // A non-query call leaves no reader open, so only the connection is closed
                    // here.
                    if (errorCode != "0000")
                    {
                        sqlConnection.Close();
                        throw new Exception(gubun + errorDesc);
                    }
                }

                // Removes every month row for the store that comes after the closed month; only
                // the closed month's own row survives, and the next statement reopens it.
                sql = "  DELETE  FROM  SL_STOCK_MONTH"
                    + "    WHERE  CD_STORE  = @cdStore"
                    + "      AND  YM_STOCK  > @ymStock ";

                paramVariable = new string[] { "cdStore", "ymStock" };
                paramValue = new string[] { dr["cdStore"].ToString(), closeMonth };
                dbTools.DBExecuteSQLTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

                if (errorCode != "0000")
                {
                    sqlConnection.Close();
                    throw new Exception(gubun + errorDesc);
                }

                // Setting the flag to 'N' means a later check for the same month finds no closed
                // row and skips all of these steps.
                sql = "  UPDATE  SL_STOCK_MONTH SET"
                    + "           YN_CLOSE = 'N'"
                    + "    WHERE  CD_STORE  = @cdStore"
                    + "      AND  YM_STOCK  = @ymStock ";

                paramVariable = new string[] { "cdStore", "ymStock" };
                paramValue = new string[] { dr["cdStore"].ToString(), closeMonth };
                dbTools.DBExecuteSQLTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

                if (errorCode != "0000")
                {
                    sqlConnection.Close();
                    throw new Exception(gubun + errorDesc);
                }

                // alertMessage is a form field that this method never resets, so each reopened
                // month appends one more tag to it.
                alertMessage = alertMessage + "[ALERT_SALE_TEMP]";
            }
        }


		/// <summary>
		/// Reads the store's YMD_SILSA within the caller's transaction and returns it as a string.
		/// It returns an empty string both when the store has no row and when the column is empty,
		/// so callers cannot tell the two cases apart.
		/// </summary>
		private string checkSilsa(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string gubun, string cdStore)
		{
            SqlDataReader dataReader = null;
            string sql = "";
            string errorCode = "";
            string errorDesc = "";

            sql = "  SELECT  YMD_SILSA"
                + "      FROM  MS_STORE"
                + "      WHERE  CD_STORE = @cdStore  ";

            string[] paramVariable = new string[] {"cdStore"};
            string[] paramValue = new string[] {cdStore};
            dataReader = dbTools.DBExecuteDataReaderTrans(sql, paramVariable, paramValue, sqlConnection, sqlTransaction, ref errorCode, ref errorDesc);

            if (errorCode != "0000")
            {
                if (!dataReader.IsClosed) dataReader.Close();
                sqlConnection.Close();
                throw new Exception(gubun + errorDesc);
            }

			string ymdSilsa = "";

			if(dataReader.Read())
			{
				if(dataReader["YMD_SILSA"].ToString() != "")
				{
					ymdSilsa = dataReader["YMD_SILSA"].ToString();
				}
			}
			dataReader.Close();

			return ymdSilsa;
		}
        /// <summary>
        /// 소켓이랑 쓰레드 강제종료
        /// </summary>
		private void endSocket()
		{
            // 소켓 종료
            foreach (Socket sock in HTSocketHolder.Values)
            {
                // Only sockets that are still connected are closed; HTSocketHolder and
                // HTThreadHolder are read but not emptied, so their entries remain after shutdown.
                if (sock.Connected == true)
                    sock.Close();
            }

            // 쓰레드 종료
            foreach (Thread thread in HTThreadHolder.Values)
            {
                // Thread.Abort raises ThreadAbortException inside each live worker thread; threads
                // that have already ended are skipped.
                if (thread.IsAlive == true)
                {
                    thread.Abort();
                }
            }

            // Tcp 리스너 종료
            if (ServerTCPListner != null)
            {
                // Stopping the listener closes the port to new connections; the null check covers
                // the case where no listener was created.
                ServerTCPListner.Stop();
            }
		}
		/// <summary>
		/// Runs on the UI thread, so the expression call below writes its row and log line
		/// directly, without Invoke.
		/// </summary>
		private void MainForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// 소켓, 스레드 강제종료.
			endSocket();

            expression("서버종료", "서버", "프로그램 종료");
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			// Rows are deleted from the last index down because Delete on a row added since the
			// last AcceptChanges removes it from the collection at once, which would shift the
			// indexes a forward loop still has to visit.
			int cnt = listDataTable.Rows.Count;

			for(int i=cnt-1; i>=0; i--)
			{
				listDataTable.Rows[i].Delete();
			}
		}

		protected override void Dispose( bool disposing )
		{
			// components is disposed only on an explicit Dispose call, not when disposing is false
			// as on the finalizer path.
			if( disposing && components != null )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Binds dataGridView to listDataTable inside dataSet through DataMember. With
		/// AutoGenerateColumns off, only the four grid columns appear, and each one's
		/// DataPropertyName must match one of the DataColumn names that expression fills; renaming
		/// either side breaks that link.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.startButton = new System.Windows.Forms.Button();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.dateTimeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gubunDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pdaNoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.messageDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataSet = new System.Data.DataSet();
            this.listDataTable = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.dataColumn4 = new System.Data.DataColumn();
            this.portLabel = new System.Windows.Forms.Label();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.viewGridCheckBox = new System.Windows.Forms.CheckBox();
            this.clearButton = new System.Windows.Forms.Button();
            this.noPdaLabel = new System.Windows.Forms.Label();
            this.noPdaCapLabel = new System.Windows.Forms.Label();
            this.portCapLabel = new System.Windows.Forms.Label();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.nmStoreToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listDataTable)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(341, 5);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(132, 27);
            this.startButton.TabIndex = 0;
            this.startButton.Text = "서버시작";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AutoGenerateColumns = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dateTimeDataGridViewTextBoxColumn,
            this.gubunDataGridViewTextBoxColumn,
            this.pdaNoDataGridViewTextBoxColumn,
            this.messageDataGridViewTextBoxColumn});
            this.dataGridView.DataMember = "listDataTable";
            this.dataGridView.DataSource = this.dataSet;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("굴림", 8F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(0, 37);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowTemplate.Height = 18;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new System.Drawing.Size(784, 305);
            this.dataGridView.TabIndex = 2;
            // 
            // dateTimeDataGridViewTextBoxColumn
            // 
            this.dateTimeDataGridViewTextBoxColumn.DataPropertyName = "dateTime";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dateTimeDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.dateTimeDataGridViewTextBoxColumn.HeaderText = "일  시";
            this.dateTimeDataGridViewTextBoxColumn.Name = "dateTimeDataGridViewTextBoxColumn";
            this.dateTimeDataGridViewTextBoxColumn.ReadOnly = true;
            this.dateTimeDataGridViewTextBoxColumn.Width = 120;
            // 
            // gubunDataGridViewTextBoxColumn
            // 
            this.gubunDataGridViewTextBoxColumn.DataPropertyName = "gubun";
            this.gubunDataGridViewTextBoxColumn.HeaderText = "구  분";
            this.gubunDataGridViewTextBoxColumn.Name = "gubunDataGridViewTextBoxColumn";
            this.gubunDataGridViewTextBoxColumn.ReadOnly = true;
            this.gubunDataGridViewTextBoxColumn.Width = 130;
            // 
            // pdaNoDataGridViewTextBoxColumn
            // 
            this.pdaNoDataGridViewTextBoxColumn.DataPropertyName = "pdaNo";
            this.pdaNoDataGridViewTextBoxColumn.HeaderText = "장  비";
            this.pdaNoDataGridViewTextBoxColumn.Name = "pdaNoDataGridViewTextBoxColumn";
            this.pdaNoDataGridViewTextBoxColumn.ReadOnly = true;
            this.pdaNoDataGridViewTextBoxColumn.Width = 70;
            // 
            // messageDataGridViewTextBoxColumn
            // 
            this.messageDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.messageDataGridViewTextBoxColumn.DataPropertyName = "message";
            this.messageDataGridViewTextBoxColumn.HeaderText = "메  세  지";
            this.messageDataGridViewTextBoxColumn.MinimumWidth = 400;
            this.messageDataGridViewTextBoxColumn.Name = "messageDataGridViewTextBoxColumn";
            this.messageDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // dataSet
            // 
            this.dataSet.DataSetName = "NewDataSet";
            this.dataSet.Tables.AddRange(new System.Data.DataTable[] {
            this.listDataTable});
            // 
            // listDataTable
            // 
            this.listDataTable.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumn1,
            this.dataColumn2,
            this.dataColumn3,
            this.dataColumn4});
            this.listDataTable.TableName = "listDataTable";
            // 
            // dataColumn1
            // 
            this.dataColumn1.Caption = "일시";
            this.dataColumn1.ColumnName = "dateTime";
            // 
            // dataColumn2
            // 
            this.dataColumn2.Caption = "구분";
            this.dataColumn2.ColumnName = "gubun";
            // 
            // dataColumn3
            // 
            this.dataColumn3.Caption = "PDA번호";
            this.dataColumn3.ColumnName = "pdaNo";
            // 
            // dataColumn4
            // 
            this.dataColumn4.Caption = "메세지";
            this.dataColumn4.ColumnName = "message";
            // 
            // portLabel
            // 
            this.portLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.portLabel.ForeColor = System.Drawing.Color.DimGray;
            this.portLabel.Location = new System.Drawing.Point(152, 9);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(45, 18);
            this.portLabel.TabIndex = 3;
            this.portLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.viewGridCheckBox);
            this.mainPanel.Controls.Add(this.clearButton);
            this.mainPanel.Controls.Add(this.noPdaLabel);
            this.mainPanel.Controls.Add(this.noPdaCapLabel);
            this.mainPanel.Controls.Add(this.portCapLabel);
            this.mainPanel.Controls.Add(this.portLabel);
            this.mainPanel.Controls.Add(this.startButton);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(784, 37);
            this.mainPanel.TabIndex = 4;
            // 
            // viewGridCheckBox
            // 
            this.viewGridCheckBox.AutoSize = true;
            this.viewGridCheckBox.Location = new System.Drawing.Point(215, 11);
            this.viewGridCheckBox.Name = "viewGridCheckBox";
            this.viewGridCheckBox.Size = new System.Drawing.Size(48, 16);
            this.viewGridCheckBox.TabIndex = 8;
            this.viewGridCheckBox.Text = "보기";
            this.viewGridCheckBox.UseVisualStyleBackColor = true;
            // 
            // clearButton
            // 
            this.clearButton.Location = new System.Drawing.Point(293, 5);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(45, 27);
            this.clearButton.TabIndex = 7;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // noPdaLabel
            // 
            this.noPdaLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.noPdaLabel.ForeColor = System.Drawing.Color.DimGray;
            this.noPdaLabel.Location = new System.Drawing.Point(68, 9);
            this.noPdaLabel.Name = "noPdaLabel";
            this.noPdaLabel.Size = new System.Drawing.Size(48, 18);
            this.noPdaLabel.TabIndex = 6;
            this.noPdaLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // noPdaCapLabel
            // 
            this.noPdaCapLabel.AutoSize = true;
            this.noPdaCapLabel.ForeColor = System.Drawing.Color.DimGray;
            this.noPdaCapLabel.Location = new System.Drawing.Point(12, 12);
            this.noPdaCapLabel.Name = "noPdaCapLabel";
            this.noPdaCapLabel.Size = new System.Drawing.Size(53, 12);
            this.noPdaCapLabel.TabIndex = 5;
            this.noPdaCapLabel.Text = "PDA번호";
            // 
            // portCapLabel
            // 
            this.portCapLabel.AutoSize = true;
            this.portCapLabel.ForeColor = System.Drawing.Color.DimGray;
            this.portCapLabel.Location = new System.Drawing.Point(122, 12);
            this.portCapLabel.Name = "portCapLabel";
            this.portCapLabel.Size = new System.Drawing.Size(29, 12);
            this.portCapLabel.TabIndex = 4;
            this.portCapLabel.Text = "포트";
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nmStoreToolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 342);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(784, 22);
            this.statusStrip.TabIndex = 5;
            this.statusStrip.Text = "statusStrip1";
            // 
            // nmStoreToolStripStatusLabel
            // 
            this.nmStoreToolStripStatusLabel.AutoSize = false;
            this.nmStoreToolStripStatusLabel.Name = "nmStoreToolStripStatusLabel";
            this.nmStoreToolStripStatusLabel.Size = new System.Drawing.Size(200, 17);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 364);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.statusStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listDataTable)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Signature matches setListDataTable, so that method can pass itself to Invoke.
		/// </summary>
		private delegate void listDataTableCallback();
		/// <summary>
		/// Signature matches expression, which uses it to re-run itself on the UI thread.
		/// </summary>
		private delegate void expressionCallback(string gubun, string pdaNo, string message);

		//================================================================================
	    // listDataTable
	    // Grid에 들어갈 DataSource 전송.
	    //================================================================================
		private void setListDataTable()
		{
			// Any exception, including one from Invoke, is swallowed, so a failed repaint never
			// reaches the calling thread.
			try
			{
				// From a worker thread, Invoke runs this same method on the UI thread and waits
				// for it to finish; there InvokeRequired is false and the grid is invalidated for
				// repaint.
				if(this.InvokeRequired)
				{
					listDataTableCallback callback = new listDataTableCallback(this.setListDataTable);
					this.Invoke(callback, new object[]{});
				}
				else
				{
					dataGridView.Invalidate();
				}
			}
			catch{}
		}
        //================================================================================
        // expression
        // 데이터 노출, 로그파일생성
        //================================================================================
		private void expression(string gubun, string pdaNo, string message)
		{
			try
			{
				// The grid's rows are added and dropped on the UI thread too, like its repaint.
				if(viewGridCheckBox.Checked && this.InvokeRequired)
				{
					// Invoke blocks the worker until the UI thread has added the row and written
					// the log, and the return keeps the line from being logged a second time.
					this.Invoke(new expressionCallback(this.expression), new object[]{gubun, pdaNo, message});
					return;
				}
				// The timestamp is taken once, so the grid row and the log line show the same
				// time.
				string dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

				if(viewGridCheckBox.Checked)
				{
                    // 일시, 구분, PDA번호, 메세지
					System.Data.DataRow dRow = listDataTable.NewRow();
					dRow["dateTime"] = dateTime;
					dRow["gubun"] = gubun;
					dRow["pdaNo"] = pdaNo;
					dRow["message"] = message;

					listDataTable.Rows.Add(dRow);

					// Once a 21st row is added, the oldest row is deleted; a row that was added
					// and never accepted leaves the table outright, which keeps the count at 20.
					if(listDataTable.Rows.Count > 20)
					{
						listDataTable.Rows[0].Delete();
					}
				    setListDataTable();
				}

                // 로그파일 생성.
				string lineString = dateTime + "†" + gubun + "†" + pdaNo + "†" + message;

				// Fields are joined with the '†' separator, and the line is passed with the
				// .\LOG_DATA\ folder and noPda whether or not the grid is shown; the surrounding
				// catch swallows any exception, so logging never throws into the caller.
				basicModul.LogSave(lineString, ".\\LOG_DATA\\", noPda);
			}
			catch
			{}

		}

	}
}
