/*
 * Serves download and delete requests for buy documents, order lines, SL_SILSA_TEMP entries,
 * MS_SPC_TEMP entries and MS_PRINT_TEMP entries against SQL Server. Each download method builds
 * one parameterized SELECT and passes parallel name and value arrays whose names match the @
 * parameters. It puts the result in the shared dataTable field and, on a "0000" status, sends
 * gubun followed by ROWCOUNT=n and logs the same count through expression. Every store filter
 * takes the cdStore member. The buy delete runs on one connection and transaction; the other
 * deletes run one statement and reply with gubun plus [DELETE].
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Net.Sockets;

namespace MART_PDA_SERVER
{
    public partial class ChildForm : Form
    {
        /// <summary>
        /// Fetches the lines of one order with the buy and sale prices that apply on ymdBuy for
        /// supplier cdTrdpl, then keeps one row per goods. The outer query adds PR_BUY_NET, which
        /// is the price itself when DS_TAX is '0' and otherwise the price divided by 1.1 as
        /// DECIMAL(10,2). For example, 1100 gives 1000.00 and 1000 gives 909.09. PR_SALE and
        /// PR_BOTTLE are converted to INT, which drops any fraction.
        /// </summary>
        private void slOrderBuyDDB(string gubun, string ymdOrder, string noOrder, string ymdBuy, string cdTrdpl, string dsPrice)
        {
            string sSql = "";
            try
            {
                // The inner query joins each order line to its goods master (T2), its bottle goods
                // (T3, giving PR_BOTTLE or 0), the specials whose buy period contains @ymdBuy (T4)
                // and the supplier's goods price (T5). A special matches when its detail CD_GOODS
                // equals the goods code, the goods's CD_CLASS or @cdTrdpl. Without a special,
                // @dsPrice '0' uses the master price, and '9' uses the supplier price or falls
                // back to the master price when that is null. DS_SPC '0' takes the special's own
                // price, while '1' and '3' reduce the master price by RT_BUY or RT_SALE percent.
                sSql = " " +
                    "SELECT  T1.CD_STORE,                              " +
                    "        T1.YMD_ORDER,                             " +
                    "        T1.NO_ORDER,                              " +
                    "        T1.CD_GOODS,                                " +
                    "        T1.NM_GOODS,                                " +
                    "        T1.PR_BUY,                                " +
                    "        CASE WHEN T1.DS_TAX = '0' THEN             " +
                    "                T1.PR_BUY                         " +
                    "             ELSE                                 " +
                    "                CONVERT(DECIMAL(10,2), T1.PR_BUY / 1.1) " +
                    "        END AS PR_BUY_NET,                        " +
                    "        CONVERT(INT,ISNULL(T1.PR_SALE,0)) AS PR_SALE,    " +
                    "        T1.UNIT,                                    " +
                    "        T1.DS_TAX," +
                    "        T1.QTY_ORDER,                             " +
                    "        T1.PR_ORDER,                              " +
                    "        CONVERT(INT,ISNULL(T1.PR_BOTTLE,0)) AS PR_BOTTLE, " +
                    "        T1.RATE_INCENTIVES,                              " +
                    "        T1.CD_THROW,                                     " +
                    "        T1.DS_SPC,                                       " +
                    "        T1.NO_SPC                                               " +
                    "FROM (SELECT  T1.CD_STORE,                             " +
                    "              T1.YMD_ORDER,                            " +
                    "              T1.NO_ORDER,                             " +
                    "              T1.CD_GOODS,                             " +
                    "              T2.NM_GOODS,                             " +
                    "              CASE WHEN T4.NO_SPC IS NULL THEN         " +
                    "                        CASE WHEN @dsPrice = '0' OR (@dsPrice = '9' AND T5.PR_BUY IS NULL) THEN            " +
                    "                            ISNULL(T2.PR_BUY,0)       " +
                    "                             WHEN @dsPrice = '9' THEN " +
                    "                                 ISNULL(T5.PR_BUY,0)   " +
                    "                        END                          " +
                    "                   ELSE                              " +
                    "                     CASE WHEN T4.DS_SPC = '0' THEN  " +
                    "                          T4.PR_BUY                  " +
                    "                     WHEN T4.DS_SPC = '1' OR T4.DS_SPC = '3' THEN   " +
                    "                          CONVERT(DECIMAL(10,2), ISNULL(T2.PR_BUY,0) * (1 - T4.RT_BUY / 100)) " +
                    "              END                                     " +
                    "        END PR_BUY,                                   " +
                    "        CASE WHEN T4.NO_SPC IS NULL THEN        " +
                    "                  CASE WHEN @dsPrice = '0' OR (@dsPrice = '9' AND T5.PR_SALE IS NULL) THEN           " +
                    "                    ISNULL(T2.PR_SALE,0)         " +
                    "                   WHEN @dsPrice = '9' THEN               " +
                    "                       ISNULL(T5.PR_SALE,0)         " +
                    "                   END                  " +
                    "             ELSE                       " +
                    "                CASE WHEN T4.DS_SPC = '0' THEN " +
                    "                     T4.PR_SALE                " +
                    "                WHEN T4.DS_SPC = '1' OR T4.DS_SPC = '3' THEN " +
                    "                     CONVERT(INT, ISNULL(T2.PR_SALE,0) * (1 - T4.RT_SALE / 100)) " +
                    "             END                                 " +
                    "        END PR_SALE,                             " +
                    "        T2.NM_UNIT AS UNIT,                        " +
                    "        T2.DS_TAX,                         " +
                    "        T1.QTY_ORDER,                            " +
                    "        T1.PR_ORDER,                             " +
                    "        CONVERT(INT,ISNULL(T3.PR_BUY,0)) AS PR_BOTTLE,   " +
                    "        T2.RATE_INCENTIVES,                               " +
                    "        T2.CD_THROW,                                      " +
                    "        T4.DS_SPC,                                      " +
                    "        T4.NO_SPC                                       " +
                    " FROM  SL_ORDER_D T1 INNER JOIN                       " +
                    "        MS_GOODS T2   ON   T1.CD_STORE = T2.CD_STORE          " +
                    "                      AND  T1.CD_GOODS = T2.CD_GOODS     " +
                    "        LEFT OUTER JOIN                         " +
                    "        MS_GOODS T3   ON   T2.CD_STORE = T3.CD_STORE        " +
                    "                      AND  T2.CD_BOTTLE = T3.CD_GOODS           " +
                    "       LEFT OUTER JOIN                      " +
                    "      (SELECT  T1.CD_STORE,                      " +
                    "               T1.DS_SPC,                      " +
                    "               T1.NO_SPC,                  " +
                    "               T2.CD_GOODS,              " +
                    "               T2.PR_BUY,                " +
                    "               T2.RT_BUY,                  " +
                    "               T2.PR_SALE,             " +
                    "               T2.RT_SALE                " +
                    "         FROM  MS_SPC_H T1 INNER JOIN  " +
                    "               MS_SPC_D T2 ON  T1.CD_STORE = T2.CD_STORE " +
                    "                           AND T1.DS_SPC   = T2.DS_SPC   " +
                    "                           AND T1.NO_SPC   = T2.NO_SPC " +
                    "       WHERE  T1.CD_STORE = @cdStore " +
                    "         AND  @ymdBuy BETWEEN T1.DT_FROM_BUY AND T1.DT_TO_BUY " +
                    "       ) T4 " +
                    "     ON   T1.CD_STORE   = T4.CD_STORE  " +
                    "     AND  T4.CD_GOODS IN (T1.CD_GOODS, T2.CD_CLASS, @cdTrdpl) " +
                    "     LEFT OUTER JOIN    " +
                    "       MS_GOODS_TRD T5   " +
                    "     ON   T1.CD_STORE   = T5.CD_STORE  " +
                    "     AND  T5.CD_TRDPL   = @cdTrdpl   " +
                    "     AND  T1.CD_GOODS   = T5.CD_GOODS        " +
                    " 	WHERE  T1.CD_STORE  = @cdStore      " +
                    "      AND  T1.YMD_ORDER = @ymdOrder   " +
                    "      AND  T1.NO_ORDER  = @noOrder    " +
                    ") T1 ORDER BY T1.CD_STORE, T1.YMD_ORDER, T1.NO_ORDER, T1.CD_GOODS, T1.DS_SPC, T1.NO_SPC " +
                    "    ";

                // sTransType receives the helper's status code, with "0000" meaning success, and
                // sMsg receives its message text.
                string sTransType = "";
                string sMsg = "";

                // Names and values are paired by index, and each name matches an @ parameter in
                // the SQL, so the two arrays must change together. dsPrice is bound as text and
                // compared with '0' and '9'.
                string[] sFieldName = new string[6] { "cdStore", "ymdOrder", "noOrder", "ymdBuy", "cdTrdpl", "dsPrice" };
                string[] sFieldValue = new string[6] { cdStore, ymdOrder, noOrder, ymdBuy, cdTrdpl, dsPrice  };

                // The result replaces whatever the shared dataTable field held before, and the
                // status and message come back through the ref arguments.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);
                // compareValue holds the store, order date, order number and goods key of the last
                // row kept by the loop below.
                string compareValue = "";
                string haveValue = "";

                // The query sorts by the order key, goods, DS_SPC and NO_SPC, so the rows for one
                // goods are adjacent and the first of them carries the lowest DS_SPC and then
                // NO_SPC. Every later row with the same key is deleted. For example, goods
                // matching specials (1, 5) and (0, 7) arrive as (0, 7) then (1, 5), and only the
                // (0, 7) row stays. This gives the same precedence as searchSpcDB.
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    haveValue = dataTable.Rows[i]["CD_STORE"].ToString() + dataTable.Rows[i]["YMD_ORDER"].ToString() + dataTable.Rows[i]["NO_ORDER"].ToString() + dataTable.Rows[i]["CD_GOODS"].ToString();

                    // A deleted row leaves compareValue unchanged, so a run of three rows for one
                    // goods loses the second and third rows.
                    if (compareValue == haveValue) dataTable.Rows[i].Delete();
                    else compareValue = haveValue;
                }

                // AcceptChanges drops the rows marked as deleted, so the count below and the table
                // left in dataTable hold one row per goods key.
                dataTable.AcceptChanges();

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                // The count is taken after the loop, so it covers only the rows that survive it.
                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                // Only the message text is carried over, so the caller gets the helper's or
                // database's message without the original exception type or stack.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lists the store's buy headers together with the order linked to each one. Any of ymdBuy,
        /// noBuy and cdTrdpl given as an empty string matches every value, so all three empty lists
        /// every buy of the store. Results come newest date first, then by buy number within a
        /// date.
        /// </summary>
        private void slBuyHDB(string gubun, string ymdBuy, string noBuy, string cdTrdpl)
        {
            string sSql = "";
            try
            {
                // An order is linked when its NO_BUY_REF equals the buy date and buy number
                // concatenated. A buy with no such order still appears, with null order fields,
                // and a buy linked by several orders appears once per order. Amounts are converted
                // to INT and passed through ABS, so a negative stored amount is sent as its
                // magnitude. DT_CHANGE is formatted with style 120, a null DS_PRICE becomes '0',
                // and DS_MASTER is the constant '0'.
                sSql = " " +
                    "SELECT  T1.CD_STORE,                   " +
                    "        T1.YMD_BUY,                    " +
                    "        T1.NO_BUY,                     " +
                    "        T1.DS_BUY,                       " +
                    "        T1.CD_TRDPL,                   " +
                    "        T1.CD_WAREHOUSE,               " +
                    "        ABS(CONVERT(INT,T1.AMT_DUTY)) AS AMT_DUTY,        " +
                    "        ABS(CONVERT(INT,T1.AMT_TAX)) AS AMT_TAX,          " +
                    "        ABS(CONVERT(INT,T1.AMT_DUTYFREE)) AS AMT_DUTYFREE,    " +
                    "        ABS(CONVERT(INT,T1.AMT_BOTTLE)) AS AMT_BOTTLE,    " +
                    "        ABS(CONVERT(INT,T2.AMT_ORDER)) AS AMT_ORDER,    " +
                    "        ABS(CONVERT(INT,T1.AMT_CASH)) AS AMT_CASH,      " +
                    "        ABS(CONVERT(INT,T1.AMT_TRUST)) AS AMT_TRUST,    " +
                    "        T2.YMD_ORDER,                  " +
                    "        T2.NO_ORDER,                   " +
                    "        T1.CD_SAWON_CHG,               " +
                    "        CONVERT(VARCHAR,T1.DT_CHANGE,120) AS DT_CHANGE,  " +
                    "        T1.NO_DEVICE_CHG,              " +
                    "        ISNULL(T1.DS_PRICE,'0') AS DS_PRICE,           " +
                    "        ABS(CONVERT(INT,T1.AMT_DC)) AS AMT_DC,    " +
                    "        ABS(CONVERT(INT,T1.AMT_INCENTIVES)) AS AMT_INCENTIVES,    " +
                    "        '0' AS DS_MASTER    " +
                    "   FROM  SL_BUY_H T1 LEFT OUTER JOIN            " +
                    "        SL_ORDER_H T2  ON   T1.CD_STORE = T2.CD_STORE " +
                    "                       AND  T1.YMD_BUY + T1.NO_BUY = T2.NO_BUY_REF " +
                    "  WHERE  T1.CD_STORE = @cdStore    " +
                    "    AND (T1.YMD_BUY  = @ymdBuy OR @ymdBuy = '') " +
                    "    AND (T1.NO_BUY   = @noBuy  OR @noBuy = '') " +
                    "    AND (T1.CD_TRDPL = @cdTrdpl OR @cdTrdpl = '') " +
                    " ORDER BY  T1.CD_STORE ASC, T1.YMD_BUY DESC, T1.NO_BUY ASC " +
                    "";

                string sTransType = "";
                string sMsg = "";

                // Binding an empty string for a value turns off its filter through the matching OR
                // @x = '' test in the WHERE clause.
                string[] sFieldName = new string[4] { "cdStore", "ymdBuy", "noBuy", "cdTrdpl" };
                string[] sFieldValue = new string[4] { cdStore, ymdBuy, noBuy, cdTrdpl };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                // The header rows stay in dataTable, and only their count is sent.
                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the detail lines of one buy with goods data and bottle price. When an order is
        /// linked to the buy, each line also carries the ordered quantity and price of the same
        /// goods; otherwise both are 0. Unlike slBuyHDB, date and number must both match exactly,
        /// and an empty value is not a wildcard.
        /// </summary>
        private void slBuyDDB(string gubun, string ymdBuy, string noBuy)
        {
            string sSql = "";
            try
            {
                // PR_BUY_NET follows the same 1.1 rule as the order line download, keyed here on
                // the master DS_TAX. Quantities and amounts are sent through ABS. The output
                // column SEQ carries NO_BUY, while the ordering uses the detail table's own SEQ
                // column. The order link uses the same date-plus-number NO_BUY_REF as slBuyHDB,
                // and the order line must also have the same CD_GOODS.
                sSql = " " +
                    "SELECT  T1.CD_STORE,                           " +
                    "        T1.YMD_BUY,                            " +
                    "        T1.NO_BUY AS SEQ,                  " +
                    "        T1.CD_GOODS,                             " +
                    "        T2.NM_GOODS,                             " +
                    "        T1.PR_BUY,                             " +
                    "        CASE WHEN T2.DS_TAX = '0' THEN          " +
                    "              T1.PR_BUY                        " +
                    "             ELSE                              " +
                    "              CONVERT(DECIMAL(10,2), T1.PR_BUY / 1.1) " +
                    "        END AS PR_BUY_NET,                     " +
                    "        ABS(T1.QTY_BUY) QTY_BUY,             " +
                    "        ABS(CONVERT(INT,T1.AMT_DUTY)) AS AMT_DUTY, " +
                    "        ABS(CONVERT(INT,T1.AMT_TAX)) AS AMT_TAX,  " +
                    "        ABS(CONVERT(INT,T1.AMT_DUTYFREE)) AS AMT_DUTYFREE, " +
                    "        ABS(CONVERT(INT,T1.AMT_BOTTLE)) AS AMT_BOTTLE,    " +
                    "        ABS(CONVERT(INT,T1.AMT_BUY)) AS AMT_BUY,    " +
                    "        CONVERT(INT,T1.PR_SALE) AS PR_SALE,    " +
                    "        T2.NM_UNIT AS UNIT,                    " +
                    "        T2.DS_TAX,                     " +
                    "        ABS(CONVERT(INT,ISNULL(T5.QTY_ORDER,0))) AS QTY_ORDER,         " +
                    "        ABS(CONVERT(DECIMAL(10,2),ISNULL(T5.PR_ORDER,0))) AS PR_ORDER, " +
                    "        CONVERT(INT,ISNULL(T3.PR_BUY,0)) AS PR_BOTTLE,     " +
                    "        ABS(CONVERT(INT,ISNULL(T1.AMT_INCENTIVES,0))) AS AMT_INCENTIVES,    " +
                    "        T2.RATE_INCENTIVES,                         " +
                    "        T1.QTY_THROW,                               " +
                    "        T2.CD_THROW,                                " +
                    "        T1.NO_SPC                                   " +
                    "  FROM  SL_BUY_D T1    INNER JOIN         " +
                    "        MS_GOODS T2    ON   T1.CD_STORE   = T2.CD_STORE " +
                    "                       AND  T1.CD_GOODS   = T2.CD_GOODS " +
                    "        LEFT OUTER JOIN         " +
                    "        MS_GOODS T3    ON   T2.CD_STORE   = T3.CD_STORE " +
                    "                       AND  T2.CD_BOTTLE  = T3.CD_GOODS " +
                    "        LEFT OUTER JOIN  " +
                    "        SL_ORDER_H T4  ON   T1.CD_STORE   = T4.CD_STORE  " +
                    "                       AND  T1.YMD_BUY + T1.NO_BUY = T4.NO_BUY_REF " +
                    "        LEFT OUTER JOIN  " +
                    "        SL_ORDER_D T5  ON   T4.CD_STORE  = T5.CD_STORE   " +
                    "                       AND  T4.YMD_ORDER = T5.YMD_ORDER  " +
                    "                       AND  T4.NO_ORDER  = T5.NO_ORDER  " +
                    "                       AND  T1.CD_GOODS  = T5.CD_GOODS  " +
                    "  WHERE  T1.CD_STORE = @cdStore          " +
                    "    AND  T1.YMD_BUY  = @ymdBuy           " +
                    "    AND  T1.NO_BUY   = @noBuy           " +
                    " ORDER BY  T1.SEQ ASC " +
                    "    ";

                string sTransType = "";
                string sMsg = "";

                string[] sFieldName = new string[3] { "cdStore", "ymdBuy", "noBuy" };
                string[] sFieldValue = new string[3] { cdStore, ymdBuy, noBuy };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                // Zero is sent when the buy has no lines or does not exist for this store.
                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deletes one buy inside a single transaction: the SL_ACCT entry it references (if any),
        /// the link from its orders, its header and its lines. The transaction is committed, and
        /// gubun with [DELETE] is sent, only after every statement reports "0000".
        /// </summary>
        private void slBuyDeleteDB(string gubun, string ymdBuy, string noBuy)
        {
            // Both are declared outside the try so the later steps can use the connection and
            // transaction opened there.
            SqlConnection sqlConn = null;
            SqlTransaction sqlTrans = null;
            

            // 트랜젝션을 위해서 오픈
            try
            {
                // A dedicated connection is opened here because every statement below must run on
                // the same connection and transaction.
                sqlConn = new SqlConnection(StaticClass.connectionString);
                sqlConn.Open();

                sqlTrans = sqlConn.BeginTransaction();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            string sTransType = "";
            string sMsg = "";
            // noAcctRef stays empty when the header is missing or its NO_ACCT_REF is null, because
            // DBNull.ToString gives an empty string. In that case the ledger step is skipped.
            string noAcctRef = "";

            // The ledger reference is read before the header delete below, since that delete
            // removes the row that holds it.
            string sSql = " " +
                    "  SELECT  T1.NO_ACCT_REF " +
                    "    FROM  SL_BUY_H T1          " +
                    "   WHERE  T1.CD_STORE = @cdStore" +
                    "     AND  T1.YMD_BUY = @ymdBuy" +
                    "     AND  T1.NO_BUY = @noBuy   " +
                    "";

            // 배열 선언
            string[] sFieldName = new string[3] { "cdStore", "ymdBuy", "noBuy" };
            string[] sFieldValue = new string[3] { cdStore, ymdBuy, noBuy };

            SqlDataReader reader;            
            // The read is given the open connection and transaction, because SqlClient requires
            // any command on a connection with a pending local transaction to be enlisted in it.
            reader = dbTools.DBExecuteDataReaderTrans(sSql, sFieldName, sFieldValue, sqlConn, sqlTrans, ref sTransType, ref sMsg);
            
            if (sTransType != "0000")
            {
                // A reader that is still open is closed; on this error the helper has returned none.
                if (reader != null && !reader.IsClosed) reader.Close();
                // Nothing has been changed yet at this point, and closing the connection ends the
                // pending transaction uncommitted.
                sqlConn.Close();

                // Unlike the later steps, this message is prefixed with gubun.
                throw new Exception(gubun + sMsg);
            }

            // Only the first returned row's NO_ACCT_REF is used.
            if (reader.Read()) noAcctRef = reader["NO_ACCT_REF"].ToString();
            // The reader is closed before the next command, because a SqlConnection without
            // multiple active result sets allows only one open reader at a time.
            reader.Close();
            

            // 거애처원장 삭제
            if (noAcctRef != "")
            {
                // Status and message are reset before each step so that a value left from an
                // earlier step cannot be read as this step's result.
                sTransType = "";
                sMsg = "";
                
                // SL_ACCT rows are matched on store code, YMD_OCCUR and NO_ACCT concatenated,
                // which is the form NO_ACCT_REF holds. This statement has no separate cdStore
                // filter.
                sSql = " " +
                    "  DELETE  FROM SL_ACCT " +
                    "   WHERE  CD_STORE + YMD_OCCUR + NO_ACCT = @noAcctRef " +
                    "";

                // 배열 선언
                sFieldName = new string[] {"noAcctRef" };
                sFieldValue = new string[] { noAcctRef };

                
                dbTools.DBExecuteSQLTrans(sSql, sFieldName, sFieldValue, sqlConn, sqlTrans, ref sTransType, ref sMsg);

                if (sTransType != "0000")
                {                    
                    // Closing here discards the uncommitted transaction, so when any step fails,
                    // none of this method's statements take effect.
                    sqlConn.Close();
                    throw new Exception(sMsg);
                }
            }

            // 발주 수불번호 삭제
            sTransType = "";
            sMsg = "";

            // Clearing NO_BUY_REF detaches every order of this store that pointed at the buy. It
            // uses the same date-plus-number reference that slBuyHDB and slBuyDDB join on.
            sSql = " " +
                "  UPDATE  SL_ORDER_H SET " +
                "           NO_BUY_REF = NULL " +
                "   WHERE  CD_STORE = @cdStore  " +
                "     AND  NO_BUY_REF = @ymdBuy + @noBuy " +
                "";

            // 배열 선언
            sFieldName = new string[] { "cdStore", "ymdBuy", "noBuy" };
            sFieldValue = new string[] { cdStore, ymdBuy, noBuy };

            //함수 호출
            dbTools.DBExecuteSQLTrans(sSql, sFieldName, sFieldValue, sqlConn, sqlTrans, ref sTransType, ref sMsg);
            
            if (sTransType != "0000")
            {
                
                sqlConn.Close();
                throw new Exception(sMsg);
            }

            // 입고 헤드 처리
            sTransType = "";
            sMsg = "";

            // The header is removed by the same store, date and number key that the read above
            // used.
            sSql = "" +
                "  DELETE FROM SL_BUY_H WHERE CD_STORE = @cdStore AND YMD_BUY = @ymdBuy AND NO_BUY = @noBuy" +
                "";
            // 배열 선언
            sFieldName = new string[3] { "cdStore", "ymdBuy", "noBuy" };
            sFieldValue = new string[3] { cdStore, ymdBuy, noBuy };

            // 함수 호출

            dbTools.DBExecuteSQLTrans(sSql, sFieldName, sFieldValue, sqlConn, sqlTrans, ref sTransType, ref sMsg);

            // 오류 처리
            if (sTransType != "0000")
            {
                sqlConn.Close();
                throw new Exception(sMsg);
            }

            // 입고 디테일 처리
            sTransType = "";
            sMsg = "";

            // The lines are removed by the same key as the header, inside the same transaction.
            sSql = "" +
                "  DELETE FROM SL_BUY_D WHERE CD_STORE = @cdStore AND YMD_BUY = @ymdBuy AND NO_BUY = @noBuy" +
                "";
            // 배열 선언
            sFieldName = new string[3] { "cdStore", "ymdBuy", "noBuy" };
            sFieldValue = new string[3] { cdStore, ymdBuy, noBuy };

            // 함수 호출

            dbTools.DBExecuteSQLTrans(sSql, sFieldName, sFieldValue, sqlConn, sqlTrans, ref sTransType, ref sMsg);

            // 오류 처리
            if (sTransType != "0000")
            {
                sqlConn.Close();
                throw new Exception(sMsg);
            }

            // Commit is reached only when every step returned "0000", so all the changes become
            // visible together.
            sqlTrans.Commit();
            
            sqlConn.Close();

            // The reply is sent only after the commit and close, so the client hears of success
            // only once the delete is stored.
            sendData(gubun + "[DELETE]");
        }

        /// <summary>
        /// Returns the store's YMD_SILSA together with two flags. YN_CLOSE is 'Y' when
        /// SL_STOCK_MONTH has a closed row for the month of ymdBuy, and 'N' otherwise. DS_STATUS is
        /// taken from the buy header given by ymdBuy and noBuy, or is 'B' when no such header
        /// exists.
        /// </summary>
        private void checkSilsaCloseDB(string gubun, string ymdBuy, string noBuy)
        {
            string sSql = "";
            try
            {
                // The month is the first six characters of ymdBuy, compared with YM_STOCK. TOP 1
                // limits the closed-month subquery to at most one row, so the store row is not
                // repeated. If cdStore has no MS_STORE row, nothing is returned.
                sSql = " " +
                    "  SELECT  T1.YMD_SILSA,                                  " +
                    "          ISNULL(T2.YN_CLOSE,'N') AS YN_CLOSE,           " +
                    "          ISNULL(T3.DS_STATUS,'B') AS DS_STATUS    " +
                    "    FROM  MS_STORE T1                 " +
                    "   LEFT OUTER JOIN                    " +
                    "          (SELECT  TOP 1 CD_STORE, YN_CLOSE              " +
                    "              FROM  SL_STOCK_MONTH             " +
                    "             WHERE  CD_STORE = @cdStore          " +
                    "              AND  YM_STOCK = SUBSTRING(@ymdBuy, 1, 6) " +
                    "              AND  YN_CLOSE = 'Y'             " +
                    "           ) T2           " +
                    "           ON   T2.CD_STORE = T1.CD_STORE  " +
                    "  LEFT OUTER JOIN          " +
                    "          SL_BUY_H T3   " +
                    "   ON   T3.CD_STORE = T1.CD_STORE  " +
                    "  AND  T3.YMD_BUY  = @ymdBuy  " +
                    "  AND  T3.NO_BUY   = @noBuy  " +
                    "    WHERE  T1.CD_STORE = @cdStore " +
                    "";

                string sTransType = "";
                string sMsg = "";

                string[] sFieldName = new string[3] { "cdStore", "ymdBuy", "noBuy" };
                string[] sFieldValue = new string[3] { cdStore, ymdBuy, noBuy };
                // 쿼리 실행
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                // Zero means the store was not found. Otherwise there is one row per matching buy
                // header, or one row when no header matches.
                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 특가 조회
        private void searchSpcDB(string gubun, string ymdBuy, string cdGoods, string cdTrdpl, string cdClass)
        {
            string sSql = "";
            try
            {
                // Returns at most one special, chosen by the lowest DS_SPC and then the lowest
                // NO_SPC. This is the same precedence the order line download uses. The discount
                // base comes from the requested goods, also for a class or supplier match.
                sSql = " " +
                    "  SELECT  TOP 1 T1.*                     " +
                    "    FROM (SELECT  T1.DS_SPC,          " +
                    "                  T1.NO_SPC,          " +
                    "                  CASE WHEN T1.DS_SPC = '0' THEN " +
                    "                         T2.PR_BUY        " +
                    "                       WHEN T1.DS_SPC = '1' OR T1.DS_SPC = '3' THEN " +
                    "                         CONVERT(DECIMAL(10,2), ISNULL(T3.PR_BUY,0) * (1 - T2.RT_BUY / 100)) " +
                    "                 END AS PR_BUY,    " +
                    "                 CASE WHEN T1.DS_SPC = '0' THEN " +
                    "                          T2.PR_SALE       " +
                    "                      WHEN T1.DS_SPC = '1' OR T1.DS_SPC = '3' THEN " +
                    "                           CONVERT(INT, ISNULL(T3.PR_SALE,0) * (1 - T2.RT_SALE / 100)) " +
                    "                 END AS PR_SALE     " +
                    "            FROM  MS_SPC_H T1 INNER JOIN          " +
                    "                  MS_SPC_D T2 ON  T1.CD_STORE = T2.CD_STORE " +
                    "                              AND T1.DS_SPC = T2.DS_SPC     " +
                    "                              AND T1.NO_SPC = T2.NO_SPC     " +
                    "                              AND T2.CD_GOODS IN (@cdGoods, @cdTrdpl, @cdClass) " +
                    "                  INNER JOIN                  " +
                    "                  MS_GOODS T3 ON  T2.CD_STORE = T3.CD_STORE " +
                    "                              AND T3.CD_GOODS = @cdGoods " +
                    "           WHERE  T1.CD_STORE = @cdStore     " +
                    "              AND  @ymdBuy BETWEEN T1.DT_FROM_BUY AND T1.DT_TO_BUY " +
                    "          ) T1  " +
                    " ORDER BY  T1.DS_SPC ASC, T1.NO_SPC ASC " +
                    " ";

                string sTransType = "";
                string sMsg = "";

                // An empty cdTrdpl or cdClass is bound as an empty string and matches only special
                // details whose CD_GOODS is empty, so it does not widen the search.
                string[] sFieldName = new string[5] { "cdStore", "ymdBuy", "cdGoods", "cdTrdpl", "cdClass" };
                string[] sFieldValue = new string[5] { cdStore, ymdBuy, cdGoods, cdTrdpl, cdClass };
                // 쿼리 실행
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                // The count is 0 when no special is active on ymdBuy for the goods, its supplier
                // or its class. It is also 0 when cdGoods has no MS_GOODS row for the store,
                // because the goods join is an inner join.
                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Looks for existing buy headers of the store with the same buy date, supplier and
        /// AMT_BUY. The count sent back is above 0 when at least one such header exists.
        /// </summary>
        private void checkDuplicationBuy(string gubun, string ymdBuy, string cdTrdpl, string amtBuy)
        {
            string sSql = "";
            try
            {
                // All four values must match exactly and none acts as a wildcard; for example, an
                // empty supplier code matches only headers whose CD_TRDPL is empty.
                sSql = " " +
                    "  SELECT  T1.YMD_BUY, " +
                    "          T1.NO_BUY    " +
                    "    FROM  SL_BUY_H T1   " +
                    "   WHERE  T1.CD_STORE  = @cdStore     " +
                    "     AND  T1.YMD_BUY   = @ymdBuy    " +
                    "     AND  T1.CD_TRDPL  = @cdTrdpl    " +
                    "     AND  T1.AMT_BUY   = @amtBuy    " +
                    " ";

                string sTransType = "";
                string sMsg = "";

                string[] sFieldName = new string[4] { "cdStore", "ymdBuy", "cdTrdpl", "amtBuy" };
                string[] sFieldValue = new string[4] { cdStore, ymdBuy, cdTrdpl, amtBuy };

                // 쿼리 실행
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lists SL_SILSA_TEMP entries for the month given by the first six characters of
        /// MS_STORE.YMD_SILSA, so entries of other months are never returned. Each entry comes with
        /// goods data, the SL_SILSA book stock and the difference between the two. cdGoods,
        /// cdWareHouse and noPos each filter only when they are not empty.
        /// </summary>
        private void slSilsaTempDB(string gubun, string cdGoods, string cdWareHouse, string noPos)
        {
            string sSql = "";
            try
            {
                // The inner join to SL_SILSA drops any temp entry that has no row for the same
                // month, goods and warehouse. QTY_SETTLE is QTY_STOCK minus QTY_SILSA; for
                // example, 12 and 10 give 2, and a QTY_SILSA above the stock gives a negative
                // value.
                sSql = " " +
                    "  SELECT  T1.CD_STORE,                                       " +
                    "          T1.YM_SILSA,                                       " +
                    "          T1.CD_WAREHOUSE,                                   " +
                    "          T1.CD_GOODS,                                       " +
                    "          T2.NM_GOODS,                                       " +
                    "          T2.NM_UNIT,                                        " +
                    "          T2.PR_SALE,                                        " +
                    "          T2.PR_BUY,                                         " +
                    "          T3.QTY_STOCK,                                      " +
                    "          T1.QTY_SILSA,                                      " +
                    "          T3.QTY_STOCK - T1.QTY_SILSA AS QTY_SETTLE,         " +
                    "          T1.CD_SAWON_CHG,                                   " +
                    "          T1.DT_CHANGE                                       " +
                    "   FROM  SL_SILSA_TEMP T1 INNER JOIN                         " +
                    "          MS_GOODS T2      ON  T1.CD_STORE     = T2.CD_STORE  " +
                    "                          AND T1.CD_GOODS     = T2.CD_GOODS  " +
                    "        INNER JOIN                                           " +
                    "         SL_SILSA T3      ON  T1.CD_STORE     = T3.CD_STORE  " +
                    "                          AND T1.YM_SILSA     = T3.YM_SILSA  " +
                    "                          AND T1.CD_GOODS     = T3.CD_GOODS  " +
                    "                          AND T1.CD_WAREHOUSE = T3.CD_WAREHOUSE" +
                    "   WHERE  T1.CD_STORE = @cdStore" +
                    "     AND  T1.YM_SILSA = (SELECT  SUBSTRING(YMD_SILSA, 1, 6)" +
                    "                           FROM  MS_STORE  " +
                    "                          WHERE  CD_STORE = @cdStore " +
                    "                        ) " +
                    "     AND (T1.CD_GOODS = @cdGoods OR @cdGoods = '') " +
                    "     AND (T1.CD_WAREHOUSE = @cdWareHouse OR @cdWareHouse = '') " +
                    "     AND (T1.NO_POS = @noPos OR @noPos = '') " +
                    "     ORDER BY T1.CD_GOODS, T1.CD_WAREHOUSE " +
                    " ";

                string sTransType = "";
                string sMsg = "";

                string[] sFieldName = new string[4] { "cdStore", "cdGoods", "cdWareHouse", "noPos" };
                string[] sFieldValue = new string[4] { cdStore, cdGoods, cdWareHouse, noPos };

                // 쿼리 실행
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                // Rows are sent ordered by goods and then by warehouse.
                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 특가 다운로드
        private void slSpcTempDB(string gubun, string dsSpc, string cdGoods)
        {
            // Returns the MS_SPC_TEMP entry for the store, dsSpc and cdGoods, with the goods name
            // from MS_GOODS. An entry whose goods is missing from MS_GOODS is not returned, and
            // all three keys must match exactly.
            string sSql = "";
            try
            {
                sSql = " " +
                    "  SELECT  T1.CD_STORE,            " +
                    "          T1.DS_SPC,           " +
                    "          T1.CD_GOODS,         " +
                    "          T2.NM_GOODS,         " +
                    "          T1.PR_SALE,    " +
                    "          T1.CD_SAWON,       " +
                    "          T1.DT_CREATE,      " +
                    "          T1.NO_DEVICE_CHG   " +
                    "    FROM  MS_SPC_TEMP T1 INNER JOIN " +
                    "           MS_GOODS T2    ON T1.CD_STORE = T2.CD_STORE AND T1.CD_GOODS = T2.CD_GOODS " +
                    "   WHERE  T1.CD_STORE = @cdStore  " +
                    "     AND  T1.DS_SPC   = @dsSpc" +
                    "     AND  T1.CD_GOODS = @cdGoods" +
                    "";

                string sTransType = "";
                string sMsg = "";

                string[] sFieldName = new string[3] { "cdStore", "dsSpc", "cdGoods" };
                string[] sFieldValue = new string[3] { cdStore, dsSpc, cdGoods };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 특가 삭제
        private void slSpcTempDeleteDB(string gubun, string dsSpc, string cdGoods)
        {
            // Runs one DELETE through the connection string, with no transaction and no try block,
            // so a failure status surfaces directly as an exception carrying the helper's message.
            string sTransType = "";
            string sMsg = "";
            string sSql = "  DELETE FROM MS_SPC_TEMP WHERE CD_STORE = @cdStore AND DS_SPC = @dsSpc AND CD_GOODS = @cdGoods";
            // 배열 선언
            string[] sFieldName = new string[3] { "cdStore", "dsSpc", "cdGoods" };
            string[] sFieldValue = new string[3] { cdStore, dsSpc, cdGoods };

            dbTools.DBExecuteSQL(StaticClass.connectionString, sSql, sFieldName, sFieldValue, ref sTransType, ref sMsg);

            // The [DELETE] reply follows only a "0000" status, so a failed delete sends no reply
            // from this method.
            if (sTransType != "0000") throw new Exception(sMsg);

            sendData(gubun + "[DELETE]");
        }

        //price tag
        private void slPrintTempDB(string gubun, string dsPrint, string cdTemplate, string cdSawon, string ymdInsert, string cdGoods)
        {
            string sSql = "";
            try
            {
                // CD_TEMPLATE is sent zero-padded to three characters under the alias CD_TEMPALTE,
                // as spelled, and readers of the table must use that name. REPLICATE adds three
                // minus the code's length in zeros, so 7 becomes 007 and 42 becomes 042. All six
                // keys must match, and none of them is a wildcard.
                sSql = " " +
                    "  SELECT  T1.CD_STORE,            " +
                    "          T1.DS_PRINT,           " +
                    "          REPLICATE('0', 3-DATALENGTH(CONVERT(VARCHAR(3), T1.CD_TEMPLATE))) + CONVERT(VARCHAR(3), T1.CD_TEMPLATE) AS CD_TEMPALTE, " +
                    "          T1.CD_SAWON,       " +
                    "          T1.YMD_INSERT,       " +
                    "          T1.CD_GOODS,         " +
                    "          T2.NM_GOODS,         " +
                    "          T1.QTY_PRINT,    " +
                    "          T1.DT_CREATE,      " +
                    "          T1.NO_DEVICE_CHG   " +
                    "    FROM  MS_PRINT_TEMP T1 INNER JOIN" +
                    "           MS_GOODS T2      ON   T1.CD_STORE = T2.CD_STORE " +
                    "                            AND  T1.CD_GOODS = T2.CD_GOODS " +
                    "   WHERE  T1.CD_STORE    = @cdStore  " +
                    "     AND  T1.DS_PRINT    = @dsPrint" +
                    "     AND  T1.CD_TEMPLATE = @cdTemplate" +
                    "     AND  T1.CD_SAWON    = @cdSawon" +
                    "     AND  T1.YMD_INSERT  = @ymdInsert" +
                    "     AND  T1.CD_GOODS    = @cdGoods" +
                    "";

                string sTransType = "";
                string sMsg = "";

                string[] sFieldName = new string[6] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods" };
                // The template code is bound after passing through basicModul.ToInt with 0 as the
                // second argument and back to text. The delete below binds it the same way, so
                // both methods filter on the same value.
                string[] sFieldValue = new string[6] { cdStore, dsPrint, basicModul.ToInt(cdTemplate, 0).ToString(), cdSawon, ymdInsert, cdGoods };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sSql, sFieldName, sFieldValue, "listDataTable", ref sTransType, ref sMsg);

                // 오류 확인
                if (sTransType != "0000")
                {
                    throw new Exception(sMsg);
                }

                int dataCount = dataTable.Rows.Count;

                // 결과 전송
                sendData(gubun + "ROWCOUNT=" + dataCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dataCount.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        // 가격 라벨 삭제
        private void slPrintTempDeleteDB(string gubun, string dsPrint, string cdTemplate, string cdSawon, string ymdInsert, string cdGoods)
        {
            string sTransType = "";
            string sMsg = "";
            // This uses the same six-key filter as slPrintTempDB but no join to MS_GOODS. It
            // therefore also removes matching rows whose goods has no MS_GOODS row, which the
            // download never returned.
            string sSql = "  DELETE FROM MS_PRINT_TEMP WHERE CD_STORE = @cdStore AND DS_PRINT = @dsPrint AND CD_TEMPLATE = @cdTemplate AND CD_SAWON = @cdSawon AND YMD_INSERT = @ymdInsert AND CD_GOODS = @cdGoods";
            // 배열 선언
            string[] sFieldName = new string[6] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods" };
            string[] sFieldValue = new string[6] { cdStore, dsPrint, basicModul.ToInt(cdTemplate, 0).ToString(), cdSawon, ymdInsert, cdGoods };

            dbTools.DBExecuteSQL(StaticClass.connectionString, sSql, sFieldName, sFieldValue, ref sTransType, ref sMsg);

            if (sTransType != "0000") throw new Exception(sMsg);

            // As with the special temp delete, the reply is sent only after a "0000" status.
            sendData(gubun + "[DELETE]");
        }
    }
}
