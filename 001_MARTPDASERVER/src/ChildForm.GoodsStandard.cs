/*
 * Looks up one goods record by code for store '0000' and stores the result in the shared dataTable
 * field. It sends the row count back prefixed with gubun, then logs it as a download entry for
 * this PDA.
 */
using System;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
	public partial class ChildForm : Form
	{
		private void msGoodsStandardDB(string gubun, string cdGoods)
		{
			string sql = "";
			try
			{
				sql = "  SELECT  T1.CD_GOODS,           T1.NM_GOODS,           T1.NM_SPEC,           T1.PR_BUY,           CONVERT(INT,T1.PR_SALE) AS PR_SALE,            T1.DS_TAX     FROM  MS_GOODS T1    WHERE  T1.CD_STORE = '0000'      AND  T1.CD_GOODS = @cdGoods ";

				string errCode = "";
				string errMsg = "";
				String[] aryParamName;
				String[] aryParamValue;

				aryParamName = new string[] { "cdStore", "cdGoods" };
				aryParamValue = new string[] { cdStore, cdGoods };

				dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sql, aryParamName, aryParamValue, "listDataTable", ref errCode, ref errMsg);

				// Any code other than "0000" counts as failure and raises errMsg.
				if (errCode != "0000")
				{
					throw (new Exception(errMsg));
				}

				int nRowCount = dataTable.Rows.Count;
				// For example, gubun "A" with one matching row sends "AROWCOUNT=1".
				sendData(gubun + "ROWCOUNT=" + nRowCount.ToString());

				expression(gubun, noPda, "[다운로드]ROWCOUNT=" + nRowCount.ToString());
			}
			catch (Exception ex)
			{
				// Callers get a plain Exception carrying only the message.
				throw (new Exception(ex.Message));
			}
		}
	}
}
