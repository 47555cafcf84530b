/*
 * Downloads store master and order data from SQL Server to a PDA over an accepted TCP socket, as
 * part of MainForm. Each download method runs one parameterised query scoped to the cdStore field
 * and stores the result in the shared dataTable field. It then sends only a ROWCOUNT message. The
 * rows are paged out later by sendRow, which reads dataTable from the shared dbRowIndex cursor and
 * advances it. All outgoing text goes through sendData, which frames it with parityStringStart and
 * parityStringEnd, appends any pending tempError, and writes UTF-16 bytes to
 * TCPListnerAcceptSocket. No method here resets dbRowIndex, so it has to be set back before a
 * newly loaded table is paged from its first row.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Text;

using System.Net.Sockets;

namespace MART_PDA_SERVER
{
    /// <summary>
    /// Main 폼
    /// </summary>

    public partial class MainForm : Form
    {
        #region Private 속성

        /// <summary>
        /// 디비에서 가저온 데이터를 클라이언트에 보내기한다.
        /// </summary>
        /// <param name="gubun">시작구분</param>
        private void sendRow(string gubun)
        {
            // One call builds one batch of up to rowStringLength rows, starting at dbRowIndex.
            // Columns are joined by "†" and each row ends with "\r\n". Example: with
            // rowStringLength 3, dbRowIndex 4 and a table of 5 rows, only row 4 is added and
            // dbRowIndex ends at 7.
            string rowString = "";
            for (int i = 0; i < rowStringLength; i++)
            {
                // dbRowIndex advances even past the last row. Once the rows run out, a batch
                // carries only the gubun prefix. A dbRowIndex at or above Rows.Count after the
                // call means the table is used up.
                if (dbRowIndex < dataTable.Rows.Count)
                {
                    for (int col = 0; col < dataTable.Columns.Count; col++)
                    {
                        // Values are written by column position through ToString, so a DBNull
                        // becomes an empty field. The SELECT column order is the field order the
                        // PDA receives.
                        rowString += dataTable.Rows[dbRowIndex][col].ToString();
                        // The separator goes only between columns, so a row of n columns holds n-1
                        // separators and no trailing one.
                        if (col != dataTable.Columns.Count - 1) rowString += "†";
                    }
                    rowString += "\r\n";
                }
                dbRowIndex++;
            }
            // The gubun prefix appears once per batch, in front of all of its rows, not once per
            // row.
            sendData(gubun + rowString);
        }


        /// <summary>
        /// PDA 쪽으로 데이터를 전송
        /// </summary>
        /// <param name="msg">전송할 메세지</param>
        private void sendData(string msg)
        {

            // Any exception in this block is caught and the method returns normally, including one
            // from a null socket. A caller gets no signal that a message was not delivered.
            try
            {
                // sendRowString keeps the unframed text, gubun plus payload. It is set before the
                // connection check, so it is updated even when nothing is sent.
                this.sendRowString = msg;
                // The frame wraps only the message; tempError is appended after parityStringEnd,
                // outside the framed part.
                msg = parityStringStart + msg + parityStringEnd;

                // When the socket is not connected, nothing is sent and tempError is left as it
                // was, so it is carried by a later message.
                if (TCPListnerAcceptSocket.Connected == true)
                {
                    // The "[TEMPERROR]" marker is added only if not already present, so an error
                    // kept across several calls is not prefixed twice.
                    if (tempError != "" && !tempError.StartsWith("[TEMPERROR]"))
                        tempError = "[TEMPERROR]" + tempError;

                    // Formatting with "{0}" returns the concatenation unchanged.
                    string stringData = string.Format("{0}", msg + tempError);

                    // Encoding.Unicode is UTF-16 little-endian, two bytes per character for "†"
                    // and most text here. The PDA side has to decode with the same encoding.
                    byte[] data = System.Text.Encoding.Unicode.GetBytes(stringData);
                    TCPListnerAcceptSocket.Send(data, 0, data.Length, SocketFlags.None);
                    // tempError is cleared only after Send returns. If Send throws, the catch
                    // leaves it set for the next message.
                    tempError = "";
                }


            }
            catch
            {

            }


        }





        #endregion

        
        #region 각종 디비테이블 정보보내기

        /// <summary>
        /// 코드번호 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msCodeDB(string gubun, string cdKind)
        {
            string strSql = "";

            try
            {
                // The first branch returns the MS_CODE kinds listed, filtered by cdKind when one
                // is given, and an empty cdKind returns every listed kind. The UNION ALL part adds
                // rows from MS_PRINT_H as kind 'PN' when cdKind is 'PN' or empty, padding
                // NM_CODE3..30 with '' so both branches keep the same 34 columns in the same order.
                // A column added to one branch must be added to the other.
                strSql = @"  SELECT  CD_STORE           ,CD_KIND           ,CD_CODE           ,NM_CODE1           ,NM_CODE2           ,NM_CODE3           ,NM_CODE4           ,NM_CODE5           ,NM_CODE6           ,NM_CODE7           ,NM_CODE8           ,NM_CODE9           ,NM_CODE10           ,NM_CODE11           ,NM_CODE12           ,NM_CODE13           ,NM_CODE14           ,NM_CODE15           ,NM_CODE16           ,NM_CODE17           ,NM_CODE18           ,NM_CODE19           ,NM_CODE20           ,NM_CODE21           ,NM_CODE22           ,NM_CODE23           ,NM_CODE24           ,NM_CODE25           ,NM_CODE26           ,NM_CODE27           ,NM_CODE28           ,NM_CODE29           ,NM_CODE30           ,DS_STATUS      FROM  MS_CODE      WHERE  CD_STORE = @cdStore      AND (CD_KIND  = @cdKind OR @cdKind = '')      AND  CD_KIND IN ('02','05','09','11','58')  UNION ALL   SELECT  T1.CD_STORE          ,'PN' AS CD_KIND          ,CONVERT(VARCHAR,T1.DS_PRINT) AS CD_CODE          ,CONVERT(VARCHAR,T1.CD_TEMPLATE) AS NM_CODE1          ,T1.NM_TEMPLATE AS NM_CODE2          ,'' AS NM_CODE3           ,'' AS NM_CODE4           ,'' AS NM_CODE5           ,'' AS NM_CODE6           ,'' AS NM_CODE7           ,'' AS NM_CODE8           ,'' AS NM_CODE9           ,'' AS NM_CODE10           ,'' AS NM_CODE11           ,'' AS NM_CODE12           ,'' AS NM_CODE13           ,'' AS NM_CODE14           ,'' AS NM_CODE15           ,'' AS NM_CODE16           ,'' AS NM_CODE17           ,'' AS NM_CODE18           ,'' AS NM_CODE19           ,'' AS NM_CODE20           ,'' AS NM_CODE21           ,'' AS NM_CODE22           ,'' AS NM_CODE23           ,'' AS NM_CODE24           ,'' AS NM_CODE25           ,'' AS NM_CODE26           ,'' AS NM_CODE27           ,'' AS NM_CODE28           ,'' AS NM_CODE29           ,'' AS NM_CODE30           ,'0' AS DS_STATUS      FROM  MS_PRINT_H T1    WHERE  T1.CD_STORE = @cdStore      AND (@cdKind = 'PN' OR @cdKind = '')      AND  T1.YN_USE = 'Y' ORDER BY  CD_STORE ASC, CD_KIND ASC, CD_CODE ASC  ";


                string strErrorCode = "";
                string strErrorMessage = "";

                // cdStore is the form field, not a parameter of this method, so the download is
                // scoped to whatever store the form currently holds.
                string[] parmName = { "cdStore", "cdKind" };
                string[] parmValue = { cdStore, cdKind };

                // The result replaces the shared dataTable that sendRow pages through. dbRowIndex
                // is not touched here.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                // Any error code other than "0000" counts as failure, and strErrorMessage becomes
                // the exception text.
                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }

                int dbRecordCount = dataTable.Rows.Count;

                // Only the count goes out here, as gubun followed by "ROWCOUNT=n", for example
                // "ROWCOUNT=0" for an empty result. The rows themselves are sent by later sendRow
                // calls.
                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                // Rethrowing keeps only the message, so the caller sees a plain Exception without
                // the original exception type.
                throw new Exception(exceptError.Message);
            }

        }


        /// <summary>
        /// 점포정보 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msStoreDB(string gubun)
        {
            string strSql = "";

            try
            {
                // There is no WHERE clause, so every store row is returned. Only the row whose
                // CD_STORE equals cdStore carries the receipt texts and settings columns; every
                // other row has NULL there, which sendRow turns into empty fields. Example: three
                // stores give three rows, two of them with blank fields from RCP_TITLE1 onward.
                strSql = @"  SELECT  CD_STORE,             NO_BIZER,             NM_STORE,             NM_BOSS,             NM_UPJONG,             NM_UPTAE,             TEL_OFFICE,             TEL_FAX,             TEL_MOBIL1,             TEL_MOBIL2,             NO_POST,             ADDR1,             ADDR2,             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE1 END AS RCP_TITLE1,             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE2 END AS RCP_TITLE2,             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE3 END AS RCP_TITLE3,             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE4 END AS RCP_TITLE4,             CASE WHEN CD_STORE = @cdStore THEN RCP_END1 END AS RCP_END1,             CASE WHEN CD_STORE = @cdStore THEN RCP_END2 END AS RCP_END2,             CASE WHEN CD_STORE = @cdStore THEN RCP_END3 END AS RCP_END3,             CASE WHEN CD_STORE = @cdStore THEN RCP_END4 END AS RCP_END4,             CASE WHEN CD_STORE = @cdStore THEN PNT_END1 END AS PNT_END1,             CASE WHEN CD_STORE = @cdStore THEN PNT_END2 END AS PNT_END2,             CASE WHEN CD_STORE = @cdStore THEN PNT_END3 END AS PNT_END3,             CASE WHEN CD_STORE = @cdStore THEN TRUST_END1 END AS TRUST_END1,             CASE WHEN CD_STORE = @cdStore THEN TRUST_END2 END AS TRUST_END2,             CASE WHEN CD_STORE = @cdStore THEN TRUST_END3 END AS TRUST_END3,             CASE WHEN CD_STORE = @cdStore THEN CARD_END1 END AS CARD_END1,             CASE WHEN CD_STORE = @cdStore THEN CARD_END2 END AS CARD_END2,             CASE WHEN CD_STORE = @cdStore THEN CARD_END3 END AS CARD_END3,             CASE WHEN CD_STORE = @cdStore THEN CARD_END4 END AS CARD_END4,             CASE WHEN CD_STORE = @cdStore THEN CASHRCP_END1 END AS CASHRCP_END1,             CASE WHEN CD_STORE = @cdStore THEN CASHRCP_END2 END AS CASHRCP_END2,             CASE WHEN CD_STORE = @cdStore THEN CASHRCP_END3 END AS CASHRCP_END3,             CASE WHEN CD_STORE = @cdStore THEN OKC_SAVE_END1 END AS OKC_SAVE_END1,             CASE WHEN CD_STORE = @cdStore THEN OKC_SAVE_END2 END AS OKC_SAVE_END2,             CASE WHEN CD_STORE = @cdStore THEN OKC_SAVE_END3 END AS OKC_SAVE_END3,             CASE WHEN CD_STORE = @cdStore THEN OKC_END1 END AS OKC_END1,             CASE WHEN CD_STORE = @cdStore THEN OKC_END2 END AS OKC_END2,             CASE WHEN CD_STORE = @cdStore THEN OKC_END3 END AS OKC_END3,             CASE WHEN CD_STORE = @cdStore THEN CONF END AS CONF,             CASE WHEN CD_STORE = @cdStore THEN PNT_MIN_USE END AS PNT_MIN_USE,             CASE WHEN CD_STORE = @cdStore THEN DC_UNIT END AS DC_UNIT,             CASE WHEN CD_STORE = @cdStore THEN LEN_CARD END AS LEN_CARD,             CASE WHEN CD_STORE = @cdStore THEN PREFIX END AS PREFIX,             CASE WHEN CD_STORE = @cdStore THEN GOODS_LENGTH END AS GOODS_LENGTH,             CASE WHEN CD_STORE = @cdStore THEN GOODS_PREFIX END AS GOODS_PREFIX,             CASE WHEN CD_STORE = @cdStore THEN COUPON_PREFIX END AS COUPON_PREFIX,             CASE WHEN CD_STORE = @cdStore THEN CUSTOMERNO END AS CUSTOMERNO,             CASE WHEN CD_STORE = @cdStore THEN YMD_SILSA  END AS  YMD_SILSA     FROM  MS_STORE ";


                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore" };
                string[] parmValue = { cdStore };

                // Same flow as the other downloads: the table is kept in dataTable for sendRow,
                // and only its row count is sent now.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());

            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }

        }


        /// <summary>
        /// 매입매출처 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msTrdDB(string gubun, string cdTrdpl, string dsTrdpl)
        {
            string strSql = "";

            try
            {
                // DS_TRDPL is fixed to 'B' and DS_STATUS to '0' besides the optional filters. A
                // dsTrdpl of 'B' or '' returns active suppliers, but 'S' returns zero rows. Empty
                // cdTrdpl returns all of them. NULL DS_PRICE is sent as '0' and NULL
                // RATE_INCENTIVES as 0.
                strSql = @"  SELECT  CD_STORE          ,CD_TRDPL          ,NM_TRDPL          ,DS_TRDPL          ,DS_STATUS          ,ISNULL(DS_PRICE,'0') AS DS_PRICE          ,ISNULL(RATE_INCENTIVES,0) AS RATE_INCENTIVES     FROM  MS_TRD    WHERE  CD_STORE = @cdStore      AND (CD_TRDPL = @cdTrdpl OR @cdTrdpl = '')      AND (DS_TRDPL = @dsTrdpl OR @dsTrdpl = '')      AND  DS_TRDPL = 'B'      AND  DS_STATUS   = '0'  ORDER BY  CD_TRDPL ASC ";



                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore", "cdTrdpl", "dsTrdpl" };
                string[] parmValue = { cdStore, cdTrdpl, dsTrdpl };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }

        }

        /// <summary>
        /// 회원정보 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msMemberDB(string gubun, string dsClass)
        {
            string strSql = "";

            try
            {
                // The first branch returns active members with DS_CLASS '0', labelled '회원', and
                // the member-type name from MS_CODE kind '05'. The second returns active sales
                // partners (DS_TRDPL 'S'), labelled '매출처' with DS_CLASS '1'. Each branch is
                // switched on by comparing a parameter with a constant. UNION ALL takes column
                // names from the first branch, so the fifth column reaches the client as
                // DS_MEMBER_NAME. In the partner branch that column is a price label compared as
                // strings: '0' gives '상품마스터', '9' gives '최종판매', and '3' gives '3등급'.
                strSql = @"  SELECT  T1.CD_STORE,             T1.CD_MEMBER,             T1.NM_MEMBER,             T1.DS_MEMBER,             T2.NM_CODE1 AS DS_MEMBER_NAME,             T1.DS_CLASS,            '회원' AS NM_CLASS,           CASE WHEN T1.TEL_MOBIL IS NULL THEN              T1.TEL_HOME            ELSE              T1.TEL_MOBIL            END AS TEL,            T1.ADDR1,             T1.ADDR2,             CASE WHEN T1.YN_TRUST = '0' THEN              'Y'            ELSE               'N'            END AS YN_TRUST,             T1.NO_CARD,             T1.NM_CHOSUNG,             ISNULL(T1.DS_PRICE,'0') AS DS_PRICE       FROM  MS_MEMBER AS T1 LEFT OUTER JOIN              MS_CODE AS T2 ON T1.CD_STORE = T2.CD_STORE AND T1.DS_MEMBER = T2.CD_CODE AND T2.CD_KIND = '05'      WHERE  T1.CD_STORE   = @cdStore         AND  T1.DS_CLASS   = '0'      AND  T1.DS_STATUS  = '0'        AND  @dsClass01    = '0' UNION ALL   SELECT  T1.CD_STORE,           T1.CD_TRDPL AS CD_MEMBER,           T1.NM_TRDPL AS NM_MEMBER,           T1.DS_PRICE AS DS_MEMBER,           CASE WHEN T1.DS_PRICE = '0' THEN             '상품마스터'           WHEN T1.DS_PRICE = '9' THEN             '최종판매'           WHEN T1.DS_PRICE >= '1' THEN             T1.DS_PRICE + '등급'           ELSE             ''           END AS NM_MEMBER,           '1' AS DS_CLASS,            '매출처' AS NM_CLASS,           CASE WHEN T1.TEL_OFFICE IS NULL THEN              T1.TEL_DAMDANG            ELSE              T1.TEL_OFFICE           END AS TEL,            T1.ADDR1,           T1.ADDR2,           T1.YN_TRUST,           T1.NO_CARD,           T1.NM_CHOSUNG,           ISNULL(T1.DS_PRICE,'0') AS DS_PRICE       FROM  MS_TRD T1    WHERE  T1.CD_STORE   = @cdStore      AND  T1.DS_TRDPL   = 'S'      AND  T1.DS_STATUS  = '0'      AND  @dsClass02    = '1' ORDER BY  T1.CD_MEMBER ASC   ";


                string strErrorCode = "";
                string strErrorMessage = "";
                // Both flags default to "", which matches neither '0' nor '1', so any dsClass
                // other than "0", "1" or "2" returns no rows.
                string class01 = "";
                string class02 = "";
                // "0" turns on both branches (members and partners). "1" makes @dsClass01 '1' and
                // keeps only the partner branch. "2" matches neither constant, so no rows come
                // back.
                if (dsClass == "0")
                {
                    class01 = "0";
                    class02 = "1";
                }
                else if (dsClass == "1")
                {
                    class01 = "1";
                    class02 = "1";
                }
                else if (dsClass == "2")
                {
                    class01 = "2";
                    class02 = "2";
                }

                string[] parmName = { "cdStore", "dsClass01", "dsClass02" };
                string[] parmValue = { cdStore, class01, class02 };

                // The member and partner rows share one dataTable, so sendRow pages them out
                // together in one stream.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 사원정보 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msSawonDB(string gubun, string pdaGubun, string cdSawon)
        {
            string strSql = "";

            try
            {

                // A pdaGubun of "1" selects a query without joins that fills the last two columns
                // with ''. Any other value selects the joined query. Both return 19 columns in the
                // same order, which matters because sendRow sends fields by position.
                if (pdaGubun == "1")
                {
                    strSql = @"  SELECT  CD_STORE          ,CD_SAWON          ,NM_SAWON          ,NO_PASSWORD          ,YMD_ENTRANCE          ,YMD_LEAVE          ,NM_RANK          ,YN_USE          ,TEL_HOME          ,TEL_MOBIL          ,NO_POST          ,ADDR1          ,ADDR2          ,NM_EMAIL          ,CD_SAWON_CHG          ,CONVERT(VARCHAR(10), DT_CHANGE, 112) AS DT_CHANGE            ,EMP_WORK          ,'' AS YN_AUTHORIT          ,'' AS INPUT_GOODS_GRADE     FROM  MS_SAWON    WHERE  CD_STORE = @cdStore      AND (CD_SAWON = @cdSawon OR @cdSawon = '') ORDER BY  CD_SAWON ASC ";

                }
                else
                {
                    // T3 is a one-row derived table holding character 253 of CONF from store
                    // '0000'. It carries @cdStore as its CD_STORE, so it matches every employee
                    // row of the requested store and gives each one the same INPUT_GOODS_GRADE.
                    // DT_CHANGE uses style 112, so it is sent as an eight-digit yyyymmdd string.
                    strSql = @"  SELECT  T1.CD_STORE            ,T1.CD_SAWON            ,T1.NM_SAWON            ,T1.NO_PASSWORD            ,T1.YMD_ENTRANCE            ,T1.YMD_LEAVE            ,T1.NM_RANK            ,T1.YN_USE            ,T1.TEL_HOME            ,T1.TEL_MOBIL            ,T1.NO_POST            ,T1.ADDR1            ,T1.ADDR2            ,T1.NM_EMAIL            ,T1.CD_SAWON_CHG            ,CONVERT(VARCHAR(10), T1.DT_CHANGE, 112) AS DT_CHANGE              ,T1.EMP_WORK            ,T1.YN_AUTHORITY          ,T3.INPUT_GOODS_GRADE      FROM  MS_SAWON T1 LEFT OUTER JOIN             MS_SAWON_STORE T2   ON   T1.CD_STORE = T2.CD_STORE                                 AND  T1.CD_SAWON = T2.CD_SAWON   LEFT OUTER JOIN                     (SELECT  @cdStore AS CD_STORE,                    SUBSTRING(T1.CONF,253,1) AS INPUT_GOODS_GRADE              FROM  MS_STORE T1             WHERE  T1.CD_STORE = '0000'           ) T3                 ON   T1.CD_STORE = T3.CD_STORE              WHERE  T1.CD_STORE = @cdStore        AND (T1.CD_SAWON = @cdSawon OR @cdSawon = '')   ORDER BY  T1.CD_SAWON ASC   ";
                }

                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore", "cdSawon" };
                // Empty cdSawon disables the employee filter and returns every employee of the
                // store, ordered by CD_SAWON.
                string[] parmValue = { cdStore, cdSawon };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 발주정보(헤더) 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void slOrderHDB(string gubun, string ymdOrder, string noOrder)
        {
            string strSql = "";

            try
            {
                // Only orders with DS_ORDER '0' and an empty or NULL NO_BUY_REF are sent. The
                // inner join drops orders whose partner is missing from MS_TRD and keeps only
                // supplier partners 'B'. Empty ymdOrder or noOrder turns that filter off. For
                // example, a given ymdOrder with an empty noOrder returns every open order of that
                // day.
                strSql = @"  SELECT  T1.CD_STORE,             T1.YMD_ORDER,            T1.NO_ORDER,             T1.DS_ORDER,             T1.CD_TRDPL,             T2.NM_TRDPL,             T1.AMT_DUTY,             T1.AMT_TAX,              T1.AMT_DUTYFREE,             T1.AMT_BOTTLE,             T1.AMT_ORDER,             T1.AMT_CASH,             T1.AMT_TRUST,             T1.NO_BUY_REF,             T1.CD_SAWON_CHG      FROM  SL_ORDER_H AS T1  INNER JOIN            MS_TRD     AS T2  ON  T1.CD_STORE = T2.CD_STORE AND T1.CD_TRDPL = T2.CD_TRDPL     WHERE (T1.CD_STORE = @cdStore)       AND (T1.YMD_ORDER = @ymdOrder OR @ymdOrder = '')      AND (T1.NO_ORDER  = @noOrder  OR @noOrder  = '')      AND (T1.DS_ORDER = '0')       AND (T1.NO_BUY_REF IS NULL  OR T1.NO_BUY_REF = '')       AND  T2.DS_TRDPL = 'B' ORDER BY T1.CD_STORE, T1.YMD_ORDER, T1.NO_ORDER  ";


                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore", "ymdOrder", "noOrder" };
                string[] parmValue = { cdStore, ymdOrder, noOrder };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 발주정보(디테일) 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void slOrderDDB(string gubun, string ymdOrder, string noOrder,string cdGoods)
        {
            string strSql = "";

            try
            {
                // T4 is the bottle item linked through CD_BOTTLE. The left join keeps goods
                // without a bottle, and for them PR_BOTTLE is NULL. T5 is an inner join, so an
                // order whose partner is missing from MS_TRD is dropped, and like the header query
                // it keeps only supplier partners (DS_TRDPL 'B').
                strSql = @"  SELECT  T2.CD_STORE,            T2.YMD_ORDER,            T2.NO_ORDER,            T2.CD_GOODS,            T3.NM_GOODS,            T2.PR_ORDER,            T2.QTY_ORDER,            T2.AMT_DUTY,            T2.AMT_TAX,            T2.AMT_DUTYFREE,            T2.AMT_BOTTLE,            T2.AMT_ORDER,            T2.PR_SALE,           T3.NM_UNIT,           T3.DS_TAX,           T4.PR_BUY AS PR_BOTTLE     FROM  SL_ORDER_H AS T1  INNER JOIN           SL_ORDER_D AS T2  ON  T1.CD_STORE = T2.CD_STORE  AND T1.YMD_ORDER = T2.YMD_ORDER  AND T1.NO_ORDER = T2.NO_ORDER  INNER JOIN           MS_GOODS   AS T3  ON  T2.CD_STORE = T3.CD_STORE  AND T2.CD_GOODS  = T3.CD_GOODS   LEFT OUTER JOIN           MS_GOODS   AS T4  ON  T3.CD_STORE = T4.CD_STORE  AND T3.CD_BOTTLE = T4.CD_GOODS   INNER JOIN           MS_TRD     AS T5  ON  T1.CD_STORE = T5.CD_STORE  AND T1.CD_TRDPL = T5.CD_TRDPL    WHERE (T1.CD_STORE = @cdStore)       AND (T1.YMD_ORDER = @ymdOrder OR @ymdOrder = '')      AND (T1.NO_ORDER  = @noOrder  OR @noOrder  = '')      AND (T2.CD_GOODS  = @cdGoods  OR @cdGoods  = '')      AND (T1.DS_ORDER = '0')       AND (T1.NO_BUY_REF IS NULL  OR  T1.NO_BUY_REF = '')       AND  T5.DS_TRDPL = 'B' ORDER BY T1.CD_STORE, T1.YMD_ORDER, T1.NO_ORDER ";


                string strErrorCode = "";
                string strErrorMessage = "";

                // cdGoods narrows the lines to one item across the selected orders, and empty
                // means all items. The header filters match slOrderHDB, so detail rows belong only
                // to headers that download would send. The inner join to MS_GOODS also drops lines
                // whose goods code is not in the goods master.
                string[] parmName = { "cdStore", "ymdOrder", "noOrder","cdGoods" };
                string[] parmValue = { cdStore, ymdOrder, noOrder, cdGoods };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 기간행사(헤더) 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msSpcHDB(string gubun,string dsSpc,string noSpc)
        {
            string strSql = "";

            try
            {
                // Only event kinds '0', '1' and '3' are sent, so a dsSpc of any other value
                // returns nothing. An event stays in the result while today's date, formatted as
                // yyyymmdd by style 112, compares as a string at or below DT_TO, so an event
                // ending today is still sent. DT_FROM is not checked, which means events that have
                // not started yet are included.
                strSql = @"  SELECT  T1.CD_STORE,           T1.DS_SPC,           T1.NO_SPC,           T1.NM_SPC,           T1.DC_RATE,           T1.DT_FROM,           T1.DT_TO,           T1.WEEKLY,           T1.TIME_FROM,           T1.TIME_TO,           T1.DT_FROM_BUY,           T1.DT_TO_BUY     FROM  MS_SPC_H T1    WHERE  T1.CD_STORE = @cdStore      AND  T1.DS_SPC IN ('0', '1', '3')      AND (T1.DS_SPC = @dsSpc OR @dsSpc = '')      AND (T1.NO_SPC = @noSpc OR @noSpc = '')      AND  T1.YN_USE = 'Y'      AND  CONVERT(VARCHAR(8), GETDATE(), 112)  <=  T1.DT_TO ORDER BY  T1.DS_SPC ASC, T1.NO_SPC ASC ";


                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore", "dsSpc", "noSpc" };
                string[] parmValue = { cdStore, dsSpc, noSpc };

                // Empty dsSpc and noSpc disable their filters, returning every active event of the
                // allowed kinds for the store.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 기간행사(행사상품) 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msSpcDDB(string gubun,string cdGoods,string cdClass,string cdTrdpl)
        {
            string strSql = "";

            try
            {
                // The header conditions sit in the join, so only items of events that are in use
                // and not yet ended are sent. All three parameters are compared against the same
                // CD_GOODS column, so a goods code, class code or partner code can select rows.
                // When all three are empty, every item of the allowed event kinds is returned.
                strSql = @"  SELECT  T1.CD_STORE,             T1.DS_SPC,             T1.NO_SPC,             T1.CD_GOODS,             T1.PR_BUY,             T1.PR_SALE,             T1.RT_SALE,             T1.QTY_SPC,             T1.RT_BUY,             T1.RATE_FEE,             T1.QTY_RCP      FROM  MS_SPC_D T1  INNER JOIN             MS_SPC_H T2  ON  T1.CD_STORE = T2.CD_STORE                         AND T1.DS_SPC = T2.DS_SPC                         AND T1.NO_SPC = T2.NO_SPC                          AND CONVERT(VARCHAR(8), GETDATE(), 112)  <=  T2.DT_TO                        AND T2.YN_USE = 'Y'    WHERE  T1.CD_STORE = @cdStore        AND (T1.CD_GOODS IN (@cdGoods, @cdClass, @cdTrdpl) OR (@cdGoods = '' AND @cdClass = '' AND @cdTrdpl = ''))      AND  T1.DS_SPC IN ('0','1','3')   ORDER BY  T1.DS_SPC ASC, T1.NO_SPC ASC  ";


                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore", "cdGoods", "cdClass", "cdTrdpl" };
                string[] parmValue = { cdStore, cdGoods, cdClass, cdTrdpl };

                // Like the header download, the result replaces dataTable, so this call must
                // follow the paging of any earlier table that has not been sent yet.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 분류정보 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msGoodsClassDB(string gubun)
        {
            string strSql = "";

            try
            {
                // NM_FULL_CLASS comes from dbo.GetGoodsClassName, called once per class row, and
                // is sent as the fourth field after the short name.
                strSql = @"  SELECT  CD_STORE          ,CD_CLASS          ,NM_CLASS          ,dbo.GetGoodsClassName(CD_STORE, CD_CLASS) AS NM_FULL_CLASS     FROM  MS_GOODS_CLASS    WHERE  CD_STORE = @cdStore ORDER BY  CD_CLASS ASC ";


                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore" };
                string[] parmValue = { cdStore };

                // Every class of the store is returned with no optional filter, ordered by
                // CD_CLASS.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        /// <summary>
        /// 진열대 위치정보 보내기
        /// </summary>
        /// <param name="gubun">동기화 시작코드</param>
        private void msGoodsPositionDB(string gubun)
        {
            string strSql = "";

            try
            {
                // NM_FULL_POSITION comes from dbo.GetGoodsPositionName, called once per position
                // row, and is sent as the fourth field after the short name.
                strSql = @"  SELECT  T1.CD_STORE,           T1.CD_POSITION,           T1.NM_POSITION,           dbo.GetGoodsPositionName(T1.CD_STORE, T1.CD_POSITION) AS NM_FULL_POSITION     FROM  MS_GOODS_POSITION T1    WHERE  T1.CD_STORE = @cdStore ORDER BY  T1.CD_POSITION ASC ";


                string strErrorCode = "";
                string strErrorMessage = "";

                string[] parmName = { "cdStore" };
                string[] parmValue = { cdStore };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, parmName, parmValue, "listDataTable", ref strErrorCode, ref strErrorMessage);

                if (strErrorCode != "0000")
                {
                    throw new Exception(strErrorMessage);
                }
                int dbRecordCount = dataTable.Rows.Count;

                // As in every download here, only the count is sent now. sendData swallows socket
                // errors, so a lost count message does not stop the log call on the next line.
                sendData(gubun + "ROWCOUNT=" + dbRecordCount.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + dbRecordCount.ToString());
            }
            catch (Exception exceptError)
            {
                throw new Exception(exceptError.Message);
            }
        }

        #endregion
    }

}
