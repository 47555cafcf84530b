/*
 * Part of ChildForm that runs database checks inside a caller's SqlConnection and SqlTransaction,
 * logs server events and shuts down its sockets. checkSilsa reads a store's YMD_SILSA value.
 * checkCloseMonth reopens a closed stock month and commits and closes the connection itself. Any
 * failed statement closes the connection and throws gubun plus the error text. expression writes
 * each event to a log file and, while the view box is checked, to a grid of recent rows.
 */
using System;
using System.Net.Sockets;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace MART_PDA_SERVER
{
	public partial class ChildForm : Form
	{
		/// <summary>
		/// These delegates let setListDataTable and expression call themselves again through Invoke
		/// on the UI thread.
		/// </summary>
		private delegate void listDataTableCallback();
		private delegate void expressionCallback(string gubun, string pdaNo, string message);


		/// <summary>
		/// Returns YMD_SILSA for cdStore, or "" when the store has no row or the value is empty.
		/// </summary>
		private string checkSilsa(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string gubun, string cdStore)
		{
			SqlDataReader reader	= null;
			string strSql			= "";
			string errCode		= "";
			string errMsg			= "";
            string ymdSilsa = "";

            strSql = "" +
            "  SELECT  YMD_SILSA " +
            "  FROM  MS_STORE " +
            "  WHERE  CD_STORE = @cdStore " +
            "  ";

            reader = dbTools.DBExecuteDataReaderTrans(strSql, new string[] { "cdStore" }, new string[] { cdStore }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
            if (errCode != "0000")
            {
                if (!reader.IsClosed)
                    reader.Close();
                sqlConnection.Close();
                throw new Exception(gubun + errMsg);
            }
            if (reader.Read())
            {
                if (reader["YMD_SILSA"].ToString() != "")
                {
                    ymdSilsa = reader["YMD_SILSA"].ToString();
                }
            }
            reader.Close();

            return ymdSilsa;
		}


		/// <summary>
		/// dr must carry cdStore, ymdBuy and id columns; closeMonth is matched against YM_STOCK and
		/// stored as NM_CODE1.
		/// </summary>
		private void checkCloseMonth(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string gubun, string closeMonth, DataRow dr)
		{
			SqlDataReader reader = null;
			string strSql = "";
			string errCode = "";
			string errMsg = "";

			#region 재고 마감월 조회
			strSql = "" +
			"  SELECT  TOP 1 YN_CLOSE " +
			"      FROM  SL_STOCK_MONTH " +
			"     WHERE  CD_STORE = @cdStore " +
			"      AND  YM_STOCK = @ymStock " +
			"      AND  YN_CLOSE = 'Y' " +
			"  ";
			reader = dbTools.DBExecuteDataReaderTrans(strSql, new string[] { "cdStore", "ymStock" }, new string[] { dr["cdStore"].ToString(), closeMonth }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
			if (errCode != "0000")
			{
				if (!reader.IsClosed)
					reader.Close();
				sqlConnection.Close();
				throw new Exception(gubun + errMsg);
			}
            string ynClose = "";
			if (reader.Read())
			{
                ynClose = reader["YN_CLOSE"].ToString();
			}
			reader.Close();
            #endregion

			#region 마감월 등록
			// When the month is not closed, nothing is written and the transaction stays open for
			// the caller.
			if (ynClose == "Y")		// 해당일자의 영업일 재고가 마감처리 됬을 경우
			{
                #region 임시 판매전표 번호생성
                strSql = "" +
                "  SELECT  T1.CD_CODE " +
                "  FROM  MS_CODE T1" +
                "  WHERE  T1.CD_STORE = @cdStore " +
                "  AND  T1.CD_KIND = '60' " +
                "  AND  T1.NM_CODE1 = @closeMonth ";
                reader = dbTools.DBExecuteDataReaderTrans(strSql, new string[] { "cdStore", "closeMonth" }, new string[] { dr["cdStore"].ToString(), closeMonth }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
                if (errCode != "0000")
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    sqlConnection.Close();
                    throw new Exception(gubun + errMsg);
                }
                // The month is registered under kind '60' at most once per store, so an existing
                // row skips the insert.
                bool isExist = false;
                if (reader.Read())
                    isExist = true;
                reader.Close();
                if (!isExist)
                {
                    // Next code is MAX(CD_CODE)+1 left-padded with zeros to four characters: a
                    // maximum of 12 gives "0013", and no rows gives ISNULL 0, so "0001".
                    strSql = "" +
                    "  SELECT  REPLICATE('0', 4-DATALENGTH(CONVERT(VARCHAR(4), ISNULL(MAX(T1.CD_CODE),0)+1))) + CONVERT(VARCHAR(4), ISNULL(MAX(T1.CD_CODE),0)+1) AS NEW_CD_CODE " +
                    "     FROM  MS_CODE T1 " +
                    "     WHERE  T1.CD_STORE = @cdStore " +
                    "      AND  T1.CD_KIND = '60' ";
                    reader = dbTools.DBExecuteDataReaderTrans(strSql, new string[] { "cdStore" }, new string[] { dr["cdStore"].ToString() }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
                    if (errCode != "0000")
                    {
                        if (!reader.IsClosed)
                            reader.Close();
                        sqlConnection.Close();
                        throw new Exception(gubun + errMsg);
                    }
                    string newCdCode = "";
                    if (reader.Read())
                        newCdCode = reader["NEW_CD_CODE"].ToString();
                    reader.Close();

                    strSql = "" +
                    "  INSERT  INTO MS_CODE " +
                    "          (CD_STORE,      CD_KIND,       CD_CODE,        NM_CODE1,               NM_CODE2,      NM_CODE3,                DS_STATUS,     CD_SAWON_CHG,  DT_CHANGE) " +
                    "  VALUES (@cdStore,      '60',          @cdCode,        @nmCode1,              @nmCode2,      @nmCode3,                '0',           @cdSawonChg,   @dtChange)  ";

                    // NM_CODE2 gets the fixed text, NM_CODE3 the ymdBuy value and CD_SAWON_CHG the
                    // id from dr.
                    dbTools.DBExecuteSQLTrans(strSql, new string[] { "cdStore", "cdCode", "nmCode1", "nmCode2", "nmCode3", "cdSawonChg", "dtChange" }, new string[] { dr["cdStore"].ToString(), newCdCode, closeMonth, "판매전표", dr["ymdBuy"].ToString(), dr["id"].ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")  }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
                    if (errCode != "0000")
                    {
                        sqlConnection.Close();
                        throw new Exception(gubun + errMsg);
                    }
                }
                #endregion 임시 판매전표 번호생성

				// Removes every stock month after closeMonth for the store, so later months no
				// longer exist once this month is reopened.
				strSql = "" +
				"  DELETE  FROM  SL_STOCK_MONTH " +
				"   WHERE  CD_STORE  = @cdStore " +
				"     AND  YM_STOCK  > @ymStock " +
				"  ";
				dbTools.DBExecuteSQLTrans(strSql, new string[] { "cdStore", "ymStock" }, new string[] { dr["cdStore"].ToString(), closeMonth }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
				if (errCode != "0000")
				{
					sqlConnection.Close();
					throw new Exception(gubun + errMsg);
				}

				// Reopens the month itself by setting YN_CLOSE back to 'N'.
				strSql = "" +
				"  UPDATE  SL_STOCK_MONTH " +
				"	SET  	YN_CLOSE = 'N' " +
				"   WHERE  CD_STORE  = @cdStore " +
				"     AND  YM_STOCK  = @ymStock " +
				"  ";
				dbTools.DBExecuteSQLTrans(strSql, new string[] { "cdStore", "ymStock" }, new string[] { dr["cdStore"].ToString(), closeMonth }, sqlConnection, sqlTransaction, ref errCode, ref errMsg);
				if (errCode != "0000")
				{
					sqlConnection.Close();
					throw new Exception(gubun + errMsg);
				}

                alertMessage += "[ALERT_SALE_TEMP]";

                // This branch commits the caller's transaction and closes its connection, so the
                // caller must not use either afterwards.
                sqlTransaction.Commit();
                sqlConnection.Close();
			}
            #endregion 마감월 등록
        }


		/// <summary>
		/// Marshals to the UI thread only while the grid is shown; otherwise the log file is
		/// written from the calling thread. Any exception is swallowed.
		/// </summary>
		private void expression(string gubun, string pdaNo, string message)
		{
			try
			{
				// The grid's rows are added and dropped on the UI thread too, like its repaint.
				if (viewGridCheckBox.Checked && InvokeRequired)
				{
					Invoke(new expressionCallback(this.expression), new object[] { gubun, pdaNo, message });
					return;
				}
				//일시 표현.
				string dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                if (viewGridCheckBox.Checked)
                {
                    DataRow dr = listDataTable.NewRow();
                    dr["dateTime"] = dateTime;
                    dr["gubun"] = gubun;
                    dr["pdaNo"] = pdaNo;
                    dr["message"] = message;
                    listDataTable.Rows.Add(dr);

                    // Deletes the oldest row once the count exceeds 20.
                    if (listDataTable.Rows.Count > 20)
                        listDataTable.Rows[0].Delete();

                    setListDataTable();
                }

				// Fields are joined with the † character before LogSave writes them under
				// .\LOG_DATA\ with noPda.
				string lineString = dateTime + "†" + gubun + "†" + pdaNo + "†" + message;
				basicModul.LogSave(lineString, ".\\LOG_DATA\\", noPda);
			}
			catch
			{
			}
		}


		/// <summary>
		/// Repaints the grid, re-entering itself through Invoke when called off the UI thread.
		/// </summary>
		private void setListDataTable()
		{
			try
			{
                if (InvokeRequired)
                {
                    listDataTableCallback lstTableCallback = new listDataTableCallback(this.setListDataTable);
                    Invoke(lstTableCallback, new object[] { });
                }
                else
                {
                    dataGridView.Invalidate();
                }
			}
			catch
			{
			}
		}



		/// <summary>
		/// Null checks allow this to run before the server was ever started; the accepted socket is
		/// closed before the listener stops.
		/// </summary>
		private void endSocket()
		{
			if (TCPListnerAcceptSocket != null)
			{
				TCPListnerAcceptSocket.Close();
			}

			if (ServerTCPListner != null)
			{
				ServerTCPListner.Stop();
			}
		}


		private void ChildForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			endSocket();
			// Runs after endSocket, so the shutdown entry is logged once the sockets are released.
			expression("서버종료", "서버", "프로그램 종료");
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			int rowCount = listDataTable.Rows.Count;
			// Walks from the last index down so that deleting a row does not shift the indices
			// still to be visited.
			for (int i = rowCount - 1; i >= 0; i--)
				listDataTable.Rows[i].Delete();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the grid is bound to dataSet with AutoGenerateColumns off, and the
		/// column names dateTime, gubun, pdaNo and message are the ones expression fills.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChildForm));
			this.viewGridCheckBox = new System.Windows.Forms.CheckBox();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.clearButton = new System.Windows.Forms.Button();
			this.noPdaLabel = new System.Windows.Forms.Label();
			this.noPdaCapLabel = new System.Windows.Forms.Label();
			this.portCapLabel = new System.Windows.Forms.Label();
			this.portLabel = new System.Windows.Forms.Label();
			this.startButton = new System.Windows.Forms.Button();
			this.dataColumn4 = new System.Data.DataColumn();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.nmStoreToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.dataColumn3 = new System.Data.DataColumn();
			this.dataColumn2 = new System.Data.DataColumn();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.dataSet = new System.Data.DataSet();
			this.dataColumn1 = new System.Data.DataColumn();
			this.mainPanel.SuspendLayout();
			this.statusStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataSet)).BeginInit();
			this.SuspendLayout();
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
			this.mainPanel.TabIndex = 7;
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(285, 5);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(53, 27);
			this.clearButton.TabIndex = 7;
			this.clearButton.Text = "CLEAR";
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
			// dataColumn4
			// 
			this.dataColumn4.Caption = "메세지";
			this.dataColumn4.ColumnName = "message";
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.nmStoreToolStripStatusLabel});
			this.statusStrip.Location = new System.Drawing.Point(0, 342);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(784, 22);
			this.statusStrip.TabIndex = 8;
			this.statusStrip.Text = "statusStrip1";
			// 
			// nmStoreToolStripStatusLabel
			// 
			this.nmStoreToolStripStatusLabel.AutoSize = false;
			this.nmStoreToolStripStatusLabel.Name = "nmStoreToolStripStatusLabel";
			this.nmStoreToolStripStatusLabel.Size = new System.Drawing.Size(200, 17);
			// 
			// dataColumn3
			// 
			this.dataColumn3.Caption = "PDA번호";
			this.dataColumn3.ColumnName = "pdaNo";
			// 
			// dataColumn2
			// 
			this.dataColumn2.Caption = "구분";
			this.dataColumn2.ColumnName = "gubun";
			// 
			// dataGridView
			// 
			this.dataGridView.AutoGenerateColumns = false;
			headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			headerCellStyle.BackColor = System.Drawing.SystemColors.Control;
			headerCellStyle.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
			headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridView.ColumnHeadersDefaultCellStyle = headerCellStyle;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.DataSource = this.dataSet;
			defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
			defaultCellStyle.Font = new System.Drawing.Font("굴림", 8F);
			defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridView.DefaultCellStyle = defaultCellStyle;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.Location = new System.Drawing.Point(0, 0);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowTemplate.Height = 18;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.Size = new System.Drawing.Size(784, 364);
			this.dataGridView.TabIndex = 6;
			// 
			// dataSet
			// 
			this.dataSet.DataSetName = "NewDataSet";
			// 
			// dataColumn1
			// 
			this.dataColumn1.Caption = "일시";
			this.dataColumn1.ColumnName = "dateTime";
			// 
			// ChildForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 364);
			this.Controls.Add(this.mainPanel);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.dataGridView);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "ChildForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.ChildForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChildForm_FormClosing);
			this.mainPanel.ResumeLayout(false);
			this.mainPanel.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataSet)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
