/*
 * Uploads PDA data into the store database. parseDB takes a record-type tag and walks every row of
 * the form's dataTable. It writes goods, order requests, price changes, stock-count lines,
 * purchase and sale documents, box-goods links and print queues into SQL Server tables. All
 * statements of one call share a single SqlConnection and SqlTransaction, and every dbTools call
 * reports success through the "0000" result code, so a failed statement raises an exception and
 * nothing of the batch is committed. Purchase and sale detail rows find their header in
 * masterDataTable and carry state from row to row (last header key, sign prefix, allocated
 * document number), so each header is written once for its run of details. Success ends with a
 * commit and a sendData reply; failure logs through expression and rethrows.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Threading; //스레드 관련
using System.Data.SqlClient;
using System.Net;            // System.Net.Dns
using System.Net.Sockets;    // Socket, SocketException 

namespace MART_PDA_SERVER
{
    public partial class ChildForm : Form
    {
        /// <summary>
        /// Handles one upload batch for the tag in gubun, such as "[ORDER]" or "[SALE_D]". A tag
        /// that matches no branch changes no rows but still commits and replies. Input comes from
        /// form state: dataTable for the rows, masterDataTable for purchase and sale headers, plus
        /// noPda, dsline, cdStore and dbRowIndex. Callers must catch the exception it throws; on
        /// that path nothing is committed and sendData is not called. tempError is the only channel
        /// through which a soft stop (a break out of the row loop) reports back.
        /// </summary>
        private void parseDB(string gubun)
        {
            // Every dbTools call writes its status into result and its error text into msg through
            // ref parameters. "0000" means success, and each call site tests result immediately
            // after the call.
            string result = "0000";
            string msg = "";
            string[] saveCols;
            string[] saveVals;
            string msql = "";

            // Holds the number allocated for the current purchase header (NO_BUY) or, for sales,
            // the receipt number (NO_RCP). Every following detail row reuses it until the next
            // header is processed.
            string newNoBuy = "";
            // Key of the last header handled, built by plain concatenation: store + date +
            // sequence for purchases, store + date + POS + sequence for sales. A detail row whose
            // key equals it skips all header work.
            string pkMaster = "";
            // Header-level values copied from the matched master row when a new header starts.
            // They stay in force for every later detail of that header.
            string masDsBuy = "";
            string masCdTrdpl = "";
            string masDsMinus = "";
            string masDsMaster = "";
            string masId = "";
            // "Y" marks a purchase header whose order is already linked to a purchase number; its
            // detail rows are then skipped. It is recomputed only when a new header key starts, so
            // the value carries over to every detail row of that header.
            string masIsCuwDsMaster = "N";
            // tempError is a form field cleared on each call. The [SILSA], [BUY_H] and [SALE_H]
            // branches set it just before breaking out of the loop, so a caller reading it
            // afterwards sees only this batch's message.
            tempError = "";

            //프린트관련
            string templateNo = "";

            //-------------------------- BEGIN TRANSACTION ---------------------------------//
            SqlConnection sqlCon = null;
            // The transaction is opened before any row is read. Every statement of the batch,
            // reads included, therefore runs on the same connection and transaction, and dbTools
            // receives both on each call.
            SqlTransaction sqlTran = null;
            try
            {
                // The connection string comes from StaticClass. Opening happens inside its own
                // try, so a connection failure is reported before any row is logged or touched.
                sqlCon = new SqlConnection(StaticClass.connectionString);
                sqlCon.Open();
                sqlTran = sqlCon.BeginTransaction(); //begin
            }
            catch (Exception ex)
            {
                // Only the message survives when the connection or transaction cannot be opened.
                // The method stops here, before logging and before the row loop.
                throw new Exception(ex.Message);
            }
            //--------------------------------- TRN ---------------------------------------//
            try
            {
                // Header tags log the row count of masterDataTable and all other tags log the
                // count of dataTable. The loop below, however, always walks dataTable.
                if (gubun == "[BUY_H]" || gubun == "[SALE_H]")
                {
                    expression("전문" + gubun, noPda, "[업로드DB]masterDataTable.Row.Count=" + masterDataTable.Rows.Count.ToString());
                }
                else
                {
                    expression("전문" + gubun, noPda, "[업로드DB]dataTable.Row.Count=" + dataTable.Rows.Count.ToString());
                }

                // Select() with no filter returns all rows as an array, so the loop works on a
                // snapshot in table order. For [BUY_D] and [SALE_D] that order matters, because
                // header state carries from one row to the next. An empty table commits an empty
                // transaction and still replies.
                foreach (DataRow rows in dataTable.Select())
                {
                    // Registers a goods item from the PDA. A missing code is inserted; a code
                    // marked unused (YN_USE "N") is reactivated and overwritten; a code already in
                    // use is left alone and only logged.
                    if (gubun == "[INPUTGOODS]")
                    {
                        SqlDataReader srS = null;
                        string rsGoods = "";
                        string rsUse = "";

                        msql = "  SELECT  T1.CD_GOODS,           T1.YN_USE     FROM  MS_GOODS T1    WHERE  T1.CD_STORE = @cdStore      AND  T1.CD_GOODS = @cdGoods ";
                        saveCols = new string[] { "cdStore", "cdGoods" };
                        saveVals = new string[] { rows["cdStore"].ToString(), rows["cdGoods"].ToString() };
                        // Each reader runs on the transaction's connection. It is closed before
                        // the next statement, because the same connection is reused for the
                        // following command.
                        srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기전용               
                        // A failed read closes the reader if it is still open, closes the
                        // connection, and throws with the tag prepended to dbTools' message. The
                        // same pattern guards every reader call in this method.
                        if (result != "0000")
                        {
                            if (srS.IsClosed == false)
                            {
                                srS.Close();
                            }
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                        // When no row matches, rsGoods stays empty and the insert path below is
                        // taken.
                        if (srS.Read())
                        {
                            rsGoods = srS["CD_GOODS"].ToString();
                            rsUse = srS["YN_USE"].ToString();
                        }
                        srS.Close();
                        if (rsGoods == "") //신규
                        {
                            // The insert fills fixed defaults (DS_GOODS 'N', YN_DC and YN_POINT
                            // 'Y', DS_STOCK '1', PRG_INSERT and PRG_CHG 'PDA'). It reuses the
                            // goods code as CD_GOODS_T and the full name as the short name, and
                            // writes the formatted upload time to both DT_INSERT and DT_CHANGE.
                            msql = "  INSERT  INTO MS_GOODS          (CD_STORE,          CD_GOODS,       NM_GOODS,       NM_GOODS_SHORT,               DS_GOODS,          YN_DC,          YN_POINT,       DS_STOCK,           CD_GOODS_T,        NM_SPEC,        CD_POSITION,    CD_TRDPL,                   DT_INSERT,         PR_BUY,         PR_SALE,        PR_SALE_PROFIT,            DS_TAX,            CD_SAWON_CHG,   DT_CHANGE,      CD_CLASS,           PRG_INSERT,        PRG_CHG)"
                                 + "   VALUES (@cdStore,          @cdGoods,       @nmGoods,       @nmGoods,                'N',               'Y',            'Y',            '1',           @cdGoods,          @nmSpec,        @cdPosition,    @cdTrdpl,                @dtChange,         @prBuy,         @prSale,        @prSaleProfit,           @dsTax,            @cdSawonChg,    @dtChange,      @cdClass,           'PDA',             'PDA') ";
                            saveCols = new string[] { "cdStore", "cdGoods", "nmGoods", "nmSpec", "cdPosition", "cdTrdpl", "prBuy", "prSale", "prSaleProfit", "dsTax", "cdSawonChg", "dtChange", "cdClass" };
                            // Values pair with saveCols by position, so both arrays must keep the
                            // same order. The row's "spec" field feeds nmSpec and its "id" feeds
                            // the changing employee code.
                            saveVals = new string[] { rows["cdStore"].ToString(),
                                                      rows["cdGoods"].ToString(),
                                                      rows["nmGoods"].ToString(),
                                                      rows["spec"].ToString(),
                                                      rows["cdPosition"].ToString(),
                                                      rows["cdTrdpl"].ToString(),
                                                      rows["prBuy"].ToString(),
                                                      rows["prSale"].ToString(),
                                                      rows["prSaleProfit"].ToString(),
                                                      rows["dsTax"].ToString(),
                                                      rows["id"].ToString(),
                                                      basicModul.ToDateString(rows["updateSysDate"], "YYYY-MM-DD HH:MM"),
                                                      rows["cdClass"].ToString() };
                            // Each write is followed by the same check: on a non-"0000" result the
                            // connection is closed and an exception carrying the tag and dbTools'
                            // message ends the batch.
                            dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                            if (result != "0000")
                            {
                                sqlCon.Close();
                                throw new Exception(gubun + msg);
                            }
                        }
                        else
                        {
                            // Only an inactive item is overwritten. The update sets YN_USE back to
                            // 'Y' and takes the PDA's name, spec, position, supplier, prices, tax
                            // type and class. Columns not listed, such as DS_GOODS and CD_GOODS_T,
                            // keep their stored values.
                            if (rsUse == "N")
                            {
                                msql = "  UPDATE  MS_GOODS SET           YN_USE       = 'Y',           NM_GOODS     = @nmGoods,           NM_GOODS_SHORT = @nmGoods,           NM_SPEC      = @nmSpec,           CD_POSITION  = @cdPosition,           CD_TRDPL     = @cdTrdpl,           PR_BUY       = @prBuy,           PR_SALE      = @prSale,           PR_SALE_PROFIT = @prSaleProfit,           DS_TAX       = @dsTax,           CD_SAWON_CHG = @cdSawonChg,           DT_CHANGE    = @dtChange,           CD_CLASS     = @cdClass,           PRG_CHG      = 'PDA'    WHERE  CD_STORE = @cdStore      AND  CD_GOODS = @cdGoods ";
                                saveCols = new string[] { "cdStore", "cdGoods", "nmGoods", "nmSpec", "cdPosition", "cdTrdpl", "prBuy", "prSale", "prSaleProfit", "dsTax", "cdSawonChg", "dtChange", "cdClass" };
                                saveVals = new string[] { rows["cdStore"].ToString(),
                                                          rows["cdGoods"].ToString(),
                                                          rows["nmGoods"].ToString(),
                                                          rows["spec"].ToString(),
                                                          rows["cdPosition"].ToString(),
                                                          rows["cdTrdpl"].ToString(),
                                                          rows["prBuy"].ToString(),
                                                          rows["prSale"].ToString(),
                                                          rows["prSaleProfit"].ToString(),
                                                          rows["dsTax"].ToString(),
                                                          rows["id"].ToString(),
                                                          basicModul.ToDateString(rows["updateSysDate"], "YYYY-MM-DD HH:MM"),
                                                          rows["cdClass"].ToString() };
                                dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                                if (result != "0000")
                                {
                                    sqlCon.Close();
                                    throw new Exception(gubun + msg);
                                }
                            }
                            else
                            {
                                // An active item with the same code is not changed. Its code,
                                // name, prices, tax type and class are logged as one
                                // pipe-separated line, so the skipped data can still be traced.
                                expression("중복신규상품SKIP" + gubun, noPda, rows["cdGoods"].ToString() + "|" + rows["nmGoods"].ToString() + "|" + rows["prBuy"].ToString() + "|" + rows["prSale"].ToString() + "|" + rows["dsTax"].ToString() + "|" + rows["cdClass"].ToString()); //기록
                            }
                        }
                    }
                    else if (gubun == "[ORDER]")
                    {
                        // Replaces the order request for one store, order kind and goods code. Any
                        // earlier row for that key is deleted and a single new row inserted, so
                        // uploading the same item twice keeps only the last values.
                        string dsOrder = rows["dsOrder"].ToString();
                        // ToInt converts qtyRequest to an int before the sign is applied; the
                        // possibly negated value is written back as text in the insert.
                        int qtyRequest = basicModul.ToInt(rows["qtyRequest"]);

                        if (dsOrder == "1") // "1"=취소,"2"=발주
                        {
                            // A dsOrder of "1" stores the quantity negated, e.g. qtyRequest 5
                            // becomes -5. Any other dsOrder keeps it positive.
                            qtyRequest *= -1;
                        }

                        // DS_ORDER is part of the delete key, so a cancellation and an order for
                        // the same goods are kept as separate rows.
                        msql = "  DELETE FROM SL_ORDER_REQUEST WHERE CD_STORE = @cdStore AND DS_ORDER = @dsOrder AND CD_GOODS = @cdGoods";
                        saveCols = new string[] { "cdStore", "cdGoods", "dsOrder" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  dsOrder };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }

                        msql = "  INSERT  INTO SL_ORDER_REQUEST          (CD_STORE,    CD_GOODS,    DS_ORDER,             QTY_REQUEST, PR_BUY,      PR_SALE,        CD_SAWON,            DT_CHANGE)"
                             + "   VALUES (@cdStore,    @cdGoods,    @dsOrder,           @qtyRequest, @prBuy,      @prSale,        @cdSawon,           @dtChange) ";
                        saveCols = new string[] { "cdStore", "cdGoods", "dsOrder", "qtyRequest", "prBuy", "prSale", "cdSawon", "dtChange" };
                        // updateSysDate is right-padded with '0' to 14 characters before it is
                        // formatted with seconds. A value carrying only date, hour and minute (12
                        // characters) therefore gains "00" seconds, and a 14-character value
                        // passes unchanged.
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  dsOrder,
                                                  qtyRequest.ToString(),
                                                  rows["prBuy"].ToString(),
                                                  rows["prSale"].ToString(),
                                                  rows["id"].ToString(),
                                                  basicModul.ToDateString(rows["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS") };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                    }
                    else if (gubun == "[UNITAMT]")
                    {
                        // Overwrites the editable fields of an existing goods item. This branch
                        // has no insert path, so a goods code missing from MS_GOODS matches no
                        // rows. QTY_SAFETY and YN_SALEEND are set here and in none of the other
                        // goods statements.
                        msql = "  UPDATE  MS_GOODS SET" +
                               "           NM_GOODS = @nmGoods,                         " + "\r" +
                               "           NM_GOODS_SHORT = @nmGoods,                   " + "\r" +
                               "           PR_SALE = @prSale,                           " + "\r" +
                               "           PR_BUY = @prBuy,                             " + "\r" +
                               "           PR_SALE_PROFIT = @prSaleProfit,              " + "\r" +
                               "           QTY_SAFETY = @qtySafety,                     " + "\r" +
                               "           DS_TAX = @dsTax,                             " + "\r" +
                               "           CD_SAWON_CHG = @cdSawonChg,                  " + "\r" +
                               "           CD_POSITION = @cdPosition,                   " + "\r" +
                               "           CD_TRDPL = @cdTrdpl,                         " + "\r" +
                               "           CD_CLASS = @cdClass,                         " + "\r" +
                               "           DT_CHANGE = @dtChange,                       " + "\r" +
                               "           PRG_CHG = 'PDA',                             " + "\r" +
                               "           YN_SALEEND = @ynSaleEnd                      " + "\r" +
                               "    WHERE  CD_STORE = @cdStore                          " + "\r" +
                               "      AND  CD_GOODS = @cdGoods                          " + "\r";
                        // Fourteen parameter names, listed in the same order as the fourteen
                        // values that follow; the row's "id" again supplies the changing employee.
                        saveCols = new string[] { "cdStore", "cdGoods", "nmGoods", "prSale", "prBuy", "prSaleProfit", "qtySafety", "dsTax", "cdSawonChg", "cdPosition", "cdTrdpl", "cdClass", "dtChange", "ynSaleEnd" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  rows["nmGoods"].ToString(),
                                                  rows["prSale"].ToString(),
                                                  rows["prBuy"].ToString(),
                                                  rows["prSaleProfit"].ToString(),
                                                  rows["qtySafety"].ToString(),
                                                  rows["dsTax"].ToString(),
                                                  rows["id"].ToString(),
                                                  rows["cdPosition"].ToString(),
                                                  rows["cdTrdpl"].ToString(),
                                                  rows["cdClass"].ToString(),
                                                  basicModul.ToDateString(rows["updateSysDate"], "YYYY-MM-DD HH:MM"),
                                                  rows["ynSaleEnd"].ToString() };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                    }
                    else if (gubun == "[SILSA]")
                    {
                        // Stock-count lines are accepted only while the store has a count date in
                        // MS_STORE.YMD_SILSA. The check sits inside the loop, so it is repeated
                        // for every row.
                        SqlDataReader srS = null;

                        msql = "  SELECT  YMD_SILSA      "
                             + "  FROM  MS_STORE      "
                             + "  WHERE  CD_STORE = @cdStore  ";
                        saveCols = new string[] { "cdStore" };
                        // The store code comes from the row, not from the form's cdStore field.
                        saveVals = new string[] { rows["cdStore"].ToString() };
                        srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기전용               
                        if (result != "0000")
                        {
                            if (srS.IsClosed == false)
                            {
                                srS.Close();
                            }
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                        if (srS.Read())
                        {
                            // An empty count date stops the batch: tempError gets the message, the
                            // reader is closed, and break leaves the loop. The transaction is
                            // still committed with whatever earlier rows wrote. A store with no
                            // MS_STORE row makes Read return false, and the row is processed
                            // anyway.
                            if (srS["YMD_SILSA"].ToString() == "")
                            {
                                tempError = "실사 준비가 안되었습니다.\n\n실사한 PDA자료는 삭제합니다.[DATA_DEL]";
                                srS.Close();
                                break;
                            }
                        }
                        srS.Close();

                        // Delete-then-insert makes a resend replace earlier lines for the same
                        // store, count month, goods, warehouse and device. NO_POS is filled from
                        // the form's noPda rather than from the row, so each PDA owns its own
                        // count lines.
                        msql = "  DELETE  FROM SL_SILSA_TEMP    WHERE  CD_STORE     = @cdStore      AND  YM_SILSA     = @ymSilsa      AND  CD_GOODS     = @cdGoods      AND  CD_WAREHOUSE = @cdWareHouse      AND  NO_POS       = @noPos ";
                        saveCols = new string[] { "cdStore", "ymSilsa", "cdGoods", "cdWareHouse", "noPos" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["ymSilsa"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  rows["cdWareHouse"].ToString(),
                                                  noPda};
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }

                        msql = "  INSERT  INTO SL_SILSA_TEMP          (CD_STORE,     YM_SILSA,     CD_GOODS,      CD_WAREHOUSE,           NO_POS,       QTY_SILSA,    REMARK,        CD_SAWON_CHG,           DT_CHANGE)"
                           + "   VALUES (@cdStore,     @ymSilsa,     @cdGoods,      @cdWareHouse,           @noPos,       @qtySilsa,    @remark,       @cdSawonChg,           @dtChange) ";
                        saveCols = new string[] { "cdStore", "ymSilsa", "cdGoods", "cdWareHouse", "noPos", "qtySilsa", "remark", "cdSawonChg", "dtChange" };
                        // REMARK is always stored empty. The timestamp is padded to 14 characters,
                        // as in the order branch, before it is formatted with seconds.
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                             rows["ymSilsa"].ToString(),
                                             rows["cdGoods"].ToString(),
                                             rows["cdWareHouse"].ToString(),
                                             noPda,
                                             rows["qtySilsa"].ToString(),
                                             "",
                                             rows["id"].ToString(),
                                             basicModul.ToDateString(rows["updateSysDate"].ToString().PadRight(14,'0'), "YYYY-MM-DD HH:MM:SS")
                                           };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                    }
                    else if (gubun == "[BUY_H]")
                    {
                        #region "매입마스터는 실사도중에 입력자료 불가"
                        //new version : 매입마스터는 실사도중에 입력자료 불가
                        string silsaResult = checkSilsa(sqlCon, sqlTran, gubun, cdStore);
                        // checkSilsa runs on the open transaction with the form's cdStore field.
                        // Any non-empty return blocks the batch: tempError is set and break ends
                        // the loop. Purchase headers are only checked here; they are written later
                        // from masterDataTable by the [BUY_D] branch. With an empty dataTable no
                        // check is made.
                        if (silsaResult != "")
                        {
                            tempError = "실사도중에는 매입을 저장 할 수 없습니다.[DATA_SKIP]";
                            break;
                        }
                        #endregion
                    }
                    else if (gubun == "[BUY_D]")
                    {
                        // Each purchase detail row finds its header in masterDataTable. The first
                        // detail of a header writes the payment ledger entry, the purchase header
                        // and the order link. Then every detail with a positive quantity adds an
                        // SL_BUY_D line and, for kind "0" purchases, refreshes the goods master
                        // and last-trade data.
                        SqlDataReader srS = null;
                        // checkCloseMonth receives the first six characters of ymdBuy (year and
                        // month for a yyyyMMdd date). It is called for every detail row before any
                        // write.
                        string ymOccur = basicModul.ToSubstring(rows["ymdBuy"].ToString(), 0, 6);
                        checkCloseMonth(sqlCon, sqlTran, gubun, ymOccur, rows);     //닫힌 결산월이면 예외처리한다.

                        // This local cdStore hides the form's cdStore field inside the branch and
                        // holds the row's store code. Where this.cdStore appears further down, the
                        // field is used instead.
                        string cdStore = rows["cdStore"].ToString();
                        string ymdBuy = rows["ymdBuy"].ToString();
                        string seq = rows["seq"].ToString();
                        // Header work runs only when the key differs from the previous row's. Rows
                        // of one header must therefore be consecutive: a key that reappears after
                        // another header runs the whole header block again.
                        if (pkMaster != cdStore + ymdBuy + seq)
                        {
                            // Single quotes are doubled so a value containing a quote, e.g. A'B
                            // written as 'A''B', stays one string literal in the DataTable filter
                            // expression. Only the first match, dr[0], is used.
                            DataRow[] dr = masterDataTable.Select("cdStore = '" + cdStore.Replace("'", "''") + "' AND ymdBuy = '" + ymdBuy.Replace("'", "''") + "' AND seq = '" + seq.Replace("'", "''") + "'");
                            if (dr.Length == 0)
                            {
                                // A detail without a header aborts the batch. This throw leaves
                                // the connection open, so the catch block below can call Rollback.
                                throw new Exception(gubun + "매입마스터 정보가 없습니다." + ymdBuy + "-" + seq);
                            }
                            masDsBuy = dr[0]["dsBuy"].ToString();
                            masCdTrdpl = dr[0]["cdTrdpl"].ToString();
                            // masDsMinus becomes "-" for purchase kinds "1" and "9" and is
                            // prepended as text to amounts and quantities below; an amtDuty of
                            // "1500" is stored as "-1500". Every other kind stores values
                            // unchanged.
                            masDsMinus = (masDsBuy == "1" || masDsBuy == "9") ? "-" : "";
                            // masDsMaster selects which goods master columns the per-detail update
                            // may overwrite. masId becomes CD_SAWON_CHG in that update.
                            masDsMaster = dr[0]["dsMaster"].ToString();
                            masId = dr[0]["id"].ToString();

                            // 발주번호로 매입번호(NO_BUY_REF)를 구하여준다.
                            string noBuyRefOffline = "";
                            // Offline uploads and headers sent with sequence "0000" may come from
                            // an order. The order header's NO_BUY_REF then shows whether a
                            // purchase was already created from it; with no order number,
                            // noBuyRefOffline stays empty.
                            if (dsline == "[OFFLINE]" || seq == "0000")
                            {
                                if (dr[0]["noOrder"].ToString() != "")
                                {
                                    msql = "  SELECT  T1.NO_BUY_REF"
                                     + "    FROM  SL_ORDER_H T1"
                                     + "   WHERE  T1.CD_STORE  = @cdStore"
                                     + "     AND  T1.YMD_ORDER = @ymdOrder"
                                     + "     AND  T1.NO_ORDER  = @noOrder";
                                    saveCols = new string[] { "cdStore", "ymdOrder", "noOrder" };
                                    saveVals = new string[] { cdStore, dr[0]["ymdOrder"].ToString(), dr[0]["noOrder"].ToString() };
                                    srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기
                                    if (result != "0000")
                                    {
                                        if (srS.IsClosed == false)
                                        {
                                            srS.Close();
                                        }
                                        sqlCon.Close();
                                        throw new Exception(gubun + msg);
                                    }
                                    if (srS.Read())
                                    {
                                        noBuyRefOffline = srS["NO_BUY_REF"].ToString();
                                    }
                                    srS.Close();
                                }
                            }

                            // 이미 매입번호가 연결된 발주는 다시 처리하지 않는다.
                            masIsCuwDsMaster = "N";
                            // Once a reference exists, the header is marked so that no ledger
                            // entry, header or detail line is written for it. pkMaster is still
                            // updated further down, so the remaining details of the same header
                            // are skipped as well.
                            if (noBuyRefOffline != "" && (dsline == "[OFFLINE]" || (dsline == "[ONLINE]" && seq == "0000")))
                            {
                                masIsCuwDsMaster = "Y";
                            }
                            if (masIsCuwDsMaster == "N")
                            {
                                //결제원장 입력//
                                string newNoAcct = "";
                                string newCdAcct = "";
                                // ToInt with fallback 0 turns the header's cash amount into an
                                // int. Zero means no ledger entry is kept for this purchase.
                                int amtCash = basicModul.ToInt(dr[0]["amtCash"], 0);
                                string tempNoAcctRef = "";

                                // For online uploads with a real sequence the header row already
                                // exists. Its current ledger reference is read and reused instead
                                // of allocating a new one.
                                if (dsline == "[ONLINE]" && seq != "0000") //온라인상태에서는 SL_BUY_H 에서 NO_ACCT_REF를 읽어와서 갱신한다.[온라인에서는 PDA에서 먼저 SL_BUY_H헤더를 갱신하기때문에 체크한다]
                                {
                                    msql = "  SELECT  T1.NO_ACCT_REF"
                                         + "  FROM  SL_BUY_H T1"
                                         + "  WHERE  T1.CD_STORE = @cdStore"
                                         + "   AND  T1.YMD_BUY  = @ymdBuy"
                                         + "   AND  T1.NO_BUY   = @noBuy";
                                    saveCols = new string[] { "cdStore", "ymdBuy", "noBuy" };
                                    saveVals = new string[] { cdStore, ymdBuy, seq };
                                    srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기
                                    if (result != "0000")
                                    {
                                        if (srS.IsClosed == false)
                                        {
                                            srS.Close();
                                        }
                                        sqlCon.Close();
                                        throw new Exception(gubun + "[SL_BUY_H]SELECT" + msg);
                                    }
                                    if (srS.Read())
                                    {
                                        // The stored ledger reference; it stays empty when the
                                        // header has none or the header row is not found.
                                        tempNoAcctRef = srS["NO_ACCT_REF"].ToString();   //이전 결제원장
                                    }
                                    srS.Close();
                                }

                                //입력된 결제원장이 존재하면 결제원장을 갱신하고, 새롭게 생성하지는 않는다.
                                if (amtCash == 0) //현금지출이 없으면 결제원장을 삭제한다.
                                {
                                    // With no cash paid, any linked ledger row is deleted and the
                                    // reference cleared. The header is then written or updated
                                    // with an empty NO_ACCT_REF.
                                    if (tempNoAcctRef != "")
                                    {
                                        // The ledger key is matched as the concatenation CD_STORE
                                        // + YMD_OCCUR + NO_ACCT. New references are built in the
                                        // same form below, from store, purchase date and ledger
                                        // number.
                                        msql = "  DELETE  FROM SL_ACCT    WHERE  CD_STORE + YMD_OCCUR + NO_ACCT  =  @noAcctRef ";
                                        saveCols = new string[] { "noAcctRef" };
                                        saveVals = new string[] { tempNoAcctRef };
                                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                        if (result != "0000")
                                        {
                                            sqlCon.Close();
                                            throw new Exception(gubun + "[SL_ACCT]DELETE" + msg);
                                        }
                                        // Cleared so the header statements further down store no
                                        // reference to the deleted ledger row.
                                        tempNoAcctRef = "";
                                    }
                                }
                                else
                                {
                                    if (tempNoAcctRef != "")
                                    {
                                        // Updating an existing ledger row re-reads the account
                                        // code, taking the first MS_CODE code of kind '11' whose
                                        // NM_CODE3 is '3'. The subquery's store comes from the
                                        // form's cdStore field, while the row itself is located by
                                        // the reference. DS_TRANS is reset to '0'.
                                        msql = "  UPDATE  SL_ACCT SET" +
                                        "           CD_ACCT = (SELECT  TOP 1 CD_CODE FROM MS_CODE WHERE CD_STORE = @cdStore AND CD_KIND = '11' AND NM_CODE3 = '3')," + "\r" +
                                        "           AMT_OUT = @amtOut,                                                                              " + "\r" +
                                        "           AMT_DC  = @amtDc,                                                                               " + "\r" +
                                        "           CD_SAWON_CHG = @cdSawonChg,                                                                     " + "\r" +
                                        "           NO_POS  = @noDevice,                                                                            " + "\r" +
                                        "           CD_TRDPL = @cdTrdpl,                                                                            " + "\r" +
                                        "           DT_CHANGE = GETDATE(),                                                                          " + "\r" +
                                        "           DS_TRANS  = '0'                                                                                 " + "\r" +  //서버에서 다시 LAN으로 보낸다
                                        "    WHERE  CD_STORE + YMD_OCCUR + NO_ACCT  =  @noAcctRef                                                   " + "\r";
                                        saveCols = new string[] { "cdStore", "noAcctRef", "amtOut", "amtDc", "cdSawonChg", "noDevice", "cdTrdpl" };
                                        // Amounts go out as text with the sign prefix; for a
                                        // header of kind "1" or "9", amtCash 3000 is sent as
                                        // "-3000".
                                        saveVals = new string[] { this.cdStore,
                                                                      tempNoAcctRef,
                                                                      masDsMinus + amtCash,
                                                                      masDsMinus + dr[0]["amtDc"].ToString(),
                                                                      dr[0]["id"].ToString(),
                                                                      dr[0]["noDeviceChg"].ToString(),
                                                                      dr[0]["cdTrdpl"].ToString() };
                                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                        if (result != "0000")
                                        {
                                            sqlCon.Close();
                                            throw new Exception(gubun + "[SL_ACCT]UPDATE" + msg);
                                        }
                                    }
                                    else
                                    {
                                        // 새로운 결제원장 정보 가져오기
                                        msql = "  SELECT  T1.NEW_NO_ACCT,"
                                             + "           T2.CD_CODE AS CD_ACCT"
                                             + "    FROM (SELECT  '1' AS KEY1,"
                                             + "                   REPLICATE('0', 3-DATALENGTH(CONVERT(VARCHAR(3), ISNULL(MAX(T1.NO_ACCT),0)+1))) + CONVERT(VARCHAR(3), ISNULL(MAX(T1.NO_ACCT),0)+1) AS NEW_NO_ACCT"
                                             + "             FROM  SL_ACCT T1"
                                             + "             WHERE  T1.CD_STORE   = @cdStore"
                                             + "                AND  T1.YMD_OCCUR  = @ymdOccur"
                                             + "          ) AS T1 LEFT OUTER JOIN"
                                             + "          (SELECT  TOP 1 '1' AS KEY1,"
                                             + "                   CD_CODE "
                                             + "             FROM  MS_CODE T1"
                                             + "            WHERE  T1.CD_STORE   = @cdStore"
                                             + "               AND  T1.CD_KIND    = '11'"
                                             + "              AND  NM_CODE3      = '3'"
                                             + "          ) AS T2 ON T1.KEY1 = T2.KEY1";
                                        // The query yields the next ledger number for the store
                                        // and purchase date as three digits: MAX(NO_ACCT)+1,
                                        // left-padded with '0' by DATALENGTH. A maximum of 7 gives
                                        // '008', and no rows gives '001'. The constant KEY1 join
                                        // attaches the first matching account code; if none
                                        // exists, CD_ACCT is NULL.
                                        saveCols = new string[] { "cdStore", "ymdOccur" };
                                        saveVals = new string[] { cdStore, ymdBuy };
                                        srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기
                                        if (result != "0000")
                                        {
                                            if (srS.IsClosed == false)
                                            {
                                                srS.Close();
                                            }
                                            sqlCon.Close();
                                            throw new Exception(gubun + msg);
                                        }
                                        // The aggregate subquery always returns one row, so Read
                                        // succeeds. The new reference is store + purchase date +
                                        // new number, matching the concatenated key used by the
                                        // delete and update statements.
                                        if (srS.Read())
                                        {
                                            newNoAcct = srS["NEW_NO_ACCT"].ToString();
                                            newCdAcct = srS["CD_ACCT"].ToString();
                                            tempNoAcctRef = cdStore + ymdBuy + newNoAcct;
                                        }
                                        srS.Close();

                                        // A NULL CD_ACCT reads back as an empty string, so a store
                                        // without the required MS_CODE entry aborts the batch
                                        // here. This throw leaves the connection open, so the
                                        // catch block rolls back.
                                        if (newCdAcct == "") throw new Exception(gubun + "MS_CODE.CD_ACCT를 읽어올 수 없습니다.");

                                        //결제원장 입력
                                        msql = "  INSERT  INTO SL_ACCT          (CD_STORE,            YMD_OCCUR,        NO_ACCT,         DS_ACCT,           CD_ACCT,             AMT_PAYIN,        AMT_OUT,         AMT_DC,           CD_SAWON_CHG,        NO_POS,           NO_CLOSE,        CD_BANK,           CD_TRDPL,            CD_MEMBER,        REMARK,          DT_CHANGE,           DS_TRANS,            AMT_REMAIN)"
                                             + "   VALUES (@cdStore,            @ymdOccur,        @noAcct,         @dsAcct,           @cdAcct,             @amtPayin,        @amtOut,         @amtDc,           @cdSawonChg,         @noDevice,        @noClose,        @cdBank,           @cdTrdpl,            @cdMember,        @remark,         @dtChange,           @dsTrans,            @amtRemain) ";
                                        saveCols = new string[] { "cdStore", "ymdOccur", "noAcct", "dsAcct", "cdAcct", "amtPayin", "amtOut", "amtDc", "cdSawonChg", "noDevice", "noClose", "cdBank", "cdTrdpl", "cdMember", "remark", "dtChange", "dsTrans", "amtRemain" };
                                        // DS_ACCT is "0", the paid-in and remaining amounts are
                                        // zero, and the cash paid goes to AMT_OUT with the sign
                                        // prefix. REMARK marks the row as entered from the PDA,
                                        // and DT_CHANGE takes the header's updateSysDate
                                        // unformatted.
                                        saveVals = new string[] { cdStore,
                                                                      ymdBuy,
                                                                      newNoAcct,
                                                                      "0",
                                                                      newCdAcct,
                                                                      "0",  //입금
                                                                      masDsMinus + amtCash.ToString(),
                                                                      masDsMinus + dr[0]["amtDc"].ToString(),
                                                                      dr[0]["id"].ToString(),
                                                                      dr[0]["noDeviceChg"].ToString(),
                                                                      "",
                                                                      "",
                                                                      dr[0]["cdTrdpl"].ToString(),
                                                                      "",
                                                                      "PDA에서 등록",
                                                                      dr[0]["updateSysDate"].ToString(),
                                                                      "0",
                                                                      "0" };
                                        // The ledger row is written before the purchase header, so
                                        // the header insert or update below can record
                                        // tempNoAcctRef.
                                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                        if (result != "0000")
                                        {
                                            sqlCon.Close();
                                            throw new Exception(gubun + "[SL_ACCT]INSERT" + msg);
                                        }
                                    }
                                }

                                //결제원장 생성이 완료되었으면 기존의 이전 결제원장은 매입마스터서버에서 먼저 삭제처리했기때문에 필요없지만, PDA에서 새로운 매입번호, 결제원장을 사용할수도 있다.[온라인상태에서는 PDA에서 먼저 처리하기때문에 그다음에 저장하는 매입마스터서버에서 PK 에러발생문제가 있다.]
                                if (dsline == "[OFFLINE]" || seq == "0000")
                                {
                                    // 새로운 매입헤더 정보 가져오기
                                    msql = "  SELECT  REPLICATE('0', 4-DATALENGTH(CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_BUY),0)+1))) + CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_BUY),0)+1) AS NEW_NO_BUY"
                                     + "    FROM  SL_BUY_H T1"
                                     + "   WHERE  T1.CD_STORE = @cdStore"
                                     + "     AND  T1.YMD_BUY  = @ymdBuy";
                                    // Offline uploads and online headers sent as "0000" get a new
                                    // purchase number: MAX(NO_BUY)+1 for the store and date,
                                    // padded to four digits. A maximum of 41 gives '0042', and an
                                    // empty day gives '0001'. The aggregate always returns one
                                    // row, and the number is taken inside the transaction just
                                    // before the insert that uses it.
                                    saveCols = new string[] { "cdStore", "ymdBuy" };
                                    saveVals = new string[] { cdStore, ymdBuy };
                                    srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기
                                    if (result != "0000")
                                    {
                                        if (srS.IsClosed == false)
                                        {
                                            srS.Close();
                                        }
                                        sqlCon.Close();
                                        throw new Exception(gubun + msg);
                                    }
                                    if (srS.Read())
                                    {
                                        newNoBuy = srS["NEW_NO_BUY"].ToString();
                                    }
                                    srS.Close();

                                    // A header without a supplier code aborts the batch before the
                                    // insert. As with the ledger check, this throw leaves the
                                    // connection open.
                                    if (dr[0]["cdTrdpl"].ToString() == "") throw new Exception(gubun + "매입처(CD_TRDPL) 코드가 없습니다.");

                                    //매입 헤더 입력
                                    msql = "  INSERT  INTO SL_BUY_H           (CD_STORE,        YMD_BUY,         NO_BUY,         DS_BUY,           CD_TRDPL,        CD_WAREHOUSE,    AMT_DUTY,       AMT_TAX,                   AMT_DUTYFREE,    AMT_BOTTLE,      AMT_CASH,           AMT_TRUST,       NO_ACCT_REF,     REMARK,         CD_SAWON_CHG,           DT_CHANGE,       NO_DEVICE_CHG,   YN_SALE_BUY,    AMT_DC,           AMT_INCENTIVES,  DS_PRICE,        DS_STATUS,      DT_INSERT,           CD_SAWON_INSERT, NO_DEVICE_INSERT)"
                                        + "   VALUES (@cdStore,        @ymdBuy,         @noBuy,         @dsBuy,           @cdTrdpl,        @cdWarehouse,    @amtDuty,       @amtTax,           @amtDutyfree,    @amtBottle,      @amtCash,           @amtTrust,       @noAcctRef,      @remark,        @cdSawonChg,           @dtChange,       @noDeviceChg,    'N',            @amtDc,           @amtIncentives,  @dsPrice,        'B',            @dtInsert,           @cdSawonInsert,  @noDeviceInsert) ";
                                    saveCols = new string[] { "cdStore", "ymdBuy", "noBuy", "dsBuy", "cdTrdpl", "cdWarehouse", "amtDuty", "amtTax", "amtDutyfree", "amtBottle", "amtCash", "amtTrust", "noAcctRef", "remark", "cdSawonChg", "dtChange", "noDeviceChg", "amtDc", "amtIncentives", "dsPrice", "dtInsert", "cdSawonInsert", "noDeviceInsert" };
                                    // The new header stores DS_STATUS 'B' and YN_SALE_BUY 'N' and
                                    // records the ledger reference, which is empty when no cash
                                    // was paid. The upload time and PDA user serve as both insert
                                    // and change stamps.
                                    saveVals = new string[] { cdStore,
                                                                  ymdBuy,
                                                                  newNoBuy,
                                                                  dr[0]["dsBuy"].ToString(),
                                                                  dr[0]["cdTrdpl"].ToString(),
                                                                  dr[0]["cdWarehouse"].ToString(),
                                                                  masDsMinus + dr[0]["amtDuty"].ToString(),
                                                                  masDsMinus + dr[0]["amtTax"].ToString(),
                                                                  masDsMinus + dr[0]["amtDutyFree"].ToString(),
                                                                  masDsMinus + dr[0]["amtBottle"].ToString(),
                                                                  masDsMinus + amtCash.ToString(),
                                                                  masDsMinus + dr[0]["amtTrust"].ToString(),
                                                                  tempNoAcctRef,   //매입헤더 입력시 결제원장 번호를 적어준다.
                                                                  "",
                                                                  dr[0]["id"].ToString(),
                                                                  dr[0]["updateSysDate"].ToString(),
                                                                  dr[0]["noDeviceChg"].ToString(),
                                                                  masDsMinus + dr[0]["amtDc"].ToString(),
                                                                  masDsMinus + dr[0]["amtIncentives"].ToString(),
                                                                  dr[0]["dsPrice"].ToString(),
                                                                  dr[0]["updateSysDate"].ToString(),
                                                                  dr[0]["id"].ToString(),
                                                                  dr[0]["noDeviceChg"].ToString()};
                                    dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                    if (result != "0000")
                                    {
                                        sqlCon.Close();
                                        throw new Exception(gubun + "[SL_BUY_H]INSERT" + msg);
                                    }
                                }
                                else if (dsline == "[ONLINE]" && seq != "0000")  //매입헤더만 갱신 (헤더가 입력되면 무조건 먼저 처리하기때문에 보내지는 순번은 "0000"으로 처리된다.)
                                {
                                    // For online uploads the PDA already sent the header under its
                                    // own sequence, so that sequence becomes the purchase number
                                    // instead of a newly allocated one.
                                    newNoBuy = seq; //매입번호가 DB에 "0000"으로 처리되므로 이후 재전송된 순번으로 처리해준다.

                                    // The existing header is overwritten with the PDA's supplier,
                                    // warehouse, signed amounts and ledger reference, and DS_TRANS
                                    // is reset to '0'. Date, number, kind and insert stamps are
                                    // kept.
                                    msql = "  UPDATE  SL_BUY_H SET           CD_TRDPL = @cdTrdpl,           CD_WAREHOUSE = @cdWarehouse,           AMT_DUTY = @amtDuty,           AMT_TAX = @amtTax,           AMT_DUTYFREE = @amtDutyfree,           AMT_BOTTLE = @amtBottle,           AMT_CASH = @amtCash,           AMT_TRUST = @amtTrust,           NO_ACCT_REF = @noAcctRef,           CD_SAWON_CHG = @cdSawonChg,           DT_CHANGE = GETDATE(),           NO_DEVICE_CHG = @noDeviceChg,           DS_TRANS = '0',           AMT_DC = @amtDc,           AMT_INCENTIVES = @amtIncentives,           DS_PRICE = @dsPrice    WHERE  CD_STORE   = @cdStore      AND  YMD_BUY    = @ymdBuy      AND  NO_BUY     = @noBuy ";
                                    saveCols = new string[] { "cdStore", "ymdBuy", "noBuy", "cdTrdpl", "cdWarehouse", "amtDuty", "amtTax", "amtDutyfree", "amtBottle", "amtCash", "amtTrust", "noAcctRef", "cdSawonChg", "noDeviceChg", "amtDc", "amtIncentives", "dsPrice" };
                                    saveVals = new string[] { cdStore,
                                                  ymdBuy,
                                                  newNoBuy,
                                                  dr[0]["cdTrdpl"].ToString(),
                                                  dr[0]["cdWarehouse"].ToString(),
                                                  masDsMinus + dr[0]["amtDuty"].ToString(),
                                                  masDsMinus + dr[0]["amtTax"].ToString(),
                                                  masDsMinus + dr[0]["amtDutyFree"].ToString(),
                                                  masDsMinus + dr[0]["amtBottle"].ToString(),
                                                  masDsMinus + amtCash.ToString(),
                                                  masDsMinus + dr[0]["amtTrust"].ToString(),
                                                  tempNoAcctRef,   //매입헤더 입력시 결제원장 번호를 적어준다.
                                                  dr[0]["id"].ToString(),
                                                  dr[0]["noDeviceChg"].ToString(),
                                                  masDsMinus + dr[0]["amtDc"].ToString(),
                                                  masDsMinus + dr[0]["amtIncentives"].ToString(),
                                                  dr[0]["dsPrice"].ToString()};
                                    dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                    if (result != "0000")
                                    {
                                        sqlCon.Close();
                                        throw new Exception(gubun + "[SL_BUY_H]UPDATE" + msg);
                                    }

                                    // All existing detail lines of the header are deleted first.
                                    // The details that follow in this batch then rebuild the
                                    // purchase completely instead of being appended to an earlier
                                    // upload.
                                    msql = "  DELETE  FROM SL_BUY_D    WHERE  CD_STORE = @cdStore      AND  YMD_BUY  = @ymdBuy      AND  NO_BUY   = @noBuy ";
                                    saveCols = new string[] { "cdStore", "ymdBuy", "noBuy" };
                                    saveVals = new string[] { cdStore, ymdBuy, newNoBuy };
                                    dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                    if (result != "0000")
                                    {
                                        sqlCon.Close();
                                        throw new Exception(gubun + "[SL_BUY_D]DELETE" + msg);
                                    }
                                }
                                // When the header came from an order, the order records the
                                // purchase as purchase date followed by purchase number, e.g. the
                                // date then "0042". The CASE turns an empty string into NULL.
                                if (dr[0]["noOrder"].ToString() != "")
                                {
                                    // 발주자료를 갱신해준다.
                                    msql = "  UPDATE  SL_ORDER_H SET" +
                                           "           NO_BUY_REF = CASE WHEN @noBuyRef ='' THEN NULL ELSE @noBuyRef END" + "\r" +
                                           "  WHERE  CD_STORE  = @cdStore" +
                                           "    AND  YMD_ORDER = @ymdOrder" +
                                           "    AND  NO_ORDER  = @noOrder" + "\r";
                                    saveCols = new string[] { "cdStore", "ymdOrder", "noOrder", "noBuyRef" };
                                    saveVals = new string[] { cdStore,
                                                              dr[0]["ymdOrder"].ToString(),
                                                              dr[0]["noOrder"].ToString(),
                                                              ymdBuy + newNoBuy};
                                    dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                                    if (result != "0000")
                                    {
                                        sqlCon.Close();
                                        throw new Exception(gubun + "[SL_ORDER_H]UPDATE" + msg);
                                    }
                                }
                            }
                            // Set even when the header was skipped as already linked, so all
                            // remaining details of that header bypass the header block.
                            pkMaster = cdStore + ymdBuy + seq; //처리된 매입마스터만 읽는다.
                        }
                        if (masIsCuwDsMaster == "N")
                        {
                            // The quantity comes from the detail row. Zero, negative or unparsable
                            // quantities (ToInt falls back to 0) add no detail line and leave the
                            // goods master and trade history untouched.
                            int qtyBuy = basicModul.ToInt(rows["qtyBuy"], 0);
                            #region "매입 상세 DataBase Insert 부분"
                            if (qtyBuy > 0)
                            {
                                // The line sequence is MAX(SEQ)+1 within the purchase: 3 existing
                                // lines give 4, and none gives 1. The aggregate always returns one
                                // row, and it is read right before the insert on the same
                                // transaction.
                                msql = "  SELECT  ISNULL(MAX(T1.SEQ),0)+1 AS NEW_SEQ"
                                     + "    FROM  SL_BUY_D T1"
                                     + "   WHERE  T1.CD_STORE = @cdStore"
                                     + "     AND  T1.YMD_BUY  = @ymdBuy"
                                     + "     AND  T1.NO_BUY   = @noBuy";
                                saveCols = new string[] { "cdStore", "ymdBuy", "noBuy" };
                                saveVals = new string[] { rows["cdStore"].ToString(),
                                                          rows["ymdBuy"].ToString(),
                                                          newNoBuy};
                                srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기전용               
                                if (result != "0000")
                                {
                                    if (srS.IsClosed == false)
                                    {
                                        srS.Close();
                                    }
                                    sqlCon.Close();
                                    throw new Exception(gubun + msg);
                                }
                                string newSeq = "";
                                if (srS.Read())
                                {
                                    newSeq = srS["NEW_SEQ"].ToString();
                                }
                                srS.Close();

                                msql = "  INSERT  INTO SL_BUY_D           (CD_STORE,         YMD_BUY,       NO_BUY,                   CD_GOODS,           PR_BUY,           QTY_BUY,       AMT_DUTY,       AMT_TAX,                   AMT_DUTYFREE,     AMT_BOTTLE,    PR_SALE,                   AMT_INCENTIVES,   QTY_THROW,     SEQ,            NO_SPC)"
                                     + "   VALUES (@cdStore,         @ymdBuy,       @noBuy,                   @cdGoods,           @prBuy,           @qtyBuy,       @amtDuty,       @amtTax,           @amtDutyfree,     @amtBottle,    @prSale,                   @amtIncentives,   @qtyThrow,     @seq,           @noSpc) ";
                                saveCols = new string[] { "cdStore", "ymdBuy", "noBuy", "cdGoods", "prBuy", "qtyBuy", "amtDuty", "amtTax", "amtDutyfree", "amtBottle", "prSale", "amtIncentives", "qtyThrow", "seq", "noSpc" };
                                // The sign is prepended to the text of the quantity and amounts,
                                // not to the parsed qtyBuy. A kind "1" or "9" header with quantity
                                // 2 stores "-2", while unit buy and sale prices stay unsigned.
                                saveVals = new string[] { rows["cdStore"].ToString(),
                                                              rows["ymdBuy"].ToString(),
                                                              newNoBuy,
                                                              rows["cdGoods"].ToString(),
                                                              rows["prBuy"].ToString(),
                                                              masDsMinus + rows["qtyBuy"].ToString(),
                                                              masDsMinus + rows["amtDuty"].ToString(),
                                                              masDsMinus + rows["amtTax"].ToString(),
                                                              masDsMinus + rows["amtDutyFree"].ToString(),
                                                              masDsMinus + rows["amtBottle"].ToString(),
                                                              rows["prSale"].ToString(),
                                                              masDsMinus + rows["amtIncentives"].ToString(),
                                                              masDsMinus + rows["qtyThrow"].ToString(),
                                                              newSeq,
                                                              rows["noSpc"].ToString() };
                                dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                if (result != "0000")
                                {
                                    sqlCon.Close();
                                    throw new Exception(gubun + "[SL_BUY_D]INSERT" + msg);
                                }

                                //상품마스터 처리
                                if (masDsBuy == "0")
                                {
                                    // Goods master updates run only for purchase kind "0".
                                    // tempCdTrdpl carries the header supplier only for master
                                    // modes "2" and "3", the same modes for which the SQL below
                                    // writes CD_TRDPL.
                                    string tempCdTrdpl = "";
                                    if (masDsMaster == "2" || masDsMaster == "3")
                                        tempCdTrdpl = masCdTrdpl;

                                    decimal amtTempBuy = new decimal();
                                    decimal amtTempSale = new decimal();
                                    decimal amtTempSaleProfit = new decimal();
                                    // Buy and sale prices come from the detail row as decimals,
                                    // with 0 as the fallback.
                                    amtTempBuy = basicModul.ToDecimal(rows["prBuy"].ToString(), 0);    //기존원가
                                    amtTempSale = basicModul.ToDecimal(rows["prSale"].ToString(), 0);  //기존판매가
                                    // The margin is (sale − buy) / sale rounded to two places,
                                    // e.g. buy 800 and sale 1000 give 0.20. With a sale price of 0
                                    // or less the margin stays 0, so no division by zero occurs.
                                    if (amtTempSale > 0)
                                        amtTempSaleProfit = basicModul.Round(((amtTempSale - amtTempBuy) / amtTempSale), 2);

                                    // The CASE expressions select columns by master mode: '1'
                                    // writes name and prices, '2' writes only the supplier, '3'
                                    // writes both, and any other mode leaves them as they are.
                                    // YMD_BUY_FIRST is filled only while NULL, and YMD_BUY_LAST
                                    // always takes this purchase date. The update repeats for
                                    // every detail line of the header.
                                    msql = "  UPDATE  MS_GOODS SET" +
                                           "           NM_GOODS = CASE WHEN (@dsMasterTemp = '1' OR @dsMasterTemp = '3') THEN                            @nmGoods                       ELSE NM_GOODS END," + "\r" +
                                           "           CD_TRDPL = CASE WHEN (@dsMasterTemp = '2' OR @dsMasterTemp = '3') THEN                               @cdTrdplValue                        ELSE CD_TRDPL END," + "\r" +
                                           "           PR_BUY         = CASE WHEN @dsMasterTemp = '1' OR @dsMasterTemp = '3' THEN @prBuyValue ELSE PR_BUY END," + "\r" +
                                           "           PR_SALE        = CASE WHEN @dsMasterTemp = '1' OR @dsMasterTemp = '3' THEN @prSaleValue ELSE PR_SALE END," + "\r" +
                                           "           PR_SALE_PROFIT = CASE WHEN @dsMasterTemp = '1' OR @dsMasterTemp = '3' THEN @prSaleProfitValue ELSE PR_SALE_PROFIT END," + "\r" +
                                           "           YMD_BUY_FIRST  = CASE WHEN YMD_BUY_FIRST IS NULL THEN @ymdBuy ELSE YMD_BUY_FIRST END," + "\r" +
                                           "           YMD_BUY_LAST   = @ymdBuy," + "\r" +
                                           "           DT_CHANGE      = GETDATE(), " + "\r" +
                                           "           CD_SAWON_CHG   = @cdSawonChg, " + "\r" +
                                           "           PRG_CHG        = 'PDA' " + "\r" +
                                           "     WHERE  CD_STORE = @cdStore " + "\r" +
                                           "       AND  CD_GOODS = @cdGoods " + "\r";
                                    saveCols = new string[] { "cdStore", "cdGoods", "dsMasterTemp", "nmGoods", "cdTrdplValue", "prBuyValue", "prSaleValue", "prSaleProfitValue", "ymdBuy", "cdSawonChg" };
                                    saveVals = new string[] { rows["cdStore"].ToString(),
                                                                      rows["cdGoods"].ToString(),
                                                                      masDsMaster,
                                                                      rows["nmGoods"].ToString(),
                                                                      tempCdTrdpl,
                                                                      amtTempBuy.ToString(),
                                                                      amtTempSale.ToString(),
                                                                      amtTempSaleProfit.ToString(),
                                                                      rows["ymdBuy"].ToString(),
                                                                      masId
                                                           };
                                    dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                    if (result != "0000")
                                    {
                                        sqlCon.Close();
                                        throw new Exception(gubun + "[MS_GOODS]UPDATE" + msg);
                                    }
                                }

                                //최종거래내역 처리
                                if (masDsBuy == "0")
                                {
                                    // MS_GOODS_TRD keeps one last-purchase record per store,
                                    // supplier and goods. The current values are read first so
                                    // they can be shifted into the _OLD columns.
                                    msql = "  SELECT  T1.YMD_BUY,"
                                       + "           T1.PR_BUY,"
                                       + "           T1.NO_BUY_RCP"
                                       + "    FROM  MS_GOODS_TRD T1"
                                       + "   WHERE  T1.CD_STORE = @cdStore"
                                       + "     AND  T1.CD_TRDPL = @cdTrdpl"
                                       + "     AND  T1.CD_GOODS = @cdGoods";
                                    saveCols = new string[] { "cdStore", "cdTrdpl", "cdGoods" };
                                    saveVals = new string[] { rows["cdStore"].ToString(), masCdTrdpl, rows["cdGoods"].ToString() };
                                    srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기             
                                    if (result != "0000")
                                    {
                                        if (srS.IsClosed == false)
                                        {
                                            srS.Close();
                                        }
                                        sqlCon.Close();
                                        throw new Exception(gubun + msg);
                                    }

                                    // isRead chooses between updating the existing record and
                                    // inserting the first one for this supplier and goods.
                                    bool isRead = false;
                                    string msYmdBuy = "";
                                    string msPrBuy = "";
                                    string msNoBuyRcp = "";
                                    if (srS.Read())
                                    {
                                        isRead = true;

                                        msYmdBuy = srS["YMD_BUY"].ToString();
                                        msPrBuy = srS["PR_BUY"].ToString();
                                        msNoBuyRcp = srS["NO_BUY_RCP"].ToString();
                                    }
                                    srS.Close();

                                    if (isRead)
                                    {
                                        // The previous date, price and receipt move into the _OLD
                                        // columns and the new purchase takes their place. A stored
                                        // price of 900 with a new price of 950 leaves PR_BUY 950
                                        // and PR_BUY_OLD 900. NO_BUY_RCP records newNoBuy.
                                        msql = "  UPDATE  MS_GOODS_TRD SET" +
                                               "           YMD_BUY        = @ymdBuy, " +
                                               "           PR_BUY         = @prBuy, " +
                                               "           NO_BUY_RCP     = @noBuyRcp, " +
                                               "           YMD_BUY_OLD    = @ymdBuyOld, " +
                                               "           PR_BUY_OLD     = @prBuyOld, " +
                                               "           NO_BUY_RCP_OLD = @noBuyRcpOld, " +
                                               "           DT_CHANGE_BUY  = GETDATE()" + "\r" +
                                               "    WHERE  CD_STORE = @cdStore " +
                                               "      AND  CD_TRDPL = @cdTrdpl " +
                                               "      AND  CD_GOODS = @cdGoods " + "\r";
                                        saveCols = new string[] { "cdStore", "cdTrdpl", "cdGoods", "ymdBuy", "prBuy", "noBuyRcp", "ymdBuyOld", "prBuyOld", "noBuyRcpOld" };
                                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                                    masCdTrdpl,
                                                                    rows["cdGoods"].ToString(),
                                                                    rows["ymdBuy"].ToString(),
                                                                    rows["prBuy"].ToString(),
                                                                    newNoBuy,
                                                                    msYmdBuy,
                                                                    msPrBuy,
                                                                    msNoBuyRcp};
                                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                        if (result != "0000")
                                        {
                                            sqlCon.Close();
                                            throw new Exception(gubun + "[MS_GOODS_TRD]UPDATE" + msg);
                                        }
                                    }
                                    else
                                    {
                                        // A first purchase for the supplier and goods starts with
                                        // empty old date and receipt and an old price of "0".
                                        msql = "  INSERT  INTO MS_GOODS_TRD          (CD_STORE,       CD_TRDPL,         CD_GOODS,        YMD_BUY,            PR_BUY,         NO_BUY_RCP,       YMD_BUY_OLD,     PR_BUY_OLD,           NO_BUY_RCP_OLD, DT_CHANGE_BUY)"
                                             + "   VALUES (@cdStore,       @cdTrdpl,         @cdGoods,        @ymdBuy,           @prBuy,         @noBuyRcp,        @ymdBuyOld,      @prBuyOld,           @noBuyRcpOld,   GETDATE()) ";
                                        saveCols = new string[] { "cdStore", "cdTrdpl", "cdGoods", "ymdBuy", "prBuy", "noBuyRcp", "ymdBuyOld", "prBuyOld", "noBuyRcpOld" };
                                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                                      masCdTrdpl,
                                                                      rows["cdGoods"].ToString(),
                                                                      rows["ymdBuy"].ToString(),
                                                                      rows["prBuy"].ToString(),
                                                                      newNoBuy,
                                                                      "",
                                                                      "0",
                                                                      ""};
                                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                        if (result != "0000")
                                        {
                                            sqlCon.Close();
                                            throw new Exception(gubun + "[MS_GOODS_TRD]INSERT" + msg);
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    else if (gubun == "[SALE_H]")
                    {
                        #region "매출마스터는 실사도중에 입력자료 불가"
                        //new version : 매출마스터는 실사도중에 입력자료 불가
                        string silsaResult = checkSilsa(sqlCon, sqlTran, gubun, cdStore);
                        // Works like the purchase check: a non-empty checkSilsa result sets
                        // tempError and breaks out of the loop, and sale headers are written later
                        // by the [SALE_D] branch.
                        if (silsaResult != "")
                        {
                            tempError = "실사도중에는 판매를 저장 할 수 없습니다.[DATA_SKIP]";
                            break;
                        }
                        #endregion
                    }
                    else if (gubun == "[SALE_D]")
                    {
                        // Sale details mirror the purchase flow. The first detail of each receipt
                        // writes a new SL_SALE_H row and member visit data. Every detail then
                        // writes an SL_SALE_D line and, for 6-character member codes, last-sale
                        // trade history.
                        SqlDataReader srS = null;
                        // As for purchases, the closed-month check runs for every detail with the
                        // year-month part of ymdSale.
                        string ymOccur = basicModul.ToSubstring(rows["ymdSale"].ToString(), 0, 6);
                        checkCloseMonth(sqlCon, sqlTran, gubun, ymOccur, rows);     //닫힌 결산월이면 예외처리한다.

                        string cdStore = rows["cdStore"].ToString();
                        string ymdSale = rows["ymdSale"].ToString();
                        string noPos = rows["noPos"].ToString();
                        string noSeq = rows["noSeq"].ToString();

                        string cdMember = "";
                        string cdTrdplSale = "";

                        // The sale key includes the POS number, so the same sequence on two POS
                        // devices counts as two receipts. Details of one receipt must be
                        // consecutive.
                        if (pkMaster != cdStore + ymdSale + noPos + noSeq)
                        {
                            DataRow[] dr = masterDataTable.Select("cdStore = '" + cdStore.Replace("'", "''") + "' AND ymdSale = '" + ymdSale.Replace("'", "''") + "' AND noPos = '" + noPos.Replace("'", "''") + "' AND noSeq = '" + noSeq.Replace("'", "''") + "'");
                            if (dr.Length == 0)
                            {
                                throw new Exception(gubun + "판매마스터 정보가 없습니다." + ymdSale + "-" + noPos + "-" + noSeq);
                            }
                            // masCdTrdpl is reused here to hold the sale header's member code. The
                            // trade-history step below tests its length.
                            masCdTrdpl = dr[0]["cdMember"].ToString();
                            // The sign comes from the dsSale of the first detail row of each
                            // receipt, not from the header. "B" prepends "-" to amounts for that
                            // detail and all later details of the receipt.
                            masDsMinus = (rows["dsSale"].ToString() == "B") ? "-" : ""; //반품여부

                            // 새로운 판매헤더 정보 가져오기
                            msql = "  SELECT  REPLICATE('0', 4-DATALENGTH(CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_RCP),0)+1))) + CONVERT(VARCHAR(4), ISNULL(MAX(T1.NO_RCP),0)+1) AS NEW_NO_RCP"
                                 + "    FROM  SL_SALE_H T1"
                                 + "   WHERE  T1.CD_STORE = @cdStore"
                                 + "     AND  T1.YMD_SALE = @ymdSale"
                                 + "     AND  T1.NO_POS   = @noPos";
                            // The receipt number is MAX(NO_RCP)+1 per store, date and POS, padded
                            // to four digits; 12 gives '0013'. It is kept in newNoBuy and shared
                            // by all details of the receipt, while the PDA's noSeq only groups
                            // details and is not stored.
                            saveCols = new string[] { "cdStore", "ymdSale", "noPos" };
                            saveVals = new string[] { cdStore, ymdSale, noPos };
                            srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기
                            if (result != "0000")
                            {
                                if (srS.IsClosed == false)
                                {
                                    srS.Close();
                                }
                                sqlCon.Close();
                                throw new Exception(gubun + msg);
                            }
                            if (srS.Read())
                            {
                                newNoBuy = srS["NEW_NO_RCP"].ToString();
                            }
                            srS.Close();

                            // 판매헤더 입력
                            msql = "  INSERT  INTO SL_SALE_H          (CD_STORE,            YMD_SALE,           NO_POS,             NO_RCP,            DS_SALE,             AMT_SALE,           AMT_BUY,            AMT_CASH,            AMT_CHECK,           AMT_CASHRCP,        AMT_CARD,           AMT_TRUST,            AMT_GIFT,            AMT_OKC,            AMT_TMONEY,            DC_SPC,              DC_GOODS,           DC_COUPON,          DC_CMS,            DC_MEMBER,           DC_RECEIPT,         DC_ENURI,           DC_CUT,            DC_POINT,            AMT_DUTY,           AMT_DUTYFREE,            AMT_TAX,             AMT_BOTTLE,         NO_DELIVERY,        NO_RCP_ORG,            CD_MEMBER,           PNT_OCCUR,          PNT_USE,            CD_AGE,            NO_OKC,              AMT_OKC_SAVE,       OKC_OCCUR,            NO_OKC_APPROVAL,     YMD_OKC_APPROVAL,   CD_GROUPEVENT,      NO_CLOSE,            CD_SAWON,            DT_SALE,            DT_CHANGE,          DS_TRANS,            TRANS_TYPE,          CD_TRDPL_SALE,      TRUST_SIGN_IMAGE)"
                                + "   VALUES (@cdStore,            @ymdSale,           @noPos,             @noRcp,           @dsSale,             @amtSale,           @amtBuy,            @amtCash,           0,                   @amtCashRcp,        @amtCard,           @amtTrust,           0,                   0,                  0,           @dcSpc,              @dcGoods,           0,                  0,           @dcMember,           @dcReceipt,         0,                  @dcCut,           0,                   @amtDuty,           @amtDutyFree,           @amtTax,             @amtBottle,         '',                 '',           @cdMember,           0,                  0,                  '',           '',                  0,                  0,           '',                  '',                 '',                 '',           @cdSawon,            @dtSale,            @dtChange,          0,           0,                   @cdTrdplSale,       @trustSignImage) ";
                            // The member code is split by length. A 10-character code goes to
                            // CD_MEMBER, a 6-character code goes to CD_TRDPL_SALE, and any other
                            // length stores neither. Both temporaries are reset for each detail
                            // row, so on later details of the same receipt cdMember is always
                            // empty.
                            if (dr[0]["cdMember"].ToString().Length == 10)
                                cdMember = dr[0]["cdMember"].ToString();
                            else if (dr[0]["cdMember"].ToString().Length == 6)
                                cdTrdplSale = dr[0]["cdMember"].ToString();
                            // One entry is written as "trustSignImage:image" and is passed to
                            // dbTools in that form, paired with the header's signImage text.
                            // cdMember and cdTrdplSale come from the length split above, so at
                            // most one of them is non-empty.
                            saveCols = new string[] { "cdStore", "ymdSale", "noPos", "noRcp", "dsSale", "amtSale", "amtBuy", "amtCash", "amtCashRcp", "amtCard", "amtTrust", "dcSpc", "dcGoods", "dcMember", "dcReceipt", "dcCut", "amtDuty", "amtDutyFree", "amtTax", "amtBottle", "cdMember", "cdSawon", "dtSale", "dtChange", "cdTrdplSale", "trustSignImage:image" };
                            saveVals = new string[] { cdStore,
                                                              ymdSale,
                                                              noPos,
                                                              newNoBuy,
                                                              dr[0]["dsSale"].ToString(),
                                                              masDsMinus + dr[0]["amtSale"].ToString(),
                                                              masDsMinus + dr[0]["amtBuy"].ToString(),
                                                              masDsMinus + dr[0]["amtCash"].ToString(),
                                                              masDsMinus + dr[0]["amtCashRcp"].ToString(),
                                                              masDsMinus + dr[0]["amtCard"].ToString(),
                                                              masDsMinus + dr[0]["amtTrust"].ToString(),
                                                              masDsMinus + dr[0]["dcSpc"].ToString(),
                                                              masDsMinus + dr[0]["dcGoods"].ToString(),
                                                              dr[0]["dcMember"].ToString(),
                                                              masDsMinus + dr[0]["dcReceipt"].ToString(),
                                                              masDsMinus + dr[0]["dcCut"].ToString(),
                                                              masDsMinus + dr[0]["amtDuty"].ToString(),
                                                              masDsMinus + dr[0]["amtDutyFree"].ToString(),
                                                              masDsMinus + dr[0]["amtTax"].ToString(),
                                                              masDsMinus + dr[0]["amtBottle"].ToString(),
                                                              cdMember, 
                                                              dr[0]["cdSawon"].ToString(),
                                                              dr[0]["dtSale"].ToString(),
                                                              dr[0]["dtChange"].ToString(),
                                                              cdTrdplSale,
                                                              dr[0]["signImage"].ToString()
                                                   }; //크기10자리이면 무조건 회원카드번호,지류회원에서 사용
                            dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                            if (result != "0000")
                            {
                                sqlCon.Close();
                                throw new Exception(gubun + msg);
                            }

                            // Member statistics change only when the header's dsSale is not "V"
                            // and its member code is non-empty, whatever its length. The visit
                            // count rises by one and AMT_SALE grows by the signed sale amount, so
                            // a "B" receipt lowers it. YMD_VISIT takes the date part of dtSale
                            // with hyphens removed, e.g. yyyy-MM-dd becomes yyyyMMdd.
                            if (dr[0]["dsSale"].ToString() != "V") //정상거래일 경우
                            {
                                if (dr[0]["cdMember"].ToString() != "") //회원카드 번호가 있을 경우
                                {
                                    //회원마스터 방문참여 갱신
                                    msql = "  UPDATE  MS_MEMBER SET" +
                                           "           CNT_VISIT = CNT_VISIT + 1," +
                                           "           AMT_SALE  = AMT_SALE + @amtSale," +
                                           "           YMD_VISIT = @ymdVisit" + "\r" +
                                           "    WHERE  CD_STORE  = @cdStore" +
                                           "      AND  CD_MEMBER = @cdMember" + "\r";
                                    saveCols = new string[] { "cdStore", "cdMember", "amtSale", "ymdVisit" };
                                    saveVals = new string[] { cdStore,
                                                              dr[0]["cdMember"].ToString(),
                                                              masDsMinus + dr[0]["amtSale"].ToString(),
                                                              basicModul.ToSubstring(dr[0]["dtSale"].ToString(),0,10).Replace("-","")
                                    };
                                    dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                    if (result != "0000")
                                    {
                                        sqlCon.Close();
                                        throw new Exception(gubun + msg);
                                    }
                                }
                            }
                            // Recorded after the header is written, so later details of the same
                            // receipt skip the header block and reuse newNoBuy and masDsMinus.
                            pkMaster = cdStore + ymdSale + noPos + noSeq; //처리된 판매마스터만 읽는다.
                        }

                        // Detail lines use the PDA's own seq and the receipt number allocated
                        // above. The coupon, CMS, enuri, point, fee and MODIFY columns are always
                        // written as zero or empty.
                        msql = "  INSERT  INTO SL_SALE_D           (CD_STORE,     YMD_SALE,       NO_POS,         NO_RCP,             SEQ,          DS_SALE,        CD_GOODS,                  QTY_SALE,     PR_SALE,      AMT_BUY,        DC_SPC,             DC_GOODS,     DC_COUPON,      CD_COUPON,      DC_CMS,             CD_CMS,       DC_MEMBER,      DC_RECEIPT,     DC_ENURI,             DC_CUT,       DC_POINT,       DS_TAX,             AMT_VAT,      AMT_BOTTLE,     MODIFY,         AMT_FEE,             CD_POSITION,  QTY_COUPON,     QTY_CMS,        NO_SPC,                   QTY_SPC)   "
                             + "    VALUES (@cdStore,     @ymdSale,       @noPos,         @noRcp,            @seq,         @dsSale,        @cdGoods,           @qtySale,     @prSale,        @amtBuy,        @dcSpc,            @dcGoods,     0,              '',             0,            '',           @dcMember,      @dcReceipt,     0,            @dcCut,       0,              @dsTax,            @amtVat,      @amtBottle,     '',             0,            @cdPosition,  0,              0,              @noSpc,            @qtySpc)  ";
                        saveCols = new string[] { "cdStore", "ymdSale", "noPos", "noRcp", "seq", "dsSale", "cdGoods", "qtySale", "prSale", "amtBuy", "dcSpc", "dcGoods", "dcMember", "dcReceipt", "dcCut", "dsTax", "amtVat", "amtBottle", "cdPosition", "noSpc", "qtySpc" };
                        saveVals = new string[] { cdStore,
                                                          ymdSale,
                                                          noPos,
                                                          newNoBuy,
                                                          rows["seq"].ToString(),
                                                          rows["dsSale"].ToString(),
                                                          rows["cdGoods"].ToString(),
                                                          masDsMinus + rows["qtySale"].ToString(),
                                                          rows["prSale"].ToString(),
                                                          masDsMinus + rows["amtBuy"].ToString(),
                                                          masDsMinus + rows["dcSpc"].ToString(),
                                                          masDsMinus + rows["dcGoods"].ToString(),
                                                          masDsMinus + rows["dcMember"].ToString(),
                                                          masDsMinus + rows["dcReceipt"].ToString(),
                                                          rows["dcCut"].ToString(),
                                                          rows["dsTax"].ToString(),
                                                          masDsMinus + rows["amtVat"].ToString(),
                                                          masDsMinus + rows["amtBottle"].ToString(),
                                                          rows["cdPosition"].ToString(),
                                                          rows["noSpc"].ToString(), //판매상세만 존재
                                                          masDsMinus + rows["qtySpc"].ToString() }; //판매상세만 존재
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }

                        // The trade history is written only for a 6-character (paper) member code.
                        if (rows["dsSale"].ToString() == "S" && masCdTrdpl.Length == 6) //판매가 S[판매일때만], 지류회원카드일경우[지류만 거래실적입력]
                        {
                            // Uses the same read-then-shift pattern as purchases, on the sale
                            // columns of MS_GOODS_TRD. The key is store, the member code held in
                            // masCdTrdpl, and goods, and it runs for every qualifying detail line.
                            msql = "  SELECT  T1.YMD_SALE,"
                               + "           T1.PR_SALE,"
                               + "           T1.NO_SALE_RCP"
                               + "    FROM  MS_GOODS_TRD T1"
                               + "   WHERE  T1.CD_STORE = @cdStore"
                               + "     AND  T1.CD_TRDPL = @cdTrdpl"
                               + "     AND  T1.CD_GOODS = @cdGoods";
                            saveCols = new string[] { "cdStore", "cdTrdpl", "cdGoods" };
                            saveVals = new string[] { rows["cdStore"].ToString(), masCdTrdpl, rows["cdGoods"].ToString() };
                            srS = dbTools.DBExecuteDataReaderTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //읽기             
                            if (result != "0000")
                            {
                                if (srS.IsClosed == false)
                                {
                                    srS.Close();
                                }
                                sqlCon.Close();
                                throw new Exception(gubun + msg);
                            }

                            // isRead chooses between shifting the existing sale record and
                            // inserting the first one.
                            bool isRead = false;
                            string msYmdSale = "";
                            string msPrSale = "";
                            string msNoSaleRcp = "";
                            if (srS.Read())
                            {
                                isRead = true;
                                msYmdSale = srS["YMD_SALE"].ToString();
                                msPrSale = srS["PR_SALE"].ToString();
                                msNoSaleRcp = srS["NO_SALE_RCP"].ToString();
                            }
                            srS.Close();

                            if (isRead)
                            {
                                // The old sale values shift into the _OLD columns. A stored
                                // PR_SALE of 1200 with a new 1100 leaves PR_SALE 1100 and
                                // PR_SALE_OLD 1200. NO_SALE_RCP records the receipt number.
                                msql = "  UPDATE  MS_GOODS_TRD SET" +
                                       "           YMD_SALE        = @ymdSale, " +
                                       "           PR_SALE         = @prSale, " +
                                       "           NO_SALE_RCP     = @noSaleRcp, " +
                                       "           YMD_SALE_OLD    = @ymdSaleOld, " +
                                       "           PR_SALE_OLD     = @prSaleOld, " +
                                       "           NO_SALE_RCP_OLD = @noSaleRcpOld, " +
                                       "           DT_CHANGE_SALE  = GETDATE()" + "\r" +
                                       "    WHERE  CD_STORE = @cdStore " +
                                       "      AND  CD_TRDPL = @cdTrdpl " +
                                       "      AND  CD_GOODS = @cdGoods " + "\r";
                                saveCols = new string[] { "cdStore", "cdTrdpl", "cdGoods", "ymdSale", "prSale", "noSaleRcp", "ymdSaleOld", "prSaleOld", "noSaleRcpOld" };
                                saveVals = new string[] { rows["cdStore"].ToString(),
                                                            masCdTrdpl,
                                                            rows["cdGoods"].ToString(),
                                                            rows["ymdSale"].ToString(),
                                                            rows["prSale"].ToString(),
                                                            newNoBuy,
                                                            msYmdSale,
                                                            msPrSale,
                                                            msNoSaleRcp};
                                dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                if (result != "0000")
                                {
                                    sqlCon.Close();
                                    throw new Exception(gubun + "[MS_GOODS_TRD]UPDATE" + msg);
                                }
                            }
                            else
                            {
                                // The first sale record for this member code and goods starts with
                                // empty old date and receipt and an old price of "0".
                                msql = "  INSERT  INTO MS_GOODS_TRD          (CD_STORE,        CD_TRDPL,         CD_GOODS,        YMD_SALE,            PR_SALE,         NO_SALE_RCP,      YMD_SALE_OLD,    PR_SALE_OLD,           NO_SALE_RCP_OLD, DT_CHANGE_SALE)"
                                     + "   VALUES (@cdStore,        @cdTrdpl,         @cdGoods,        @ymdSale,           @prSale,         @noSaleRcp,       @ymdSaleOld,     @prSaleOld,           @noSaleRcpOld,   GETDATE()) ";
                                saveCols = new string[] { "cdStore", "cdTrdpl", "cdGoods", "ymdSale", "prSale", "noSaleRcp", "ymdSaleOld", "prSaleOld", "noSaleRcpOld" };
                                saveVals = new string[] { rows["cdStore"].ToString(),
                                                                masCdTrdpl,
                                                                rows["cdGoods"].ToString(),
                                                                rows["ymdSale"].ToString(),
                                                                rows["prSale"].ToString(),
                                                                newNoBuy,
                                                                "",
                                                                "0",
                                                                ""};
                                dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장시키고
                                if (result != "0000")
                                {
                                    sqlCon.Close();
                                    throw new Exception(gubun + "[MS_GOODS_TRD]INSERT" + msg);
                                }
                            }
                        }
                    }
                    else if (gubun == "[BOXGOODS]")
                    {
                        // Links a box item to its single item. The row matched is the MS_GOODS
                        // entry whose code equals the row's cdBoxGoods; its CD_GOODS_T becomes the
                        // row's cdGoods and QTY_NEPUM takes qtyNepum.
                        msql = "  UPDATE  MS_GOODS SET" +
                               "           CD_GOODS_T = @cdGoodsT,      " +
                               "           QTY_NEPUM = @qtyNepum,       " +
                               "           CD_SAWON_CHG = @cdSawonChg,  " +
                               "           DT_CHANGE = @dtChange,       " +
                               "           PRG_CHG = 'PDA'              " +
                               "    WHERE  CD_STORE = @cdStore          " +
                               "      AND  CD_GOODS = @cdGoods          " + "\r";
                        saveCols = new string[] { "cdStore", "cdGoods", "cdGoodsT", "qtyNepum", "cdSawonChg", "dtChange" };
                        // Order matters: the second value (cdBoxGoods) binds to the WHERE code and
                        // the third (cdGoods) to CD_GOODS_T.
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["cdBoxGoods"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  rows["qtyNepum"].ToString(),
                                                  rows["id"].ToString(),
                                                  basicModul.ToDateString(rows["updateSysDate"], "YYYY-MM-DD HH:MM")};
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                    }
                    else if (gubun == "[SPC]")
                    {
                        // Queues a price label. Any pending DS_SPC '0' entry for the store and
                        // goods is deleted and one new row inserted, with QTY_PRINT '0' and the
                        // sale price defaulting to 0 through isnull.
                        msql = "  DELETE FROM MS_SPC_TEMP WHERE CD_STORE = @cdStore AND DS_SPC = '0' AND CD_GOODS = @cdGoods";
                        saveCols = new string[] { "cdStore", "cdGoods" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["cdGoods"].ToString()};
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }

                        msql = "  INSERT  INTO MS_SPC_TEMP          (CD_STORE,            DS_SPC,            CD_GOODS,        QTY_PRINT,           PR_SALE,             NO_DEVICE_CHG,     CD_SAWON,        DT_CREATE)" +
                               "   VALUES (@cdStore,            '0',               @cdGoods,        '0',           isnull(@prSale,0),   @noDeviceChg,      @cdSawon,        @dtCreate) ";
                        saveCols = new string[] { "cdStore", "cdGoods", "prSale", "noDeviceChg", "cdSawon", "dtCreate" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  rows["prSale"].ToString(),
                                                  rows["noDeviceChg"].ToString(),
                                                  rows["id"].ToString(),
                                                  basicModul.ToDateString(rows["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS") };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                    }
                    else if (gubun == "[BARCODE]")
                    {
                        // The template code is parsed with ToInt (fallback 0) and turned back into
                        // text, so a zero-padded code such as "007" becomes "7". The same value
                        // feeds both the delete and the insert.
                        templateNo = basicModul.ToInt(rows["cdTemplate"].ToString(), 0).ToString();
                        // The print queue key is store, print kind, template, employee, insert
                        // date and goods. Deleting it first means a resend replaces the queued
                        // quantity instead of adding a second row.
                        msql = "  DELETE FROM MS_PRINT_TEMP WHERE CD_STORE = @cdStore AND DS_PRINT = @dsPrint AND CD_TEMPLATE = @cdTemplate AND CD_SAWON = @cdSawon AND YMD_INSERT = @ymdInsert AND CD_GOODS = @cdGoods";
                        saveCols = new string[] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["dsPrint"].ToString(),
                                                  templateNo,
                                                  rows["id"].ToString(),
                                                  rows["ymdInsert"].ToString(),
                                                  rows["cdGoods"].ToString() };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }

                        msql = "  INSERT  INTO MS_PRINT_TEMP          (CD_STORE,        DS_PRINT,               CD_TEMPLATE,    CD_SAWON,           YMD_INSERT,             CD_GOODS,        QTY_PRINT,              DT_CREATE,      NO_DEVICE_CHG)" +
                               "   VALUES (@cdStore,        @dsPrint,               @cdTemplate,    @cdSawon,           @ymdInsert,           @cdGoods,        isnull(@qtyPrint,0),    @dtCreate,      @noDeviceChg) ";
                        saveCols = new string[] { "cdStore", "dsPrint", "cdTemplate", "cdSawon", "ymdInsert", "cdGoods", "qtyPrint", "dtCreate", "noDeviceChg" };
                        saveVals = new string[] { rows["cdStore"].ToString(),
                                                  rows["dsPrint"].ToString(),
                                                  templateNo,
                                                  rows["id"].ToString(),
                                                  rows["ymdInsert"].ToString(),
                                                  rows["cdGoods"].ToString(),
                                                  rows["qtyPrint"].ToString(),
                                                  basicModul.ToDateString(rows["updateSysDate"].ToString().PadRight(14, '0'), "YYYY-MM-DD HH:MM:SS"),
                                                  rows["noDeviceChg"].ToString() };
                        dbTools.DBExecuteSQLTrans(msql, saveCols, saveVals, sqlCon, sqlTran, ref result, ref msg); //저장
                        if (result != "0000")
                        {
                            sqlCon.Close();
                            throw new Exception(gubun + msg);
                        }
                    }
                }
                // Reached when the loop finishes or a break stops it. Rows written before a
                // [SILSA], [BUY_H] or [SALE_H] stop are therefore committed.
                sqlTran.Commit(); //commit(안전)
                // The connection closes only after the commit. Every batch that gets here is
                // followed by the sendData reply, including one cut short with tempError set.
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                // Result-code failures close the connection before throwing, so the transaction's
                // Connection is null and Rollback is not called; nothing of theirs is committed,
                // because Commit was never reached. Throws that leave the connection open, such as
                // a missing header, are rolled back here.
                if (sqlTran.Connection != null) sqlTran.Rollback();
                sqlCon.Close();
                // The error is logged under the same tag prefix as the start-of-batch count. The
                // rethrow keeps only the message, and sendData is skipped.
                expression("전문" + gubun, noPda, "[업로드DB에러]" + ex.Message);
                throw new Exception(ex.Message);
            }
            //--------------------------------- TRN END --------------------------------//
            //--------------------------------- END TRANSACTION ---------------------------------//
            sendData(gubun + dbRowIndex.ToString()); //롤백시에는 이 부분은 무시된다.(AC0100 or AC0200)
        }
    }
}
