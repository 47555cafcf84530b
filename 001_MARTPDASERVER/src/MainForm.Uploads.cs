/*
 * Writes one uploaded handheld batch into SQL Server inside a single transaction, and the tag in
 * gubun decides what each row does. The tags [BUY_H] and [SALE_H] walk masterDataTable and only
 * check whether a stock count is in progress. Every other tag walks dataTable. For [BUY_D] and
 * [SALE_D], each detail row looks up its header row in masterDataTable by key, and the header,
 * payment and master-data work runs once per receipt before that receipt's lines. Locals such as
 * noBuy, noSale, noBuyRef, noRcp, addMinus and dsStatus carry the current receipt's state from row
 * to row. Every statement goes through dbTools on the same connection and transaction, and any
 * result code other than "0000" throws. After the commit, the tag followed by dbRowIndex is sent
 * back through sendData.
 */
using System;
using System.Net.Sockets;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Windows.Forms;
 
namespace MART_PDA_SERVER
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// gubun is compared only against literal tags such as "[ORDER]" or "[BUY_D]". A tag that
        /// matches no branch still walks dataTable, writes nothing, commits and sends the reply.
        /// The caller must fill dataTable, or masterDataTable for header tags, before calling. For
        /// [BUY_D] and [SALE_D], masterDataTable must also hold the matching header rows, or the
        /// method throws. When the loop stops early on a stock-count check, the method leaves a
        /// message in tempError instead of throwing.
        /// </summary>
        private void parseDB(String gubun)
        {
            // subErrCode and subErrMsg are passed by ref into every dbTools call, and "0000" is
            // the only value treated as success. The method never resets them itself. It checks
            // them right after each call, and any other code ends the batch with an exception
            // whose text is the tag followed by subErrMsg.
            String subErrCode = "0000";
            String subErrMsg = "";

            // cmdFields and cmdValues are parallel arrays. cmdFields[i] names the placeholder
            // without its "@", and cmdValues[i] is its value, so adding a column means adding to
            // both arrays at the same position. Every value is passed as text. A numeric column
            // therefore receives strings such as "-1500", built by prefixing addMinus.
            String[] cmdFields = null;
            String[] cmdValues = null;

            // Reused for every statement. Each branch assigns the full text before passing it to
            // dbTools, so no statement inherits text from an earlier one.
            String sql = "";

            // These locals are declared outside the row loop so they survive from one row to the
            // next. noBuy and noSale hold the key of the receipt whose header was handled last.
            // noBuyRef and noRcp hold the receipt number actually written to the header table.
            // noAcctRef holds the store + date + number key of the payment row. addMinus is "-" or
            // "". Detail rows use whatever values the latest header block left here.
            String noOrder = "";
            String noBuy = "";
            String noSale = "";
            String noBuyRef = "";
            String noRcp = "";
            String noAcctRef = "";
            String addMinus = "";

            // Cleared at the start so a message from an earlier batch does not linger. In this
            // method only the [SILSA], [BUY_H] and [SALE_H] stop cases set it, each right before
            // breaking out of the loop.
            tempError = "";

            // These come from the current buy header row. dsStatus gets dsBuy, dsMaster gets
            // dsMaster, and cdSawonChg gets the header's id. For sales, cdTrdpl is reused to hold
            // the sale header's cdMember, which the later sale-price history step tests for length
            // 6.
            string cdTrdpl = "";
            string dsStatus = "";
            string dsMaster = "";
            string cdSawonChg = "";

            // mdChange is "Y" when the current buy receipt's linked order already carries a buy
            // reference; every write for that receipt's header and lines is then skipped. It is
            // reset to "N" only when a new receipt's header block runs, so later detail rows of
            // the same receipt inherit the decision.
            string mdChange = "N";

            // DB 생성
            SqlConnection con = null;
            SqlTransaction tran = null;

            // The connection and transaction are created outside the main try block. A failure
            // here happens before anything is written, so there is nothing to roll back, and only
            // the message is passed on in a new exception.
            try
            {
                con = new SqlConnection(StaticClass.connectionString);
                con.Open();
                // Every dbTools call below receives both con and tran, so all reads and writes of
                // the batch join this one transaction. Reads inside it also see rows written
                // earlier in the same batch. Each data reader is closed before the next command
                // runs on the connection, as SqlClient requires unless multiple active result sets
                // are enabled.
                tran = con.BeginTransaction();
            }
            catch (Exception ee)
            {
                throw (new Exception(ee.Message));
            }

            try
            {
                //dataTable에서 한라인씩 처리
                if (gubun == "[BUY_H]" || gubun == "[SALE_H]")
                {
                    // The header tags log the row count of masterDataTable, because that is the
                    // table their loop walks. All other tags log dataTable.
                    expression("전문" + gubun, noPda, "[업로드DB]masterDataTable.Row.Count=" + masterDataTable.Rows.Count.ToString());
                }
                else
                {
                    expression("전문" + gubun, noPda, "[업로드DB]dataTable.Row.Count=" + dataTable.Rows.Count.ToString());
                }

                // Select() with no filter returns an array of the table's rows, and the loop walks
                // that array. Row order matters for [BUY_D] and [SALE_D]: the header block runs
                // each time a row's receipt key differs from the previous row's. Rows A, A, B run
                // it twice, but rows A, B, A run it three times.
                foreach (DataRow dr in (gubun == "[BUY_H]" || gubun == "[SALE_H]" ? masterDataTable : dataTable).Select())
                {
                    // New goods from the handheld. The code looks the item up by store and goods
                    // code first. It inserts the item if it is absent, reactivates and overwrites
                    // it if YN_USE is 'N', and otherwise only logs it.
                    if (gubun == "[INPUTGOODS]")
                    {
                        SqlDataReader dataReader = null;
                        String cdGoodsPara = "";
                        string ynUse = "";

                        //2015-03-31 신규저장 이전에 상품자료 확인하여 신규 등록 중복입력 방지.
                        sql = "  SELECT  T1.CD_GOODS," +
                              "          T1.YN_USE" +
                              "    FROM  MS_GOODS T1" +
                              "   WHERE  T1.CD_STORE = @cdStore" +
                              "     AND  T1.CD_GOODS = @cdGoods";
                        cmdFields = new String[] { "cdStore", "cdGoods" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString() };

                        // The lookup runs inside the transaction, so an item inserted by an
                        // earlier row of the same batch is already visible. A repeated goods code
                        // later in the batch therefore finds that row and takes the reactivate or
                        // skip path instead of a second insert.
                        dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        // Only the first returned row is read. If none comes back, cdGoodsPara
                        // stays "" and the item is treated as absent.
                        if (dataReader.Read())
                        {
                            cdGoodsPara = dataReader["CD_GOODS"].ToString();
                            ynUse = dataReader["YN_USE"].ToString();
                        }
                        dataReader.Close();

                        if (cdGoodsPara == "")
                        {
                            // The insert supplies fixed values the handheld does not send:
                            // DS_GOODS 'N', YN_DC 'Y', YN_POINT 'Y', DS_STOCK '1', and 'PDA' for
                            // both program columns. CD_GOODS_T gets the goods code itself.
                            // @nmGoods fills both name columns, and @dtChange fills both DT_INSERT
                            // and DT_CHANGE.
                            sql = "  INSERT  INTO MS_GOODS" +
                                  "          (CD_STORE," +
                                  "          CD_GOODS," +
                                  "          NM_GOODS," +
                                  "          NM_GOODS_SHORT," +
                                  "          DS_GOODS," +
                                  "          YN_DC," +
                                  "          YN_POINT," +
                                  "          DS_STOCK," +
                                  "          CD_GOODS_T," +
                                  "          NM_SPEC," +
                                  "          CD_POSITION," +
                                  "          CD_TRDPL," +
                                  "          DT_INSERT," +
                                  "          PR_BUY," +
                                  "          PR_SALE," +
                                  "          PR_SALE_PROFIT," +
                                  "          DS_TAX," +
                                  "          CD_SAWON_CHG," +
                                  "          DT_CHANGE," +
                                  "          CD_CLASS," +
                                  "          PRG_INSERT," +
                                  "          PRG_CHG)" +
                                  " VALUES (@cdStore," +
                                  "          @cdGoods," +
                                  "          @nmGoods," +
                                  "          @nmGoods," +
                                  "          'N'," +
                                  "          'Y'," +
                                  "          'Y'," +
                                  "          '1'," +
                                  "          @cdGoods," +
                                  "          @nmSpec," +
                                  "          @cdPosition," +
                                  "          @cdTrdpl," +
                                  "          @dtChange," +
                                  "          @prBuy," +
                                  "          @prSale," +
                                  "          @prSaleProfit," +
                                  "          @dsTax," +
                                  "          @cdSawonChg," +
                                  "          @dtChange," +
                                  "          @cdClass," +
                                  "          'PDA'," +
                                  "          'PDA')";
                            cmdFields = new String[] { "cdStore", "cdGoods", "nmGoods", "nmSpec", "cdPosition", "cdTrdpl", "prBuy", "prSale", "prSaleProfit", "dsTax", "cdSawonChg", "dtChange", "cdClass" };
                            // The row columns are not named like the parameters. "spec" feeds
                            // nmSpec and "id" feeds cdSawonChg. updateSysDate is passed through
                            // basicModul.ToDateString with the "YYYY-MM-DD HH:MM" pattern before
                            // it reaches dtChange.
                            cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dr["nmGoods"].ToString(), dr["spec"].ToString(), 
                                                       dr["cdPosition"].ToString(), dr["cdTrdpl"].ToString(), dr["prBuy"].ToString(), dr["prSale"].ToString(), 
                                                       dr["prSaleProfit"].ToString(), dr["dsTax"].ToString(),  dr["id"].ToString(), 
                                                       basicModul.ToDateString(dr["updateSysDate"], "YYYY-MM-DD HH:MM"), dr["cdClass"].ToString() };

                            dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                            //sql문 오류
                            if (subErrCode != "0000")
                            {
                                con.Close();
                                throw new Exception(gubun + subErrMsg);
                            }
                        }
                        else
                        {
                            //2015-10-20
                            if (ynUse == "N")
                            {
                                // Reactivation sets YN_USE back to 'Y' and overwrites name, spec,
                                // location, trading partner, prices, tax type and class with the
                                // handheld's values. It binds the same thirteen parameters as the
                                // insert above.
                                sql = "  UPDATE  MS_GOODS" +
                                      "     SET  YN_USE       = 'Y'," +
                                      "          NM_GOODS     = @nmGoods," +
                                      "          NM_GOODS_SHORT = @nmGoods," +
                                      "          NM_SPEC      = @nmSpec," +
                                      "          CD_POSITION  = @cdPosition," +
                                      "          CD_TRDPL     = @cdTrdpl," +
                                      "          PR_BUY       = @prBuy," +
                                      "          PR_SALE      = @prSale," +
                                      "          PR_SALE_PROFIT = @prSaleProfit," +
                                      "          DS_TAX       = @dsTax," +
                                      "          CD_SAWON_CHG = @cdSawonChg," +
                                      "          DT_CHANGE    = @dtChange," +
                                      "          CD_CLASS     = @cdClass," +
                                      "          PRG_CHG      = 'PDA'" +
                                      "   WHERE  CD_STORE = @cdStore" +
                                      "     AND  CD_GOODS = @cdGoods";
                                cmdFields = new String[] { "cdStore", "cdGoods", "nmGoods", "nmSpec", "cdPosition", "cdTrdpl", "prBuy", "prSale", "prSaleProfit", "dsTax", "cdSawonChg", "dtChange", "cdClass" };
                                cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dr["nmGoods"].ToString(), dr["spec"].ToString(), 
                                                           dr["cdPosition"].ToString(), dr["cdTrdpl"].ToString(), dr["prBuy"].ToString(), dr["prSale"].ToString(), 
                                                           dr["prSaleProfit"].ToString(), dr["dsTax"].ToString(),  dr["id"].ToString(), 
                                                           basicModul.ToDateString(dr["updateSysDate"], "YYYY-MM-DD HH:MM"), dr["cdClass"].ToString() };

                                dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                //sql문 오류
                                if (subErrCode != "0000")
                                {
                                    con.Close();
                                    throw new Exception(gubun + subErrMsg);
                                }
                            }
                            else
                            {
                                // The duplicate is only logged and never updated, so the
                                // handheld's values for an existing active item are dropped
                                // without an error. The upload still commits.
                                //MS_GOODS에 정보가 있는데 신규자료를 보내는 경우
                                expression("중복신규상품SKIP" + gubun, noPda,
                                            dr["cdGoods"].ToString() + "|" +
                                            dr["nmGoods"].ToString() + "|" +
                                            dr["prBuy"].ToString() + "|" +
                                            dr["prSale"].ToString() + "|" +
                                            dr["dsTax"].ToString() + "|" +
                                            dr["cdClass"].ToString()
                                            );
                            }
                        }
                    }
                    else if (gubun == "[ORDER]")
                    {
                        // A dsOrder of "1" stores the requested quantity negated, and any other
                        // value keeps it as sent. For example, qtyRequest 5 with dsOrder "1" is
                        // written as -5, while dsOrder "0" writes 5. The negation happens before
                        // the value is turned into text for the parameter.
                        string dsOrder = dr["dsOrder"].ToString();
                        int qtyRequest = basicModul.ToInt(dr["qtyRequest"]);
                        if (dsOrder == "1") qtyRequest *= -1;

                        //기존 자료 존재하여도 삭제
                        sql = "  DELETE FROM SL_ORDER_REQUEST WHERE CD_STORE = @cdStore AND DS_ORDER = @dsOrder AND CD_GOODS = @cdGoods";
                        // Deleting by store, order kind and goods before inserting keeps at most
                        // one request per combination from these rows. Sending 5 and then 8 for
                        // the same goods and kind leaves only the 8. This also holds within a
                        // single batch that repeats the goods.
                        cmdFields = new String[] { "cdStore", "cdGoods", "dsOrder" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dsOrder };

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        sql = "  INSERT  INTO SL_ORDER_REQUEST" +
                              "          (CD_STORE," +
                              "          CD_GOODS," +
                              "          DS_ORDER," +
                              "          QTY_REQUEST," +
                              "          PR_BUY," +
                              "          PR_SALE," +
                              "          CD_SAWON," +
                              "          DT_CHANGE)" +
                              " VALUES (@cdStore," +
                              "          @cdGoods," +
                              "          @dsOrder," +
                              "          @qtyRequest," +
                              "          @prBuy," +
                              "          @prSale," +
                              "          @cdSawon," +
                              "          @dtChange)";
                        cmdFields = new String[] { "cdStore", "cdGoods", "dsOrder", "qtyRequest", "prBuy", "prSale", "cdSawon", "dtChange" };
                        // updateSysDate is padded on the right with '0' to 14 characters before
                        // formatting with the seconds pattern. A 12-character value gains "00" as
                        // its seconds, and a 14-character value is unchanged. id is stored as
                        // CD_SAWON.
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dsOrder, qtyRequest.ToString(),
                                                   dr["prBuy"].ToString(), dr["prSale"].ToString(), dr["id"].ToString(), 
                                                   basicModul.ToDateString(dr["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS")};

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }
                    }
                    else if (gubun == "[UNITAMT]")
                    {
                        // Price and attribute changes only update existing goods; no row is
                        // inserted. For a goods code missing from MS_GOODS the UPDATE matches
                        // nothing. The code does not check the affected row count, so only a
                        // non-"0000" code from dbTools stops the batch.
                        sql = "  UPDATE  MS_GOODS" +
                               "     SET  NM_GOODS = @nmGoods," +
                               "          NM_GOODS_SHORT = @nmGoods," +
                               "          PR_SALE = @prSale," +
                               "          PR_BUY = @prBuy," +
                               "          PR_SALE_PROFIT = @prSaleProfit," +
                               "          QTY_SAFETY = @qtySafety," +
                               "          DS_TAX = @dsTax," +
                               "          CD_SAWON_CHG = @cdSawonChg," +
                               "          CD_POSITION = @cdPosition," +
                               "          CD_TRDPL = @cdTrdpl," +
                               "          CD_CLASS = @cdClass," +
                               "          DT_CHANGE = @dtChange," +
                               "          PRG_CHG = 'PDA'," +
                               "          YN_SALEEND = @ynSaleEnd" +
                               "   WHERE  CD_STORE = @cdStore" +
                               "     AND  CD_GOODS = @cdGoods";
                        cmdFields = new String[] { "cdStore", "cdGoods", "nmGoods", "prSale", "prBuy", "prSaleProfit", "qtySafety", "dsTax", "cdSawonChg", "cdPosition", "cdTrdpl", "cdClass", "dtChange", "ynSaleEnd" };
                        // The values follow the order of cmdFields exactly. "id" supplies
                        // cdSawonChg, and ynSaleEnd and qtySafety come straight from the row. The
                        // timestamp uses the minute pattern, unlike [ORDER] and [SILSA], which pad
                        // to seconds.
                        cmdValues = new String[] {  dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dr["nmGoods"].ToString(), dr["prSale"].ToString(),
                                                    dr["prBuy"].ToString(), dr["prSaleProfit"].ToString(), dr["qtySafety"].ToString(), dr["dsTax"].ToString(),
                                                    dr["id"].ToString(), dr["cdPosition"].ToString(), dr["cdTrdpl"].ToString(), dr["cdClass"].ToString(), 
                                                    basicModul.ToDateString(dr["updateSysDate"], "YYYY-MM-DD HH:MM"), dr["ynSaleEnd"].ToString() };

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }
                    }
                    else if (gubun == "[SILSA]")
                    {
                        // Stock-count rows. Before each row is written, the store's YMD_SILSA
                        // decides whether a count is open.
                        SqlDataReader dataReader = null;
                        sql = "  SELECT  YMD_SILSA" +
                              "    FROM  MS_STORE" +
                              "   WHERE  CD_STORE = @cdStore ";
                        cmdFields = new String[] { "cdStore" };
                        cmdValues = new String[] { dr["cdStore"].ToString() };

                        dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        if (dataReader.Read())
                        {
                            // If the store row exists but YMD_SILSA is empty, the row is rejected.
                            // DBNull also yields "" through ToString, so a NULL counts as empty.
                            // The loop then breaks, and rows written before it are still
                            // committed. If the store has no MS_STORE row at all, Read() is false
                            // and the row is written anyway.
                            if (dataReader["YMD_SILSA"].ToString() == "")
                            {
                                tempError = "실사 준비가 안되었습니다.\n\n실사한 PDA자료는 삭제합니다.[DATA_DEL]";
                                dataReader.Close(); break;
                            }
                        }
                        dataReader.Close();

                        // Delete-then-insert on store, count month, goods, warehouse and device
                        // makes a re-upload replace the earlier count instead of adding to it.
                        // NO_POS takes noPda, not a row column, so counts from different handhelds
                        // for the same goods and warehouse are kept apart.
                        sql = "  DELETE  FROM SL_SILSA_TEMP" +
                              "   WHERE  CD_STORE     = @cdStore" +
                              "     AND  YM_SILSA     = @ymSilsa" +
                              "     AND  CD_GOODS     = @cdGoods" +
                              "     AND  CD_WAREHOUSE = @cdWareHouse" +
                              "     AND  NO_POS       = @noPos";
                        cmdFields = new String[] { "cdStore", "ymSilsa", "cdGoods", "cdWareHouse", "noPos" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["ymSilsa"].ToString(), dr["cdGoods"].ToString(), dr["cdWareHouse"].ToString(), noPda };
                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        sql = "  INSERT  INTO SL_SILSA_TEMP" +
                              "          (CD_STORE," +
                              "          YM_SILSA," +
                              "          CD_GOODS," +
                              "          CD_WAREHOUSE," +
                              "          NO_POS," +
                              "          QTY_SILSA," +
                              "          REMARK," +
                              "          CD_SAWON_CHG," +
                              "          DT_CHANGE)" +
                              " VALUES (@cdStore," +
                              "          @ymSilsa," +
                              "          @cdGoods," +
                              "          @cdWareHouse," +
                              "          @noPos," +
                              "          @qtySilsa," +
                              "          @remark," +
                              "          @cdSawonChg," +
                              "          @dtChange)";
                        cmdFields = new String[] { "cdStore", "ymSilsa", "cdGoods", "cdWareHouse", "noPos", "qtySilsa", "remark", "cdSawonChg", "dtChange" };
                        // REMARK is always "". The row's id goes to CD_SAWON_CHG, and the
                        // timestamp is padded to 14 characters and formatted with seconds, as in
                        // [ORDER].
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["ymSilsa"].ToString(), dr["cdGoods"].ToString(), dr["cdWareHouse"].ToString(), noPda, 
                                                   dr["qtySilsa"].ToString(), "", dr["id"].ToString(), 
                                                   basicModul.ToDateString(dr["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS") };
                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }
                    }
                    else if (gubun == "[BUY_H]")
                    {
                        //20150603 실사중일때는 전송받지 못하도록
                        String ymdSilsa = checkSilsa(con, tran, gubun, cdStore);
                        // checkSilsa is given the cdStore member, not a store column from the
                        // header row. A non-empty result marks a count in progress: tempError is
                        // set and the loop stops. No rows are written for this tag either way, so
                        // the commit that follows is empty and the reply is still sent.
                        if (ymdSilsa != "")
                        {
                            tempError = "실사도중에는 매입을 저장 할 수 없습니다.[DATA_SKIP]";
                            break;
                        }
                    }
                    else if (gubun == "[BUY_D]")
                    {
                        // Purchase lines. Each row names its header by store, buy date and seq.
                        // The header block below runs once per run of consecutive rows with the
                        // same key, and then the line itself is inserted.
                        SqlDataReader dataReader = null;

                        //20150929 마감월 처리
                        String ymOccur = basicModul.ToSubstring(dr["ymdBuy"].ToString(), 0, 6);
                        // checkCloseMonth gets the first six characters of ymdBuy and the row,
                        // before anything is written for this row. Nothing here reads a result
                        // from the call.
                        checkCloseMonth(con, tran, gubun, ymOccur, dr);

                        String cdStoreLoc = dr["cdStore"].ToString();
                        String ymdBuyLoc = dr["ymdBuy"].ToString();
                        // seq is kept as text. The value "0000" is tested below together with
                        // dsline: offline batches, and online rows with seq "0000", get a freshly
                        // numbered header. An online row with any other seq updates the existing
                        // header with that number.
                        String noBuyLoc = dr["seq"].ToString();

                        // The header block runs when this row's store + date + seq differs from
                        // the last one handled. Later rows of the same receipt skip it and reuse
                        // dsStatus, addMinus, noBuyRef and mdChange as left by that block.
                        if (noBuy != cdStoreLoc + ymdBuyLoc + noBuyLoc)
                        {
                            // 매입마스터 정보
                            DataRow[] drs = masterDataTable.Select("cdStore = '" + cdStoreLoc + "' AND ymdBuy = '" + ymdBuyLoc + "' AND seq = '" + noBuyLoc + "'");
                            // Every purchase line must have its header in masterDataTable. If none
                            // matches the three key values, the whole batch fails with the date
                            // and seq in the message.
                            if (drs.Length == 0)
                            {
                                throw new Exception(gubun + "매입마스터 정보가 없습니다." + ymdBuyLoc + "-" + noBuyLoc);
                            }

                            //1 매입 9 미입고
                            dsStatus = drs[0]["dsBuy"].ToString();
                            // addMinus is set from dsStatus just after this line. A dsBuy of "1"
                            // or "9" makes it "-", which is glued as text onto amounts and
                            // quantities for the whole receipt, so "1500" is written as "-1500".
                            // Any other dsBuy, including "0", leaves it "".
                            cdTrdpl = drs[0]["cdTrdpl"].ToString();

                            //20160902 오프라인 매입금액 -처리
                            if (dsStatus == "1" || dsStatus == "9") addMinus = "-"; else addMinus = "";

                            // dsMaster decides which MS_GOODS columns the purchase may overwrite
                            // later. The header's id becomes cdSawonChg for those updates.
                            dsMaster = drs[0]["dsMaster"].ToString();
                            cdSawonChg = drs[0]["id"].ToString();

                            //매입내역서(자료가 이미 있는데 다시 돌아올수 있다.)
                            noOrder = drs[0]["noOrder"].ToString(); //매입요청서번호

                            // noBuyRefOffline is looked up only for offline batches or seq "0000",
                            // and only when the header names an order. It reads NO_BUY_REF from
                            // that order in SL_ORDER_H. It stays "" when there is no order, no
                            // matching order row, or no reference on it.
                            string noBuyRefOffline = "";
                            if (dsline == "[OFFLINE]" || noBuyLoc == "0000")
                            {
                                if (noOrder != "")
                                {
                                    sql = "  SELECT  T1.NO_BUY_REF" +
                                          "    FROM  SL_ORDER_H T1" +
                                          "   WHERE  T1.CD_STORE  = @cdStore" +
                                          "     AND  T1.YMD_ORDER = @ymdOrder" +
                                          "     AND  T1.NO_ORDER  = @noOrder";
                                    cmdFields = new String[] { "cdStore", "ymdOrder", "noOrder" };
                                    cmdValues = new String[] { cdStoreLoc, drs[0]["ymdOrder"].ToString(), drs[0]["noOrder"].ToString() };
                                    dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                        throw new Exception(gubun + subErrMsg);
                                    }

                                    if (dataReader.Read()) noBuyRefOffline = dataReader["NO_BUY_REF"].ToString();
                                    dataReader.Close();
                                }
                            }

                            mdChange = "N";
                            // Because the lookup above only runs for offline batches or seq
                            // "0000", mdChange becomes "Y" exactly when that lookup found a
                            // non-empty reference. In that case the header, payment, line, goods
                            // and order writes for the receipt are all skipped. noBuy is still
                            // updated below, so the receipt's remaining rows skip too.
                            if (noBuyRefOffline != "" && (dsline == "[OFFLINE]" || (dsline == "[ONLINE]" && noBuyLoc == "0000"))) mdChange = "Y"; //요청서가 있으면 주문명령
                            if (mdChange == "N")
                            {
                                String noAcct = "";
                                String cdAcct = "";
                                // amtCash from the header is converted with 0 as the fallback. It
                                // drives both the payment row and AMT_CASH in SL_BUY_H.
                                int amtPay = basicModul.ToInt(drs[0]["amtCash"], 0);
                                // Reset for every receipt. Offline receipts, and online ones with
                                // seq "0000", never read an existing reference, so any payment row
                                // they need is created new.
                                noAcctRef = "";

                                // An online receipt with a real number already has an SL_BUY_H
                                // row. Its NO_ACCT_REF links to the payment row that this upload
                                // now deletes, updates or leaves alone.
                                if (dsline == "[ONLINE]" && noBuyLoc != "0000")
                                {
                                    sql = "  SELECT  T1.NO_ACCT_REF" +
                                          "    FROM  SL_BUY_H T1" +
                                          "   WHERE  T1.CD_STORE = @cdStore" +
                                          "     AND  T1.YMD_BUY  = @ymdBuy" +
                                          "     AND  T1.NO_BUY   = @noBuy";
                                    cmdFields = new String[] { "cdStore", "ymdBuy", "noBuy" };
                                    cmdValues = new String[] { cdStoreLoc, ymdBuyLoc, noBuyLoc };
                                    dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                        throw new Exception(gubun + "[SL_BUY_H]SELECT" + subErrMsg);
                                    }

                                    if (dataReader.Read()) noAcctRef = dataReader["NO_ACCT_REF"].ToString();
                                    dataReader.Close();
                                }

                                //기처리된 자료에 현금액이 0원이면 삭제 처리
                                if (amtPay == 0)
                                {
                                    // A zero cash amount removes the previously linked payment row
                                    // and clears noAcctRef, so the header is written with an empty
                                    // reference. When no row was linked, nothing is deleted and no
                                    // payment row is created. The row is matched by the
                                    // concatenation CD_STORE + YMD_OCCUR + NO_ACCT, the same form
                                    // noAcctRef is built in below.
                                    if (noAcctRef != "")
                                    {
                                        sql = "  DELETE  FROM SL_ACCT" +
                                              "   WHERE  CD_STORE + YMD_OCCUR + NO_ACCT  =  @noAcctRef";
                                        cmdFields = new String[] { "noAcctRef" };
                                        cmdValues = new String[] { noAcctRef };
                                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                        //sql문 오류
                                        if (subErrCode != "0000")
                                        {
                                            con.Close();
                                            throw new Exception(gubun + "[SL_ACCT]DELETE" + subErrMsg);
                                        }
                                        noAcctRef = "";
                                    }
                                }
                                else
                                {
                                    //자료 수정 처리
                                    if (noAcctRef != "")
                                    {
                                        //2015-02-19 입출금이 변경되었을 수 있으므로 처리
                                        sql = "  UPDATE  SL_ACCT" +
                                              "     SET  CD_ACCT = (SELECT  TOP 1 CD_CODE FROM MS_CODE WHERE CD_STORE = @cdStore AND CD_KIND = '11' AND NM_CODE3 = '3')," +
                                              "          AMT_OUT = @amtOut," +
                                              "          AMT_DC  = @amtDc," +
                                              "          CD_SAWON_CHG = @cdSawonChg," +
                                              "          NO_POS  = @noDevice," +
                                              "          CD_TRDPL = @cdTrdpl," +
                                              "          DT_CHANGE = GETDATE()," +
                                              "          DS_TRANS  = '0'" +
                                              "   WHERE  CD_STORE + YMD_OCCUR + NO_ACCT  =  @noAcctRef";
                                        // An existing payment row gets the signed cash amount and
                                        // discount, the device, trading partner and staff, with
                                        // DS_TRANS reset to '0'. CD_ACCT is re-read from MS_CODE
                                        // using the cdStore member rather than the row's store.
                                        // Discount and cash each get addMinus, so a return-type
                                        // receipt stores both as negative text.
                                        cmdFields = new String[] { "cdStore", "noAcctRef", "amtOut", "amtDc", "cdSawonChg", "noDevice", "cdTrdpl" };
                                        cmdValues = new String[] { cdStore, noAcctRef, addMinus + amtPay, addMinus + drs[0]["amtDc"].ToString(), drs[0]["id"].ToString(), drs[0]["noDeviceChg"].ToString(), drs[0]["cdTrdpl"].ToString() };

                                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                        //sql문 오류
                                        if (subErrCode != "0000")
                                        {
                                            con.Close();
                                            throw new Exception(gubun + "[SL_ACCT]UPDATE" + subErrMsg);
                                        }
                                    }
                                    else
                                    {
                                        // The next payment number for the store and day is the MAX
                                        // of NO_ACCT plus 1, left-padded with zeros to three
                                        // characters. A max of 7 gives "008", and no rows gives
                                        // "001". The LEFT JOIN still returns a row when MS_CODE
                                        // has no matching code, so CD_ACCT comes back NULL and is
                                        // caught below.
                                        sql = "  SELECT  T1.NEW_NO_ACCT," +
                                              "          T2.CD_CODE AS CD_ACCT" +
                                              "    FROM (SELECT  '1' AS KEY1," +
                                              "                  REPLICATE('0', 3-DATALENGTH(CONVERT(VARCHAR(3), ISNULL(MAX(T1.NO_ACCT),0)+1))) + CONVERT(VARCHAR(3), ISNULL(MAX(T1.NO_ACCT),0)+1) AS NEW_NO_ACCT" +
                                              "            FROM  SL_ACCT T1" +
                                              "           WHERE  T1.CD_STORE   = @cdStore" +
                                              "               AND  T1.YMD_OCCUR  = @ymdOccur" +
                                              "         ) AS T1 LEFT OUTER JOIN" +
                                              "          (SELECT  TOP 1 '1' AS KEY1," +
                                              "                  CD_CODE" +
                                              "             FROM  MS_CODE T1" +
                                              "            WHERE  T1.CD_STORE   = @cdStore" +
                                              "               AND  T1.CD_KIND    = '11'" +
                                              "               AND  NM_CODE3      = '3'" +
                                              "         ) AS T2 ON T1.KEY1 = T2.KEY1";
                                        cmdFields = new String[] { "cdStore", "ymdOccur" };
                                        cmdValues = new String[] { cdStoreLoc, ymdBuyLoc };

                                        dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                        //sql문 오류
                                        if (subErrCode != "0000")
                                        {
                                            if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                            throw new Exception(gubun + subErrMsg);
                                        }

                                        if (dataReader.Read())
                                        {
                                            noAcct = dataReader["NEW_NO_ACCT"].ToString();
                                            cdAcct = dataReader["CD_ACCT"].ToString();
                                            // noAcctRef is built as store + buy date + new number,
                                            // matching the CD_STORE + YMD_OCCUR + NO_ACCT
                                            // concatenation used by the delete and update above.
                                            // It is later written into SL_BUY_H.NO_ACCT_REF.
                                            noAcctRef = cdStoreLoc + ymdBuyLoc + noAcct;
                                        }

                                        dataReader.Close();

                                        // An empty account code stops the batch before any SL_ACCT
                                        // insert. The number computed above is not used in that
                                        // case.
                                        if (cdAcct == "") throw new Exception(gubun + "MS_CODE.CD_ACCT를 읽어올 수 없습니다.");

                                        sql = "  INSERT  INTO SL_ACCT" +
                                              "         (CD_STORE," +
                                              "          YMD_OCCUR," +
                                              "          NO_ACCT," +
                                              "          DS_ACCT," +
                                              "          CD_ACCT," +
                                              "          AMT_PAYIN," +
                                              "          AMT_OUT," +
                                              "          AMT_DC," +
                                              "          CD_SAWON_CHG," +
                                              "          NO_POS," +
                                              "          NO_CLOSE," +
                                              "          CD_BANK," +
                                              "          CD_TRDPL," +
                                              "          CD_MEMBER," +
                                              "          REMARK," +
                                              "          DT_CHANGE," +
                                              "          DS_TRANS," +
                                              "          AMT_REMAIN)" +
                                              "  VALUES (@cdStore," +
                                              "          @ymdOccur," +
                                              "          @noAcct," +
                                              "          @dsAcct," +
                                              "          @cdAcct," +
                                              "          @amtPayin," +
                                              "          @amtOut," +
                                              "          @amtDc," +
                                              "          @cdSawonChg," +
                                              "          @noDevice," +
                                              "          @noClose," +
                                              "          @cdBank," +
                                              "          @cdTrdpl," +
                                              "          @cdMember," +
                                              "          @remark," +
                                              "          @dtChange," +
                                              "          @dsTrans," +
                                              "          @amtRemain)";
                                        cmdFields = new String[] { "cdStore", "ymdOccur", "noAcct", "dsAcct", "cdAcct", "amtPayin", "amtOut", "amtDc", "cdSawonChg", "noDevice", "noClose", "cdBank", "cdTrdpl", "cdMember", "remark", "dtChange", "dsTrans", "amtRemain" };
                                        // The new payment row stores the cash amount as AMT_OUT,
                                        // with AMT_PAYIN, DS_ACCT, DS_TRANS and AMT_REMAIN set to
                                        // "0". NO_CLOSE, CD_BANK and CD_MEMBER are left empty.
                                        // DT_CHANGE takes the header's updateSysDate as sent,
                                        // without the padding or formatting used in other
                                        // branches.
                                        cmdValues = new String[] { cdStoreLoc, ymdBuyLoc, noAcct, "0", cdAcct, "0", addMinus + amtPay, addMinus + drs[0]["amtDc"].ToString(),
                                                                   drs[0]["id"].ToString(), drs[0]["noDeviceChg"].ToString(), "", "",
                                                                   drs[0]["cdTrdpl"].ToString(), "", "PDA에서 등록",
                                                                   drs[0]["updateSysDate"].ToString(), "0", "0" };
                                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                        //sql문 오류
                                        if (subErrCode != "0000")
                                        {
                                            con.Close();
                                            throw new Exception(gubun + "[SL_ACCT]INSERT" + subErrMsg);
                                        }
                                    }                                    
                                }
                                //H-테이블 정보 업데이트
                                if (dsline == "[OFFLINE]" || noBuyLoc == "0000")
                                {
                                    // The new buy number is the MAX of NO_BUY for the store and
                                    // day plus 1, left-padded to four characters. A max of 11
                                    // gives "0012", and no rows gives "0001". The read happens
                                    // inside the transaction, so a second receipt in the same
                                    // batch sees the first one's number.
                                    sql = "  SELECT  REPLICATE('0', 4-DATALENGTH(CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_BUY),0)+1))) + CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_BUY),0)+1) AS NEW_NO_BUY" +
                                          "    FROM  SL_BUY_H T1" +
                                          "   WHERE  T1.CD_STORE = @cdStore" +
                                          "     AND  T1.YMD_BUY  = @ymdBuy";
                                    cmdFields = new String[] { "cdStore", "ymdBuy" };
                                    cmdValues = new String[] { cdStoreLoc, ymdBuyLoc };
                                    dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                        throw new Exception(gubun + subErrMsg);
                                    }

                                    if (dataReader.Read()) noBuyRef = dataReader["NEW_NO_BUY"].ToString();
                                    dataReader.Close();

                                    // A header without a trading partner stops the batch here.
                                    // This comes after the number was read but before SL_BUY_H or
                                    // its lines are touched.
                                    if (drs[0]["cdTrdpl"].ToString() == "") throw new Exception(gubun + "매입처(CD_TRDPL) 코드가 없습니다.");

                                    sql = "  INSERT  INTO SL_BUY_H" +
                                          "          (CD_STORE," +
                                          "          YMD_BUY," +
                                          "          NO_BUY," +
                                          "          DS_BUY," +
                                          "          CD_TRDPL," +
                                          "          CD_WAREHOUSE," +
                                          "          AMT_DUTY," +
                                          "          AMT_TAX," +
                                          "          AMT_DUTYFREE," +
                                          "          AMT_BOTTLE," +
                                          "          AMT_CASH," +
                                          "          AMT_TRUST," +
                                          "          NO_ACCT_REF," +
                                          "          REMARK," +
                                          "          CD_SAWON_CHG," +
                                          "          DT_CHANGE," +
                                          "          NO_DEVICE_CHG," +
                                          "          YN_SALE_BUY," +
                                          "          AMT_DC," +
                                          "          AMT_INCENTIVES," +
                                          "          DS_PRICE," +
                                          "          DS_STATUS," +
                                          "          DT_INSERT," +
                                          "          CD_SAWON_INSERT," +
                                          "          NO_DEVICE_INSERT)" +
                                          " VALUES (@cdStore," +
                                          "          @ymdBuy," +
                                          "          @noBuy," +
                                          "          @dsBuy," +
                                          "          @cdTrdpl," +
                                          "          @cdWarehouse," +
                                          "          @amtDuty," +
                                          "          @amtTax," +
                                          "          @amtDutyfree," +
                                          "          @amtBottle," +
                                          "          @amtCash," +
                                          "          @amtTrust," +
                                          "          @noAcctRef," +
                                          "          @remark," +
                                          "          @cdSawonChg," +
                                          "          @dtChange," +
                                          "          @noDeviceChg," +
                                          "          'N'," +
                                          "          @amtDc," +
                                          "          @amtIncentives," +
                                          "          @dsPrice," +
                                          "          'B'," +
                                          "          @dtInsert," +
                                          "          @cdSawonInsert," +
                                          "          @noDeviceInsert)";
                                    cmdFields = new String[] { "cdStore", "ymdBuy", "noBuy", "dsBuy", "cdTrdpl", "cdWarehouse", "amtDuty", "amtTax", "amtDutyfree", "amtBottle", "amtCash", "amtTrust", "noAcctRef", "remark", "cdSawonChg", "dtChange", "noDeviceChg", "amtDc", "amtIncentives", "dsPrice", "dtInsert", "cdSawonInsert", "noDeviceInsert" };
                                    // All amounts, including AMT_CASH from amtPay, get addMinus,
                                    // while dsBuy, dsPrice and the codes go in unsigned.
                                    // NO_ACCT_REF is the payment key from the steps above, or ""
                                    // when cash was 0. DS_STATUS is fixed to 'B' and YN_SALE_BUY
                                    // to 'N'. DT_CHANGE and DT_INSERT both take the raw
                                    // updateSysDate.
                                    cmdValues = new String[] { cdStoreLoc, ymdBuyLoc, noBuyRef, drs[0]["dsBuy"].ToString(), drs[0]["cdTrdpl"].ToString(), drs[0]["cdWarehouse"].ToString(),
                                                                addMinus + drs[0]["amtDuty"].ToString(), addMinus + drs[0]["amtTax"].ToString(), addMinus + drs[0]["amtDutyFree"].ToString(), addMinus + drs[0]["amtBottle"].ToString(), addMinus + amtPay, addMinus + drs[0]["amtTrust"].ToString(), noAcctRef, "",
                                                                drs[0]["id"].ToString(), drs[0]["updateSysDate"].ToString(), drs[0]["noDeviceChg"].ToString(), addMinus + drs[0]["amtDc"].ToString(),
                                                                addMinus + drs[0]["amtIncentives"].ToString(), drs[0]["dsPrice"].ToString(), drs[0]["updateSysDate"].ToString(), drs[0]["id"].ToString(), drs[0]["noDeviceChg"].ToString() };
                                    dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        con.Close();
                                        throw new Exception(gubun + "[SL_BUY_H]INSERT" + subErrMsg);
                                    }
                                }
                                else if (dsline == "[ONLINE]" && noBuyLoc != "0000")
                                {
                                    // For online updates the handheld's own seq is the receipt
                                    // number. noBuyRef takes it so the line, goods-history and
                                    // order steps use the same number as a new offline receipt
                                    // would. DT_CHANGE is set from the server clock here, not from
                                    // the handheld.
                                    noBuyRef = noBuyLoc;
                                    sql = "  UPDATE  SL_BUY_H" +
                                          "     SET  CD_TRDPL = @cdTrdpl," +
                                          "          CD_WAREHOUSE = @cdWarehouse," +
                                          "          AMT_DUTY = @amtDuty," +
                                          "          AMT_TAX = @amtTax," +
                                          "          AMT_DUTYFREE = @amtDutyfree," +
                                          "          AMT_BOTTLE = @amtBottle," +
                                          "          AMT_CASH = @amtCash," +
                                          "          AMT_TRUST = @amtTrust," +
                                          "          NO_ACCT_REF = @noAcctRef," +
                                          "          CD_SAWON_CHG = @cdSawonChg," +
                                          "          DT_CHANGE = GETDATE()," +
                                          "          NO_DEVICE_CHG = @noDeviceChg," +
                                          "          DS_TRANS = '0'," +
                                          "          AMT_DC = @amtDc," +
                                          "          AMT_INCENTIVES = @amtIncentives," +
                                          "          DS_PRICE = @dsPrice" +
                                          "   WHERE  CD_STORE   = @cdStore" +
                                          "     AND  YMD_BUY    = @ymdBuy" +
                                          "     AND  NO_BUY     = @noBuy";
                                    cmdFields = new String[] { "cdStore", "ymdBuy", "noBuy", "cdTrdpl", "cdWarehouse", "amtDuty", "amtTax", "amtDutyfree", "amtBottle", "amtCash", "amtTrust", "noAcctRef", "cdSawonChg", "noDeviceChg", "amtDc", "amtIncentives", "dsPrice" };
                                    cmdValues = new String[] { cdStoreLoc, ymdBuyLoc, noBuyRef,
                                                                drs[0]["cdTrdpl"].ToString(), drs[0]["cdWarehouse"].ToString(), addMinus + drs[0]["amtDuty"].ToString(), addMinus + drs[0]["amtTax"].ToString(), addMinus + drs[0]["amtDutyFree"].ToString(), addMinus + drs[0]["amtBottle"].ToString(), addMinus + amtPay, addMinus + drs[0]["amtTrust"].ToString(), noAcctRef,
                                                                drs[0]["id"].ToString(), drs[0]["noDeviceChg"].ToString(), addMinus + drs[0]["amtDc"].ToString(), addMinus + drs[0]["amtIncentives"].ToString(), drs[0]["dsPrice"].ToString() };
                                    dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        con.Close();
                                        throw new Exception(gubun + "[SL_BUY_H]UPDATE" + subErrMsg);
                                    }

                                    //상세내역 처리
                                    sql = "  DELETE  FROM SL_BUY_D" +
                                          "   WHERE  CD_STORE = @cdStore" +
                                          "     AND  YMD_BUY  = @ymdBuy" +
                                          "     AND  NO_BUY   = @noBuy";
                                    // All existing lines of the receipt are deleted, so the
                                    // uploaded lines that follow replace them. The delete must
                                    // come first for each receipt. The header block always runs
                                    // before the same row's line insert, which guarantees that
                                    // order.
                                    cmdFields = new String[] { "cdStore", "ymdBuy", "noBuy" };
                                    cmdValues = new String[] { cdStoreLoc, ymdBuyLoc, noBuyRef };

                                    dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        con.Close();
                                        throw new Exception(gubun + "[SL_BUY_D]DELETE" + subErrMsg);
                                    }
                                }

                                // A header with an order number links the order to this purchase.
                                // NO_BUY_REF is set to the buy date followed by the receipt
                                // number, for example the date text followed by "0012". The SQL
                                // turns an empty result into NULL, which only happens when both
                                // parts are "".
                                if (drs[0]["noOrder"].ToString() != "")
                                {
                                    //PDA에서 마감없이 매입요청서 매입처리한 경우 매입번호가 없는 경우 주문번호 UPDATE처리 방지(CASE-TEST)
                                    sql = "  UPDATE  SL_ORDER_H" +
                                          "     SET  NO_BUY_REF = CASE WHEN @noBuyRef ='' THEN NULL ELSE @noBuyRef END" +
                                          "   WHERE  CD_STORE  = @cdStore" +
                                          "     AND  YMD_ORDER = @ymdOrder" +
                                          "     AND  NO_ORDER  = @noOrder";
                                    cmdFields = new String[] { "cdStore", "ymdOrder", "noOrder", "noBuyRef" };
                                    cmdValues = new String[] { cdStoreLoc, drs[0]["ymdOrder"].ToString(), drs[0]["noOrder"].ToString(), ymdBuyLoc + noBuyRef };
                                    
                                    dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        con.Close();
                                        throw new Exception(gubun + "[SL_ORDER_H]UPDATE" + subErrMsg);
                                    }
                                }                            
                            }

                            // This is updated even when mdChange is "Y". Later rows of the skipped
                            // receipt then bypass the header block and also skip their line
                            // inserts.
                            noBuy = cdStoreLoc + ymdBuyLoc + noBuyLoc;
                        }

                        // Line writes depend on the receipt's mdChange, which stays as set by its
                        // header block.
                        if (mdChange == "N")
                        {
                            int qtyBuy = 0;

                            qtyBuy = basicModul.ToInt(dr["qtyBuy"], 0);
                            // Only rows whose qtyBuy converts to more than 0 produce a line. The
                            // goods master and goods history updates below sit inside this check,
                            // so zero-quantity rows leave them unchanged as well.
                            if (qtyBuy > 0)
                            {
                                // SEQ is the next number within the receipt, counted over the
                                // lines already in SL_BUY_D under noBuyRef. For an online update,
                                // the delete above empties the receipt, so the first uploaded line
                                // gets 1. Lines inserted by earlier rows of this batch are
                                // counted, because the read runs inside the transaction.
                                sql = "  SELECT  ISNULL(MAX(T1.SEQ),0)+1 AS NEW_SEQ" +
                                      "    FROM  SL_BUY_D T1" +
                                      "   WHERE  T1.CD_STORE = @cdStore" +
                                      "     AND  T1.YMD_BUY  = @ymdBuy " +
                                      "     AND  T1.NO_BUY   = @noBuy";
                                cmdFields = new String[] { "cdStore", "ymdBuy", "noBuy" };
                                cmdValues = new String[] { dr["cdStore"].ToString(), dr["ymdBuy"].ToString(), noBuyRef };
                                dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                //sql문 오류
                                if (subErrCode != "0000")
                                {
                                    if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                    throw new Exception(gubun + subErrMsg);
                                }

                                string newSeq = ""; if (dataReader.Read()) newSeq = dataReader["NEW_SEQ"].ToString();
                                dataReader.Close();

                                sql = "  INSERT  INTO SL_BUY_D" +
                                      "          (CD_STORE," +
                                      "          YMD_BUY," +
                                      "          NO_BUY," +
                                      "          CD_GOODS," +
                                      "          PR_BUY," +
                                      "          QTY_BUY," +
                                      "          AMT_DUTY," +
                                      "          AMT_TAX," +
                                      "          AMT_DUTYFREE," +
                                      "          AMT_BOTTLE," +
                                      "          PR_SALE," +
                                      "          AMT_INCENTIVES," +
                                      "          QTY_THROW," +
                                      "          SEQ," +
                                      "          NO_SPC)" +
                                      "  VALUES (@cdStore," +
                                      "          @ymdBuy," +
                                      "          @noBuy," +
                                      "          @cdGoods," +
                                      "          @prBuy," +
                                      "          @qtyBuy," +
                                      "          @amtDuty," +
                                      "          @amtTax," +
                                      "          @amtDutyfree," +
                                      "          @amtBottle," +
                                      "          @prSale," +
                                      "          @amtIncentives," +
                                      "          @qtyThrow," +
                                      "          @seq," +
                                      "          @noSpc)";
                                cmdFields = new String[] { "cdStore", "ymdBuy", "noBuy", "cdGoods", "prBuy", "qtyBuy", "amtDuty", "amtTax", "amtDutyfree", "amtBottle", "prSale", "amtIncentives", "qtyThrow", "seq", "noSpc" };
                                // Quantities, amounts, incentives and qtyThrow get addMinus, but
                                // the unit prices prBuy and prSale do not. A return line with
                                // qtyBuy "3" and prBuy "1000" is stored as -3 at 1000. noSpc is
                                // passed through from the row.
                                cmdValues = new String[] { dr["cdStore"].ToString(), dr["ymdBuy"].ToString(), noBuyRef, dr["cdGoods"].ToString(),
                                                             dr["prBuy"].ToString(), addMinus + dr["qtyBuy"].ToString(), addMinus + dr["amtDuty"].ToString(), addMinus + dr["amtTax"].ToString(), addMinus + dr["amtDutyFree"].ToString(), addMinus + dr["amtBottle"].ToString(), dr["prSale"].ToString(), addMinus + dr["amtIncentives"].ToString(), addMinus + dr["qtyThrow"].ToString(), newSeq, dr["noSpc"].ToString() };
                                dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                //sql문 오류
                                if (subErrCode != "0000")
                                {
                                    con.Close();
                                    throw new Exception(gubun + "[SL_BUY_D]INSERT" + subErrMsg);
                                }

                                //2016-04-15
                                //단가도 수정하도록 처리
                                if (dsStatus == "0")
                                {
                                    // This runs only for dsStatus "0", for which addMinus is
                                    // always "". The SQL reads dsMaster as follows: "1" updates
                                    // name and prices, "2" updates the trading partner, and "3"
                                    // does both. Any other value touches only the buy dates, staff
                                    // and change time. cdTrdplValue stays "" unless dsMaster is
                                    // "2" or "3".
                                    String cdTrdplValue = "";
                                    if (dsMaster == "2" || dsMaster == "3") cdTrdplValue = cdTrdpl;

                                    decimal hPrBuy = 0;
                                    decimal hPrSale = 0;
                                    decimal hPrSaleProfit = 0;

                                    hPrBuy = basicModul.ToDecimal(dr["prBuy"].ToString(), 0);
                                    hPrSale = basicModul.ToDecimal(dr["prSale"].ToString(), 0);
                                    // The profit ratio is (sale price minus buy price) divided by
                                    // sale price, rounded to two places. A buy price of 700 and a
                                    // sale price of 1000 give 0.3. A sale price of 0 or less
                                    // leaves the ratio at 0, so there is no division by zero.
                                    if (hPrSale > 0) hPrSaleProfit = basicModul.Round((hPrSale - hPrBuy) / hPrSale, 2);

                                    //상품마스터 수정
                                    sql = "  UPDATE  MS_GOODS" +
                                          "     SET  NM_GOODS = CASE WHEN (@dsMasterTemp = '1' OR @dsMasterTemp = '3') THEN " +
                                          "                           @nmGoods " +
                                          "                      ELSE NM_GOODS END," +
                                          "          CD_TRDPL = CASE WHEN (@dsMasterTemp = '2' OR @dsMasterTemp = '3') THEN " +
                                          "                              @cdTrdplValue " +
                                          "                       ELSE CD_TRDPL END," +
                                          "          PR_BUY         = CASE WHEN @dsMasterTemp = '1' OR @dsMasterTemp = '3' THEN @prBuyValue ELSE PR_BUY END," +
                                          "          PR_SALE        = CASE WHEN @dsMasterTemp = '1' OR @dsMasterTemp = '3' THEN @prSaleValue ELSE PR_SALE END," +
                                          "          PR_SALE_PROFIT = CASE WHEN @dsMasterTemp = '1' OR @dsMasterTemp = '3' THEN @prSaleProfitValue ELSE PR_SALE_PROFIT END," +
                                          "          YMD_BUY_FIRST  = CASE WHEN YMD_BUY_FIRST IS NULL THEN @ymdBuy ELSE YMD_BUY_FIRST END," +
                                          "          YMD_BUY_LAST   = @ymdBuy," +
                                          "          DT_CHANGE      = GETDATE() ," +
                                          "          CD_SAWON_CHG   = @cdSawonChg  " + //20150103 추가
                                          "          ,PRG_CHG        = 'PDA' " +
                                          "   WHERE  CD_STORE = @cdStore" +
                                          "     AND  CD_GOODS = @cdGoods";
                                    cmdFields = new String[] { "cdStore", "cdGoods", "dsMasterTemp", "nmGoods",
                                                               "cdTrdplValue", "prBuyValue", "prSaleValue", "prSaleProfitValue", "ymdBuy", "cdSawonChg" }; //20150103 추가
                                    // YMD_BUY_FIRST is filled only when it is still NULL, while
                                    // YMD_BUY_LAST always takes this line's buy date. A goods item
                                    // bought on several receipts in one batch therefore ends with
                                    // the last row's date.
                                    cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dsMaster, dr["nmGoods"].ToString(), cdTrdplValue,
                                                                 hPrBuy.ToString(),
                                                                 hPrSale.ToString(),
                                                                 hPrSaleProfit.ToString(),

                                                                 dr["ymdBuy"].ToString(), cdSawonChg }; //20150103 추가
                                    dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);
                                    if (subErrCode != "0000")
                                    {
                                        con.Close();
                                        throw new Exception(gubun + "[MS_GOODS]UPDATE" + subErrMsg);
                                    }

                                }

                                //2015-01-15 
                                //MS_GOODS_TRD 마지막 거래처 기준 최종매입정보 저장
                                if (dsStatus == "0")
                                {
                                    // Per-supplier purchase history is keyed by store, the
                                    // header's trading partner and goods. When cdTrdpl is empty,
                                    // the key uses an empty partner code.
                                    sql = "  SELECT  T1.YMD_BUY," +
                                          "          T1.PR_BUY," +
                                          "          T1.NO_BUY_RCP" +
                                          "    FROM  MS_GOODS_TRD T1" +
                                          "   WHERE  T1.CD_STORE = @cdStore" +
                                          "     AND  T1.CD_TRDPL = @cdTrdpl" +
                                          "     AND  T1.CD_GOODS = @cdGoods";
                                    cmdFields = new String[] { "cdStore", "cdTrdpl", "cdGoods" };
                                    cmdValues = new String[] { dr["cdStore"].ToString(), cdTrdpl, dr["cdGoods"].ToString() };
                                    dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류
                                    if (subErrCode != "0000")
                                    {
                                        if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                        throw new Exception(gubun + subErrMsg);
                                    }

                                    bool exists = false;
                                    String ymdBuyOld = "";
                                    String prBuyOld = "";
                                    String noBuyRcpOld = "";

                                    if (dataReader.Read())
                                    {
                                        exists = true;
                                        ymdBuyOld = dataReader["YMD_BUY"].ToString();
                                        prBuyOld = dataReader["PR_BUY"].ToString();
                                        noBuyRcpOld = dataReader["NO_BUY_RCP"].ToString();
                                    }
                                    dataReader.Close();

                                    // An existing history row is shifted: its current date, price
                                    // and receipt move to the _OLD columns, and this line's values
                                    // become the current ones. The receipt number stored is
                                    // noBuyRef, not the handheld's seq.
                                    if (exists)
                                    {
                                        sql = "  UPDATE  MS_GOODS_TRD" +
                                              "     SET  YMD_BUY        = @ymdBuy, " +
                                              "          PR_BUY         = @prBuy, " +
                                              "          NO_BUY_RCP     = @noBuyRcp, " +
                                              "          YMD_BUY_OLD    = @ymdBuyOld, " +
                                              "          PR_BUY_OLD     = @prBuyOld, " +
                                              "          NO_BUY_RCP_OLD = @noBuyRcpOld, " +
                                              "          DT_CHANGE_BUY  = GETDATE()" +
                                              "   WHERE  CD_STORE = @cdStore" +
                                              "     AND  CD_TRDPL = @cdTrdpl" +
                                              "     AND  CD_GOODS = @cdGoods";
                                        cmdFields = new String[] { "cdStore", "cdTrdpl", "cdGoods", "ymdBuy", "prBuy", "noBuyRcp", "ymdBuyOld", "prBuyOld", "noBuyRcpOld" };
                                        cmdValues = new String[] { dr["cdStore"].ToString(), cdTrdpl, dr["cdGoods"].ToString(), dr["ymdBuy"].ToString(), dr["prBuy"].ToString(),
                                                                    noBuyRef, ymdBuyOld, prBuyOld, noBuyRcpOld};
                                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);
                                        if (subErrCode != "0000")
                                        {
                                            con.Close();
                                            throw new Exception(gubun + "[MS_GOODS_TRD]UPDATE" + subErrMsg);
                                        }
                                    }
                                    else
                                    {
                                        sql = "  INSERT  INTO MS_GOODS_TRD" +
                                              "          (CD_STORE," +
                                              "          CD_TRDPL," +
                                              "          CD_GOODS," +
                                              "          YMD_BUY, " +
                                              "          PR_BUY, " +
                                              "          NO_BUY_RCP, " +
                                              "          YMD_BUY_OLD, " +
                                              "          PR_BUY_OLD, " +
                                              "          NO_BUY_RCP_OLD, " +
                                              "          DT_CHANGE_BUY)" +
                                              " VALUES (@cdStore," +
                                              "          @cdTrdpl," +
                                              "          @cdGoods," +
                                              "          @ymdBuy, " +
                                              "          @prBuy, " +
                                              "          @noBuyRcp, " +
                                              "          @ymdBuyOld, " +
                                              "          @prBuyOld, " +
                                              "          @noBuyRcpOld, " +
                                              "          GETDATE())";
                                        cmdFields = new String[] { "cdStore", "cdTrdpl", "cdGoods", "ymdBuy", "prBuy", "noBuyRcp", "ymdBuyOld", "prBuyOld", "noBuyRcpOld" };
                                        // A first-time history row starts with empty old date and
                                        // receipt and an old price of "0".
                                        cmdValues = new String[] { dr["cdStore"].ToString(), cdTrdpl, dr["cdGoods"].ToString(), dr["ymdBuy"].ToString(), dr["prBuy"].ToString(),
                                                                   noBuyRef, "", "0", ""};
                                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);
                                        if (subErrCode != "0000")
                                        {
                                            con.Close();
                                            throw new Exception(gubun + "[MS_GOODS_TRD]INSERT" + subErrMsg);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (gubun == "[SALE_H]")
                    {
                        //20150603 실사중일때는 전송받지 못하도록
                        String ymdSilsa = checkSilsa(con, tran, gubun, cdStore);
                        // This is the same stock-count check as [BUY_H], applied to sale headers.
                        // It writes nothing and stops the loop when a count is in progress.
                        if (ymdSilsa != "")
                        {
                            tempError = "실사도중에는 판매를 저장 할 수 없습니다.[DATA_SKIP]";
                            break;
                        }
                    }
                    else if (gubun == "[SALE_D]")
                    {
                        // Sale lines. Each row names its header by store, sale date, device and
                        // sequence. The first row of each receipt inserts a new SL_SALE_H and
                        // updates customer totals; every row then inserts one SL_SALE_D.
                        SqlDataReader dataReader = null;

                        //20150929 마감월 처리
                        String ymOccur = basicModul.ToSubstring(dr["ymdSale"].ToString(), 0, 6);
                        // The closed-month check runs for each line with the first six characters
                        // of ymdSale, before anything is written for the row.
                        checkCloseMonth(con, tran, gubun, ymOccur, dr);

                        String cdStoreLoc = dr["cdStore"].ToString();
                        String ymdSaleLoc = dr["ymdSale"].ToString();
                        String noPosLoc = dr["noPos"].ToString();
                        String noSeqLoc = dr["noSeq"].ToString();

                        // These are declared inside the loop, so they start empty for every row.
                        // They are only used by the header insert of the receipt's first row.
                        String cdMbrships = "";
                        String cdTrdplSale = "";

                        // The header block runs when this row's store + date + device + sequence
                        // differs from the last handled key. noRcp and addMinus from that block
                        // then apply to every line of the same receipt.
                        if (noSale != cdStoreLoc + ymdSaleLoc + noPosLoc + noSeqLoc)
                        {
                            // 판매마스터 정보
                            DataRow[] drs = masterDataTable.Select("cdStore = '" + cdStoreLoc + "' AND ymdSale = '" + ymdSaleLoc +
                                                                    "' AND noPos = '" + noPosLoc + "' AND noSeq = '" + noSeqLoc + "'");
                            // A sale line without a matching header row stops the whole batch,
                            // with date, device and sequence in the message.
                            if (drs.Length == 0)
                            {
                                throw new Exception(gubun + "판매마스터 정보가 없습니다." + ymdSaleLoc + "-" + noPosLoc + "-" + noSeqLoc);
                            }

                            //2015-04-30
                            //MS_GOODS_TRD PR_SALE 반영 처리
                            cdTrdpl = drs[0]["cdMember"].ToString();

                            // The sign is taken from the detail row's dsSale, not from the header.
                            // It is evaluated only on the receipt's first row: if that row's
                            // dsSale is "B", every line and header amount of the receipt is stored
                            // with a leading "-".
                            if (dr["dsSale"].ToString() == "B") addMinus = "-"; else addMinus = "";

                            // 판매내역서
                            sql = "  SELECT  REPLICATE('0', 4-DATALENGTH(CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_RCP),0)+1))) + CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_RCP),0)+1) AS NEW_NO_RCP" +
                                  "    FROM  SL_SALE_H T1" +
                                  "   WHERE  T1.CD_STORE = @cdStore" +
                                  "     AND  T1.YMD_SALE = @ymdSale" +
                                  "     AND  T1.NO_POS   = @noPos";
                            // A new receipt number is generated for store, date and device as the
                            // MAX of NO_RCP plus 1, padded to four characters. A max of 41 gives
                            // "0042". The handheld's noSeq is used only to find the header and is
                            // not stored. No existing SL_SALE_H row is looked up or deleted first.
                            cmdFields = new String[] { "cdStore", "ymdSale", "noPos" };
                            cmdValues = new String[] { cdStoreLoc, ymdSaleLoc, noPosLoc };
                            dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                            //sql문 오류
                            if (subErrCode != "0000")
                            {
                                if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                throw new Exception(gubun + subErrMsg);
                            }

                            if (dataReader.Read()) noRcp = dataReader["NEW_NO_RCP"].ToString();
                            dataReader.Close();


                            // Columns the handheld does not supply are filled with 0 or '': check,
                            // gift, point and coupon amounts, delivery and original receipt
                            // numbers, and the loyalty-card fields. DS_TRANS and TRANS_TYPE are 0.
                            sql = "  INSERT  INTO SL_SALE_H" +
                                  "         (CD_STORE," +
                                  "          YMD_SALE," +
                                  "          NO_POS," +
                                  "          NO_RCP," +
                                  "          DS_SALE," +
                                  "          AMT_SALE," +
                                  "          AMT_BUY," +
                                  "          AMT_CASH," +
                                  "          AMT_CHECK," +
                                  "          AMT_CASHRCP," +
                                  "          AMT_CARD," +
                                  "          AMT_TRUST," +
                                  "          AMT_GIFT," +
                                  "          AMT_OKC," +
                                  "          AMT_TMONEY," +
                                  "          DC_SPC," +
                                  "          DC_GOODS," +
                                  "          DC_COUPON," +
                                  "          DC_CMS," +
                                  "          DC_MEMBER," +
                                  "          DC_RECEIPT," +
                                  "          DC_ENURI," +
                                  "          DC_CUT," +
                                  "          DC_POINT," +
                                  "          AMT_DUTY," +
                                  "          AMT_DUTYFREE," +
                                  "          AMT_TAX," +
                                  "          AMT_BOTTLE," +
                                  "          NO_DELIVERY," +
                                  "          NO_RCP_ORG," +
                                  "          CD_MEMBER," +
                                  "          PNT_OCCUR," +
                                  "          PNT_USE," +
                                  "          CD_AGE," +
                                  "          NO_OKC," +
                                  "          AMT_OKC_SAVE," +
                                  "          OKC_OCCUR," +
                                  "          NO_OKC_APPROVAL," +
                                  "          YMD_OKC_APPROVAL," +
                                  "          CD_GROUPEVENT," +
                                  "          NO_CLOSE," +
                                  "          CD_SAWON," +
                                  "          DT_SALE," +
                                  "          DT_CHANGE," +
                                  "          DS_TRANS," +
                                  "          TRANS_TYPE," +
                                  "          CD_TRDPL_SALE," +
                                  "          TRUST_SIGN_IMAGE)" +
                                  "  VALUES (@cdStore," +
                                  "          @ymdSale," +
                                  "          @noPos," +
                                  "          @noRcp," +
                                  "          @dsSale," +
                                  "          @amtSale," +
                                  "          @amtBuy," +
                                  "          @amtCash," +
                                  "          0," +
                                  "          @amtCashRcp," +
                                  "          @amtCard," +
                                  "          @amtTrust," +
                                  "          0," +
                                  "          0," +
                                  "          0," +
                                  "          @dcSpc," +
                                  "          @dcGoods," +
                                  "          0," +
                                  "          0," +
                                  "          @dcMember," +
                                  "          @dcReceipt," +
                                  "          0," +
                                  "          @dcCut," +
                                  "          0," +
                                  "          @amtDuty," +
                                  "          @amtDutyFree," +
                                  "          @amtTax," +
                                  "          @amtBottle," +
                                  "          ''," +
                                  "          ''," +
                                  "          @cdMember," +
                                  "          0," +
                                  "          0," +
                                  "          ''," +
                                  "          ''," +
                                  "          0," +
                                  "          0," +
                                  "          ''," +
                                  "          ''," +
                                  "          ''," +
                                  "          ''," +
                                  "          @cdSawon," +
                                  "          @dtSale," + //20150831 원본 일시 체크
                                  "          @dtChange," +
                                  "          0,"+
                                  "          0,"+
                                  "          @cdTrdplSale,"+
                                  "          @trustSignImage)";
                            // The header's cdMember is routed by length. Ten characters go to
                            // CD_MEMBER, six go to CD_TRDPL_SALE, and any other length leaves both
                            // empty. A six-character code therefore also becomes cdTrdpl for the
                            // sale-price history further down.
                            if (drs[0]["cdMember"].ToString().Length == 10) cdMbrships = drs[0]["cdMember"].ToString(); else
                                if (drs[0]["cdMember"].ToString().Length == 6) cdTrdplSale = drs[0]["cdMember"].ToString();
                            cmdFields = new String[] { "cdStore", "ymdSale", "noPos", "noRcp", "dsSale", "amtSale", "amtBuy", "amtCash", "amtCashRcp", "amtCard", "amtTrust", "dcSpc", "dcGoods", "dcMember",
                                                       "dcReceipt", "dcCut", "amtDuty", "amtDutyFree", "amtTax", "amtBottle", "cdMember", "cdSawon", "dtSale", "dtChange", "cdTrdplSale", "trustSignImage:image"};
                            // Every amount and discount gets addMinus. dsSale, staff and times go
                            // in as sent, with dtSale and dtChange taken raw from the header. The
                            // header's signImage string is bound under the field name
                            // "trustSignImage:image", as listed in cmdFields.
                            cmdValues = new String[] { cdStoreLoc, ymdSaleLoc, noPosLoc, noRcp,
                                                        drs[0]["dsSale"].ToString(), addMinus + drs[0]["amtSale"].ToString(), addMinus + drs[0]["amtBuy"].ToString(), addMinus + drs[0]["amtCash"].ToString(), addMinus + drs[0]["amtCashRcp"].ToString(), addMinus + drs[0]["amtCard"].ToString(), addMinus + drs[0]["amtTrust"].ToString(), 
                                                        addMinus + drs[0]["dcSpc"].ToString(), addMinus + drs[0]["dcGoods"].ToString(), addMinus + drs[0]["dcMember"].ToString(), addMinus + drs[0]["dcReceipt"].ToString(), addMinus + drs[0]["dcCut"].ToString(), 
                                                        addMinus + drs[0]["amtDuty"].ToString(), addMinus + drs[0]["amtDutyFree"].ToString(), addMinus + drs[0]["amtTax"].ToString(), addMinus + drs[0]["amtBottle"].ToString(), 
                                                        cdMbrships, drs[0]["cdSawon"].ToString(), drs[0]["dtSale"].ToString(), drs[0]["dtChange"].ToString(), cdTrdplSale, drs[0]["signImage"].ToString()};
                            dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                            //sql문 오류
                            if (subErrCode != "0000")
                            {
                                con.Close();
                                throw new Exception(gubun + subErrMsg);
                            }

                            //단골 방문 횟수, 매출액
                            if (drs[0]["dsSale"].ToString() != "V")
                            {
                                // Customer totals are updated for any non-empty cdMember unless
                                // the header's dsSale is "V". CNT_VISIT grows by one and AMT_SALE
                                // by the signed sale amount, so a "B" receipt lowers the total.
                                // The code does not check whether any MS_MEMBER row matched.
                                if (drs[0]["cdMember"].ToString() != "")
                                {
                                    sql = "  UPDATE  MS_MEMBER" +
                                          "     SET  CNT_VISIT = CNT_VISIT + 1," +
                                          "          AMT_SALE  = AMT_SALE + @amtSale," +
                                          "          YMD_VISIT = @ymdVisit" +
                                          "   WHERE  CD_STORE  = @cdStore" +
                                          "     AND  CD_MEMBER = @cdMember";
                                    cmdFields = new String[] { "cdStore", "cdMember", "amtSale", "ymdVisit" };
                                    // ymdVisit takes the first ten characters of dtSale and
                                    // removes the dashes. A value shaped like YYYY-MM-DD hh:mm
                                    // becomes YYYYMMDD.
                                    cmdValues = new String[] { cdStoreLoc, drs[0]["cdMember"].ToString(), addMinus + drs[0]["amtSale"].ToString(), basicModul.ToSubstring(drs[0]["dtSale"].ToString(), 0, 10).Replace("-", "") };

                                    dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                    //sql문 오류 
                                    if (subErrCode != "0000")
                                    {
                                        con.Close();
                                        throw new Exception(gubun + subErrMsg);
                                    }
                                }
                            }

                            // This is set after the header and customer updates succeed. Following
                            // rows of the same receipt then go straight to the line insert with
                            // the same noRcp.
                            noSale = cdStoreLoc + ymdSaleLoc + noPosLoc + noSeqLoc;
                        }

                        // 판매내역서 상세
                        sql = "  INSERT  INTO SL_SALE_D" +
                              "         (CD_STORE," +
                              "          YMD_SALE," +
                              "          NO_POS," +
                              "          NO_RCP," +
                              "          SEQ," +
                              "          DS_SALE," +
                              "          CD_GOODS, " +
                              "          QTY_SALE," +
                              "          PR_SALE," +
                              "          AMT_BUY," + //2015-04-01
                              "          DC_SPC," +
                              "          DC_GOODS," +
                              "          DC_COUPON," +
                              "          CD_COUPON," +
                              "          DC_CMS," +
                              "          CD_CMS," +
                              "          DC_MEMBER," +
                              "          DC_RECEIPT," +
                              "          DC_ENURI," +
                              "          DC_CUT," +
                              "          DC_POINT," +
                              "          DS_TAX," +
                              "          AMT_VAT," +
                              "          AMT_BOTTLE," +
                              "          MODIFY," +
                              "          AMT_FEE," +
                              "          CD_POSITION," +
                              "          QTY_COUPON," +
                              "          QTY_CMS," +
                              "          NO_SPC, "    +
                              "          QTY_SPC)" +
                              "   VALUES (@cdStore," +
                              "          @ymdSale," +
                              "          @noPos," +
                              "          @noRcp," +
                              "          @seq," +
                              "          @dsSale," +
                              "          @cdGoods," +
                              "          @qtySale," +
                              "          @prSale," +
                              "          @amtBuy," + //2015-04-01
                              "          @dcSpc," +
                              "          @dcGoods," +
                              "          0," +
                              "          ''," +
                              "          0," +
                              "          ''," +
                              "          @dcMember," +
                              "          @dcReceipt," +
                              "          0," +
                              "          @dcCut," +
                              "          0," +
                              "          @dsTax," +
                              "          @amtVat," +
                              "          @amtBottle," +
                              "          ''," +
                              "          0," +
                              "          @cdPosition," +
                              "          0," +
                              "          0," +
                              "          @noSpc," + 
                              "          @qtySpc)" ;
                        cmdFields = new String[] { "cdStore", "ymdSale", "noPos", "noRcp", "seq", "dsSale", "cdGoods", "qtySale", "prSale", "amtBuy", "dcSpc", "dcGoods", "dcMember",
                                                   "dcReceipt",  "dcCut", "dsTax", "amtVat", "amtBottle", "cdPosition", "noSpc", "qtySpc"};
                        // SEQ comes from the row as sent, and noRcp comes from the header block,
                        // so all lines of a receipt share the new receipt number. Quantity, cost,
                        // discounts, VAT, bottle amount and qtySpc get addMinus. prSale and dsTax
                        // are unsigned.
                        cmdValues = new String[] { cdStoreLoc, ymdSaleLoc, noPosLoc, noRcp, dr["seq"].ToString(), dr["dsSale"].ToString(), dr["cdGoods"].ToString(),
                                                    addMinus + dr["qtySale"].ToString(), dr["prSale"].ToString(), addMinus + dr["amtBuy"].ToString(), addMinus + dr["dcSpc"].ToString(),
                                                    addMinus + dr["dcGoods"].ToString(), addMinus + dr["dcMember"].ToString(), addMinus + dr["dcReceipt"].ToString(), addMinus + dr["dcCut"].ToString(),
                                                    dr["dsTax"].ToString(), addMinus + dr["amtVat"].ToString(), addMinus + dr["amtBottle"].ToString(), dr["cdPosition"].ToString(),
                                                    dr["noSpc"].ToString(), addMinus + dr["qtySpc"].ToString()};

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        // Sale-price history is kept only for lines whose own dsSale is "S" and
                        // when the receipt's cdMember has six characters. cdTrdpl holds the value
                        // set by the latest sale header block.
                        if ( dr["dsSale"].ToString() == "S" && cdTrdpl.Length == 6)
                        {
                            //2015-04-30
                            //MS_GOODS_TRD PR_SALE 반영 처리

                            sql = "  SELECT  T1.YMD_SALE," +
                                     "          T1.PR_SALE," +
                                     "          T1.NO_SALE_RCP" +
                                     "    FROM  MS_GOODS_TRD T1" +
                                     "   WHERE  T1.CD_STORE = @cdStore" +
                                     "     AND  T1.CD_TRDPL = @cdTrdpl" +
                                     "     AND  T1.CD_GOODS = @cdGoods";
                                     cmdFields = new String[] { "cdStore", "cdTrdpl", "cdGoods" };
                                     cmdValues = new String[] { dr["cdStore"].ToString(), cdTrdpl, dr["cdGoods"].ToString() };

                                     // The row keyed by store, trading partner and goods is read
                                     // inside the transaction. A second line for the same goods in
                                     // this batch sees the first line's values and shifts them
                                     // into the _OLD columns.
                                     dataReader = dbTools.DBExecuteDataReaderTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                                     //sql문 오류
                                     if (subErrCode != "0000")
                                     {
                                         if (!dataReader.IsClosed) dataReader.Close(); con.Close();
                                         throw new Exception(gubun + subErrMsg);
                                     }

                                     bool exists = false;
                                     String ymdSaleOld = "";
                                     String prSaleOld = "";
                                     String noSaleRcpOld = "";

                                     if (dataReader.Read())
                                     {
                                         exists = true;
                                         ymdSaleOld = dataReader["YMD_SALE"].ToString();
                                         prSaleOld = dataReader["PR_SALE"].ToString();
                                         noSaleRcpOld = dataReader["NO_SALE_RCP"].ToString();
                                     }
                                     dataReader.Close();

                                     // An existing row has its current sale date, price and
                                     // receipt moved to the _OLD columns before this line's values
                                     // replace them. The receipt stored is the newly generated
                                     // noRcp.
                                     if (exists)
                                     {
                                         sql = "  UPDATE  MS_GOODS_TRD" +
                                              "     SET  YMD_SALE        = @ymdSale, " +
                                              "          PR_SALE         = @prSale, " +
                                              "          NO_SALE_RCP     = @noSaleRcp, " +
                                              "          YMD_SALE_OLD    = @ymdSaleOld, " +
                                              "          PR_SALE_OLD     = @prSaleOld, " +
                                              "          NO_SALE_RCP_OLD = @noSaleRcpOld, " +
                                              "          DT_CHANGE_SALE  = GETDATE()" +
                                              "   WHERE  CD_STORE = @cdStore" +
                                              "     AND  CD_TRDPL = @cdTrdpl" +
                                              "     AND  CD_GOODS = @cdGoods";
                                         cmdFields = new String[] { "cdStore", "cdTrdpl", "cdGoods", "ymdSale", "prSale", "noSaleRcp", "ymdSaleOld", "prSaleOld", "noSaleRcpOld" };
                                         cmdValues = new String[] { dr["cdStore"].ToString(), cdTrdpl, dr["cdGoods"].ToString(), dr["ymdSale"].ToString(), dr["prSale"].ToString(), 
                                                                    noRcp, ymdSaleOld, prSaleOld, noSaleRcpOld};
                                         dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);
                                         if (subErrCode != "0000")
                                         {
                                             con.Close();
                                             throw new Exception(gubun + "[MS_GOODS_TRD]UPDATE" + subErrMsg);
                                         }
                                     }
                                     else
                                     {
                                         sql = "  INSERT  INTO MS_GOODS_TRD" +
                                               "          (CD_STORE," +
                                               "          CD_TRDPL," +
                                               "          CD_GOODS," +
                                               "          YMD_SALE," +
                                               "          PR_SALE," +
                                               "          NO_SALE_RCP," +
                                               "          YMD_SALE_OLD," +
                                               "          PR_SALE_OLD," +
                                               "          NO_SALE_RCP_OLD," +
                                               "          DT_CHANGE_SALE)" +
                                               " VALUES (@cdStore," +
                                               "          @cdTrdpl," +
                                               "          @cdGoods," +
                                               "          @ymdSale," +
                                               "          @prSale," +
                                               "          @noSaleRcp," +
                                               "          @ymdSaleOld," +
                                               "          @prSaleOld," +
                                               "          @noSaleRcpOld," +
                                               "          GETDATE())";
                                         cmdFields = new String[] { "cdStore", "cdTrdpl", "cdGoods", "ymdSale", "prSale", "noSaleRcp", "ymdSaleOld", "prSaleOld", "noSaleRcpOld" };
                                         // A first-time row starts with empty old date and receipt
                                         // and an old price of "0". This matches the purchase-side
                                         // history insert.
                                         cmdValues = new String[] { dr["cdStore"].ToString(), cdTrdpl, dr["cdGoods"].ToString(), dr["ymdSale"].ToString(), dr["prSale"].ToString(), 
                                                                   noRcp, "", "0", "" };
                                         dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);
                                         if (subErrCode != "0000")
                                         {
                                             con.Close();
                                             throw new Exception(gubun + "[MS_GOODS_TRD]INSERT" + subErrMsg);
                                         }
                                     }
                        }
                        
                    }
                    else if (gubun == "[BOXGOODS]")
                    {
                        // The parameters are swapped relative to the row's names. The MS_GOODS row
                        // updated is the one whose code equals the row's cdBoxGoods, and its
                        // CD_GOODS_T is set to the row's cdGoods, together with qtyNepum. Goods
                        // codes that do not exist are not inserted.
                        sql = "  UPDATE  MS_GOODS" +
                              "     SET  CD_GOODS_T = @cdGoodsT," +
                              "          QTY_NEPUM = @qtyNepum," +
                              "          CD_SAWON_CHG = @cdSawonChg," +
                              "          DT_CHANGE = @dtChange," +
                              "          PRG_CHG = 'PDA'" +
                              "   WHERE  CD_STORE = @cdStore" +
                              "     AND  CD_GOODS = @cdGoods";
                        cmdFields = new String[] { "cdStore", "cdGoods", "cdGoodsT", "qtyNepum", "cdSawonChg", "dtChange" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdBoxGoods"].ToString(), dr["cdGoods"].ToString(), dr["qtyNepum"].ToString(), dr["id"].ToString(), basicModul.ToDateString(dr["updateSysDate"], "YYYY-MM-DD HH:MM") };

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }
                    }
                    else if (gubun == "[SPC]")
                    {
                        // Delete-then-insert keeps one DS_SPC '0' row per store and goods. A
                        // resend replaces the earlier price, device and staff. QTY_PRINT is always
                        // '0' from this branch.
                        sql = "  DELETE FROM MS_SPC_TEMP WHERE CD_STORE = @cdStore AND DS_SPC = '0' AND CD_GOODS = @cdGoods";
                        cmdFields = new String[] { "cdStore", "cdGoods" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString() };

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        sql = "  INSERT  INTO MS_SPC_TEMP" +
                              "         (CD_STORE," +
                              "          DS_SPC," +
                              "          CD_GOODS," +
                              "          QTY_PRINT," +
                              "          PR_SALE," +
                              "          NO_DEVICE_CHG," +
                              "          CD_SAWON," +
                              "          DT_CREATE)" +
                              " VALUES (@cdStore," +
                              "          '0'," +
                              "          @cdGoods," +
                              "          '0'," +
                              "          isnull(@prSale,0)," +
                              "          @noDeviceChg," +
                              "          @cdSawon," +
                              "          @dtCreate)";
                        cmdFields = new String[] { "cdStore", "cdGoods", "prSale", "noDeviceChg", "cdSawon", "dtCreate" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["cdGoods"].ToString(), dr["prSale"].ToString(), 
                                                    dr["noDeviceChg"].ToString(), dr["id"].ToString(),  
                                                    basicModul.ToDateString(dr["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS") };

                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }
                    }
                    else if (gubun == "[BARCODE]")
                    {
                        // The template code is run through an integer conversion and back to text,
                        // so a code like "007" is stored and matched as "7". A value that does not
                        // convert falls back to 0 and is stored as "0".
                        String templateCode = basicModul.ToInt(dr["cdTemplate"].ToString(), 0).ToString();

                        // The delete key includes the print kind, template, staff, insert date and
                        // goods. The same goods sent again by the same staff for the same template
                        // and day replaces its earlier print quantity, while different staff or
                        // days keep separate rows.
                        sql = "  DELETE FROM MS_PRINT_TEMP WHERE CD_STORE = @cdStore AND DS_PRINT = @dsPrint AND CD_TEMPLATE = @cdTemplate AND CD_SAWON = @cdSawon AND YMD_INSERT = @ymdInsert AND CD_GOODS = @cdGoods";
                        cmdFields = new String[] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods" };
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["dsPrint"].ToString(), templateCode, dr["id"].ToString(), dr["ymdInsert"].ToString(), dr["cdGoods"].ToString() };
                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }

                        sql = "  INSERT  INTO MS_PRINT_TEMP" +
                              "         (CD_STORE," +
                              "        DS_PRINT," +
                              "        CD_TEMPLATE," +
                              "        CD_SAWON," +
                              "        YMD_INSERT," +
                              "        CD_GOODS," +
                              "        QTY_PRINT," +
                              "        DT_CREATE," +
                              "        NO_DEVICE_CHG)" +
                              " VALUES (@cdStore," +
                              "        @dsPrint," +
                              "        @cdTemplate," +
                              "        @cdSawon," +
                              "        @ymdInsert," +
                              "        @cdGoods," +
                              "        isnull(@qtyPrint,0)," +
                              "        @dtCreate," +
                              "        @noDeviceChg)";
                        cmdFields = new String[] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods", "qtyPrint", "dtCreate", "noDeviceChg" };
                        // The print quantity goes in as sent, and the SQL turns a NULL parameter
                        // into 0. The timestamp is padded to 14 characters and formatted with
                        // seconds, and the row's noDeviceChg is stored as NO_DEVICE_CHG.
                        cmdValues = new String[] { dr["cdStore"].ToString(), dr["dsPrint"].ToString(), templateCode, dr["id"].ToString(), dr["ymdInsert"].ToString(), dr["cdGoods"].ToString(),
                                                    dr["qtyPrint"].ToString(),  
                                                    basicModul.ToDateString(dr["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS") ,
                                                    dr["noDeviceChg"].ToString() };
                        dbTools.DBExecuteSQLTrans(sql, cmdFields, cmdValues, con, tran, ref subErrCode, ref subErrMsg);

                        //sql문 오류
                        if (subErrCode != "0000")
                        {
                            con.Close();
                            throw new Exception(gubun + subErrMsg);
                        }
                    }
                }

                // The commit also runs after a stock-count stop breaks the loop. Rows processed
                // before the stop are kept, and the reply is still sent, with tempError holding
                // the reason.
                tran.Commit();
                con.Close();
            }
            catch (Exception ee)
            {
                // A failure at any step undoes every change in the upload, even on paths that
                // closed the connection before throwing (closing rolls back, and the finished
                // transaction has no connection left). The error is logged and rethrown, so no
                // success reply is sent.
                if (tran.Connection != null) tran.Rollback();
                con.Close();

                // The failure is logged with the tag and the device number before it is rethrown,
                // so the log shows which upload kind failed even though only the message travels
                // up.
                expression("전문" + gubun, noPda, "[업로드DB에러]" + ee.Message);
                throw new Exception(ee.Message);
            }

            // The reply is sent only after a successful commit, because every failure leaves the
            // method by throwing first. It is the tag followed by the dbRowIndex member's current
            // value.
            sendData(gubun + dbRowIndex.ToString());
        }
    }
}
