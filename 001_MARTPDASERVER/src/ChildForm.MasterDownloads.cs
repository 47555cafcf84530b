/*
 * Answers download requests from the client by loading master and order tables into the shared
 * dataTable field and streaming its rows back over the accepted TCP socket. Each download method
 * runs one parameterized query for the form's cdStore and replaces dataTable with the result. It
 * then sends only a "<gubun>ROWCOUNT=N" message and passes the same count to expression. The rows
 * go out later through sendRow, which reads dataTable from the dbRowIndex cursor and advances it
 * rowStringLength positions per call. A table must therefore be loaded before sendRow runs, and
 * the cursor carries over from one call to the next. sendData is the one place that frames a
 * message, attaches any pending tempError text and writes the bytes to the socket.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Text;
using System.Data;

namespace MART_PDA_SERVER
{
    public partial class ChildForm : System.Windows.Forms.Form
    {
        //dataTable에서 20개 읽어서 string으로 만들어서 send 
        private void sendRow(string gubun)
        {
            // Rows are appended one after another into a single message. With rowStringLength 3
            // and two-column rows, a full batch reads a†b CRLF c†d CRLF e†f CRLF, and it is sent
            // right after the gubun prefix.
            string rowString = "";
            // The loop always runs rowStringLength times. Once the table is exhausted, the
            // remaining passes add nothing, and a call made after the last row sends just the
            // gubun prefix with an empty body.
            for (int j = 0; j < rowStringLength; j++)
            {
                // 더이상 읽을 row가 없으면 건너뜀
                if (dbRowIndex < dataTable.Rows.Count)
                {
                    // row에서 각각의 데이터(cell)
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        // A DBNull cell turns into an empty string here, so the NULL columns the
                        // queries can return arrive as empty fields between separators.
                        rowString += dataTable.Rows[dbRowIndex][i].ToString();
                        // No separator follows the last column, so a row of n columns carries n-1
                        // separators.
                        if (i != dataTable.Columns.Count - 1) rowString += "†"; // 컬럼 간 구분자
                    }

                    // Every row in a batch, including the last one, ends with CRLF, so the
                    // receiver can split on CRLF without treating the final row differently.
                    rowString += "\r\n";    //로우 끝에 CRLF를 기준으로 한 로우씩 사라지도록 수정.
                }
                // Incrementing outside the if moves the cursor by exactly rowStringLength on every
                // call. After n calls it sits n times rowStringLength past where it started, even
                // beyond Rows.Count.
                dbRowIndex++;
            }
            sendData(gubun + rowString);
        }

        //TCP로 전송
        private void sendData(string msg)
        {
            // Any exception thrown while storing, framing or sending is caught and dropped here,
            // so the caller gets no signal. The reset of tempError after Send is then skipped, so
            // the error text stays pending.
            try
            {
                // 실패시 재전송
                sendRowString = msg;

                // sendRowString keeps msg as it was before this line wraps it in parityStringStart
                // and parityStringEnd. The error text appended below is in neither.
                msg = parityStringStart + msg + parityStringEnd;

                // If the socket reports it is not connected, nothing is sent and tempError is left
                // unchanged. The error text then goes out with the next message that is actually
                // sent.
                if (TCPListnerAcceptSocket.Connected)
                {
                    // 오류메시지가 있으면 전송
                    if (tempError != "" && !tempError.StartsWith("[TEMPERROR]")) tempError = "[TEMPERROR]" + tempError;

                    // The error text is placed after parityStringEnd, outside the framed message.
                    // The StartsWith check above keeps the [TEMPERROR] tag from doubling when the
                    // same text survives an unsent call.
                    string strData = string.Format("{0}", msg + tempError);
                    // Encoding.Unicode is UTF-16 little-endian, and GetBytes adds no byte order
                    // mark. Each character becomes two bytes, so the receiver must decode the same
                    // way.
                    byte[] data = Encoding.Unicode.GetBytes(strData);

                    TCPListnerAcceptSocket.Send(data, 0, data.Length, SocketFlags.None);

                    // 전송 후 에러메시지 초기화
                    tempError = "";
                }
            }
            catch { }
        }

        #region 기초코드 다운로드 (01~05) --> 02:좌판코드, 05:고객군코드, 09:출장함코드, 11:입력구분, 58:검색구분
        /// <summary>
        /// Loads code rows for cdKind and reports how many there are. "05" returns only MS_CODE
        /// rows of kind 05, and "PN" returns only the print-template rows. A kind outside the list
        /// that is also not PN returns zero rows and still sends ROWCOUNT=0.
        /// </summary>
        private void msCodeDB(string gubun, string cdKind)
        {
            string strSql = "";
            try
            {
                // An empty cdKind means all five allowed kinds and PN; the PN rows come from active
                // print templates and are padded with empty columns because both halves of UNION ALL
                // must return the same 34 columns in the same order.
                strSql = @"
  SELECT  CD_STORE           ,CD_KIND           ,CD_CODE           ,NM_CODE1           ,NM_CODE2           ,NM_CODE3           ,NM_CODE4           ,NM_CODE5           ,NM_CODE6           ,NM_CODE7           ,NM_CODE8           ,NM_CODE9           ,NM_CODE10           ,NM_CODE11           ,NM_CODE12           ,NM_CODE13           ,NM_CODE14           ,NM_CODE15           ,NM_CODE16           ,NM_CODE17           ,NM_CODE18           ,NM_CODE19           ,NM_CODE20           ,NM_CODE21           ,NM_CODE22           ,NM_CODE23           ,NM_CODE24           ,NM_CODE25           ,NM_CODE26           ,NM_CODE27           ,NM_CODE28           ,NM_CODE29           ,NM_CODE30           ,DS_STATUS
      FROM  MS_CODE
     WHERE  CD_STORE = @cdStore
      AND (CD_KIND  = @cdKind OR @cdKind = '')
      AND  CD_KIND IN ('02','05','09','11','58')
  UNION ALL 
  SELECT  T1.CD_STORE
          ,'PN' AS CD_KIND
          ,CONVERT(VARCHAR,T1.DS_PRINT) AS CD_CODE
          ,CONVERT(VARCHAR,T1.CD_TEMPLATE) AS NM_CODE1
          ,T1.NM_TEMPLATE AS NM_CODE2
          ,'' AS NM_CODE3 
          ,'' AS NM_CODE4 
          ,'' AS NM_CODE5 
          ,'' AS NM_CODE6 
          ,'' AS NM_CODE7 
          ,'' AS NM_CODE8 
          ,'' AS NM_CODE9 
          ,'' AS NM_CODE10 
          ,'' AS NM_CODE11 
          ,'' AS NM_CODE12 
          ,'' AS NM_CODE13 
          ,'' AS NM_CODE14 
          ,'' AS NM_CODE15 
          ,'' AS NM_CODE16 
          ,'' AS NM_CODE17 
          ,'' AS NM_CODE18 
          ,'' AS NM_CODE19 
          ,'' AS NM_CODE20 
          ,'' AS NM_CODE21 
          ,'' AS NM_CODE22 
          ,'' AS NM_CODE23 
          ,'' AS NM_CODE24 
          ,'' AS NM_CODE25 
          ,'' AS NM_CODE26 
          ,'' AS NM_CODE27 
          ,'' AS NM_CODE28 
          ,'' AS NM_CODE29 
          ,'' AS NM_CODE30 
          ,'0' AS DS_STATUS
      FROM  MS_PRINT_H T1
    WHERE  T1.CD_STORE = @cdStore
      AND (@cdKind = 'PN' OR @cdKind = '')
      AND  T1.YN_USE = 'Y'

 ORDER BY  CD_STORE ASC, CD_KIND ASC, CD_CODE ASC
  ";
                // err and errMsg are filled by DBExecuteSQLDataTable through ref, and the method
                // is judged by err alone.
                string err = "";
                string errMsg = "";
                // Names and values are matched by position, so pname[i] binds to pvalue[i].
                // cdStore here is the form's field, not a parameter of this method.
                string[] pname = { "cdStore", "cdKind" };
                string[] pvalue = { cdStore, cdKind };

                // The result replaces the shared dataTable, which sendRow then reads in batches.
                // None of the download methods here resets dbRowIndex.
                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                // Any code other than "0000" aborts before the ROWCOUNT message, so the client
                // receives no count for a failed query.
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }

                // MS_CODE 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                // expression receives the same count as the client message, but with the [다운로드]
                // tag in place of gubun.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                // The new Exception carries only the message, which replaces the original
                // exception type and stack trace. The caller sees a plain Exception whether the
                // query or expression failed.
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 점포 다운로드 (07)
        /// <summary>
        /// Returns every row of MS_STORE, because the query has no WHERE clause. Each CASE fills
        /// receipt texts and settings only for the row whose CD_STORE equals cdStore. Other stores
        /// get NULL in those columns, which sendRow sends as empty fields.
        /// </summary>
        private void msStoreDB(string gubun)
        {
            string strSql = "";
            try
            {
                // The CASE columns have no ELSE. For example, a table of three stores yields three
                // rows: the requesting store with its settings filled, and two rows with only
                // code, name, contact and address data.
                strSql = @"
  SELECT  CD_STORE,
             NO_BIZER,
             NM_STORE,
             NM_BOSS,
             NM_UPJONG,
             NM_UPTAE,
             TEL_OFFICE,
             TEL_FAX,
             TEL_MOBIL1,
             TEL_MOBIL2,
             NO_POST,
             ADDR1,
             ADDR2,
             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE1 END AS RCP_TITLE1,
             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE2 END AS RCP_TITLE2,
             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE3 END AS RCP_TITLE3,
             CASE WHEN CD_STORE = @cdStore THEN RCP_TITLE4 END AS RCP_TITLE4,
             CASE WHEN CD_STORE = @cdStore THEN RCP_END1 END AS RCP_END1,
             CASE WHEN CD_STORE = @cdStore THEN RCP_END2 END AS RCP_END2,
             CASE WHEN CD_STORE = @cdStore THEN RCP_END3 END AS RCP_END3,
             CASE WHEN CD_STORE = @cdStore THEN RCP_END4 END AS RCP_END4,
             CASE WHEN CD_STORE = @cdStore THEN PNT_END1 END AS PNT_END1,
             CASE WHEN CD_STORE = @cdStore THEN PNT_END2 END AS PNT_END2,
             CASE WHEN CD_STORE = @cdStore THEN PNT_END3 END AS PNT_END3,
             CASE WHEN CD_STORE = @cdStore THEN TRUST_END1 END AS TRUST_END1,
             CASE WHEN CD_STORE = @cdStore THEN TRUST_END2 END AS TRUST_END2,
             CASE WHEN CD_STORE = @cdStore THEN TRUST_END3 END AS TRUST_END3,
             CASE WHEN CD_STORE = @cdStore THEN CARD_END1 END AS CARD_END1,
             CASE WHEN CD_STORE = @cdStore THEN CARD_END2 END AS CARD_END2,
             CASE WHEN CD_STORE = @cdStore THEN CARD_END3 END AS CARD_END3,
             CASE WHEN CD_STORE = @cdStore THEN CARD_END4 END AS CARD_END4,
             CASE WHEN CD_STORE = @cdStore THEN CASHRCP_END1 END AS CASHRCP_END1,
             CASE WHEN CD_STORE = @cdStore THEN CASHRCP_END2 END AS CASHRCP_END2,
             CASE WHEN CD_STORE = @cdStore THEN CASHRCP_END3 END AS CASHRCP_END3,
             CASE WHEN CD_STORE = @cdStore THEN OKC_SAVE_END1 END AS OKC_SAVE_END1,
             CASE WHEN CD_STORE = @cdStore THEN OKC_SAVE_END2 END AS OKC_SAVE_END2,
             CASE WHEN CD_STORE = @cdStore THEN OKC_SAVE_END3 END AS OKC_SAVE_END3,
             CASE WHEN CD_STORE = @cdStore THEN OKC_END1 END AS OKC_END1,
             CASE WHEN CD_STORE = @cdStore THEN OKC_END2 END AS OKC_END2,
             CASE WHEN CD_STORE = @cdStore THEN OKC_END3 END AS OKC_END3,
             CASE WHEN CD_STORE = @cdStore THEN CONF END AS CONF,
             CASE WHEN CD_STORE = @cdStore THEN PNT_MIN_USE END AS PNT_MIN_USE,
             CASE WHEN CD_STORE = @cdStore THEN DC_UNIT END AS DC_UNIT,
             CASE WHEN CD_STORE = @cdStore THEN LEN_CARD END AS LEN_CARD,
             CASE WHEN CD_STORE = @cdStore THEN PREFIX END AS PREFIX,
             CASE WHEN CD_STORE = @cdStore THEN GOODS_LENGTH END AS GOODS_LENGTH,
             CASE WHEN CD_STORE = @cdStore THEN GOODS_PREFIX END AS GOODS_PREFIX,
             CASE WHEN CD_STORE = @cdStore THEN COUPON_PREFIX END AS COUPON_PREFIX,
             CASE WHEN CD_STORE = @cdStore THEN CUSTOMERNO END AS CUSTOMERNO, 
             CASE WHEN CD_STORE = @cdStore THEN YMD_SILSA  END AS  YMD_SILSA
    FROM  MS_STORE 
";
                string err = "";
                string errMsg = "";
                // The single @cdStore parameter is used only inside the CASE expressions and does
                // not limit which rows are returned.
                string[] pname = { "cdStore" };
                string[] pvalue = { cdStore };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }

                // MS_STORE 전송               
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 거래처 다운로드(10)
        /// <summary>
        /// Loads active partners of the store. Because of the fixed DS_TRDPL = 'B' filter, dsTrdpl
        /// matters only when it is empty or 'B'; any other value returns zero rows. An empty
        /// cdTrdpl matches every partner.
        /// </summary>
        private void msTrdDB(string gubun, string cdTrdpl, string dsTrdpl)
        {
            string strSql = "";
            try
            {
                // ISNULL turns a missing DS_PRICE into '0' and a missing RATE_INCENTIVES into 0,
                // so those two fields are never sent empty.
                strSql = @"
  SELECT  CD_STORE
          ,CD_TRDPL
          ,NM_TRDPL
          ,DS_TRDPL
          ,DS_STATUS
          ,ISNULL(DS_PRICE,'0') AS DS_PRICE
          ,ISNULL(RATE_INCENTIVES,0) AS RATE_INCENTIVES
     FROM  MS_TRD
    WHERE  CD_STORE = @cdStore
      AND (CD_TRDPL = @cdTrdpl OR @cdTrdpl = '')
      AND (DS_TRDPL = @dsTrdpl OR @dsTrdpl = '')
      AND  DS_TRDPL = 'B'
      AND  DS_STATUS   = '0'
  ORDER BY  CD_TRDPL ASC";

                string err = "";
                string errMsg = "";
                string[] pname = { "cdStore", "cdTrdpl", "dsTrdpl" };
                string[] pvalue = { cdStore, cdTrdpl, dsTrdpl };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 고객 다운로드 (20)
        /// <summary>
        /// Merges members (DS_CLASS '0') and sales partners (DS_CLASS '1') into one list. The two
        /// flags built below decide which halves run; no table column does.
        /// </summary>
        private void msMemberDB(string gubun, string dsClass)
        {
            string strSql = "";
            try
            {
                // Both UNION ALL halves return 14 columns in the same order. The partner half puts
                // DS_PRICE in the DS_MEMBER slot and a price label in the fifth slot, which
                // arrives named DS_MEMBER_NAME because names come from the first SELECT. Members
                // get their mobile number or, when it is NULL, the home number. Their YN_TRUST is
                // mapped so '0' becomes 'Y' and anything else, NULL included, becomes 'N'.
                // Partners' YN_TRUST passes through unchanged.
                strSql = @"
  SELECT  T1.CD_STORE
             ,T1.CD_MEMBER
             ,T1.NM_MEMBER
             ,T1.DS_MEMBER
             ,T2.NM_CODE1 AS DS_MEMBER_NAME
             ,T1.DS_CLASS
            ,'회원' AS NM_CLASS
           ,CASE WHEN T1.TEL_MOBIL IS NULL THEN 
             T1.TEL_HOME
           ELSE 
             T1.TEL_MOBIL
           END AS TEL
           ,T1.ADDR1 
            ,T1.ADDR2
            ,CASE WHEN T1.YN_TRUST = '0' THEN 
              'Y'
           ELSE 
              'N'
           END AS YN_TRUST
             ,T1.NO_CARD
             ,T1.NM_CHOSUNG
             ,ISNULL(T1.DS_PRICE,'0') AS DS_PRICE
      FROM  MS_MEMBER AS T1
LEFT OUTER JOIN             MS_CODE AS T2
             ON  T1.CD_STORE = T2.CD_STORE
             AND T1.DS_MEMBER = T2.CD_CODE
             AND T2.CD_KIND = '05'
     WHERE  T1.CD_STORE   = @cdStore
      AND  T1.DS_CLASS   = '0'
     AND  T1.DS_STATUS  = '0' 
       AND  @dsClass01    = '0'
 UNION ALL 
  SELECT  T1.CD_STORE
          ,T1.CD_TRDPL AS CD_MEMBER
          ,T1.NM_TRDPL AS NM_MEMBER
          ,T1.DS_PRICE AS DS_MEMBER
          ,CASE WHEN T1.DS_PRICE = '0' THEN 
            '상품마스터'
          WHEN T1.DS_PRICE = '9' THEN 
            '최종판매'
          WHEN T1.DS_PRICE >= '1' THEN 
            T1.DS_PRICE + '등급'
          ELSE 
            ''
          END AS NM_MEMBER
          ,'1' AS DS_CLASS
           ,'매출처' AS NM_CLASS
          ,CASE WHEN T1.TEL_OFFICE IS NULL THEN 
            T1.TEL_DAMDANG
          ELSE 
             T1.TEL_OFFICE
          END AS TEL
           ,T1.ADDR1
          ,T1.ADDR2
          ,T1.YN_TRUST
          ,T1.NO_CARD
          ,T1.NM_CHOSUNG
          ,ISNULL(T1.DS_PRICE,'0') AS DS_PRICE
      FROM  MS_TRD T1
   WHERE  T1.CD_STORE   = @cdStore
     AND  T1.DS_TRDPL   = 'S'
     AND  T1.DS_STATUS  = '0'
     AND  @dsClass02    = '1'
 ORDER BY  T1.CD_MEMBER ASC
  ";

                string err = "";
                string errMsg = "";

                // The flags turn the halves on through @dsClass01 = '0' and @dsClass02 = '1'.
                // dsClass "0" sends both members and partners, and "1" sends partners only. "2",
                // or any other value including empty, matches neither half and returns zero rows.
                string dsClass01 = "";
                string dsClass02 = "";
                if (dsClass == "0")
                {
                    dsClass01 = "0";
                    dsClass02 = "1";
                }
                else if (dsClass == "1")
                {
                    dsClass01 = "1";
                    dsClass02 = "1";
                }
                else if (dsClass == "2")
                {
                    dsClass01 = "2";
                    dsClass02 = "2";
                }

                string[] pname = { "cdStore", "dsClass01", "dsClass02" };
                string[] pvalue = { cdStore, dsClass01, dsClass02 };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 사원 다운로드 (40)
        /// <summary>
        /// Loads the store's employees, or one employee when cdSawon is not empty. pdaGubun "1"
        /// picks the plain query, which leaves the last two columns blank. Any other value picks
        /// the joined query, which fills them.
        /// </summary>
        private void msSawonDB(string gubun, string pdaGubun, string cdSawon)
        {
            string strSql = "";
            try
            {
                if (pdaGubun == "1")
                {
                    // Style 112 formats DT_CHANGE as eight digits, yyyymmdd. Both query variants
                    // return 19 columns in the same order, so the client sees the same field
                    // positions either way.
                    strSql = @"
  SELECT  CD_STORE
          ,CD_SAWON
          ,NM_SAWON
          ,NO_PASSWORD
          ,YMD_ENTRANCE
          ,YMD_LEAVE
          ,NM_RANK
          ,YN_USE
          ,TEL_HOME
          ,TEL_MOBIL
          ,NO_POST
          ,ADDR1
          ,ADDR2
          ,NM_EMAIL
          ,CD_SAWON_CHG
          ,CONVERT(VARCHAR(10), DT_CHANGE, 112) AS DT_CHANGE  
          ,EMP_WORK
          ,'' AS YN_AUTHORIT
          ,'' AS INPUT_GOODS_GRADE
     FROM  MS_SAWON
    WHERE  CD_STORE = @cdStore
      AND (CD_SAWON = @cdSawon OR @cdSawon = '')
 ORDER BY  CD_SAWON ASC
  ";
                }
                else
                {
                    // T3 is a single row built from store '0000' and labelled with @cdStore as its
                    // CD_STORE. The join therefore attaches the character at position 253 of that
                    // store's CONF to every employee. If store '0000' has no row,
                    // INPUT_GOODS_GRADE is NULL and is sent empty.
                    strSql = @"
  SELECT  T1.CD_STORE  
            ,T1.CD_SAWON  
            ,T1.NM_SAWON  
            ,T1.NO_PASSWORD  
            ,T1.YMD_ENTRANCE  
            ,T1.YMD_LEAVE  
            ,T1.NM_RANK  
            ,T1.YN_USE  
            ,T1.TEL_HOME  
            ,T1.TEL_MOBIL  
            ,T1.NO_POST  
            ,T1.ADDR1  
            ,T1.ADDR2  
            ,T1.NM_EMAIL  
            ,T1.CD_SAWON_CHG  
            ,CONVERT(VARCHAR(10), T1.DT_CHANGE, 112) AS DT_CHANGE    
            ,T1.EMP_WORK
            ,T1.YN_AUTHORITY
          ,T3.INPUT_GOODS_GRADE
      FROM  MS_SAWON T1
LEFT OUTER JOIN             MS_SAWON_STORE T2
             ON   T1.CD_STORE = T2.CD_STORE               
                AND  T1.CD_SAWON = T2.CD_SAWON
 LEFT OUTER JOIN                     (SELECT  @cdStore AS CD_STORE,
                    SUBSTRING(T1.CONF,253,1) AS INPUT_GOODS_GRADE
              FROM  MS_STORE T1
             WHERE  T1.CD_STORE = '0000'
           ) T3
                 ON   T1.CD_STORE = T3.CD_STORE
              WHERE  T1.CD_STORE = @cdStore
        AND (T1.CD_SAWON = @cdSawon OR @cdSawon = '')
   ORDER BY  T1.CD_SAWON ASC
";
                }

                string err = "";
                string errMsg = "";
                // Both query variants use the same two parameters, so one parameter list serves
                // either branch.
                string[] pname = { "cdStore", "cdSawon" };
                string[] pvalue = { cdStore, cdSawon };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 발주내역 다운로드 (120)
        /// <summary>
        /// Lists order headers with DS_ORDER '0' and no NO_BUY_REF (NULL or empty) whose partner
        /// has DS_TRDPL 'B'.
        /// </summary>
        private void slOrderHDB(string gubun, string ymdOrder, string noOrder)
        {
            string strSql = "";
            try
            {
                // The INNER JOIN on MS_TRD drops any header whose CD_TRDPL has no partner row in
                // the same store, and supplies NM_TRDPL for the rest.
                strSql = @"
  SELECT  T1.CD_STORE,
             T1.YMD_ORDER,
            T1.NO_ORDER, 
             T1.DS_ORDER,
             T1.CD_TRDPL,
             T2.NM_TRDPL,
             T1.AMT_DUTY,
             T1.AMT_TAX, 
             T1.AMT_DUTYFREE,
             T1.AMT_BOTTLE,
             T1.AMT_ORDER,
             T1.AMT_CASH,
             T1.AMT_TRUST,
             T1.NO_BUY_REF,
             T1.CD_SAWON_CHG
      FROM  SL_ORDER_H AS T1
 INNER JOIN             MS_TRD     AS T2
            ON  T1.CD_STORE = T2.CD_STORE AND T1.CD_TRDPL = T2.CD_TRDPL     
    WHERE (T1.CD_STORE = @cdStore) 
      AND (T1.YMD_ORDER = @ymdOrder OR @ymdOrder = '')
     AND (T1.NO_ORDER  = @noOrder  OR @noOrder  = '')
     AND (T1.DS_ORDER = '0') 
     AND (T1.NO_BUY_REF IS NULL  OR T1.NO_BUY_REF = '') 
      AND  T2.DS_TRDPL = 'B'
ORDER BY T1.CD_STORE, T1.YMD_ORDER, T1.NO_ORDER";
                string err = "";
                string errMsg = "";
                // Empty ymdOrder and noOrder act as wildcards through the OR @x = '' tests.
                // Passing both empty sends every header of the store that meets the fixed filters.
                string[] pname = { "cdStore", "ymdOrder", "noOrder" };
                string[] pvalue = { cdStore, ymdOrder, noOrder };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 발주내역상세 다운로드 (121)
        /// <summary>
        /// Returns order lines under the same header conditions as slOrderHDB: DS_ORDER '0', no
        /// NO_BUY_REF, and a partner with DS_TRDPL 'B'. The lines therefore belong to the headers
        /// that method sends for the same date and number. A non-empty cdGoods narrows the result
        /// to one item.
        /// </summary>
        private void slOrderDDB(string gubun, string ymdOrder, string noOrder, string cdGoods)
        {
            string strSql = "";
            try
            {
                // The T4 join is outer so goods without a linked bottle still appear, with
                // PR_BOTTLE NULL, which is sent as an empty field; the inner joins drop lines
                // whose goods or partner row is missing, and only supplier partners are kept.
                strSql = @"
  SELECT  T2.CD_STORE
           ,T2.YMD_ORDER
           ,T2.NO_ORDER
           ,T2.CD_GOODS
           ,T3.NM_GOODS
           ,T2.PR_ORDER
           ,T2.QTY_ORDER
           ,T2.AMT_DUTY
           ,T2.AMT_TAX
           ,T2.AMT_DUTYFREE
           ,T2.AMT_BOTTLE
           ,T2.AMT_ORDER
           ,T2.PR_SALE
           ,T3.NM_UNIT
          ,T3.DS_TAX
          ,T4.PR_BUY AS PR_BOTTLE
     FROM  SL_ORDER_H AS T1
 INNER JOIN
          SL_ORDER_D AS T2
            ON  T1.CD_STORE = T2.CD_STORE
           AND T1.YMD_ORDER = T2.YMD_ORDER 
           AND T1.NO_ORDER = T2.NO_ORDER
  INNER JOIN             MS_GOODS   AS T3
             ON  T2.CD_STORE = T3.CD_STORE
            AND T2.CD_GOODS  = T3.CD_GOODS 

  LEFT OUTER JOIN
           MS_GOODS   AS T4
            ON  T3.CD_STORE = T4.CD_STORE
           AND T3.CD_BOTTLE = T4.CD_GOODS 
  INNER JOIN
           MS_TRD     AS T5
            ON  T1.CD_STORE = T5.CD_STORE
           AND T1.CD_TRDPL = T5.CD_TRDPL  
   WHERE (T1.CD_STORE = @cdStore)
      AND (T1.YMD_ORDER = @ymdOrder OR @ymdOrder = '')
     AND (T1.NO_ORDER  = @noOrder  OR @noOrder  = '')
     AND (T2.CD_GOODS  = @cdGoods  OR @cdGoods  = '')
     AND (T1.DS_ORDER = '0') 
     AND (T1.NO_BUY_REF IS NULL  OR  T1.NO_BUY_REF = '')
     AND  T5.DS_TRDPL = 'B'
  ORDER BY T1.CD_STORE, T1.YMD_ORDER, T1.NO_ORDER
";
                string err = "";
                string errMsg = "";
                string[] pname = { "cdStore", "ymdOrder", "noOrder", "cdGoods" };
                string[] pvalue = { cdStore, ymdOrder, noOrder, cdGoods };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 할인행사(기간별) 다운로드 (150-1)
        /// <summary>
        /// Loads discount event headers of kinds 0, 1 and 3 that are in use and have not ended.
        /// dsSpc and noSpc narrow the list when they are not empty, and a dsSpc outside those three
        /// kinds returns zero rows.
        /// </summary>
        private void msSpcHDB(string gubun, string dsSpc, string noSpc)
        {
            string strSql = "";
            try
            {
                // Today's date in style 112 is compared as text with DT_TO, which orders correctly
                // only when DT_TO holds the same eight-digit form. An event whose DT_TO is today
                // is still included. DT_FROM is not checked, so events that have not started yet
                // are sent too.
                strSql = @"
  SELECT  T1.CD_STORE,
          T1.DS_SPC,
          T1.NO_SPC,
          T1.NM_SPC,
          T1.DC_RATE,
          T1.DT_FROM,
          T1.DT_TO,
          T1.WEEKLY,
          T1.TIME_FROM,
          T1.TIME_TO,
          T1.DT_FROM_BUY,
          T1.DT_TO_BUY
     FROM  MS_SPC_H T1
   WHERE  T1.CD_STORE = @cdStore
     AND  T1.DS_SPC IN ('0', '1', '3')
     AND (T1.DS_SPC = @dsSpc OR @dsSpc = '')
     AND (T1.NO_SPC = @noSpc OR @noSpc = '')
     AND  T1.YN_USE = 'Y'
     AND  CONVERT(VARCHAR(8), GETDATE(), 112)  <=  T1.DT_TO
 ORDER BY  T1.DS_SPC ASC, T1.NO_SPC ASC
";
                string err = "";
                string errMsg = "";
                string[] pname = { "cdStore", "dsSpc", "noSpc" };
                string[] pvalue = { cdStore, dsSpc, noSpc };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 할인행사(상품별) 다운로드 (151)
        /// <summary>
        /// Loads discount lines of events that are in use and have not ended. A line matches when
        /// its CD_GOODS equals cdGoods, cdClass or cdTrdpl, so all three codes are looked up in the
        /// same CD_GOODS column.
        /// </summary>
        private void msSpcDDB(string gubun, string cdGoods, string cdClass, string cdTrdpl)
        {
            string strSql = "";
            try
            {
                // The join repeats msSpcHDB's use flag and end-date rules but not its DS_SPC and
                // NO_SPC parameters. Lines of every current event of kinds 0, 1 and 3 are
                // candidates, and with all three codes empty, all of them are returned.
                strSql = @"
  SELECT  T1.CD_STORE
            ,T1.DS_SPC
            ,T1.NO_SPC
            ,T1.CD_GOODS
            ,T1.PR_BUY
            ,T1.PR_SALE
            ,T1.RT_SALE
            ,T1.QTY_SPC
            ,T1.RT_BUY
            ,T1.RATE_FEE
            ,T1.QTY_RCP
     FROM  MS_SPC_D T1
 INNER JOIN
            MS_SPC_H T2
           ON  T1.CD_STORE = T2.CD_STORE
            AND T1.DS_SPC = T2.DS_SPC
            AND T1.NO_SPC = T2.NO_SPC 
            AND CONVERT(VARCHAR(8), GETDATE(), 112)  <=  T2.DT_TO
           AND T2.YN_USE = 'Y'
   WHERE  T1.CD_STORE = @cdStore
     AND (T1.CD_GOODS IN (@cdGoods, @cdClass, @cdTrdpl) OR (@cdGoods = '' AND @cdClass = '' AND @cdTrdpl = ''))
     AND  T1.DS_SPC IN ('0','1','3') 
  ORDER BY  T1.DS_SPC ASC, T1.NO_SPC ASC 
";
                string err = "";
                string errMsg = "";
                string[] pname = { "cdStore", "cdGoods", "cdClass", "cdTrdpl" };
                string[] pvalue = { cdStore, cdGoods, cdClass, cdTrdpl };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 상품분류 다운로드 (161)
        /// <summary>
        /// Sends every goods class of the store with no further filter. NM_FULL_CLASS is computed
        /// for each row by the database function dbo.GetGoodsClassName from the store and class
        /// codes.
        /// </summary>
        private void msGoodsClassDB(string gubun)
        {
            string strSql = "";
            try
            {
                strSql = @"
  SELECT  CD_STORE
          ,CD_CLASS
          ,NM_CLASS
          ,dbo.GetGoodsClassName(CD_STORE, CD_CLASS) AS NM_FULL_CLASS
     FROM  MS_GOODS_CLASS
    WHERE  CD_STORE = @cdStore
 ORDER BY  CD_CLASS ASC
";
                string err = "";
                string errMsg = "";
                string[] pname = { "cdStore" };
                string[] pvalue = { cdStore };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 상품별 진열위치(MS_GOODS_POSITION) 다운로드 (162)
        /// <summary>
        /// Sends every display position of the store. NM_FULL_POSITION is computed for each row by
        /// dbo.GetGoodsPositionName from the store and position codes.
        /// </summary>
        private void msGoodsPositionDB(string gubun)
        {
            string strSql = "";
            try
            {
                strSql = @"
  SELECT  T1.CD_STORE,
          T1.CD_POSITION,
          T1.NM_POSITION,
          dbo.GetGoodsPositionName(T1.CD_STORE, T1.CD_POSITION) AS NM_FULL_POSITION
    FROM  MS_GOODS_POSITION T1
   WHERE  T1.CD_STORE = @cdStore
 ORDER BY  T1.CD_POSITION ASC
";
                string err = "";
                string errMsg = "";
                string[] pname = { "cdStore" };
                string[] pvalue = { cdStore };

                dataTable = dbTools.DBExecuteSQLDataTable(StaticClass.connectionString, strSql, pname, pvalue, "listDataTable", ref err, ref errMsg);
                if (err != "0000")
                {
                    throw new Exception(errMsg);
                }
                // 다운로드항목 자료 전송
                int count = dataTable.Rows.Count;

                // [다운로드]ROWCOUNT=N을 보냄.
                sendData(gubun + "ROWCOUNT=" + count.ToString());
                // Only the count is sent here. The position rows stay in dataTable until sendRow
                // sends them in batches.
                expression(gubun, noPda, "[다운로드]ROWCOUNT=" + count.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
    }
}
