/*
 * Answers handheld-terminal download requests for the store held in the cdStore field by running
 * parameterized SQL Server queries and reporting the row count back. Each query method builds its
 * SQL, runs it through dbTools into the shared dataTable field, and throws if the return code is
 * anything but "0000". It then sends a header of gubun plus "ROWCOUNT=" via sendData and logs
 * through expression with noPda. The goods master and inventory count methods also cut the sorted
 * result into 1000-row packs and append the first and last goods code of each pack. The rows stay
 * in dataTable rather than being sent here.
 */
#region Using Directives

using System;
using System.Data.SqlClient;
using System.Net.Sockets;

using System.Windows.Forms;


#endregion

namespace MART_PDA_SERVER
{
	public partial class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// 간편 리포트 SELECT
        /// GUBUN(헤더변수)
        /// YMD_SALE(날짜),AMT_SALE(매출),CNT_PERSON(건수),PROFIT(수익율)
        /// CD_GOODS(상품코드),NM_GOODS(상품명),AMT_SALE(매출),PROFIT(수익율)
        /// 당일 시간대별 매출 
        /// 일자별 결제 통계
        /// SHARE(판매비중),CD_CLASS(분류코드),NM_CLASS(분류명),AMT_SALE(매출),PROFIT(수익율)
        /// </summary>
        /// <param name="gubun"></param>
        private void quickReportDB(string gubun)
        {
            // Declared outside the try so the whole SQL text is in scope for the method; it is
            // assigned once below.
            string sql = "";

            try
            {
                // Uses the local clock of this server, so "today" is the server's date, not the
                // terminal's. The value is yyyyMMdd so it compares as a string against YMD_SALE
                // and converts back with style 112.
                string ymdSale = DateTime.Now.ToString("yyyyMMdd");

                // Six sections joined with UNION ALL, tagged by the GUBUN column '00' to '05',
                // each with exactly seven string columns so the unions line up; unused positions
                // are padded with ''. Voided sales (DS_SALE 'V') are left out everywhere. '00' is
                // one row holding the database server time. '01' gives one row per day from seven
                // days before @ymdSale through @ymdSale, with sales, receipt count and margin
                // percent. A zero sales total yields '0' instead of dividing by zero.
                sql = " "
                    + " SELECT  '00' AS GUBUN,"
                    + "           CONVERT(VARCHAR, GETDATE(), 120),"
                    + "           '',"
                    + "           '',"
                    + "           '',"
                    + "           '',"
                    + "           ''"
                    + "  UNION ALL "
                    + "  SELECT  '01' AS GUBUN,"
                    + "           T1.YMD_SALE,"
                    + "           CONVERT(VARCHAR,SUM(ISNULL(AMT_SALE,0))) AS AMT_SALE,"
                    + "           CONVERT(VARCHAR,COUNT(T1.NO_RCP)) AS CNT_PERSON,"
                    + "           CASE WHEN  SUM(ISNULL(AMT_SALE,0)) = 0 THEN "
                    + "            '0'"
                    + "          ELSE "
                    + "            CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND(((SUM(ISNULL(AMT_SALE,0)) - SUM(ISNULL(AMT_BUY,0))) / SUM(ISNULL(AMT_SALE,0))) * 100, 2)))"
                    + "          END AS PROFIT,"
                    + "           '',"
                    + "           ''"
                    + "     FROM  SL_SALE_H T1"
                    + "    WHERE  T1.CD_STORE = @cdStore"
                    + "      AND  T1.YMD_SALE BETWEEN CONVERT(VARCHAR(10), DATEADD(DAY, -7, @ymdSale), 112) AND @ymdSale"
                    + "      AND  T1.DS_SALE != 'V' "
                    + " GROUP BY  T1.YMD_SALE "
                    + " UNION ALL "
                    + "           SELECT  '02' AS GUBUN,"
                    + "           T1.CD_GOODS,"
                    + "           T2.NM_GOODS,"
                    + "           CONVERT(VARCHAR,T1.AMT_SALE) AS AMT_SALE,"
                    + "           CASE WHEN  ISNULL(AMT_SALE,0) = 0 THEN "
                    + "            '0'"
                    + "          ELSE "
                    + "            CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND(((ISNULL(AMT_SALE,0) - ISNULL(AMT_BUY,0)) / ISNULL(AMT_SALE,0)) * 100, 2)))"
                    + "          END AS PROFIT,"
                    + "           '',"
                    + "           ''"
                    + "     FROM (SELECT  TOP 20 T1.CD_STORE,"
                    + "                   T1.CD_GOODS,"
                    + "                   T1.AMT_BUY,"
                    + "                   T1.AMT_SALE"
                    + "             FROM (SELECT  T1.CD_STORE,"
                    + "                           T1.CD_GOODS,"
                    + "                           SUM(ISNULL(T1.AMT_BUY,0)) AS AMT_BUY,"
                    + "                           SUM(ISNULL(T1.AMT_SALE,0)) AS AMT_SALE"
                    + "                     FROM  SL_SALE_D T1"
                    + "                    WHERE  T1.CD_STORE = @cdStore"
                    + "                      AND  T1.YMD_SALE = @ymdSale"
                    + "                      AND  T1.DS_SALE  != 'V' "
                    + "                 GROUP BY  T1.CD_STORE, T1.CD_GOODS "
                    + "                  ) T1         "
                    + "         ORDER BY  T1.AMT_SALE DESC "
                    + "          ) T1 INNER JOIN "
                    + "           MS_GOODS T2 ON  T1.CD_STORE = T2.CD_STORE "
                    + "                         AND T1.CD_GOODS = T2.CD_GOODS "
                    + " UNION ALL "
                    + "           SELECT  '03' AS GUBUN,"
                    + "           T1.FROM_HOUR + '~' + T1.TO_HOUR AS HOUR,"
                    + "           CONVERT(VARCHAR,ISNULL(T3.AMT_SALE,0)) AS YESTERDAY_AMT_SALE,"
                    + "           CONVERT(VARCHAR,ISNULL(T3.CNT_PERSON,0)) AS YESTERDAY_CNT_PERSON,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.AMT_SALE,0)) AS TODAY_AMT_SALE,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.CNT_PERSON,0)) AS TODAY_CNT_PERSON,"
                    + "           CASE WHEN  ISNULL(T2.CNT_PERSON,0) = 0 THEN "
                    + "            '0'"
                    + "          ELSE "
                    + "            CONVERT(VARCHAR,CONVERT(INT,ROUND(ISNULL(T2.AMT_SALE,0) / ISNULL(T2.CNT_PERSON,0), 0)))"
                    + "          END AS TODAY_UNITAMT_PERSON"
                    + "     FROM (SELECT  '00' AS FROM_HOUR, '01' AS TO_HOUR UNION ALL"
                    + "           SELECT  '01' AS FROM_HOUR, '02' AS TO_HOUR UNION ALL"
                    + "           SELECT  '02' AS FROM_HOUR, '03' AS TO_HOUR UNION ALL"
                    + "           SELECT  '03' AS FROM_HOUR, '04' AS TO_HOUR UNION ALL"
                    + "           SELECT  '04' AS FROM_HOUR, '05' AS TO_HOUR UNION ALL"
                    + "           SELECT  '05' AS FROM_HOUR, '06' AS TO_HOUR UNION ALL"
                    + "           SELECT  '06' AS FROM_HOUR, '07' AS TO_HOUR UNION ALL"
                    + "           SELECT  '07' AS FROM_HOUR, '08' AS TO_HOUR UNION ALL"
                    + "           SELECT  '08' AS FROM_HOUR, '09' AS TO_HOUR UNION ALL"
                    + "           SELECT  '09' AS FROM_HOUR, '10' AS TO_HOUR UNION ALL"
                    + "           SELECT  '10' AS FROM_HOUR, '11' AS TO_HOUR UNION ALL"
                    + "           SELECT  '11' AS FROM_HOUR, '12' AS TO_HOUR UNION ALL"
                    + "           SELECT  '12' AS FROM_HOUR, '13' AS TO_HOUR UNION ALL"
                    + "           SELECT  '13' AS FROM_HOUR, '14' AS TO_HOUR UNION ALL"
                    + "           SELECT  '14' AS FROM_HOUR, '15' AS TO_HOUR UNION ALL"
                    + "           SELECT  '15' AS FROM_HOUR, '16' AS TO_HOUR UNION ALL"
                    + "           SELECT  '16' AS FROM_HOUR, '17' AS TO_HOUR UNION ALL"
                    + "           SELECT  '17' AS FROM_HOUR, '18' AS TO_HOUR UNION ALL"
                    + "           SELECT  '18' AS FROM_HOUR, '19' AS TO_HOUR UNION ALL"
                    + "           SELECT  '19' AS FROM_HOUR, '20' AS TO_HOUR UNION ALL"
                    + "           SELECT  '20' AS FROM_HOUR, '21' AS TO_HOUR UNION ALL"
                    + "           SELECT  '21' AS FROM_HOUR, '22' AS TO_HOUR UNION ALL"
                    + "           SELECT  '22' AS FROM_HOUR, '23' AS TO_HOUR UNION ALL"
                    + "           SELECT  '23' AS FROM_HOUR, '00' AS TO_HOUR "
                    + "           ) T1 LEFT OUTER JOIN"
                    + "          (SELECT  T1.HOUR,"
                    + "                   SUM(ISNULL(T1.AMT_SALE,0)) AS AMT_SALE,"
                    + "                   COUNT(T1.HOUR) AS CNT_PERSON"
                    + "             FROM (SELECT  SUBSTRING(CONVERT(VARCHAR, T1.DT_SALE, 120), 12, 2) AS HOUR,"
                    + "                           T1.AMT_SALE"
                    + "                     FROM  SL_SALE_H T1"
                    + "                    WHERE  T1.CD_STORE = @cdStore"
                    + "                      AND  T1.YMD_SALE = @ymdSale"
                    + "                      AND  T1.DS_SALE != 'V'"
                    + "                  ) T1"
                    + "         GROUP BY  T1.HOUR"
                    + "          ) T2 ON T1.FROM_HOUR = T2.HOUR LEFT OUTER JOIN"
                    + "                                              ("
                    + "                                               SELECT  T1.HOUR,"
                    + "                                                       SUM(ISNULL(T1.AMT_SALE,0)) AS AMT_SALE,"
                    + "                                                       COUNT(T1.HOUR) AS CNT_PERSON"
                    + "                                                 FROM (SELECT  SUBSTRING(CONVERT(VARCHAR, T1.DT_SALE, 120), 12, 2) AS HOUR,"
                    + "                                                               T1.AMT_SALE"
                    + "                                                         FROM  SL_SALE_H T1"
                    + "                                                        WHERE  T1.CD_STORE = @cdStore"
                    + "                                                          AND  T1.YMD_SALE = CONVERT(VARCHAR(10), DATEADD(DAY, -1, @ymdSale), 112) "
                    + "                                                          AND  T1.DS_SALE != 'V'"
                    + "                                                      ) T1"
                    + "                                             GROUP BY  T1.HOUR"
                    + "                                              ) T3 ON T1.FROM_HOUR = T3.HOUR "
                    + " UNION ALL "
                    + "           SELECT  '04' AS GUBUN,"
                    + "           T1.SALE_DATE,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.AMT_CARD,0)) AS AMT_CARD,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.AMT_CASH,0)) AS AMT_CASH,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.AMT_CASHRCP,0)) AS AMT_CASHRCP,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.AMT_CHECK,0)) AS AMT_CHECK,"
                    + "           CONVERT(VARCHAR,ISNULL(T2.AMT_ETC,0)) AS AMT_ETC"
                    + "     FROM (SELECT   @ymdSale AS SALE_DATE UNION ALL"
                    + "           SELECT   CONVERT(VARCHAR(10), DATEADD(DAY, -1, @ymdSale), 112)  AS SALE_DATE"
                    + "           ) T1 LEFT OUTER JOIN"
                    + "           (SELECT  T1.YMD_SALE,"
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
                    + " UNION ALL "
                    + "           SELECT  '05' AS GUBUN,"
                    + "          T1.CD_CLASS,"
                    + "          ISNULL(T2.NM_CLASS,'') AS NM_CLASS,"
                    + "          T1.AMT_SALE,"
                    + "          T1.PROFIT,"
                    + "          CASE WHEN ISNULL(T3.AMT_TOTAL,0) = 0 THEN "
                    + "            '0'"
                    + "          ELSE "
                    + "            CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND((T1.AMT_SALE / T3.AMT_TOTAL) * 100, 2)))"
                    + "          END AS SHARE,"
                    + "          ''"
                    + "    FROM (SELECT  LEFT(ISNULL(T2.CD_CLASS,''),2) AS CD_CLASS,"
                    + "                   CONVERT(VARCHAR,SUM(ISNULL(T1.AMT_SALE,0))) AS AMT_SALE,"
                    + "                  CASE WHEN  SUM(ISNULL(AMT_SALE,0)) = 0 THEN "
                    + "                    '0'"
                    + "                  ELSE "
                    + "                     CONVERT(VARCHAR,CONVERT(NUMERIC(12,2),ROUND(((SUM(ISNULL(AMT_SALE,0)) - SUM(ISNULL(AMT_BUY,0))) / SUM(ISNULL(AMT_SALE,0))) * 100, 2)))"
                    + "                  END AS PROFIT"
                    + "            FROM  SL_SALE_D T1 INNER JOIN"
                    + "                   MS_GOODS T2 ON  T1.CD_STORE = T2.CD_STORE"
                    + "                                  AND T1.CD_GOODS = T2.CD_GOODS"
                    + "           WHERE  T1.CD_STORE = @cdStore"
                    + "             AND  T1.YMD_SALE = @ymdSale"
                    + "             AND  T1.DS_SALE != 'V'"
                    + "        GROUP BY  LEFT(ISNULL(T2.CD_CLASS,''),2)"
                    + "          ) T1 LEFT OUTER JOIN"
                    + "          MS_GOODS_CLASS T2 ON  T2.CD_STORE = @cdStore"
                    + "                           AND T1.CD_CLASS = T2.CD_CLASS,"
                    + "        (SELECT  SUM(T1.AMT_SALE) AS AMT_TOTAL"
                    + "            FROM  SL_SALE_H T1"
                    + "           WHERE  T1.CD_STORE = @cdStore"
                    + "             AND  T1.YMD_SALE = @ymdSale"
                    + "             AND  T1.DS_SALE != 'V'"
                    + "         ) T3 ";

                // Filled by reference from the dbTools call; only "0000" counts as success.
                string returnCode = "";
                string returnMsg = "";
                string[] paraNames = { "cdStore", "ymdSale" };
                // cdStore is the shared field set elsewhere on this form, not a parameter of this
                // method.
                string[] paraValues = { cdStore, ymdSale };

                // Section '02' takes the top 20 goods by today's sales, and the inner join to
                // MS_GOODS drops any goods without a master row. Section '03' lists 24 fixed hour
                // buckets, '00'~'01' through '23'~'00'. Each bucket is left joined to today's and
                // yesterday's receipts, so empty hours still show zeros. The hour is characters
                // 12-13 of DT_SALE in style 120, so yyyy-mm-dd 14:05:09 falls in bucket 14~15.
                dataTable = dbTools.DBExecuteSQLDataTable(
                    StaticClass.connectionString,
                    sql,
                    paraNames,
                    paraValues,
                    "listDataTable",
                    ref returnCode,
                    ref returnMsg);

                // Section '04' always yields two rows, today and yesterday, because the fixed
                // dates are left joined to the payment sums. Section '05' groups today's item
                // sales by the first two characters of CD_CLASS and gives sales, margin and share
                // of the day's receipt total. That total comes from a one-row subquery cross
                // joined to every class row.
                if (returnCode != "0000")
                {
                    throw new Exception(returnMsg);
                }

                // The count covers all sections, including the single '00' header row, so it is
                // never below one on success.
                int rowCount = dataTable.Rows.Count;

                // The header is gubun immediately followed by ROWCOUNT=n, e.g. ROWCOUNT=35, with
                // no pack list; the rows stay in dataTable.
                sendData(gubun
                    + "ROWCOUNT="
                    + rowCount.ToString());

                // Logs the count under the requesting gubun and the terminal number in noPda.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount.ToString());
            }
            catch (Exception err)
            {
                // Rethrowing as a new Exception keeps only the message; the original type and
                // stack trace are lost to the caller.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// 상품 마스터
        /// </summary>
        /// <param name="gubun"></param>
        private void msGoodsDB(string gubun, string pdaGubun, string cdGoods, string cdTrdpl)
        {
            // The connection and transaction here are used only to read the store's expiry
            // settings, and are closed before the main query runs on its own connection.
            string sql = "";
            SqlConnection conn;
            SqlTransaction trans;
            try
            {
                conn = null;
                // Set to null inside the outer try so both are definitely assigned before any use
                // below.
                trans = null;

                try
                {
                    conn = new SqlConnection(StaticClass.connectionString);
                    conn.Open();

                    // The transaction is begun for the reader call and is never committed; closing
                    // the connection below ends it.
                    trans = conn.BeginTransaction();
                }
                catch (Exception err)
                {
                    // Open or BeginTransaction failures surface as a plain Exception carrying only
                    // the message.
                    throw new Exception(err.Message);
                }

                // Characters 251 and 252 (1-based) of MS_STORE.CONF each hold one base-36 digit.
                // The digit is the number of months a last sale price and a last buy price stay
                // valid.
                sql = ""
                    + "  SELECT  SUBSTRING(T1.CONF, 251, 1) AS EXPIRE_MONTH_SALE,"
                    + "           SUBSTRING(T1.CONF, 252, 1) AS EXPIRE_MONTH_BUY"
                    + "      FROM  MS_STORE T1"
                    + "     WHERE  T1.CD_STORE = @cdStore  "
                    + "";

                string returnCode = "";
                string returnMsg = "";
                string[] paraNames = { "cdStore" };
                string[] paraValues = { cdStore };
                SqlDataReader dr = dbTools.DBExecuteDataReaderTrans(
                    sql,
                    paraNames,
                    paraValues,
                    conn,
                    trans,
                    ref returnCode,
                    ref returnMsg);

                // On failure the reader and connection are closed first, because the caller never
                // sees them.
                if (returnCode != "0000")
                {
                    if (dr != null && !dr.IsClosed) dr.Close();
                    conn.Close();

                    throw new Exception(returnMsg);
                }

                string expireMonthSale = "";
                string expireMonthBuy = "";

                // If the store has no row, both values stay "".
                if (dr.Read())
                {
                    expireMonthSale = dr["EXPIRE_MONTH_SALE"].ToString();
                    expireMonthBuy = dr["EXPIRE_MONTH_BUY"].ToString();
                }

                dr.Close();
                conn.Close();

                // The digit's position in this string is the month count. 'C' is 12 months and 'Z'
                // is 35.
                string monthDigits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                // Negated so AddMonths goes back in time. IndexOf("") is 0, so a missing store row
                // behaves like the digit '0'.
                int expireSale = -1 * monthDigits.IndexOf(expireMonthSale);
                // Zero, from '0' or an empty setting, is widened to 240 months back, so old prices
                // are effectively never treated as expired. With 'C', the cutoff is today minus 12
                // months.
                expireSale = (expireSale == 0) ? -240 : expireSale;

                DateTime dt = DateTime.Today;
                dt = dt.AddMonths(expireSale);
                // yyyyMMdd so the query can compare it as a string against MS_GOODS_TRD.YMD_SALE.
                string expireDateSale = dt.ToString("yyyyMMdd");

                int expireBuy = -1 * monthDigits.IndexOf(expireMonthBuy);
                expireBuy = (expireBuy == 0) ? -240 : expireBuy;

                dt = DateTime.Today;
                dt = dt.AddMonths(expireBuy);
                // Same rule for buy prices, compared with YMD_BUY.
                string expireDateBuy = dt.ToString("yyyyMMdd");


                // fixDateTime and dsline are shared fields. Online requests, or requests with no
                // fix time, get a date a hundred years back, so the DT_CHANGE filter below lets
                // every goods row through. The new value stays in the field for later calls.
                if (fixDateTime == "" || dsline == "[ONLINE]")
                {
                    dt = DateTime.Now;
                    dt = dt.AddYears(-100);
                    // hh is the 12-hour clock; only the date part matters for a cutoff this far
                    // back.
                    fixDateTime = dt.ToString("yyyy-MM-dd hh:mm:ss");
                }


                // The CD_GOODS_T column holds the base-unit goods code only for multi-unit
                // (QTY_NEPUM > 1) or linked goods whose base code differs from their own;
                // otherwise it is ''.
                sql = ""
                    + "  SELECT  T1.CD_STORE              "      // 점코드
                    + "         ,T1.CD_GOODS              "      // 상품코드
                    + "         ,T1.NM_GOODS              "      // 상품명
                    + "         ,T1.DS_GOODS              "      // 규격
                    + "         ,T1.PR_SALE              "      // 판매가
                    + "         ,T1.DS_TAX              "      // 과세구분(0:과세 1:면세)
                    + "         ,T1.DS_STOCK              "      // 재고관리구분(0:관리 1:비관리)
                    + "         ,T1.NM_UNIT              "      // 단위
                    + "         ,T1.CD_TRDPL              "      // 거래처코드
                    + "         ,T1.PR_BUY              "      // 매입가
                    + "         ,T1.QTY_SAFETY              "      // 적정재고
                    + "         ,T1.CD_CLASS              "      // 상품분류코드
                    + "         ,T1.NM_SPEC              "      // 상품약식명
                    + "         ,T2.PR_BUY AS PR_BOTTLE             "      // 빈병가액
                    + "         ,T3.PR_BUY AS LAST_PR_BUY             " // 최종매입가
                    + "         ,T3.PR_SALE AS LAST_PR_SALE           " // 최종매출가
                    + "         ,T4.QTY_STOCK           "           // 재고수량
                    + "         ,T1.PR_SALE_PROFIT           "      // 판매가+기타이익
                    + "         ,T1.CD_THROW             "      // 폐기상품코드
                    + "         ,ISNULL(T1.RATE_INCENTIVES,0) AS RATE_INCENTIVES          " // INCENTIVES
                    + "         ,T1.CD_POSITION          "      // 매대번호
                    + "         ,T1.YN_DC          "      // 할인여부
                    + "         ,T1.YN_PRICEFIX          "      // 가격고정여부
                    + "         ,T1.YN_SALEEND          "      // 단종된여부
                    + "         ,CASE WHEN (T1.QTY_NEPUM > 1 OR T1.YN_LINK = 'Y') AND T1.CD_GOODS != T1.CD_GOODS_T THEN T1.CD_GOODS_T ELSE '' END AS CD_GOODS_T          "      // T-코드
                    + "         ,T1.QTY_NEPUM          "      // 내품량
                    + "         ,T1.YN_LINK   ";      // 연결여부
                // Terminals with pdaGubun "3" receive five extra price columns, so the column
                // count of dataTable depends on the terminal type.
                if (pdaGubun == "3")
                {
                    sql += "         ,T1.PR_SALE_TRD1          "      // 평일판매가
                        + "         ,T1.PR_SALE_TRD2          "      // 토요일판매가
                        + "         ,T1.PR_SALE_TRD3          "      // 일요일판매가
                        + "         ,T1.PR_SALE_TRD4          "      // 공휴일판매가
                        + "         ,T1.PR_SALE_TRD5   ";
                }
                // T2 is a self join on CD_BOTTLE that supplies the bottle deposit price. T3
                // supplies last sale and buy prices only from suppliers with DS_STATUS 0 and
                // DS_PRICE '9'. Prices dated before the cutoffs become NULL. Online requests match
                // the supplier passed in cdTrdpl; others use the goods' own CD_TRDPL.
                sql += "    FROM  MS_GOODS T1 LEFT OUTER JOIN"
                    + "           MS_GOODS T2 ON  T1.CD_STORE = T2.CD_STORE AND T1.CD_BOTTLE = T2.CD_GOODS LEFT OUTER JOIN"
                    + "          (SELECT  T1.CD_STORE,"
                    + "                  T1.CD_TRDPL,"
                    + "                  T1.CD_GOODS,"
                    + "                  CASE WHEN T1.YMD_SALE >= @expireDateSale THEN"
                    + "                    T1.PR_SALE"
                    + "                   ELSE"
                    + "                    NULL"
                    + "                  END AS PR_SALE,"
                    + "                  CASE WHEN T1.YMD_BUY >= @expireDateBuy THEN"
                    + "                    T1.PR_BUY"
                    + "                  ELSE"
                    + "                    NULL"
                    + "                  END AS PR_BUY"
                    + "            FROM  MS_GOODS_TRD T1"
                    + "           WHERE  T1.CD_STORE = @cdStore"
                    + "              AND  T1.CD_TRDPL IN (SELECT  CD_TRDPL"
                    + "                                    FROM  MS_TRD T1"
                    + "                                   WHERE  T1.CD_STORE  = @cdStore"
                    + "                                      AND  T1.DS_STATUS = 0  "
                    + "                                             AND  ISNULL(T1.DS_PRICE,'0')  = '9'"
                    + "                                       )"
                    + "         ) T3 ON  T1.CD_STORE = T3.CD_STORE AND T3.CD_TRDPL = CASE WHEN '[ONLINE]' = @dsline THEN @cdTrdpl ELSE T1.CD_TRDPL END AND T1.CD_GOODS = T3.CD_GOODS"
                    + "         LEFT OUTER JOIN"
                    + "           (SELECT  T1.CD_GOODS,"
                    + "                    ISNULL(T2.QTY_MONTH,0) + ISNULL(T3.QTY,0) + ISNULL(T4.QTY,0) + ISNULL(T5.QTY,0) AS QTY_STOCK"
                    + "              FROM  MS_GOODS T1"
                    + "                   LEFT OUTER JOIN"
                    + "                   (SELECT  T1.CD_GOODS,"
                    + "                            SUM(T1.QTY_BASE) AS QTY_MONTH"
                    + "                      FROM  SL_STOCK_MONTH T1"
                    + "                     WHERE  T1.CD_STORE      = @cdStore"
                    + "             AND  T1.YM_STOCK      = LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)"
                    + "                  GROUP BY  T1.CD_GOODS"
                    + "                   ) T2 ON  T1.CD_GOODS = T2.CD_GOODS  LEFT OUTER JOIN"
                    + "                   (SELECT  G.CD_GOODS_T,"
                    + "                            SUM(B.QTY_BUY * G.QTY_NEPUM) AS QTY"
                    + "                      FROM  SL_BUY_D AS B INNER JOIN"
                    + "                            MS_GOODS AS G ON G.CD_STORE = B.CD_STORE AND  G.CD_GOODS = B.CD_GOODS"
                    + "                     WHERE  B.CD_STORE    = @cdStore"
                    + "                       AND  B.YMD_BUY     BETWEEN LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)+'01' AND CONVERT(VARCHAR(8), GETDATE(), 112)"
                    + "                       AND  G.CD_GOODS_T != ''  "
                    + "                  GROUP BY  G.CD_GOODS_T"
                    + "                   ) T3 ON  T1.CD_GOODS = T3.CD_GOODS_T  LEFT OUTER JOIN"
                    + "                   (SELECT  G.CD_GOODS_T,"
                    + "                            -SUM(A.QTY_SALE * G.QTY_NEPUM) AS QTY"
                    + "                      FROM SL_SALE_D AS A INNER JOIN"
                    + "                            SL_SALE_H AS B ON A.CD_STORE = B.CD_STORE AND A.YMD_SALE = B.YMD_SALE AND A.NO_POS = B.NO_POS AND A.NO_RCP = B.NO_RCP  INNER JOIN"
                    + "                            MS_GOODS  AS G ON G.CD_STORE = A.CD_STORE AND G.CD_GOODS = A.CD_GOODS"
                    + "                     WHERE  A.CD_STORE    = @cdStore"
                    + "                       AND  A.YMD_SALE    BETWEEN LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)+'01' AND CONVERT(VARCHAR(8), GETDATE(), 112)"
                    + "                       AND  B.DS_SALE    <> 'V'     "
                    + "                  GROUP BY  G.CD_GOODS_T"
                    + "                   ) T4 ON T1.CD_GOODS = T4.CD_GOODS_T LEFT OUTER JOIN"
                    + "                   (SELECT  G.CD_GOODS_T,"
                    + "                            SUM(S.QTY_SETTLE * G.QTY_NEPUM) AS QTY"
                    + "                      FROM  SL_SILSA AS S INNER JOIN"
                    + "                             MS_GOODS AS G ON G.CD_STORE = S.CD_STORE AND  G.CD_GOODS = S.CD_GOODS"
                    + "                     WHERE  S.CD_STORE    = @cdStore"
                    + "                       AND  S.YM_SILSA    = LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)"
                    + "                       AND  CONVERT(VARCHAR(8),S.DT_CHANGE,112) BETWEEN LEFT(CONVERT(VARCHAR(8), GETDATE(), 112),6)+'01' AND CONVERT(VARCHAR(8), GETDATE(), 112)"
                    + "                       AND  S.QTY_SETTLE  IS NOT NULL  "
                    + "                  GROUP BY  G.CD_GOODS_T"
                    + "                   ) T5 ON T1.CD_GOODS = T5.CD_GOODS_T"
                    + "           WHERE  T1.CD_STORE = @cdStore"
                    + "            AND (T1.CD_GOODS_T = T1.CD_GOODS OR T1.CD_GOODS_T IS NULL)"
                    + "           ) T4 ON T1.CD_GOODS = T4.CD_GOODS"
                    + "     WHERE  T1.CD_STORE = @cdStore"
                    + "       AND (T1.CD_GOODS = @cdGoods OR @cdGoods = '')  "
                    + "     AND  T1.YN_USE   = 'Y'  "
                    + "  ";
                // Online requests compare DT_CHANGE as a datetime. Other requests compare the
                // day of DT_CHANGE (yyyyMMdd) with the day of the START's fix time (yyyyMMddHHmm).
                if (dsline == "[ONLINE]") sql = sql + "     AND  T1.DT_CHANGE >= CONVERT(DATETIME, @fixDateTime)  ";
                else sql = sql + "     AND  CONVERT(VARCHAR(8), T1.DT_CHANGE, 112) >= LEFT(@fixDateTime, 8)  ";
                // T4 computes current stock only for base goods, those whose CD_GOODS_T is itself
                // or NULL. Stock is this month's opening quantity, plus this month's buys, minus
                // non-void sales, plus settled counts, each converted to base units by QTY_NEPUM.
                // For example, opening 10, two packs of 6 bought and 5 sold gives 10 + 12 − 5 =
                // 17. An empty cdGoods returns all goods in use. The sort by CD_GOODS is what
                // makes the pack ranges below real code ranges.
                sql = sql + "ORDER BY  T1.CD_GOODS ASC   "
                    + "";

                paraNames = new string[] { "cdStore", "expireDateSale", "expireDateBuy", "cdGoods", "dsline", "cdTrdpl", "fixDateTime" };
                // fixDateTime is mapped from null to "" so every parameter has a string value.
                paraValues = new string[] { cdStore, expireDateSale, expireDateBuy, cdGoods, dsline, cdTrdpl, fixDateTime ?? "" };

                // The lock on the form covers this query and its assignment to the shared
                // dataTable field.
                lock (this)
                {
                    dataTable = dbTools.DBExecuteSQLDataTable(
                        StaticClass.connectionString,
                        sql,
                        paraNames,
                        paraValues,
                        "listDataTable",
                        ref returnCode,
                        ref returnMsg);

                    if (returnCode != "0000") 
                    {
                        throw new Exception(returnMsg);
                    }
                }


                // From here the rows are only summarised; dataTable keeps the full result.
                int rowCount = dataTable.Rows.Count;

                int maxRowPack = 1000;
                int balanceRow = 0;
                // DivRem gives full packs and leftover rows. 2500 rows gives 2 remainder 500,
                // bumped to 3 packs.
                int maxPackCount = Math.DivRem(rowCount, maxRowPack, out balanceRow);

                // With exactly 1000 rows the remainder is 0, so there is one pack. With 0 rows
                // there are no packs and packMsg stays empty.
                if (balanceRow > 0) maxPackCount++;

                string packMsg = "";

                for (int i = 0; i < maxPackCount; i++)
                {
                    // Every pack but the last spans exactly 1000 rows, so its last row index is
                    // (i+1)*1000−1. For 2500 rows the packs are rows 0–999, 1000–1999 and
                    // 2000–2499.
                    if (i < maxPackCount - 1)
                    {
                        // Codes are right-padded with '0' to 14 characters, so 8801 becomes
                        // 88010000000000. Ranges are joined by "-" and each is followed by "|".
                        packMsg = packMsg
                        + dataTable.Rows[i * maxRowPack]["CD_GOODS"].ToString().PadRight(14, '0')
                        + "-"
                        + dataTable.Rows[((i + 1) * maxRowPack) - 1]["CD_GOODS"].ToString().PadRight(14, '0')
                        + "|";
                    }
                    else packMsg = packMsg + dataTable.Rows[i * maxRowPack]["CD_GOODS"].ToString().PadRight(14, '0')
                    + "-"
                    + dataTable.Rows[rowCount - 1]["CD_GOODS"].ToString().PadRight(14, '0');

                }
                // The header is gubun, ROWCOUNT=n, a "†" separator, then the pack ranges. With no
                // rows, the separator is followed by nothing.
                sendData(gubun
                    + "ROWCOUNT="
                    + rowCount.ToString() + "†"
                    + packMsg);

                // Logs only the total count, not the pack ranges.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount.ToString());
            }
            catch (Exception err)
            {
                // Only the message survives the rethrow.
                throw new Exception(err.Message);
            }
        }


        /// <summary>
        /// 실사재고 조회
        /// </summary>
        /// <param name="gubun">헤더변수</param>
        /// <param name="cdGoods">상품코드</param>
        /// <param name="cdWareHouse">창고코드</param>
        private void silsaGoodsDB(string gubun, string cdGoods, string cdWareHouse)
        {
            // Declared outside the try like the other query methods.
            string sql = "";

            try
            {
                // Takes the count month from the first six characters of MS_STORE.YMD_SILSA,
                // yyyyMM. An empty cdGoods or cdWareHouse means no filter on that column. If the
                // store has no row, the subquery is NULL and no rows match.
                sql = "  SELECT  T1.CD_STORE,"
                    + "            T1.YM_SILSA,"
                    + "            T1.CD_GOODS,"
                    + "            T1.CD_WAREHOUSE,"
                    + "            T1.QTY_STOCK"
                    + "     FROM  SL_SILSA T1"
                    + "    WHERE (T1.CD_STORE = @cdStore)"
                    + "       AND (T1.YM_SILSA = (SELECT  SUBSTRING(YMD_SILSA,1,6)"
                    + "                            FROM  MS_STORE "
                    + "                           WHERE  CD_STORE = @cdStore"
                    + "                           )"
                    + "          )"
                    + "      AND (T1.CD_GOODS = @cdGoods OR @cdGoods = '')"
                    + "      AND (T1.CD_WAREHOUSE = @cdWareHouse OR @cdWareHouse = '')  "
                    + " ORDER BY T1.CD_GOODS, T1.CD_WAREHOUSE "
                    + " ";

                string returnCode = "";
                string returnMsg = "";
                string[] paraNames = { "cdStore", "cdGoods", "cdWareHouse" };
                string[] paraValues = { cdStore, cdGoods, cdWareHouse };

                // The result replaces the shared dataTable without the lock used by the goods
                // master query.
                dataTable = dbTools.DBExecuteSQLDataTable(
                    StaticClass.connectionString,
                    sql,
                    paraNames,
                    paraValues,
                    "listDataTable",
                    ref returnCode,
                    ref returnMsg);


                if (returnCode != "0000")
                {
                    throw new Exception(returnMsg);
                }

                // Rows are ordered by goods, then warehouse. One goods code can span several rows,
                // so the same code may close one pack and open the next.
                int rowCount = dataTable.Rows.Count;

                int maxRowPack = 1000;
                int balanceRow = 0;
                int maxPackCount = Math.DivRem(rowCount, maxRowPack, out balanceRow);

                // Same pack arithmetic as the goods master: 1001 rows gives 1 remainder 1, so 2
                // packs.
                if (balanceRow > 0) maxPackCount++;

                string packMsg = "";

                for (int i = 0; i < maxPackCount; i++)
                {
                    if (i < maxPackCount - 1)
                    {
                        // Full pack: first and thousandth goods codes, padded to 14 with '0',
                        // joined by "-" and ended with "|".
                        packMsg = packMsg
                        + dataTable.Rows[i * maxRowPack]["CD_GOODS"].ToString().PadRight(14, '0')
                        + "-"
                        + dataTable.Rows[((i + 1) * maxRowPack) - 1]["CD_GOODS"].ToString().PadRight(14, '0')
                        + "|";
                    }
                    else packMsg = packMsg + dataTable.Rows[i * maxRowPack]["CD_GOODS"].ToString().PadRight(14, '0')
                    + "-"
                    + dataTable.Rows[rowCount - 1]["CD_GOODS"].ToString().PadRight(14, '0');

                }
                // Same header layout as the goods master: gubun, ROWCOUNT=n, "†", then the ranges.
                sendData(gubun
                    + "ROWCOUNT="
                    + rowCount.ToString() + "†"
                    + packMsg);

                // Logs the total count for this terminal.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount.ToString());
            }
            catch (Exception err)
            {
                // Rethrows with the message only.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// 발주요청 조회
        /// </summary>
        /// <param name="gubun"></param>
        /// <param name="dsOrder"></param>
        /// <param name="cdGoods"></param>
        private void slOrderRequestDB(string gubun, string dsOrder, string cdGoods)
        {
            string sql = "";

            try
            {
                // All three keys must match exactly; an empty value is not treated as "all" here.
                // The inner join drops requests whose goods have no master row in the store.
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
                    + "           MS_GOODS T2  ON  T1.CD_STORE = T2.CD_STORE "
                    + "                         AND T1.CD_GOODS = T2.CD_GOODS"
                    + "    WHERE  T1.CD_STORE = @cdStore"
                    + "       AND  T1.DS_ORDER = @dsOrder"
                    + "      AND  T1.CD_GOODS = @cdGoods "
                    + " ";

                string returnCode = "";
                string returnMsg = "";
                string[] paraNames = { "cdStore", "dsOrder", "cdGoods" };
                string[] paraValues = { cdStore, dsOrder, cdGoods };

                // Stores the rows in the shared dataTable; only the count is sent below.
                dataTable = dbTools.DBExecuteSQLDataTable(
                    StaticClass.connectionString,
                    sql,
                    paraNames,
                    paraValues,
                    "listDataTable",
                    ref returnCode,
                    ref returnMsg);

                // Any code other than "0000" aborts before anything is sent.
                if (returnCode != "0000")
                {
                    throw new Exception(returnMsg);
                }

                int rowCount = dataTable.Rows.Count;


                // No pack list is sent, only gubun plus ROWCOUNT=n.
                sendData(gubun
                    + "ROWCOUNT="
                    + rowCount.ToString());

                // Logs the count under the terminal number in noPda.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + rowCount.ToString());
            }
            catch (Exception err)
            {
                // Keeps only the message of the underlying error.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// 발주요청 삭제
        /// </summary>
        /// <param name="gubun"></param>
        /// <param name="dsOrder"></param>
        /// <param name="cdGoods"></param>
        private void slOrderRequestDeleteDB(string gubun, string dsOrder, string cdGoods)
        {
            string returnCode = "";
            string returnMsg = "";

            // Removes every request row matching store, order type and goods code. All three keys
            // are required, so nothing broader than one goods line is deleted.
            string sql = "  DELETE FROM SL_ORDER_REQUEST WHERE CD_STORE = @cdStore AND DS_ORDER = @dsOrder AND CD_GOODS = @cdGoods";

            string[] paraNames = { "cdStore", "dsOrder", "cdGoods" };
            string[] paraValues = { cdStore, dsOrder, cdGoods };
            // Unlike the query methods there is no try/catch here, so dbTools errors reach the
            // caller unwrapped, except through the return code check below.
            dbTools.DBExecuteSQL(StaticClass.connectionString,
                sql,
                paraNames,
                paraValues,
                ref returnCode,
                ref returnMsg);

            // A failed delete throws before any reply, so the terminal gets no [DELETE]
            // confirmation.
            if (returnCode != "0000") throw new Exception(returnMsg);

            // The confirmation is sent whenever the return code is "0000". The number of rows
            // removed is never read, so it is also sent when nothing matched.
            sendData(gubun + "[DELETE]");
        }
    }
}
