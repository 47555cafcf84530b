/*
 * Answers handheld-device requests about purchase receiving, stock counts, promotion work lists
 * and price-coupon print lists for the store held in the shared cdStore field. Each query method
 * runs one parameterized SQL statement through dbTools and treats a sqlNumber of "0000" as
 * success. It leaves the rows in the shared dataTable field, and sends only the row count back
 * through sendData, prefixed with gubun, then logs that count through expression. The delete
 * methods run DELETE or UPDATE statements and reply gubun + "[DELETE]" only after they succeed.
 * slBuyDeleteDB is the one method that opens its own connection and groups its steps in a single
 * transaction. Every failure reaches the caller as an exception that carries the database message.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;

using System.Data.SqlClient;



namespace MART_PDA_SERVER
{
    public partial class MainForm : Form
    {
        // 발주입하 정보조회 및 다운로드
        private void slOrderBuyDDB(string gubun, string ymdOrder, string noOrder, string ymdBuy, string cdTrdpl, string dsPrice)
        {
            // Stays empty until the try block assigns it, so the catch below never depends on its
            // value.
            string query = "";

            try
            {
                // Reads every detail line of one order. It joins each line with its goods master
                // row, the bottle goods named by CD_BOTTLE (whose buy price becomes PR_BOTTLE),
                // any promotion active on ymdBuy, and the trading-partner price row. With no
                // promotion, dsPrice '0' takes the master prices, while '9' takes the partner
                // prices and falls back to the master price when none exist. A promotion of type
                // '0' supplies fixed prices, and types '1' and '3' scale the master price by (1 -
                // rate / 100). PR_BUY_NET divides taxed prices by 1.1, so 1100 gives 1000.00.
                query = @"SELECT T1.CD_STORE,
                                 T1.YMD_ORDER,
                                 T1.NO_ORDER,
                                 T1.CD_GOODS,
	                             T1.NM_GOODS,
                                 T1.PR_BUY,
                                 CASE WHEN T1.DS_TAX = '0' THEN 
                                      T1.PR_BUY 
                                 ELSE  
                                      CONVERT(DECIMAL(10,2), T1.PR_BUY / 1.1)
                                 END AS PR_BUY_NET,
                                 CONVERT(INT,ISNULL(T1.PR_SALE,0)) AS PR_SALE,
                                 T1.UNIT,
                                 T1.DS_TAX,
                                 T1.QTY_ORDER,
                                 T1.PR_ORDER,
                                 CONVERT(INT,ISNULL(T1.PR_BOTTLE,0)) AS PR_BOTTLE,
	                             T1.RATE_INCENTIVES,
	                             T1.CD_THROW,
                                 T1.DS_SPC,
                                 T1.NO_SPC
                           FROM (SELECT T1.CD_STORE,
                                        T1.YMD_ORDER, 
                                        T1.NO_ORDER, 
                                        T1.CD_GOODS,
                                        T2.NM_GOODS,
	                                CASE WHEN T4.NO_SPC IS NULL THEN
	                                     CASE WHEN @dsPrice = '0' OR (@dsPrice = '9' AND T5.PR_BUY IS NULL) THEN
                                             ISNULL(T2.PR_BUY,0)
			                            WHEN @dsPrice = '9' THEN
                                             ISNULL(T5.PR_BUY,0)
	                                     END
                                        ELSE
                                            CASE WHEN T4.DS_SPC = '0' THEN 
                                                 T4.PR_BUY
                                            WHEN T4.DS_SPC = '1' OR T4.DS_SPC = '3' THEN 
                                                 CONVERT(DECIMAL(10,2), ISNULL(T2.PR_BUY,0) * (1 - T4.RT_BUY / 100))
                                            END  
                                        END PR_BUY,
	                                CASE WHEN T4.NO_SPC IS NULL THEN
	                                     CASE WHEN @dsPrice = '0' OR (@dsPrice = '9' AND T5.PR_SALE IS NULL) THEN
	                                          ISNULL(T2.PR_SALE,0)
			                            WHEN @dsPrice = '9' THEN
                                             ISNULL(T5.PR_SALE,0)
	                                     END
                                        ELSE  
                                            CASE WHEN T4.DS_SPC = '0' THEN 
                                                 T4.PR_SALE
                                            WHEN T4.DS_SPC = '1' OR T4.DS_SPC = '3' THEN 
                                                 CONVERT(INT, ISNULL(T2.PR_SALE,0) * (1 - T4.RT_SALE / 100))
                                            END 
                                        END PR_SALE,  
                                        T2.NM_UNIT AS UNIT, 
                                        T2.DS_TAX, 
                                        T1.QTY_ORDER, 
                                        T1.PR_ORDER,
                                        CONVERT(INT,ISNULL(T3.PR_BUY,0)) AS PR_BOTTLE,
	                                    T2.RATE_INCENTIVES,
	                                    T2.CD_THROW,
                                        T4.DS_SPC, 
                                        T4.NO_SPC
                                 FROM  SL_ORDER_D T1 INNER JOIN
                                       MS_GOODS T2   ON   T1.CD_STORE = T2.CD_STORE
                                                     AND  T1.CD_GOODS = T2.CD_GOODS 
                                  LEFT OUTER JOIN 
                                        MS_GOODS T3   ON   T2.CD_STORE = T3.CD_STORE 
                                                     AND  T2.CD_BOTTLE = T3.CD_GOODS    
                                  LEFT OUTER JOIN 
                                      (SELECT  T1.CD_STORE,
                                               T1.DS_SPC, 
                                               T1.NO_SPC,
                                               T2.CD_GOODS,
                                               T2.PR_BUY,
                                               T2.RT_BUY,
                                               T2.PR_SALE,
                                               T2.RT_SALE
                                        FROM  MS_SPC_H T1 INNER JOIN 
                                              MS_SPC_D T2 ON  T1.CD_STORE = T2.CD_STORE
                                                          AND T1.DS_SPC   = T2.DS_SPC  
                                                          AND T1.NO_SPC   = T2.NO_SPC
                                       WHERE  T1.CD_STORE = @cdStore
                                        AND  @ymdBuy BETWEEN T1.DT_FROM_BUY AND T1.DT_TO_BUY
                                      ) T4
                                   ON   T1.CD_STORE   = T4.CD_STORE
                                    AND  T4.CD_GOODS IN (T1.CD_GOODS, T2.CD_CLASS, @cdTrdpl)
                                   
                                      LEFT OUTER JOIN 
                                   MS_GOODS_TRD T5     ON   T1.CD_STORE   = T5.CD_STORE 
                                                      AND  T5.CD_TRDPL   = @cdTrdpl
                                                      AND  T1.CD_GOODS   = T5.CD_GOODS  
                               WHERE  T1.CD_STORE  = @cdStore
                                AND  T1.YMD_ORDER = @ymdOrder
                                AND  T1.NO_ORDER  = @noOrder
                           ) T1 ORDER BY T1.CD_STORE, T1.YMD_ORDER, T1.NO_ORDER, T1.CD_GOODS, T1.DS_SPC, T1.NO_SPC ";
            

                // Both values are filled by reference by the dbTools call; "0000" is the only code
                // treated as success.
                string sqlNumber = "";
                string sqlMessage = "";

                // The names and values are paired by position and match the @ placeholders in the
                // query. The store code comes from the cdStore field, not from the method
                // arguments.
                string[] sqlParamId = new string[] { "cdStore", "ymdOrder", "noOrder", "ymdBuy", "cdTrdpl", "dsPrice" };
                string[] sqlParamVlaue = new string[] { cdStore, ymdOrder, noOrder, ymdBuy, cdTrdpl, dsPrice };

                // The result replaces whatever table the shared dataTable field held before.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                // The promotion join matches on goods code, class code or partner code, so one
                // order line can come back as several rows. Those rows sit next to each other
                // because of the ORDER BY, and this pass keeps only the first of each group.
                string compareValue = "";
                string haveValue    = "";

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // The four key columns are joined with no separator, so two rows count as
                    // duplicates only when the combined strings are equal.
                    haveValue = dataTable.Rows[i]["CD_STORE"].ToString() +
                                dataTable.Rows[i]["YMD_ORDER"].ToString() + 
                                dataTable.Rows[i]["NO_ORDER"].ToString() + 
                                dataTable.Rows[i]["CD_GOODS"].ToString();

                    // Rows are sorted by DS_SPC and then NO_SPC, so for one goods the kept row has
                    // the lowest promotion type and number. For example, matches ('1','7') and
                    // ('0','3') keep ('0','3'). Later rows in the group are only marked deleted
                    // here.
                    if (compareValue == haveValue)
                        dataTable.Rows[i].Delete();
                    else
                        compareValue = haveValue;
                }

                // AcceptChanges removes the rows marked deleted, so Rows.Count below counts only
                // the kept order lines.
                dataTable.AcceptChanges();

                // A code other than "0000" means the query failed, and its message becomes the
                // exception text.
                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                // This count is taken after duplicate removal, so it can be lower than the number
                // of rows the query returned.
                int totalCount = dataTable.Rows.Count;

                // The reply is gubun followed by the count. For example, a gubun of "B1" with 12
                // kept rows sends "B1ROWCOUNT=12".
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                // Logs the same count with the device number noPda under a "[다운로드]" tag.
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                // Rethrowing builds a new Exception from the message alone, so the caller sees
                // neither the original exception type nor its stack trace.
                throw new Exception(ex.Message);
            }
        }

        // 입하 헤더정보 조회 및 다운로드
        private void slBuyHDB(string gubun, string ymdBuy, string noBuy, string cdTrdpl)
        {
            string query = "";

            try
            {
                // Reads buy headers for the store. An empty ymdBuy, noBuy or cdTrdpl switches that
                // filter off, so all three empty returns every header, newest date first. Amounts
                // are cut to integers and made non-negative with ABS. The linked order is the one
                // whose NO_BUY_REF equals YMD_BUY concatenated with NO_BUY, and its columns are
                // NULL when no order points here. DT_CHANGE uses style 120, 'yyyy-mm-dd hh:mi:ss',
                // DS_PRICE defaults to '0' when NULL, and DS_MASTER is always the constant '0'.
                query = @"SELECT T1.CD_STORE,
	                             T1.YMD_BUY,
                                 T1.NO_BUY,
                                 T1.DS_BUY,
                                 T1.CD_TRDPL,
                                 T1.CD_WAREHOUSE,
                                 ABS(CONVERT(INT,T1.AMT_DUTY)) AS AMT_DUTY, 
                                 ABS(CONVERT(INT,T1.AMT_TAX)) AS AMT_TAX, 
                                 ABS(CONVERT(INT,T1.AMT_DUTYFREE)) AS AMT_DUTYFREE, 
                                 ABS(CONVERT(INT,T1.AMT_BOTTLE)) AS AMT_BOTTLE, 
                                 ABS(CONVERT(INT,T2.AMT_ORDER)) AS AMT_ORDER, 
                                 ABS(CONVERT(INT,T1.AMT_CASH)) AS AMT_CASH, 
                                 ABS(CONVERT(INT,T1.AMT_TRUST)) AS AMT_TRUST, 
	                             T2.YMD_ORDER,
	                             T2.NO_ORDER,
                                 T1.CD_SAWON_CHG,
                                 CONVERT(VARCHAR,T1.DT_CHANGE,120) AS DT_CHANGE,
                                 T1.NO_DEVICE_CHG,
                                 ISNULL(T1.DS_PRICE,'0') AS DS_PRICE,
                                 ABS(CONVERT(INT,T1.AMT_DC)) AS AMT_DC,
                                 ABS(CONVERT(INT,T1.AMT_INCENTIVES)) AS AMT_INCENTIVES,
	                             '0' AS DS_MASTER
                           FROM  SL_BUY_H T1 LEFT OUTER JOIN 
                                 SL_ORDER_H T2  ON   T1.CD_STORE = T2.CD_STORE
                                               AND  T1.YMD_BUY + T1.NO_BUY = T2.NO_BUY_REF
                            WHERE  T1.CD_STORE = @cdStore
                              AND (T1.YMD_BUY  = @ymdBuy OR @ymdBuy = '')
                              AND (T1.NO_BUY   = @noBuy  OR @noBuy = '')
                              AND (T1.CD_TRDPL = @cdTrdpl OR @cdTrdpl = '')
                         ORDER BY  T1.CD_STORE ASC, T1.YMD_BUY DESC, T1.NO_BUY ASC ";
            

                string sqlNumber = "";
                string sqlMessage = "";

                // These are the same four placeholders used by the query, with cdStore again taken
                // from the shared field.
                string[] sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy", "cdTrdpl" };
                string[] sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy, cdTrdpl };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                // On failure the message becomes the exception text, and dataTable still holds
                // whatever the call returned.
                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // Replies with the number of headers found, which is zero when no header matches
                // the filters.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                // Only the message reaches the caller.
                throw new Exception(ex.Message);
            }
        }



        // 입하 디테일정보 조회 및 다운로드
        private void slBuyDDB(string gubun, string ymdBuy, string noBuy)
        {
            string query = "";

            try
            {
                // Reads the detail lines of one buy. Order quantity and order price come from the
                // order detail of the order linked through NO_BUY_REF for the same goods, and are
                // 0 when no order or order line matches. Quantities and amounts pass through ABS,
                // so the device always sees non-negative values. PR_BUY_NET is based on the goods
                // master DS_TAX and strips the 10% tax from taxed goods. The alias SEQ holds
                // NO_BUY, while ORDER BY T1.SEQ sorts by the table's own SEQ column.
                query = @"SELECT T1.CD_STORE, 
                                 T1.YMD_BUY, 
                                 T1.NO_BUY AS SEQ, 
                                 T1.CD_GOODS, 
                                 T2.NM_GOODS, 
                                 T1.PR_BUY,
                                 CASE WHEN T2.DS_TAX = '0' THEN 
                                   T1.PR_BUY 
                                 ELSE 
                                   CONVERT(DECIMAL(10,2), T1.PR_BUY / 1.1)
                                 END AS PR_BUY_NET, 
                                 ABS(T1.QTY_BUY) QTY_BUY, 
                                 ABS(CONVERT(INT,T1.AMT_DUTY)) AS AMT_DUTY, 
                                 ABS(CONVERT(INT,T1.AMT_TAX)) AS AMT_TAX, 
                                 ABS(CONVERT(INT,T1.AMT_DUTYFREE)) AS AMT_DUTYFREE, 
                                 ABS(CONVERT(INT,T1.AMT_BOTTLE)) AS AMT_BOTTLE, 
                                 ABS(CONVERT(INT,T1.AMT_BUY)) AS AMT_BUY, 
                                 CONVERT(INT,T1.PR_SALE) AS PR_SALE, 
                                 T2.NM_UNIT AS UNIT, 
                                 T2.DS_TAX, 
                                 ABS(CONVERT(INT,ISNULL(T5.QTY_ORDER,0))) AS QTY_ORDER, 
                                 ABS(CONVERT(DECIMAL(10,2),ISNULL(T5.PR_ORDER,0))) AS PR_ORDER, 
                                 CONVERT(INT,ISNULL(T3.PR_BUY,0)) AS PR_BOTTLE,
	                             ABS(CONVERT(INT,ISNULL(T1.AMT_INCENTIVES,0))) AS AMT_INCENTIVES,
	                             T2.RATE_INCENTIVES,
                                 T1.QTY_THROW,
	                             T2.CD_THROW,
                                 T1.NO_SPC
                          FROM  SL_BUY_D T1  
                         INNER JOIN 
                                MS_GOODS T2  ON   T1.CD_STORE   = T2.CD_STORE
                                            AND  T1.CD_GOODS   = T2.CD_GOODS
                          LEFT OUTER JOIN 
                                MS_GOODS T3  ON   T2.CD_STORE   = T3.CD_STORE
                                            AND  T2.CD_BOTTLE  = T3.CD_GOODS
                          LEFT OUTER JOIN 
                                SL_ORDER_H T4 ON   T1.CD_STORE   = T4.CD_STORE
                                             AND  T1.YMD_BUY + T1.NO_BUY = T4.NO_BUY_REF
                          LEFT OUTER JOIN
                                SL_ORDER_D T5 ON   T4.CD_STORE  = T5.CD_STORE
                                             AND  T4.YMD_ORDER = T5.YMD_ORDER
                                             AND  T4.NO_ORDER  = T5.NO_ORDER
                                             AND  T1.CD_GOODS  = T5.CD_GOODS
                          WHERE  T1.CD_STORE = @cdStore
                          AND  T1.YMD_BUY  = @ymdBuy
                          AND  T1.NO_BUY   = @noBuy
                          ORDER BY  
		                T1.SEQ ASC
                        ";

                string sqlNumber = "";
                string sqlMessage = "";

                // The buy is identified by store, date and number. All three must match exactly,
                // because no filter here is optional.
                string[] sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy" };
                string[] sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // Sends the number of detail lines, for example gubun + "ROWCOUNT=0" when the buy
                // has no lines.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 입하 관련 정보 삭제
        private void slBuyDeleteDB(string gubun, string ymdBuy, string noBuy)
        {
            // The connection and transaction are created first, because every later statement in
            // this method must run inside the same transaction.
            SqlConnection conn = null;
            SqlTransaction tran = null;

            try
            {
                conn = new SqlConnection(StaticClass.connectionString);
                conn.Open();

                tran = conn.BeginTransaction();
            }
            catch (Exception ex)
            {
                // A failure to open or begin leaves nothing to undo, so it is simply rethrown with
                // its message.
                throw new Exception(ex.Message);
            }

            string sqlNumber = "";
            string sqlMessage = "";
            string noAcctRef = "";

            // Reads the account reference on the buy header so the linked account entry can be
            // removed before the header itself is deleted.
            string query = @"SELECT T1.NO_ACCT_REF
                               FROM  SL_BUY_H T1
                              WHERE  T1.CD_STORE = @cdStore
                                AND  T1.YMD_BUY = @ymdBuy
                                AND  T1.NO_BUY = @noBuy  ";

            string[] sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy" };
            string[] sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy };
            // This read runs on the method's connection and transaction. A SqlConnection serves
            // only one open data reader at a time unless multiple active result sets are enabled,
            // so the reader is closed before the next command.
            SqlDataReader sqlDR = dbTools.DBExecuteDataReaderTrans(query, sqlParamId, sqlParamVlaue,
                                                                   conn, tran, ref sqlNumber, ref sqlMessage);

            // Closing a SqlConnection rolls back its pending transaction, so nothing done so far
            // in this method is kept.
            if (sqlNumber != "0000")
            {
                if (!sqlDR.IsClosed)
                    sqlDR.Close();

                conn.Close();

                // Unlike the later steps, this message is prefixed with gubun.
                throw new Exception(gubun + sqlMessage);
            }

            // Only the first row is read. When the header does not exist, noAcctRef stays "" and
            // the account step is skipped.
            if (sqlDR.Read())
                noAcctRef = sqlDR["NO_ACCT_REF"].ToString();

            sqlDR.Close();

            // The account row is matched by its store code, occurrence date and account number
            // joined into one string, which must equal the stored NO_ACCT_REF exactly.
            if (noAcctRef != "")
            {
                sqlNumber = "" ;
                sqlMessage = "";

                query = @"DELETE  FROM SL_ACCT
                           WHERE  CD_STORE + YMD_OCCUR + NO_ACCT = @noAcctRef ";

                sqlParamId = new string[] { "noAcctRef" };
                sqlParamVlaue = new string[] { noAcctRef };
                dbTools.DBExecuteSQLTrans(query, sqlParamId, sqlParamVlaue, conn, tran, ref sqlNumber, ref sqlMessage);
                if (sqlNumber != "0000")
                {
                    conn.Close();
                    throw new Exception(sqlMessage);
                }
            }

            sqlNumber = "";
            sqlMessage = "";

            // Clears the link on any order that points at this buy through the concatenated ymdBuy
            // + noBuy key. This is the same key the header and detail queries join on, so
            // afterwards those orders no longer show up against this buy.
            query = @"UPDATE  SL_ORDER_H SET 
                              NO_BUY_REF = NULL
                       WHERE  CD_STORE = @cdStore
                         AND  NO_BUY_REF = @ymdBuy + @noBuy ";

            sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy" };
            sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy };
            dbTools.DBExecuteSQLTrans(query, sqlParamId, sqlParamVlaue, conn, tran, ref sqlNumber, ref sqlMessage);
            if (sqlNumber != "0000")
            {
                conn.Close();
                throw new Exception(sqlMessage);
            }

            sqlNumber = "";
            sqlMessage = "";

            // The header is deleted before the detail lines. Both deletes belong to the open
            // transaction, so the order matters only for which step's failure is reported.
            query = @"DELETE FROM SL_BUY_H WHERE CD_STORE = @cdStore AND YMD_BUY = @ymdBuy AND NO_BUY = @noBuy";

            sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy" };
            sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy };
            dbTools.DBExecuteSQLTrans(query, sqlParamId, sqlParamVlaue, conn, tran, ref sqlNumber, ref sqlMessage);
            // Closing here without a commit discards the account delete, the order unlink and this
            // delete together.
            if (sqlNumber != "0000")
            {
                conn.Close();
                throw new Exception(sqlMessage);
            }

            sqlNumber = "";
            sqlMessage = "";

            query = @"DELETE FROM SL_BUY_D WHERE CD_STORE = @cdStore AND YMD_BUY = @ymdBuy AND NO_BUY = @noBuy";

            sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy" };
            sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy };
            dbTools.DBExecuteSQLTrans(query, sqlParamId, sqlParamVlaue, conn, tran, ref sqlNumber, ref sqlMessage);
            // This is the last step. Any failure up to here leaves the database as it was before
            // the method ran.
            if (sqlNumber != "0000")
            {
                conn.Close();
                throw new Exception(sqlMessage);
            }

            // The commit happens only after all four statements report "0000", and the connection
            // is closed right after it.
            tran.Commit();
            conn.Close();

            // The device is told of the delete only after the commit, so "[DELETE]" means every
            // step took effect.
            this.sendData(gubun + "[DELETE]");
        }

        // 입하 마감처리 확인
        private void checkSilsaCloseDB(string gubun, string ymdBuy, string noBuy)
        {
            string query = "";

            try
            {
                // Returns one row for the store. YMD_SILSA comes from the store master. YN_CLOSE
                // is 'Y' when SL_STOCK_MONTH has a closed row for the month given by the first six
                // characters of ymdBuy, and 'N' otherwise. DS_STATUS comes from the buy header and
                // is 'B' when no such buy exists. TOP 1 together with the YN_CLOSE filter lets at
                // most one month row join, so the store row is never repeated.
                query = @"SELECT  T1.YMD_SILSA,
	                              ISNULL(T2.YN_CLOSE,'N') AS YN_CLOSE,
                                  ISNULL(T3.DS_STATUS,'B') AS DS_STATUS
                            FROM  MS_STORE T1
                           LEFT OUTER JOIN
                                (SELECT  TOP 1 CD_STORE, YN_CLOSE
                                   FROM  SL_STOCK_MONTH
                                  WHERE  CD_STORE = @cdStore 
                                    AND  YM_STOCK = SUBSTRING(@ymdBuy, 1, 6)
                                    AND  YN_CLOSE = 'Y'
                                 ) T2
                                 ON   T2.CD_STORE = T1.CD_STORE
                           LEFT OUTER JOIN
                                SL_BUY_H T3 
                             ON   T3.CD_STORE = T1.CD_STORE
                            AND  T3.YMD_BUY  = @ymdBuy
                            AND  T3.NO_BUY   = @noBuy
                           WHERE  T1.CD_STORE = @cdStore
                        ";

                string sqlNumber = "";
                string sqlMessage = "";

                string[] sqlParamId = new string[] { "cdStore", "ymdBuy", "noBuy" };
                string[] sqlParamVlaue = new string[] { cdStore, ymdBuy, noBuy };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                // The count is 0 only when the store code has no MS_STORE row, because both joins
                // are outer.
                int totalCount = dataTable.Rows.Count;

                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 스페셜정보 끌어오기
        private void searchSpcDB(string gubun, string ymdBuy, string cdGoods, string cdTrdpl, string cdClass)
        {
            string query = "";

            try
            {
                // Finds one promotion active on ymdBuy whose detail names the goods, the trading
                // partner or the goods class. Its prices are computed the same way as in
                // slOrderBuyDDB: type '0' gives fixed prices, and types '1' and '3' scale the
                // goods master prices by the rate. TOP 1 after ordering by DS_SPC and NO_SPC picks
                // the same winner that the duplicate pass in slOrderBuyDDB keeps. The inner join
                // to MS_GOODS on cdGoods means an unknown goods code returns no row.
                query = @"SELECT TOP 1 T1.*
                          FROM (SELECT T1.DS_SPC, 
                                       T1.NO_SPC, 
                                       CASE WHEN T1.DS_SPC = '0' THEN 
		                                    T2.PR_BUY
		                                WHEN T1.DS_SPC = '1' OR T1.DS_SPC = '3' THEN 
                                            CONVERT(DECIMAL(10,2), ISNULL(T3.PR_BUY,0) * (1 - T2.RT_BUY / 100))
	                                    END AS PR_BUY,
	                                    CASE WHEN T1.DS_SPC = '0' THEN 
		                                    T2.PR_SALE
		                                WHEN T1.DS_SPC = '1' OR T1.DS_SPC = '3' THEN 
                                            CONVERT(INT, ISNULL(T3.PR_SALE,0) * (1 - T2.RT_SALE / 100))
		                            END AS PR_SALE
		                          FROM  MS_SPC_H T1 INNER JOIN 
	                                    MS_SPC_D T2 ON  T1.CD_STORE = T2.CD_STORE
	                                                AND T1.DS_SPC = T2.DS_SPC  
                                                    AND T1.NO_SPC = T2.NO_SPC
                                                    AND T2.CD_GOODS IN (@cdGoods, @cdTrdpl, @cdClass)
                                  INNER JOIN 
                                        MS_GOODS T3 ON  T2.CD_STORE = T3.CD_STORE
                                                   AND T3.CD_GOODS = @cdGoods
                                  WHERE  T1.CD_STORE = @cdStore
                                     AND  @ymdBuy BETWEEN T1.DT_FROM_BUY AND T1.DT_TO_BUY
                          ) T1  ORDER BY  T1.DS_SPC ASC, T1.NO_SPC ASC   ";

                string sqlNumber = "";
                string sqlMessage = "";

                string[] sqlParamId = new string[] { "cdStore", "ymdBuy", "cdGoods", "cdTrdpl", "cdClass" };
                // cdClass and cdTrdpl are matched against the same CD_GOODS column of the
                // promotion detail as cdGoods.
                string[] sqlParamVlaue = new string[] { cdStore, ymdBuy, cdGoods, cdTrdpl, cdClass };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // The count is 0 or 1 because of TOP 1, so the device learns whether a promotion
                // applies.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 입하 중복여부 확인
        private void checkDuplicationBuy(string gubun, string ymdBuy, string cdTrdpl, string amtBuy)
        {
            string query = "";

            try
            {
                // Looks for existing buys on the same date, from the same trading partner and with
                // the same total amount. A count above zero in the reply is how a possible
                // duplicate is reported. amtBuy is passed as text and compared with AMT_BUY by the
                // database.
                query = @"SELECT  T1.YMD_BUY,
                                  T1.NO_BUY
                            FROM  SL_BUY_H T1
                           WHERE  T1.CD_STORE  = @cdStore
                             AND  T1.YMD_BUY   = @ymdBuy
                             AND  T1.CD_TRDPL  = @cdTrdpl
                             AND  T1.AMT_BUY   = @amtBuy ";
            

                string sqlNumber = "";
                string sqlMessage = "";

                string[] sqlParamId = new string[] { "cdStore", "ymdBuy", "cdTrdpl", "amtBuy" };
                string[] sqlParamVlaue = new string[] { cdStore, ymdBuy, cdTrdpl, amtBuy };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // Sends only the number of matches. The matching buy numbers remain in dataTable.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 재고실사 임시정보 조회
        private void slSilsaTempDB(string gubun, string cdGoods, string cdWareHouse, string noPos)
        {
            string query = "";

            try
            {
                // Reads temporary stock-count entries for the store's current count month, taken
                // as the first six characters of MS_STORE.YMD_SILSA. An empty cdGoods, cdWareHouse
                // or noPos switches that filter off. QTY_SETTLE is stock minus counted, so 10 in
                // stock with 7 counted gives 3. Entries without a matching SL_SILSA row or goods
                // master row are dropped by the inner joins.
                query = @"SELECT  T1.CD_STORE,
                                  T1.YM_SILSA,
                                  T1.CD_WAREHOUSE,
                                  T1.CD_GOODS, 
                                  T2.NM_GOODS,
                                  T2.NM_UNIT,
                                  T2.PR_SALE,
                                  T2.PR_BUY,
                                  T3.QTY_STOCK,
		                          T1.QTY_SILSA,
                                  T3.QTY_STOCK - T1.QTY_SILSA AS QTY_SETTLE,
                                  T1.CD_SAWON_CHG,
                                  T1.DT_CHANGE
                           FROM  SL_SILSA_TEMP T1 INNER JOIN 
                                      MS_GOODS T2      ON  T1.CD_STORE     = T2.CD_STORE
                                                      AND T1.CD_GOODS     = T2.CD_GOODS
                                     INNER JOIN 
                                         SL_SILSA T3   ON  T1.CD_STORE     = T3.CD_STORE 
                                                      AND T1.YM_SILSA     = T3.YM_SILSA
                                                      AND T1.CD_GOODS     = T3.CD_GOODS
                                                      AND T1.CD_WAREHOUSE = T3.CD_WAREHOUSE
                           WHERE  T1.CD_STORE = @cdStore
                             AND  T1.YM_SILSA = (SELECT  SUBSTRING(YMD_SILSA, 1, 6)
                                                   FROM  MS_STORE 
                                                  WHERE  CD_STORE = @cdStore
                                                )
                              AND (T1.CD_GOODS = @cdGoods OR @cdGoods = '')
                              AND (T1.CD_WAREHOUSE = @cdWareHouse OR @cdWareHouse = '')
                              AND (T1.NO_POS = @noPos OR @noPos = '')
                        ORDER BY T1.CD_GOODS, T1.CD_WAREHOUSE ";
                

                string sqlNumber = "";
                string sqlMessage = "";

                string[] sqlParamId = new string[] { "cdStore", "cdGoods", "cdWareHouse", "noPos" };
                // noPos filters on NO_POS, which the query only filters on and does not return.
                string[] sqlParamVlaue = new string[] { cdStore, cdGoods, cdWareHouse, noPos };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // The count is 0 when the store has no MS_STORE row, because the month subquery
                // then yields NULL and matches nothing.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 스페셜행사 정보조회 및 다운로드
        private void slSpcTempDB(string gubun, string dsSpc, string cdGoods)
        {
            string query = "";

            try
            {
                // Looks up the pending promotion entry for one goods and promotion type. All three
                // keys must match exactly, and goods missing from MS_GOODS are left out by the
                // inner join.
                query = @"SELECT  T1.CD_STORE, 
                                  T1.DS_SPC,
                                  T1.CD_GOODS,
                                  T2.NM_GOODS,
                                  T1.PR_SALE,
                                  T1.CD_SAWON,
                                  T1.DT_CREATE,
                                  T1.NO_DEVICE_CHG
                            FROM  MS_SPC_TEMP T1 INNER JOIN 
                                        MS_GOODS T2 ON T1.CD_STORE = T2.CD_STORE AND T1.CD_GOODS = T2.CD_GOODS
                           WHERE  T1.CD_STORE = @cdStore
                             AND  T1.DS_SPC   = @dsSpc
                             AND  T1.CD_GOODS = @cdGoods ";
                
                string sqlNumber = "";
                string sqlMessage = "";

                string[] sqlParamId = new string[] { "cdStore", "dsSpc", "cdGoods" };
                string[] sqlParamVlaue = new string[] { cdStore, dsSpc, cdGoods };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // The count tells the device whether a pending entry already exists for this
                // goods.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // PDA 행사 관련 정보 삭제
        private void slSpcTempDeleteDB(string gubun, string dsSpc, string cdGoods)
        {
            // Unlike slBuyDeleteDB, this delete runs as a single statement through DBExecuteSQL
            // with no transaction of its own.
            string sqlNumber = "";
            string sqlMessage = "";

            // The three keys are the same ones slSpcTempDB reads, so this removes exactly the
            // entry that method reports.
            string query = @"DELETE FROM MS_SPC_TEMP WHERE CD_STORE = @cdStore AND DS_SPC = @dsSpc AND CD_GOODS = @cdGoods";

            string[] sqlParamId = new string[] { "cdStore", "dsSpc", "cdGoods" };
            string[] sqlParamVlaue = new string[] { cdStore, dsSpc, cdGoods };
            dbTools.DBExecuteSQL(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue, ref sqlNumber, ref sqlMessage);

            // There is no catch here, so the exception goes straight to the caller with the
            // database message.
            if (sqlNumber != "0000")
                throw new Exception(sqlMessage);

            // The reply is sent only when the delete reported "0000".
            this.sendData(gubun + "[DELETE]");
        }


        // 가격쿠폰 정보조회 및 다운로드
        private void slPrintTempDB(string gubun, string dsPrint, string cdTemplate, string cdSawon, string ymdInsert, string cdGoods)
        {
            string query = "";

            try
            {
                // Reads the pending coupon print entry identified by all six keys. CD_TEMPALTE,
                // spelled this way, left-pads the template number with zeros to three characters,
                // so 7 becomes "007" and 42 becomes "042". DATALENGTH counts characters here
                // because the value is VARCHAR.
                query = @"SELECT  T1.CD_STORE, 
                                  T1.DS_PRINT,
                                  REPLICATE('0', 3-DATALENGTH(CONVERT(VARCHAR(3), T1.CD_TEMPLATE))) + CONVERT(VARCHAR(3), T1.CD_TEMPLATE) AS CD_TEMPALTE,
                                  T1.CD_SAWON,
                                  T1.YMD_INSERT,
                                  T1.CD_GOODS,
                                  T2.NM_GOODS,
                                  T1.QTY_PRINT,
                                  T1.DT_CREATE,
                                  T1.NO_DEVICE_CHG
                            FROM  MS_PRINT_TEMP T1 INNER JOIN 
                                        MS_GOODS T2      ON   T1.CD_STORE = T2.CD_STORE 
                                                        AND  T1.CD_GOODS = T2.CD_GOODS
                           WHERE  T1.CD_STORE    = @cdStore
                             AND  T1.DS_PRINT    = @dsPrint
                             AND  T1.CD_TEMPLATE = @cdTemplate
                             AND  T1.CD_SAWON    = @cdSawon
                             AND  T1.YMD_INSERT  = @ymdInsert
                             AND  T1.CD_GOODS    = @cdGoods ";
                string sqlNumber = "";
                string sqlMessage = "";
                // cdTemplate is converted to an integer and back to text, with 0 as the fallback
                // passed to ToInt. Padded input such as "007" becomes "7", which is the form
                // compared against CD_TEMPLATE.
                string templateCode = basicModul.ToInt(cdTemplate, 0).ToString();

                string[] sqlParamId = new string[] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods" };
                string[] sqlParamVlaue = new string[] { cdStore, dsPrint, templateCode, cdSawon, ymdInsert, cdGoods };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue,
                                                          "listDataTable", ref sqlNumber, ref sqlMessage);

                if (sqlNumber != "0000")
                {
                    throw new Exception(sqlMessage);
                }

                int totalCount = dataTable.Rows.Count;

                // The count tells the device whether this exact print entry is still pending.
                this.sendData(gubun + "ROWCOUNT=" + totalCount.ToString());
                this.expression(gubun, this.noPda, "[다운로드]ROWCOUNT=" + totalCount.ToString());

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 가격쿠폰 관련 정보 삭제
        private void slPrintTempDeleteDB(string gubun, string dsPrint, string cdTemplate, string cdSawon, string ymdInsert, string cdGoods)
        {
            string sqlNumber = "";
            string sqlMessage = "";

            // Uses the same six keys as slPrintTempDB, so the entry it reports is the one removed
            // here.
            string query = @"DELETE FROM MS_PRINT_TEMP WHERE CD_STORE = @cdStore AND DS_PRINT = @dsPrint AND CD_TEMPLATE = @cdTemplate AND CD_SAWON = @cdSawon AND YMD_INSERT = @ymdInsert AND CD_GOODS = @cdGoods";
            
            // The template code is normalized the same way as in slPrintTempDB, so a padded value
            // from the device matches the stored number.
            string templateCode = basicModul.ToInt(cdTemplate, 0).ToString();

            string[] sqlParamId = new string[] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods" };
            string[] sqlParamVlaue = new string[] { cdStore, dsPrint, templateCode, cdSawon, ymdInsert, cdGoods };
            dbTools.DBExecuteSQL(StaticClass.connectionString, query, sqlParamId, sqlParamVlaue, ref sqlNumber, ref sqlMessage);

            // There is no catch here either, and a failure skips the reply below.
            if (sqlNumber != "0000")
                throw new Exception(sqlMessage);

            // The device receives gubun + "[DELETE]" only after a successful delete.
            this.sendData(gubun + "[DELETE]");
        }

    }
}
