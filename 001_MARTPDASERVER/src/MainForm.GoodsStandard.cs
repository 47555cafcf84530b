/*
 * Looks up one goods record by goods code for store '0000' and reports how many rows matched. It
 * builds a parameterized query and runs it through dbTools into the form's shared dataTable field.
 * A non-"0000" error sequence is turned into an exception. The row count, prefixed with gubun,
 * then goes back through sendData and to expression along with noPda.
 */
#region Using Directives
using System;
#endregion Using Directives

namespace MART_PDA_SERVER
{
	partial class MainForm
	{
		/// <summary>
        /// 상품 기준정보 조회
        /// </summary>
        /// <param name="gubun">인수코드</param>
        /// <param name="cdGoods">상품코드</param>
        private void msGoodsStandardDB(string gubun, String cdGoods)
        {
        	String sql = "";
        	
        	try
        	{
        		// SQL문
                sql = "" +
                    "  SELECT T1.CD_GOODS,                                                                          "+           
                    "         T1.NM_GOODS,                                                                          "+
                    "         T1.NM_SPEC,                                                                           "+
                    "         T1.PR_BUY,                                                                            "+
                    "         CONVERT(INT,T1.PR_SALE) AS PR_SALE,                                                                            "+
                    "         T1.DS_TAX                                                                             "+
                    "    FROM MS_GOODS T1                                                                           " +                    
                    "   WHERE T1.CD_STORE = '0000'                                                                  " +
                    "     AND T1.CD_GOODS = @cdGoods " +
                    ""
                    ;

                // 바인딩
                string   [] parmNames = new string    [] { "cdStore",  "cdGoods"   };
                // Names and values are paired by array index, so both arrays must keep the same
                // order and length.
                string   [] parmValues   = new string [] {  cdStore,         cdGoods  };

                // DBExecuteSQLDataTable fills both ref strings; only "0000" in the sequence is
                // treated as success.
                string mssqlErrorSeq = "";
                string mssqlErrorMessage = "";
                // The result replaces whatever the form-level dataTable held, so later readers of
                // that field see this query's rows.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sql, parmNames, parmValues, "listDataTable", ref mssqlErrorSeq, ref mssqlErrorMessage);

                //에러가 나면 에러 메세지로 예외 발생.
                if (mssqlErrorSeq != "0000")
                {
                    throw new Exception(mssqlErrorMessage);
                }

                //데이터테이블의 row count
                int rowCount = dataTable.Rows.Count;
                // A goods code matching one row sends gubun immediately followed by "ROWCOUNT=1";
                // no match sends "ROWCOUNT=0".
                sendData(gubun + "ROWCOUNT=" + rowCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount.ToString());
        	}
        	catch (Exception ex)
        	{
        		// Rethrows as a plain Exception carrying only the message, so callers see the base
        		// type and not the original stack trace.
        		throw new Exception(ex.Message);
        	}
        }

	}
}
