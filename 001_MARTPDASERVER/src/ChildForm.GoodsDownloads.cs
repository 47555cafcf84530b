/*
 * Answers PDA download requests by running SQL Server queries scoped to the cdStore field and
 * sending the requester a short reply through sendData, with a matching log line through
 * expression. The rows themselves are not sent from here. Each query result overwrites the form's
 * shared dataTable field, so a result only lasts until the next download on the same form. Every
 * database call goes through dbTools with named parameters. Any status other than "0000" becomes
 * an exception whose message the caller receives. The goods and stocktake downloads also cut their
 * code-ordered results into 1000-row pages and send each page's first and last goods code with the
 * row count; the other methods send only a count or a fixed acknowledgement.
 */
using MART_PDA_SERVER;
using System;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    public partial class ChildForm : Form
    {
        #region 간편보고서 DB 조회
        /// <summary>
        /// 간편보고서 DB 조회
        /// </summary>
        /// <param name="gubun">패킷 구분 값</param>
        private void quickReportDB(string gubun)
        {
            // quickReportDB builds one statement whose rows all share seven text columns, with the
            // first column naming the section. '00' is a single row with the server clock. '01'
            // holds daily totals, '02' today's top 20 goods, '03' hourly today-versus-yesterday
            // figures, '04' payment totals for today and yesterday, and '05' totals per goods
            // class. Callers must split the table by that first column.
            string sql = "";

            try
            {
                // Today's date is a yyyyMMdd string. DATEADD accepts it, and CONVERT style 112
                // turns a shifted date back into eight characters, so it compares directly with
                // YMD_SALE. Section '01' spans seven days before ymdSale through ymdSale
                // inclusive, giving up to eight daily rows. Sections '03' and '04' use one day
                // back for yesterday, and '04' lists both dates itself so each appears with zeros
                // when there were no sales.
                string ymdSale = DateTime.Now.ToString("yyyyMMdd");
                
                // Numbers are converted to VARCHAR so every UNION ALL branch fits the same string
                // columns, and every branch drops rows with DS_SALE 'V'. Margin is (sales − cost)
                // ÷ sales × 100 rounded to two places, or '0' when sales are zero so there is no
                // division by zero. The hour is characters 12–13 of style-120 text ('yyyy-mm-dd
                // hh:mi:ss'). It is left-joined onto 24 fixed slots, the last labelled '23~00', so
                // empty hours show 0. The per-customer average for 50000 over 4 receipts is 12500.
                // A class's share divides its sales by the single-row day total T3.
                sql = "  SELECT  '00' AS GUBUN,"
                    + "            CONVERT(VARCHAR, GETDATE(), 120),"
                    + "            '',"
                    + "            '',"
                    + "            '',"
                    + "            '',"
                    + "            ''"
                    + "  UNION ALL"
                    + "   SELECT  '01' AS GUBUN,"
                    + "            T1.YMD_SALE,"
                    + "            CONVERT(VARCHAR,SUM(ISNULL(AMT_SALE,0))) AS AMT_SALE,"
                    + "            CONVERT(VARCHAR,COUNT(T1.NO_RCP)) AS CNT_PERSON,"
                    + "            CASE WHEN  SUM(ISNULL(AMT_SALE,0)) = 0 THEN "
                    + "             '0'"
                    + "           ELSE "
                    + "             CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND(((SUM(ISNULL(AMT_SALE,0)) - SUM(ISNULL(AMT_BUY,0))) / SUM(ISNULL(AMT_SALE,0))) * 100, 2)))"
                    + "           END AS PROFIT,"
                    + "            '',"
                    + "            ''"
                    + "      FROM  SL_SALE_H T1"
                    + "     WHERE  T1.CD_STORE = @cdStore"
                    + "       AND  T1.YMD_SALE BETWEEN CONVERT(VARCHAR(10), DATEADD(DAY, -7, @ymdSale), 112) AND @ymdSale"
                    + "       AND  T1.DS_SALE != 'V'"
                    + "  GROUP BY  T1.YMD_SALE"
                    + "  UNION ALL "
                    + "           SELECT  '02' AS GUBUN,"
                    + "            T1.CD_GOODS,"
                    + "            T2.NM_GOODS,"
                    + "            CONVERT(VARCHAR,T1.AMT_SALE) AS AMT_SALE,"
                    + "            CASE WHEN  ISNULL(AMT_SALE,0) = 0 THEN "
                    + "             '0'"
                    + "           ELSE "
                    + "             CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND(((ISNULL(AMT_SALE,0) - ISNULL(AMT_BUY,0)) / ISNULL(AMT_SALE,0)) * 100, 2)))"
                    + "           END AS PROFIT,"
                    + "            '',"
                    + "            ''"
                    + "      FROM (SELECT  TOP 20 T1.CD_STORE,"
                    + "                    T1.CD_GOODS,"
                    + "                    T1.AMT_BUY,"
                    + "                    T1.AMT_SALE"
                    + "              FROM (SELECT  T1.CD_STORE,"
                    + "                            T1.CD_GOODS,"
                    + "                            SUM(ISNULL(T1.AMT_BUY,0)) AS AMT_BUY,"
                    + "                            SUM(ISNULL(T1.AMT_SALE,0)) AS AMT_SALE"
                    + "                      FROM  SL_SALE_D T1"
                    + "                     WHERE  T1.CD_STORE = @cdStore"
                    + "                       AND  T1.YMD_SALE = @ymdSale"
                    + "                       AND  T1.DS_SALE  != 'V'"
                    + "                  GROUP BY  T1.CD_STORE, T1.CD_GOODS"
                    + "                   ) T1"
                    + "          ORDER BY  T1.AMT_SALE DESC"
                    + "           ) T1 INNER JOIN"
                    + "            MS_GOODS T2 ON  T1.CD_STORE = T2.CD_STORE"
                    + "                         AND T1.CD_GOODS = T2.CD_GOODS"
                    + "  UNION ALL"
                    + "            SELECT  '03' AS GUBUN,"
                    + "            T1.FROM_HOUR + '~' + T1.TO_HOUR AS HOUR,"
                    + "            CONVERT(VARCHAR,ISNULL(T3.AMT_SALE,0)) AS YESTERDAY_AMT_SALE,"
                    + "            CONVERT(VARCHAR,ISNULL(T3.CNT_PERSON,0)) AS YESTERDAY_CNT_PERSON,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.AMT_SALE,0)) AS TODAY_AMT_SALE,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.CNT_PERSON,0)) AS TODAY_CNT_PERSON,"
                    + "            CASE WHEN  ISNULL(T2.CNT_PERSON,0) = 0 THEN "
                    + "             '0'"
                    + "           ELSE "
                    + "             CONVERT(VARCHAR,CONVERT(INT,ROUND(ISNULL(T2.AMT_SALE,0) / ISNULL(T2.CNT_PERSON,0), 0)))"
                    + "           END AS TODAY_UNITAMT_PERSON"
                    + "      FROM (SELECT  '00' AS FROM_HOUR, '01' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '01' AS FROM_HOUR, '02' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '02' AS FROM_HOUR, '03' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '03' AS FROM_HOUR, '04' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '04' AS FROM_HOUR, '05' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '05' AS FROM_HOUR, '06' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '06' AS FROM_HOUR, '07' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '07' AS FROM_HOUR, '08' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '08' AS FROM_HOUR, '09' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '09' AS FROM_HOUR, '10' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '10' AS FROM_HOUR, '11' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '11' AS FROM_HOUR, '12' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '12' AS FROM_HOUR, '13' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '13' AS FROM_HOUR, '14' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '14' AS FROM_HOUR, '15' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '15' AS FROM_HOUR, '16' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '16' AS FROM_HOUR, '17' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '17' AS FROM_HOUR, '18' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '18' AS FROM_HOUR, '19' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '19' AS FROM_HOUR, '20' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '20' AS FROM_HOUR, '21' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '21' AS FROM_HOUR, '22' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '22' AS FROM_HOUR, '23' AS TO_HOUR "
                    + "            UNION ALL"
                    + "            SELECT  '23' AS FROM_HOUR, '00' AS TO_HOUR "
                    + "            ) T1 LEFT OUTER JOIN"
                    + "            (SELECT  T1.HOUR,"
                    + "                    SUM(ISNULL(T1.AMT_SALE,0)) AS AMT_SALE,"
                    + "                    COUNT(T1.HOUR) AS CNT_PERSON"
                    + "              FROM (SELECT  SUBSTRING(CONVERT(VARCHAR, T1.DT_SALE, 120), 12, 2) AS HOUR,"
                    + "                            T1.AMT_SALE"
                    + "                      FROM  SL_SALE_H T1"
                    + "                     WHERE  T1.CD_STORE = @cdStore"
                    + "                       AND  T1.YMD_SALE = @ymdSale"
                    + "                       AND  T1.DS_SALE != 'V'"
                    + "                   ) T1"
                    + "          GROUP BY  T1.HOUR"
                    + "           ) T2 ON T1.FROM_HOUR = T2.HOUR LEFT OUTER JOIN"
                    + "           (SELECT  T1.HOUR,"
                    + "                    SUM(ISNULL(T1.AMT_SALE,0)) AS AMT_SALE,"
                    + "                    COUNT(T1.HOUR) AS CNT_PERSON"
                    + "              FROM (SELECT  SUBSTRING(CONVERT(VARCHAR, T1.DT_SALE, 120), 12, 2) AS HOUR,"
                    + "                            T1.AMT_SALE"
                    + "                      FROM  SL_SALE_H T1"
                    + "                     WHERE  T1.CD_STORE = @cdStore"
                    + "                       AND  T1.YMD_SALE = CONVERT(VARCHAR(10), DATEADD(DAY, -1, @ymdSale), 112) "
                    + "                       AND  T1.DS_SALE != 'V'"
                    + "                   ) T1"
                    + "          GROUP BY  T1.HOUR"
                    + "           ) T3 ON T1.FROM_HOUR = T3.HOUR"
                    + "  UNION ALL"
                    + "            SELECT  '04' AS GUBUN,"
                    + "            T1.SALE_DATE,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.AMT_CARD,0)) AS AMT_CARD,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.AMT_CASH,0)) AS AMT_CASH,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.AMT_CASHRCP,0)) AS AMT_CASHRCP,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.AMT_CHECK,0)) AS AMT_CHECK,"
                    + "            CONVERT(VARCHAR,ISNULL(T2.AMT_ETC,0)) AS AMT_ETC"
                    + "      FROM (SELECT   @ymdSale AS SALE_DATE"
                    + "            UNION ALL"
                    + "            SELECT   CONVERT(VARCHAR(10), DATEADD(DAY, -1, @ymdSale), 112)  AS SALE_DATE"
                    + "           ) T1 LEFT OUTER JOIN"
                    + "            (SELECT  T1.YMD_SALE,"
                    + "                    SUM(T1.AMT_CARD) AS AMT_CARD,"
                    + "                    SUM(T1.AMT_CASH) AS AMT_CASH,"
                    + "                    SUM(T1.AMT_CASHRCP) AS AMT_CASHRCP,"
                    + "                    SUM(T1.AMT_CHECK) AS AMT_CHECK,"
                    + "                    SUM(T1.AMT_TRUST+T1.AMT_GIFT+T1.AMT_OKC+T1.AMT_TMONEY) AS AMT_ETC"
                    + "              FROM  SL_SALE_H T1"
                    + "             WHERE  T1.CD_STORE = @cdStore"
                    + "               AND  T1.YMD_SALE = @ymdSale"
                    + "               AND  T1.DS_SALE != 'V'"
                    + "          GROUP BY  T1.CD_STORE, T1.YMD_SALE"
                    + "          UNION ALL"
                    + "            SELECT  T1.YMD_SALE,"
                    + "                    SUM(T1.AMT_CARD) AS AMT_CARD,"
                    + "                    SUM(T1.AMT_CASH) AS AMT_CASH,"
                    + "                    SUM(T1.AMT_CASHRCP) AS AMT_CASHRCP,"
                    + "                    SUM(T1.AMT_CHECK) AS AMT_CHECK,"
                    + "                    SUM(T1.AMT_TRUST+T1.AMT_GIFT+T1.AMT_OKC+T1.AMT_TMONEY) AS AMT_ETC"
                    + "              FROM  SL_SALE_H T1"
                    + "             WHERE  T1.CD_STORE = @cdStore"
                    + "               AND  T1.YMD_SALE = CONVERT(VARCHAR(10), DATEADD(DAY, -1, @ymdSale), 112) "
                    + "               AND  T1.DS_SALE != 'V'"
                    + "          GROUP BY  T1.CD_STORE, T1.YMD_SALE "
                    + "           ) T2 ON T1.SALE_DATE = YMD_SALE "
                    + "  UNION ALL"
                    + "            SELECT  '05' AS GUBUN,"
                    + "           T1.CD_CLASS,"
                    + "           ISNULL(T2.NM_CLASS,'') AS NM_CLASS,"
                    + "           T1.AMT_SALE,"
                    + "           T1.PROFIT,"
                    + "           CASE WHEN ISNULL(T3.AMT_TOTAL,0) = 0 THEN "
                    + "             '0'"
                    + "           ELSE "
                    + "             CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND((T1.AMT_SALE / T3.AMT_TOTAL) * 100, 2)))"
                    + "           END AS SHARE,"
                    + "           ''"
                    + "     FROM (SELECT  LEFT(ISNULL(T2.CD_CLASS,''),2) AS CD_CLASS,"
                    + "                    CONVERT(VARCHAR,SUM(ISNULL(T1.AMT_SALE,0))) AS AMT_SALE,"
                    + "                   CASE WHEN  SUM(ISNULL(AMT_SALE,0)) = 0 THEN "
                    + "                     '0'"
                    + "                   ELSE "
                    + "                      CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND(((SUM(ISNULL(AMT_SALE,0)) - SUM(ISNULL(AMT_BUY,0))) / SUM(ISNULL(AMT_SALE,0))) * 100, 2)))"
                    + "                   END AS PROFIT"
                    + "             FROM  SL_SALE_D T1 INNER JOIN"
                    + "                    MS_GOODS T2 ON  T1.CD_STORE = T2.CD_STORE"
                    + "                               AND T1.CD_GOODS = T2.CD_GOODS"
                    + "            WHERE  T1.CD_STORE = @cdStore"
                    + "              AND  T1.YMD_SALE = @ymdSale"
                    + "              AND  T1.DS_SALE != 'V'"
                    + "         GROUP BY  LEFT(ISNULL(T2.CD_CLASS,''),2)"
                    + "          ) T1 LEFT OUTER JOIN"
                    + "           MS_GOODS_CLASS T2 ON  T2.CD_STORE = @cdStore"
                    + "                            AND T1.CD_CLASS = T2.CD_CLASS,"
                    + "          (SELECT  SUM(T1.AMT_SALE) AS AMT_TOTAL"
                    + "             FROM  SL_SALE_H T1"
                    + "            WHERE  T1.CD_STORE = @cdStore"
                    + "              AND  T1.YMD_SALE = @ymdSale"
                    + "              AND  T1.DS_SALE != 'V'"
                    + "          ) T3 ";

                // Filled by the helper through ref; "0000" is the only value treated as success
                // below.
                string errCode = "";
                string errMessage = "";
                // Names and values are written in matching order, name i with value i; keep both
                // arrays aligned when adding a parameter.
                string[] parameterNames = new string[] { "cdStore", "ymdSale" };
                string[] parameterValues = new string[] { cdStore, ymdSale };

                #region 간편보고서 정보 조회
                // Replaces whatever the previous download left in the shared dataTable field; no
                // lock is taken here, unlike the goods query.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sql, parameterNames, parameterValues, "listDataTable", ref errCode, ref errMessage);
                // Any other code is surfaced as an exception carrying the helper's message, before
                // any reply is sent.
                if (errCode != "0000")
                {
                    throw new Exception(errMessage);
                }
                #endregion 간편보고서 정보 조회

                // The count covers all sections together, including the single '00' row, so it is
                // at least 1 whenever the query succeeds.
                int rowCount = dataTable.Rows.Count;

                // The reply is the request's gubun followed by "ROWCOUNT=" and the number.
                sendData(gubun + "ROWCOUNT=" + rowCount);
                // The log line records the same count against the noPda field.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount);
            }
            catch (Exception ex)
            {
                // Only the message is carried over, so the caller receives a plain Exception
                // without the original type or stack trace.
                throw new Exception(ex.Message);
            }
        }
        #endregion 간편보고서 DB 조회

        #region 상품정보 DB 조회
        /// <summary>
        /// 상품정보 DB 조회
        /// </summary>
        /// <param name="gubun">패킷 구분 값</param>
        private void msGoodsDB(string gubun, string pdaGubun, string cdGoods, string cdTrdpl)
        {
            // msGoodsDB first reads two one-character expiry settings from the store row and turns
            // them into cut-off dates. It then runs the goods query with those dates and replies
            // with the row count and 1000-row code ranges. pdaGubun, cdGoods and cdTrdpl shape the
            // query, and the dsline and fixDateTime fields choose the change-time filter.
            string sql = "";
            try
            {
                // This connection and transaction serve only the store-settings read through
                // DBExecuteDataReaderTrans; the goods query later goes through the connection
                // string instead.
                SqlConnection conn = null;
                SqlTransaction tx = null;
                
                try
                {
                    conn = new SqlConnection(StaticClass.connectionString);
                    // A failure to open or begin is rethrown before any query runs.
                    conn.Open();

                    tx = conn.BeginTransaction();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }

                // SUBSTRING is 1-based, so these are the 251st and 252nd characters of
                // MS_STORE.CONF, one setting each for sale and purchase.
                sql = "  SELECT  SUBSTRING(T1.CONF, 251, 1) AS EXPIRE_MONTH_SALE,"
                    + "           SUBSTRING(T1.CONF, 252, 1) AS EXPIRE_MONTH_BUY"
                    + "      FROM  MS_STORE T1"
                    + "     WHERE  T1.CD_STORE = @cdStore  ";

                string status = "";
                string message = "";
                string[] parameterNames = new string[] { "cdStore" };
                string[] parameterValues = new string[] { cdStore };

                #region 유효기간 조회
                // The reader is tied to conn and tx; on a non-"0000" status the reader and
                // connection are closed before the exception is thrown.
                SqlDataReader reader = dbTools.DBExecuteDataReaderTrans(sql, parameterNames, parameterValues, conn, tx, ref status, ref message);
                if (status != "0000")
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    conn.Close();

                    throw new Exception(message);
                }

                // Both settings stay empty strings when no store row is found.
                string expireMonthSale = "";
                string expireMonthBuy = "";
                if (reader.Read())
                {
                    expireMonthSale = reader["EXPIRE_MONTH_SALE"].ToString();
                    expireMonthBuy = reader["EXPIRE_MONTH_BUY"].ToString();
                }
                // Reader and connection are closed once the single row has been read, before the
                // date arithmetic and the second query.
                reader.Close();
                conn.Close();

                #region 유효기간 개월수를 실제 개월수로 변경 계산
                // A character's position in this string is its month count: '0' to '9' give 0 to
                // 9, and 'A' to 'Z' give 10 to 35.
                string expireDateCheckList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                // For setting '3', IndexOf gives 3, negated to −3, so the cut-off is three months
                // before today; 'C' gives index 12, so one year back.
                int monthsToIncrease = expireDateCheckList.IndexOf(expireMonthSale);
                monthsToIncrease = -1 * monthsToIncrease;
                // Index 0 ('0') is replaced by −240, moving the cut-off twenty years back.
                monthsToIncrease = monthsToIncrease == 0 ? -240 : monthsToIncrease;
                // The sale cut-off is formatted yyyyMMdd to match MS_GOODS_TRD.YMD_SALE text.
                string expireDateSale = DateTime.Today.AddMonths(monthsToIncrease).ToString("yyyyMMdd");

                // The purchase setting is converted the same way, and its cut-off is compared with
                // YMD_BUY.
                monthsToIncrease = expireDateCheckList.IndexOf(expireMonthBuy);
                monthsToIncrease = -1 * monthsToIncrease;
                monthsToIncrease = monthsToIncrease == 0 ? -240 : monthsToIncrease;
                // Both cut-offs apply in the T3 partner-price subquery, where a price older than
                // its cut-off becomes NULL. T3 only takes partners from MS_TRD with DS_STATUS 0
                // and DS_PRICE '9', and a NULL DS_PRICE counts as '0'. When dsline is '[ONLINE]'
                // the partner is @cdTrdpl; otherwise it is each goods' own CD_TRDPL.
                string expireDateBuy = DateTime.Today.AddMonths(monthsToIncrease).ToString("yyyyMMdd");
                #endregion 유효기간 개월수를 실제 개월수로 변경 계산
                #endregion 유효기간 조회

                #region 내부 변경시간이 없을 경우 기준시간 초기화
                // When no change time is held, or dsline is "[ONLINE]", the baseline is set a
                // hundred years back, so the DT_CHANGE filter below lets every goods row through.
                if (fixDateTime == "" || dsline == "[ONLINE]")
                    fixDateTime = DateTime.Now.AddYears(-100).ToString("yyyy-MM-dd hh:mm:ss");
                #endregion 내부 변경시간이 없을 경우 기준시간 초기화

                // Column order is fixed. PR_BOTTLE is the purchase price of the goods named by
                // CD_BOTTLE, and LAST_PR_BUY and LAST_PR_SALE come from T3. CD_GOODS_T is returned
                // only when QTY_NEPUM > 1 or YN_LINK is 'Y' and it differs from the goods' own
                // code; otherwise it is ''.
                sql = "  SELECT  T1.CD_STORE"
                    + "               ,T1.CD_GOODS"
                    + "               ,T1.NM_GOODS"
                    + "               ,T1.DS_GOODS"
                    + "               ,T1.PR_SALE"
                    + "               ,T1.DS_TAX"
                    + "               ,T1.DS_STOCK"
                    + "               ,T1.NM_UNIT"
                    + "               ,T1.CD_TRDPL"
                    + "               ,T1.PR_BUY"
                    + "               ,T1.QTY_SAFETY"
                    + "               ,T1.CD_CLASS"
                    + "               ,T1.NM_SPEC"
                    + "               ,T2.PR_BUY AS PR_BOTTLE"
                    // PR_BUY 유효기간에 따른 조건처리
                    + "               ,T3.PR_BUY AS LAST_PR_BUY"          // 최종매입가
                    // PR_SALE 유효기간에 따른 조건처리 
                    + "               ,T3.PR_SALE AS LAST_PR_SALE"        // 최종판매가
                    // 재고수량
                    + "               ,T4.QTY_STOCK"
                    + "               ,T1.PR_SALE_PROFIT"                 // 매가이익
                    + "               ,T1.CD_THROW"                       // 폐기구분코드
                    + "               ,ISNULL(T1.RATE_INCENTIVES,0) AS RATE_INCENTIVES"    // 인센티브비율
                    + "               ,T1.CD_POSITION"                    // 진열위치
                    + "               ,T1.YN_DC"                          // 행사여부
                    + "               ,T1.YN_PRICEFIX"                    // 가격고정여부
                    + "               ,T1.YN_SALEEND"                     // 판매종료여부
                    + "               ,CASE WHEN (T1.QTY_NEPUM > 1 OR T1.YN_LINK = 'Y') AND T1.CD_GOODS != T1.CD_GOODS_T THEN T1.CD_GOODS_T ELSE '' END AS CD_GOODS_T"
                    + "               ,T1.QTY_NEPUM"
                    + "               ,T1.YN_LINK";

                #region 활성화(일반판매단가+설정단가)
                // Only pdaGubun "3" appends the five PR_SALE_TRD columns after YN_LINK, so the
                // column set returned depends on this flag.
                if (pdaGubun == "3")
                {
                    sql = sql
                        + "         ,T1.PR_SALE_TRD1"
                        + "         ,T1.PR_SALE_TRD2"
                        + "         ,T1.PR_SALE_TRD3"
                        + "         ,T1.PR_SALE_TRD4"
                        + "         ,T1.PR_SALE_TRD5" ;
                }
                #endregion 활성화(일반판매단가+설정단가)

                // Stock (T4) covers the current month only. It is the SL_STOCK_MONTH base for this
                // year-month, plus purchases, minus non-'V' sales, plus SL_SILSA settled
                // quantities changed this month. Each movement is multiplied by QTY_NEPUM and
                // credited to CD_GOODS_T, so buying 2 of a goods with QTY_NEPUM 10 adds 20 to the
                // goods it points to. Only goods whose CD_GOODS_T is themselves or NULL get a
                // stock row. An empty @cdGoods returns every goods with YN_USE 'Y'.
                sql = sql
                    + "    FROM  MS_GOODS T1 LEFT OUTER JOIN"
                    + "           MS_GOODS T2 ON  T1.CD_STORE = T2.CD_STORE"
                    + "                      AND T1.CD_BOTTLE = T2.CD_GOODS LEFT OUTER JOIN"
                    + "          (SELECT  T1.CD_STORE,"
                    + "                   T1.CD_TRDPL,"
                    + "                   T1.CD_GOODS,"
                    + "                   CASE WHEN T1.YMD_SALE >= @expireDateSale THEN"
                    + "                    T1.PR_SALE"
                    + "                   ELSE"
                    + "                    NULL"
                    + "                   END AS PR_SALE,"
                    + "                   CASE WHEN T1.YMD_BUY >= @expireDateBuy THEN"
                    + "                   T1.PR_BUY"
                    + "                   ELSE"
                    + "                    NULL"
                    + "                   END AS PR_BUY"
                    + "             FROM  MS_GOODS_TRD T1"
                    + "            WHERE  T1.CD_STORE = @cdStore"
                    + "              AND  T1.CD_TRDPL IN "
                    + "                 (SELECT  CD_TRDPL "
                    + "                    FROM  MS_TRD T1"
                    + "                   WHERE  T1.CD_STORE  = @cdStore "
                    + "                     AND  T1.DS_STATUS = 0        "
                    + "                     AND  ISNULL(T1.DS_PRICE,'0')  = '9' "
                    + "                  ) "
                    + "          ) T3 ON  T1.CD_STORE = T3.CD_STORE"
                    + "              AND T3.CD_TRDPL = CASE WHEN '[ONLINE]' = @dsline THEN @cdTrdpl ELSE T1.CD_TRDPL END"
                    + "              AND T1.CD_GOODS = T3.CD_GOODS LEFT OUTER JOIN"
                    + "           (SELECT  T1.CD_GOODS, "
                    + "                    ISNULL(T2.QTY_MONTH,0) + ISNULL(T3.QTY,0) + ISNULL(T4.QTY,0) + ISNULL(T5.QTY,0) AS QTY_STOCK"
                    + "              FROM  MS_GOODS T1 "
                    + " LEFT OUTER JOIN                        "
                    + "                   (SELECT  T1.CD_GOODS, "
                    + "                            SUM(T1.QTY_BASE) AS QTY_MONTH"
                    + "                      FROM  SL_STOCK_MONTH T1"
                    + "                     WHERE  T1.CD_STORE      = @cdStore"
                    + "                         AND  T1.YM_STOCK      = LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)"
                    + "                  GROUP BY  T1.CD_GOODS "
                    + "                   ) T2 ON  T1.CD_GOODS = T2.CD_GOODS"
                    + " LEFT OUTER JOIN                  "
                    + "                   (SELECT  G.CD_GOODS_T,"
                    + "                            SUM(B.QTY_BUY * G.QTY_NEPUM) AS QTY"
                    + "                      FROM  SL_BUY_D AS B INNER JOIN"
                    + "                           MS_GOODS AS G ON G.CD_STORE = B.CD_STORE AND  G.CD_GOODS = B.CD_GOODS"
                    + "                     WHERE  B.CD_STORE    = @cdStore "
                    + "                        AND  B.YMD_BUY     BETWEEN LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)+'01' AND CONVERT(VARCHAR(8), GETDATE(), 112)"
                    + "                        AND  G.CD_GOODS_T != ''"
                    + "                  GROUP BY  G.CD_GOODS_T "
                    + "                   ) T3 ON  T1.CD_GOODS = T3.CD_GOODS_T"
                    + " LEFT OUTER JOIN                  "
                    + "                   (SELECT  G.CD_GOODS_T,"
                    + "                            -SUM(A.QTY_SALE * G.QTY_NEPUM) AS QTY"
                    + "                      FROM  SL_SALE_D AS A INNER JOIN "
                    + "                            SL_SALE_H AS B ON A.CD_STORE = B.CD_STORE AND A.YMD_SALE = B.YMD_SALE AND A.NO_POS = B.NO_POS AND A.NO_RCP = B.NO_RCP "
                    + " INNER JOIN"
                    + "                            MS_GOODS  AS G ON G.CD_STORE = A.CD_STORE AND G.CD_GOODS = A.CD_GOODS"
                    + "                     WHERE  A.CD_STORE    = @cdStore "
                    + "                        AND  A.YMD_SALE    BETWEEN LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)+'01' AND CONVERT(VARCHAR(8), GETDATE(), 112)"
                    + "                        AND  B.DS_SALE    <> 'V'"
                    + "                  GROUP BY  G.CD_GOODS_T"
                    + "                   ) T4 ON T1.CD_GOODS = T4.CD_GOODS_T"
                    + " LEFT OUTER JOIN "
                    + "                   (SELECT  G.CD_GOODS_T,"
                    + "                            SUM(S.QTY_SETTLE * G.QTY_NEPUM) AS QTY"
                    + "                      FROM  SL_SILSA AS S INNER JOIN "
                    + "                             MS_GOODS AS G ON G.CD_STORE = S.CD_STORE AND  G.CD_GOODS = S.CD_GOODS"
                    + "                     WHERE  S.CD_STORE    = @cdStore "
                    + "                        AND  S.YM_SILSA    = LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6) "
                    + "                        AND  CONVERT(VARCHAR(8),S.DT_CHANGE,112) BETWEEN LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)+'01' AND CONVERT(VARCHAR(8), GETDATE(), 112)"
                    + "                        AND  S.QTY_SETTLE  IS NOT NULL"
                    + "                  GROUP BY  G.CD_GOODS_T"
                    + "                   ) T5 ON T1.CD_GOODS = T5.CD_GOODS_T"
                    + "           WHERE  T1.CD_STORE = @cdStore "
                    + "             AND (T1.CD_GOODS_T = T1.CD_GOODS OR T1.CD_GOODS_T IS NULL)"
                    + "           ) T4 ON T1.CD_GOODS = T4.CD_GOODS"
                    + "    WHERE  T1.CD_STORE = @cdStore "
                    + "      AND (T1.CD_GOODS = @cdGoods OR @cdGoods = '')   "
                    + "      AND  T1.YN_USE   = 'Y'   ";

                // Online compares DT_CHANGE as a datetime after converting @fixDateTime. Offline
                // compares style-120 text ('yyyy-mm-dd hh:mi:ss') with fixDateTime as strings,
                // which orders like time when fixDateTime has the same fixed-width layout.
                if (dsline == "[ONLINE]")
                    sql = sql + "     AND  T1.DT_CHANGE >= CONVERT(DATETIME, @fixDateTime)  ";
                else
                    sql = sql + "     AND  CONVERT(VARCHAR(19), T1.DT_CHANGE, 120) >= @fixDateTime  ";

                // This sort by CD_GOODS makes each 1000-row page below a contiguous range of
                // codes.
                sql = sql + "ORDER BY  T1.CD_GOODS ASC   ";

                parameterNames = new string[] { "cdStore", "expireDateSale", "expireDateBuy", "cdGoods", "dsline", "cdTrdpl", "fixDateTime" };
                // A null fixDateTime reaches the query as an empty string.
                parameterValues = new string[] { cdStore, expireDateSale, expireDateBuy, cdGoods, dsline, cdTrdpl, fixDateTime ?? "" };

                string errCode = "";
                string errMessage = "";
                #region 상품 정보 조회
                // While this block runs, other threads locking the same form instance wait; the
                // other methods here assign dataTable without taking this lock.
                lock (this) 
                {
                    dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sql, parameterNames, parameterValues, "listDataTable", ref errCode, ref errMessage);     // 파라미터
                    if (errCode != "0000")
                        throw new Exception(errMessage);
                }
                #endregion 상품 정보 조회

                // The count is read after the lock is released, from whatever dataTable holds at
                // that moment.
                int rowCount = dataTable.Rows.Count;

                #region 페이징 계산
                // Page size in rows, for the range list sent with the count.
                int PAGING_CNT = 1000;

                int res = 0;
                // quotient receives the number of full pages and res the rows left over.
                int quotient = Math.DivRem(rowCount, PAGING_CNT, out res);

                // Leftover rows make one more page. For example, 2500 rows give 2 full pages with
                // res 500, so 3 pages. Exactly 2000 rows give 2 pages, and 0 rows give none,
                // leaving PKGubun empty.
                if (res > 0)
                    quotient++;

                string PKGubun = "";
                // For 2500 rows the loop takes the codes of rows 0 and 999, 1000 and 1999, then
                // 2000 and 2499.
                for (int i = 0; i < quotient; i++)
                {
                    // Pages before the last end at row (i+1)×1000−1 and get a trailing '|'. The
                    // last page ends at rowCount−1, which covers a partial page, and nothing
                    // follows it. Codes are right-padded with '0' to 14 characters, so "880123"
                    // becomes "88012300000000"; longer codes are not cut.
                    if (i < quotient - 1)
                        PKGubun = PKGubun + dataTable.Rows[i * PAGING_CNT]["CD_GOODS"].ToString().PadRight(14, '0') + "-" + dataTable.Rows[((i + 1) * PAGING_CNT) - 1]["CD_GOODS"].ToString().PadRight(14, '0') + "|";
                    else
                        PKGubun = PKGubun + dataTable.Rows[i * PAGING_CNT]["CD_GOODS"].ToString().PadRight(14, '0') + "-" + dataTable.Rows[rowCount - 1]["CD_GOODS"].ToString().PadRight(14, '0');
                }
                #endregion 페이징 계산

                // The reply reads gubun, "ROWCOUNT=", the count, '†', then the ranges as
                // "first-last|first-last".
                sendData(gubun + "ROWCOUNT=" + rowCount + "†" + PKGubun);
                // The log line carries only the count, not the ranges.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount);

            }
            catch (Exception ex)
            {
                // As elsewhere here, only the message survives into the new exception.
                throw new Exception(ex.Message);
            }
        }
        #endregion 상품정보 DB 조회

        #region 실사내역 DB 조회
        /// <summary>
        /// 실사내역 DB 조회
        /// </summary>
        /// <param name="gubun">패킷 구분 값</param>
        private void silsaGoodsDB(string gubun, string cdGoods, string cdWareHouse)
        {
            // silsaGoodsDB reads stocktake rows for the month given by the first six characters of
            // MS_STORE.YMD_SILSA. It replies with the count and 1000-row code ranges built the
            // same way as the goods download.
            string sql = "";

            try
            {
                #region 실사내역 쿼리
                // An empty cdGoods or cdWareHouse disables that filter. If the store row is
                // missing, the subquery yields NULL and no row matches. Rows are ordered by goods,
                // then warehouse.
                sql = "  SELECT  T1.CD_STORE, "
                    + "            T1.YM_SILSA, "
                    + "            T1.CD_GOODS,"
                    + "            T1.CD_WAREHOUSE,"
                    + "            T1.QTY_STOCK"
                    + "      FROM  SL_SILSA T1"
                    + "     WHERE (T1.CD_STORE = @cdStore) "
                    + "       AND (T1.YM_SILSA = (SELECT  SUBSTRING(YMD_SILSA,1,6)"
                    + "                           FROM  MS_STORE "
                    + "                          WHERE  CD_STORE = @cdStore"
                    + "                          ) "
                    + "          ) "
                    + "      AND (T1.CD_GOODS = @cdGoods OR @cdGoods = '')"
                    + "      AND (T1.CD_WAREHOUSE = @cdWareHouse OR @cdWareHouse = '')"
                    + " ORDER BY T1.CD_GOODS, T1.CD_WAREHOUSE  ";
                #endregion 실사내역 쿼리

                string errCode = "";
                string errMessage = "";
                // Names and values are written in matching order, name i with value i.
                string[] parameterNames = new string[] { "cdStore", "cdGoods", "cdWareHouse" };
                string[] parameterValues = new string[] { cdStore, cdGoods, cdWareHouse };

                #region 재고 정보 조회
                // Overwrites the shared dataTable field; no lock is taken here.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sql, parameterNames, parameterValues, "listDataTable", ref errCode, ref errMessage);
                if (errCode != "0000")
                {
                    throw new Exception(errMessage);
                }
                #endregion 재고 정보 조회

                // Counts stocktake rows, one per goods and warehouse pair returned, not distinct
                // goods.
                int rowCount = dataTable.Rows.Count;

                #region 페이징 계산
                int PAGING_CNT = 1000;

                int res = 0;
                // The same page arithmetic as the goods download: 1500 rows give 1 full page plus
                // 500 leftover, so 2 ranges.
                int quotient = Math.DivRem(rowCount, PAGING_CNT, out res);

                if (res > 0)
                    quotient++;

                string PKGubun = "";
                // Rows are sorted by goods then warehouse, so a goods with rows in several
                // warehouses can end one range and start the next, and adjacent ranges may share a
                // code.
                for (int i = 0; i < quotient; i++)
                {
                    if (i < quotient - 1)
                        PKGubun = PKGubun + dataTable.Rows[i * PAGING_CNT]["CD_GOODS"].ToString().PadRight(14, '0') + "-" + dataTable.Rows[((i + 1) * PAGING_CNT) - 1]["CD_GOODS"].ToString().PadRight(14, '0') + "|";
                    else
                        PKGubun = PKGubun + dataTable.Rows[i * PAGING_CNT]["CD_GOODS"].ToString().PadRight(14, '0') + "-" + dataTable.Rows[rowCount - 1]["CD_GOODS"].ToString().PadRight(14, '0');
                }
                #endregion 페이징 계산

                // The reply layout matches the goods download: count, '†', then the '|'-separated
                // ranges.
                sendData(gubun + "ROWCOUNT=" + rowCount + "†" + PKGubun);
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount);
            }
            catch (Exception ex)
            {
                // Only the message is carried into the rethrown exception.
                throw new Exception(ex.Message);
            }
        }
        #endregion 실사내역 DB 조회

        #region 본사 발주재고(1형) DB 조회
        /// <summary>
        /// 본사 발주재고(1형) DB 조회
        /// </summary>
        /// <param name="gubun">패킷 구분 값</param>
        /// <param name="dsOrder">발주 구분</param>
        /// <param name="cdGoods">상품코드</param>
        private void slOrderRequestDB(string gubun, string dsOrder, string cdGoods)
        {
            // slOrderRequestDB matches the request rows exactly on store, order type and goods
            // code. The INNER JOIN to MS_GOODS drops request rows that have no goods master. An
            // empty cdGoods here matches only rows whose code is '', unlike the '' wildcard used
            // by the other downloads.
            string sql = "";
            try
            {
                sql = "  SELECT  T1.CD_STORE,"
                    + "           T1.DS_ORDER,"
                    + "           T1.CD_GOODS,"
                    + "           T2.NM_GOODS,"
                    + "           T2.NM_UNIT,"
                    + "           T1.QTY_REQUEST,"
                    + "           T1.PR_BUY,"
                    + "           T1.PR_SALE,"
                    + "           T1.CD_SAWON,"
                    + "           T1.DT_CHANGE"
                    + "     FROM  SL_ORDER_REQUEST T1 "
                    + " INNER JOIN "
                    + "          MS_GOODS T2  ON  T1.CD_STORE = T2.CD_STORE"
                    + "                         AND T1.CD_GOODS = T2.CD_GOODS"
                    + "    WHERE  T1.CD_STORE = @cdStore"
                    + "       AND  T1.DS_ORDER = @dsOrder"
                    + "       AND  T1.CD_GOODS = @cdGoods "
                    ;

                string errCode = "";
                string errMessage = "";
                // Names and values are written in matching order, name i with value i.
                string[] parameterNames = new string[] { "cdStore", "dsOrder", "cdGoods" };
                string[] parameterValues = new string[] { cdStore, dsOrder, cdGoods };

                // Overwrites the shared dataTable field with the matched request rows.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, sql, parameterNames, parameterValues, "listDataTable", ref errCode, ref errMessage);     // 파라미터
                if (errCode != "0000")
                {
                    throw new Exception(errMessage);
                }

                // Only this count is returned; the request rows stay in dataTable.
                int rowCount = dataTable.Rows.Count;

                // The reply is gubun followed by "ROWCOUNT=" and the number.
                sendData(gubun + "ROWCOUNT=" + rowCount);
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount);

            }
            catch (Exception ex)
            {
                // Only the message survives into the rethrown exception.
                throw new Exception(ex.Message);
            }
        }
        #endregion 본사 발주재고(1형) DB 조회

        #region 본사 발주재고(1형) 삭제
        /// <summary>
        /// 본사 발주재고(1형) 삭제
        /// </summary>
        /// <param name="gubun">패킷 구분 값</param>
        /// <param name="dsOrder">발주 구분</param>
        /// <param name="cdGoods">상품코드</param>
        private void slOrderRequestDeleteDB(string gubun, string dsOrder, string cdGoods)
        {
            // This method has no try/catch, so anything DBExecuteSQL throws reaches the caller
            // unchanged; a non-"0000" code is turned into an exception below.
            string errCode = "";
            string errMessage = "";

            // Removes every row matching all three keys.
            string sql = "  DELETE FROM SL_ORDER_REQUEST WHERE CD_STORE = @cdStore AND DS_ORDER = @dsOrder AND CD_GOODS = @cdGoods";

            string[] parameterNames = new string[] { "cdStore", "dsOrder", "cdGoods" };
            string[] parameterValues = new string[] { cdStore, dsOrder, cdGoods };

            // No affected-row count is read, so the acknowledgement does not show whether any row
            // was deleted.
            dbTools.DBExecuteSQL(StaticClass.connectionString, sql, parameterNames, parameterValues, ref errCode, ref errMessage);
            if (errCode != "0000")
                throw new Exception(errMessage);

            // The acknowledgement is gubun followed by "[DELETE]", sent only after errCode came
            // back as "0000".
            sendData(gubun + "[DELETE]");
        }
        #endregion 본사 발주재고(1형) 삭제
    }
}
