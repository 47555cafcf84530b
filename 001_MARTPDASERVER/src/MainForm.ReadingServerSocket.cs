/*
 * Runs the receive loop for one connected device, reading UTF-16 messages and replying through
 * sendData. Uploads may be joined from several reads, must carry start and end parity markers, and
 * are routed by bracketed tag: a ROWCOUNT header builds an empty DataTable for that kind, then
 * ‡/†-separated row chunks are appended and the next offset requested until parseDB takes the
 * table. Downloads send [KEY=value] filters to a query method, then ask for rows by offset through
 * sendRow. All steps share form fields such as dataTable, dbRowIndex and rowStringLength, so a
 * header must precede its data. On disconnect the device's HTSocketHolder entry goes to
 * StopTheThread.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Timers;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Threading;

namespace MART_PDA_SERVER
{
    partial class MainForm
    {
        /// <summary>
        /// PDA 입고
        /// </summary>
        #region [readingServerSocket() - PDA소켓 읽기 - 입고(inputGoods)]
        public void ReadingServerSocket()
        {
            // The accepted socket is copied into a local once at entry, so this loop keeps working
            // on the same connection for its whole life. The cleanup after the loop also looks for
            // this same local object in HTSocketHolder.
            Socket acceptSocket = TCPListnerAcceptSocket;
            // Each pass handles one message: read it, join any further pieces, decode, dispatch on
            // its tags and reply. The loop ends through the break on a zero-length read, or
            // through the break in the catch once the socket reports it is no longer connected.
            while (true)
            {
                try
                {
                    // Connected reflects the state as of the last socket operation; while it reads
                    // false the pass goes round again without calling Receive.
                    if (acceptSocket.Connected == false) continue;

                    // A new zero-filled 8192-byte array is made for every message, so bytes from
                    // an earlier, longer message cannot carry into this one. Any unused tail
                    // decodes to NUL characters, which are stripped further down.
                    byte[] buffer = new byte[8192];
                    // Receive blocks until the device sends something and returns how many bytes
                    // it copied. A return of 0 means the peer closed its side, which the
                    // else-break further down turns into the end of the loop. The flags value 0 is
                    // SocketFlags.None.
                    int length = acceptSocket.Receive(buffer, buffer.Length, 0);
                    // 8192바이트를 넘는 업로드 전문은 나뉘어 오므로, 끝 패리티가 올 때까지 1초 안에 오는 다음 조각을 이어 받는다.
                    while (Encoding.Unicode.GetString(buffer, 0, length).IndexOf("[UPLOAD]") >= 0 && !Encoding.Unicode.GetString(buffer, 0, length).EndsWith(parityStringEnd, StringComparison.Ordinal)
                           && acceptSocket.Poll(1000000, SelectMode.SelectRead) && acceptSocket.Available > 0)
                    {
                        // The buffer is grown to exactly what is held so far plus what the socket
                        // reports as waiting. Example: 8192 bytes held and 3000 available give an
                        // array of 11192 bytes, and the next Receive writes from offset 8192 to
                        // its end.
                        Array.Resize(ref buffer, length + acceptSocket.Available);
                        // Receive may return fewer bytes than Available promised; length grows
                        // only by what was really read, and because the loop test decodes just the
                        // first length bytes, the next resize starts from the true count. Poll
                        // waits up to 1,000,000 microseconds, one second; if nothing more arrives
                        // in that time the loop stops and the partial text meets the end-marker
                        // check below, which asks for a resend.
                        length += acceptSocket.Receive(buffer, length, buffer.Length - length, 0);
                    }
                    // Any positive length is treated as a complete message from here on. A zero
                    // length means the device closed the connection; the matching else breaks out
                    // of the loop and leads to the slot cleanup after it.
                    if (length > 0)
                    {
                        // S is the working copy of the message and is stripped tag by tag as it
                        // passes the checks below. gubun holds the tag of the kind being handled,
                        // so replies such as [ORDER]20 and the later parseDB or sendRow call can
                        // name it.
                        string S = null;
                        string gubun = "";

                        // Encoding 클래스를 이용해 보낸 메세지를 유니코드로 인코딩한후  string타입으로 변환해서
                        //S에 담기 
                        S = Encoding.Unicode.GetString(buffer);
                        //null 빼기
                        S = S.Replace("\0", "");
                        // The decode above reads the whole array rather than only length bytes, so
                        // the zero padding behind a short message turns into NUL characters, which
                        // the Replace removes. The online or offline state is then stored in the
                        // shared dsline field, defaulting to [OFFLINE] whenever [ONLINE] is absent
                        // from the text.
                        if (S.IndexOf("[ONLINE]") >= 0) dsline = "[ONLINE]"; else dsline = "[OFFLINE]";
                        // Removing the tag keeps it out of the dispatch tests and out of the field
                        // splits. When neither tag was present, this looks for [OFFLINE], finds
                        // nothing and leaves S as it was.
                        S = S.Replace(dsline, "");

                        // Upload messages bring table rows from the device to the server. After
                        // [UPLOAD] is removed they must begin with parityStringStart and end with
                        // parityStringEnd; download requests further down get no such check.
                        if (S.IndexOf("[UPLOAD]") >= 0)
                        {
                            // The tag is removed before the marker checks so that the first and
                            // last characters of S are the markers themselves and not part of the
                            // tag.
                            S = S.Replace("[UPLOAD]", "");

                            // The first character, taken through basicModul.ToSubstring at
                            // position 0 with length 1, must equal the start marker. Otherwise the
                            // message is dropped without any reply, so the device hears nothing
                            // back for it.
                            if (basicModul.ToSubstring(S, 0, 1) != parityStringStart) continue;
                            
                            // A missing end marker means the text is incomplete, for example when
                            // the one-second Poll above ran out before the last piece came. The
                            // server then waits, asks for the same message again with [RESEND] and
                            // logs the beginning of what it got, under the device number, before
                            // skipping the rest of the pass.
                            if (basicModul.ToSubstring(S, (S.Length) - 1, 1) != parityStringEnd)
                            {
                                Thread.Sleep(1000);      //  1초대기
                                sendData("[RESEND]"); //  1초대기 후 재전송 요청
                                // Math.Min keeps Substring within range: a 30-character S is
                                // logged whole, while a 500-character S is logged as its first 50
                                // characters.
                                basicModul.LogSave("[RESEND]" + S.Substring(0, Math.Min(50, S.Length)), @".\LOG_DATA\", noPda);
                                continue;
                            }

                            // Replace removes every occurrence of each marker, not just the outer
                            // two, so any marker character inside the payload is removed along
                            // with them. What is left is the kind tag plus either a count or row
                            // data.
                            S = S.Replace(parityStringStart, "").Replace(parityStringEnd, "");

                            #region [PDA 업로드 시작 송수신]
                            //PDA 시작 송신 [START]
                            if (S.Trim().IndexOf("[START]") >= 0)
                            {
                                // Each branch below is picked by a substring test on the trimmed
                                // text, tried in this order, so the first tag found wins wherever
                                // it sits in the message. The start reply hands the device the
                                // server clock as a 14-digit string of year, month, day, hour,
                                // minute and second.
                                sendData("[DATETIME]" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // The one-second pause falls after the reply has gone to sendData
                                // and before the event is reported, and this thread reads nothing
                                // else from the device during it.
                                Thread.Sleep(1000);
                                // expression is given the tag, the device number noPda and a short
                                // text; the same three-argument call reports counts, the end of a
                                // session and errors throughout this method.
                                expression("[START]", noPda, "[업로드]시작");
                            }
                            #endregion
                            #region [PDA 입고 - 기초물품 - inputGoods 수신]
                            //PDA 입고 - 기초물품 - inputGoods 송수신 [INPUTGOODS] - DB insert
                            else if (S.Trim().IndexOf("[INPUTGOODS]") >= 0)
                            {
                                // From here every upload kind shares one two-step exchange. A
                                // message containing ROWCOUNT=N builds an empty table with this
                                // kind's columns, sets the total and asks for rows from offset 0.
                                // Each later chunk is appended to the table, and the offset is
                                // advanced until it reaches N, at which point parseDB takes over.
                                // The tag is removed everywhere in S, leaving only the count or
                                // the rows.
                                gubun = "[INPUTGOODS]"; S = S.Replace(gubun, "");
                                // Any message of this kind that contains the word ROWCOUNT
                                // anywhere is taken as a new header, which throws away whatever
                                // rows were collected so far for the kind.
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    // Removing the prefix leaves only the number, e.g. ROWCOUNT=45
                                    // becomes 45, which basicModul.ToInt turns into the total the
                                    // offset has to reach before parseDB is called.
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // This kind has 13 columns, all added without a type and
                                    // therefore holding strings. Incoming fields are placed by
                                    // position, so the device's field order must match the order
                                    // the columns are added in here.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("spec");
                                    dataTable.Columns.Add("prBuy");
                                    dataTable.Columns.Add("prSale");
                                    dataTable.Columns.Add("prSaleProfit");
                                    dataTable.Columns.Add("dsTax");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("updateSysDate");
                                    dataTable.Columns.Add("cdPosition");
                                    dataTable.Columns.Add("cdTrdpl");
                                    dataTable.Columns.Add("cdClass");

                                    // dbRowIndex is the offset of the next row the server expects.
                                    // It, dbRowLength, rowStringLength and the tables are
                                    // form-level fields shared by every kind, so the state holds
                                    // one transfer at a time and a new header of any kind replaces
                                    // the one in progress.
                                    dbRowIndex = 0;

                                    // The reply is the tag followed by the offset, here
                                    // [INPUTGOODS]0, telling the device to start sending rows from
                                    // the first one.
                                    sendData(gubun + dbRowIndex.ToString());
                                    // The count shown is the parsed total, reported before any
                                    // rows have arrived.
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // Chunks are taken only while the offset is below the total.
                                    // With ROWCOUNT=0 the test is 0 <= -1, which fails, so every
                                    // chunk is ignored and parseDB is never reached for that kind
                                    // in this method.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        // Rows are split on ‡ and fields on †. A trailing ‡ leaves
                                        // an empty last piece, which still becomes a row whose
                                        // first column is an empty string and whose other columns
                                        // stay null.
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            // Field i goes into column i. A row with fewer fields
                                            // than columns leaves the remaining columns null; a
                                            // row with more fields makes the indexer throw, which
                                            // lands in the catch at the bottom and sends [ERROR]
                                            // to the device.
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                // Each value is stored as the raw text the device
                                                // sent; no trimming or number conversion happens for
                                                // these string columns.
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // The offset advances by rowStringLength, a shared field,
                                        // and not by the number of rows actually split out of this
                                        // chunk. Within this method only SALE_H, SALE_D, BOXGOODS
                                        // and the catch block set that value, so this kind uses
                                        // whatever step was stored last.
                                        dbRowIndex += rowStringLength;
                                        // Clamping keeps the offset from passing the total.
                                        // Example: a total of 45 with a step of 20 gives 20, then
                                        // 40, then 60, which is clamped to 45 so the equality test
                                        // below succeeds.
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        // Reaching the total hands the finished table to parseDB,
                                        // with the tag telling it which kind the table holds.
                                        // Otherwise the server asks for the next chunk.
                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            // The reply names the new offset, e.g. [INPUTGOODS]20
                                            // after the first chunk when the step is 20, and the
                                            // device's next chunk is expected to start at that
                                            // row.
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 입고 - 발주 ORDER 수신]
                            //PDA 입고 - 발주 ORDER 송수신 [ORDER] - DB insert
                            else if (S.Trim().IndexOf("[ORDER]") >= 0)
                            {
                                // Same exchange as above, with a 10-column layout in dataTable
                                // whose second column dsOrder comes before the goods code.
                                gubun = "[ORDER]"; S = S.Replace(gubun, "");
                                // As for every upload kind, the header test is a plain substring
                                // search, so only the presence of the word ROWCOUNT separates the
                                // count message from a data chunk.
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // A new table here replaces whatever an unfinished upload of
                                    // another kind had left in dataTable; those rows are not
                                    // passed to parseDB.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("dsOrder");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("unit");
                                    dataTable.Columns.Add("qtyRequest");
                                    dataTable.Columns.Add("prBuy");
                                    dataTable.Columns.Add("prSale");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("updateSysDate");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // The offset test also guards against chunks that arrive after
                                    // parseDB has already run: once the offset equals the total,
                                    // further chunks of this kind are ignored until a new ROWCOUNT
                                    // header.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // With a step of 1 inherited from an earlier SALE_H
                                        // header, each chunk counts as a single row even if it
                                        // holds several ‡-separated rows, so a total of 3 then
                                        // needs three chunks.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        // parseDB is called once per completed upload of this
                                        // kind, on the table built since its last header.
                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 입고 - 낱개상품명 UNITAMT   nmGoods 수신]
                            //PDA 입고 - 낱개상품명 UNITAMT   nmGoods 송수신 [UNITAMT] - DB insert
                            else if (S.Trim().IndexOf("[UNITAMT]") >= 0)
                            {
                                // Same exchange with 16 columns. Here prSale comes before prBuy,
                                // the reverse of the [INPUTGOODS] layout, so the device must send
                                // the sale price as the fifth field and the purchase price as the
                                // sixth.
                                gubun = "[UNITAMT]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // The layout ends with nmTrdpl, cdClass and ynSaleEnd, so a
                                    // complete row carries 16 fields.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("unit");
                                    dataTable.Columns.Add("prSale");
                                    dataTable.Columns.Add("prBuy");
                                    dataTable.Columns.Add("prSaleProfit");
                                    dataTable.Columns.Add("qtySafety");
                                    dataTable.Columns.Add("dsTax");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("updateSysDate");
                                    dataTable.Columns.Add("cdPosition");
                                    dataTable.Columns.Add("cdTrdpl");
                                    dataTable.Columns.Add("nmTrdpl");
                                    dataTable.Columns.Add("cdClass");
                                    dataTable.Columns.Add("ynSaleEnd");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // Rows are collected exactly as for [INPUTGOODS]; only the
                                    // column layout differs.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // The step is whatever rowStringLength holds now, e.g. 20
                                        // after a SALE_D, BOXGOODS or error, or 1 after a SALE_H
                                        // header.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 입고 - 재고물품 SILSA 수신]
                            //PDA 입고 - 재고물품 SILSA 송수신 [SILSA] - DB insert
                            else if (S.Trim().IndexOf("[SILSA]") >= 0)
                            {
                                // Same exchange with 13 columns, starting cdStore, ymSilsa and
                                // cdWareHouse, so the period and warehouse codes come before the
                                // goods code in each row.
                                gubun = "[SILSA]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // The table holds the stock, counted and settled quantities as
                                    // separate text columns, qtyStock, qtySilsa and qtySettle.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("ymSilsa");
                                    dataTable.Columns.Add("cdWareHouse");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("unit");
                                    dataTable.Columns.Add("prSale");
                                    dataTable.Columns.Add("prBuy");
                                    dataTable.Columns.Add("qtyStock");
                                    dataTable.Columns.Add("qtySilsa");
                                    dataTable.Columns.Add("qtySettle");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("updateSysDate");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // Each chunk is appended to the same dataTable until the total
                                    // is reached.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // Clamping below matters most for small totals: a total of
                                        // 5 with a step of 20 reaches 20 at once and is clamped to
                                        // 5, so one chunk finishes the upload.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        // parseDB receives [SILSA] and the table built since the
                                        // SILSA header.
                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 입고 - 매입 BUY_H 수신]
                            //PDA 입고 - 매입 BUY_H 송수신 [BUY_H] - DB insert
                            else if (S.Trim().IndexOf("[BUY_H]") >= 0)
                            {
                                // Header rows of this kind go into masterDataTable rather than
                                // dataTable, so a following [BUY_D] upload, which rebuilds
                                // dataTable, leaves them in place.
                                gubun = "[BUY_H]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // 22 columns, ending with noDeviceChg, dsPrice, amtDc,
                                    // amtIncentives and dsMaster.
                                    masterDataTable = new DataTable();

                                    masterDataTable.Columns.Add("cdStore");
                                    masterDataTable.Columns.Add("ymdBuy");
                                    masterDataTable.Columns.Add("seq");
                                    masterDataTable.Columns.Add("dsBuy");
                                    masterDataTable.Columns.Add("cdTrdpl");
                                    masterDataTable.Columns.Add("cdWarehouse");
                                    masterDataTable.Columns.Add("amtDuty");
                                    masterDataTable.Columns.Add("amtTax");
                                    masterDataTable.Columns.Add("amtDutyFree");
                                    masterDataTable.Columns.Add("amtBottle");
                                    masterDataTable.Columns.Add("amtOrder");
                                    masterDataTable.Columns.Add("amtCash");
                                    masterDataTable.Columns.Add("amtTrust");
                                    masterDataTable.Columns.Add("ymdOrder");
                                    masterDataTable.Columns.Add("noOrder");
                                    masterDataTable.Columns.Add("id");
                                    masterDataTable.Columns.Add("updateSysDate");
                                    masterDataTable.Columns.Add("noDeviceChg");
                                    masterDataTable.Columns.Add("dsPrice");
                                    masterDataTable.Columns.Add("amtDc");
                                    masterDataTable.Columns.Add("amtIncentives");
                                    masterDataTable.Columns.Add("dsMaster");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // The offset test and advance work as for the other kinds, but
                                    // every row lands in masterDataTable.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            // NewRow must come from masterDataTable here; a row
                                            // made by one table cannot be added to another.
                                            DataRow dataRow = masterDataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            masterDataTable.Rows.Add(dataRow);
                                        }
                                        // No step is set for this kind, so it shares the current
                                        // rowStringLength with the kinds before it.
                                        dbRowIndex += rowStringLength;

                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        // parseDB is handed [BUY_H] while the collected rows sit
                                        // in masterDataTable and dataTable is left as it was.
                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 입고 - 매입 BUY_D 수신]
                            //PDA 입고 - 매입 BUY_D 송수신 [BUY_D] - DB insert
                            else if (S.Trim().IndexOf("[BUY_D]") >= 0)
                            {
                                // Detail rows use a fresh 24-column dataTable; masterDataTable
                                // from an earlier [BUY_H] upload is not touched by this header.
                                gubun = "[BUY_D]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // Replacing dataTable here does not affect masterDataTable,
                                    // which still holds the header rows of an earlier [BUY_H]
                                    // upload.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("ymdBuy");
                                    dataTable.Columns.Add("seq");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("prBuy");
                                    dataTable.Columns.Add("prBuyNet");
                                    dataTable.Columns.Add("qtyBuy");
                                    dataTable.Columns.Add("amtDuty");
                                    dataTable.Columns.Add("amtTax");
                                    dataTable.Columns.Add("amtDutyFree");
                                    dataTable.Columns.Add("amtBottle");
                                    dataTable.Columns.Add("amtBuy");
                                    dataTable.Columns.Add("prSale");
                                    dataTable.Columns.Add("unit");
                                    dataTable.Columns.Add("dsTax");
                                    dataTable.Columns.Add("qtyOrder");
                                    dataTable.Columns.Add("prOrder");
                                    dataTable.Columns.Add("prBottle");
                                    dataTable.Columns.Add("amtIncentives");
                                    dataTable.Columns.Add("rateSubsidy");
                                    dataTable.Columns.Add("qtyThrow");
                                    dataTable.Columns.Add("cdThrow");
                                    dataTable.Columns.Add("noSpc");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // Chunks are collected exactly as for the other detail kinds.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        // parseDB is called with [BUY_D] once the detail total is
                                        // reached.
                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 판매 - 판매 SALE_H 수신]
                            //PDA 판매 - 매입 SALE_H 송수신 [SALE_H] - DB insert
                            else if (S.Trim().IndexOf("[SALE_H]") >= 0)
                            {
                                // Sale headers go into masterDataTable, like [BUY_H], so a
                                // following [SALE_D] upload can rebuild dataTable without losing
                                // them.
                                gubun = "[SALE_H]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    // This header sets the step to 1, so each chunk advances the
                                    // offset by one. Example: a total of 3 gives the replies
                                    // [SALE_H]0, [SALE_H]1 and [SALE_H]2, and the third chunk
                                    // brings the offset to 3 and triggers parseDB. The value stays
                                    // 1 for any later kind that does not set its own.
                                    rowStringLength = 1;
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT=", ""));
                                    // 26 columns; the last one, signImage at position 25, carries
                                    // text in which the separator characters are escaped.
                                    masterDataTable = new DataTable();

                                    masterDataTable.Columns.Add("cdStore");
                                    masterDataTable.Columns.Add("ymdSale");
                                    masterDataTable.Columns.Add("noPos");
                                    masterDataTable.Columns.Add("noSeq");
                                    masterDataTable.Columns.Add("dsSale");
                                    masterDataTable.Columns.Add("amtSale");
                                    masterDataTable.Columns.Add("amtBuy");
                                    masterDataTable.Columns.Add("amtCash");
                                    masterDataTable.Columns.Add("amtCashRcp");
                                    masterDataTable.Columns.Add("amtCard");
                                    masterDataTable.Columns.Add("amtTrust");

                                    masterDataTable.Columns.Add("dcSpc");
                                    masterDataTable.Columns.Add("dcGoods");
                                    masterDataTable.Columns.Add("dcMember");
                                    masterDataTable.Columns.Add("dcCut");
                                    masterDataTable.Columns.Add("dcReceipt");
                                    masterDataTable.Columns.Add("dcTot");

                                    masterDataTable.Columns.Add("amtDuty");
                                    masterDataTable.Columns.Add("amtDutyFree");
                                    masterDataTable.Columns.Add("amtTax");
                                    masterDataTable.Columns.Add("amtBottle");

                                    masterDataTable.Columns.Add("cdMember");
                                    masterDataTable.Columns.Add("cdSawon");
                                    masterDataTable.Columns.Add("dtSale");
                                    masterDataTable.Columns.Add("dtChange");
                                    masterDataTable.Columns.Add("signImage");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // The offset test is the same as for the other kinds, but the
                                    // field loop below adds one special case.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            // Rows are made from masterDataTable so they match its
                                            // 26 columns.
                                            DataRow dataRow = masterDataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                // The split above would cut at any real † or ‡, so
                                                // inside signImage the pairs §§ and ¶¶ are turned
                                                // back into † and ‡ only after splitting. Example: a
                                                // field a§§b¶¶c is stored as a†b‡c. The column name
                                                // is looked up again for each field, and no other
                                                // column gets this treatment.
                                                if (masterDataTable.Columns[i].ColumnName == "signImage") dataRow[i] = splitedField[i].Replace("§§", "†").Replace("¶¶", "‡"); 
                                                else dataRow[i] = splitedField[i];
                                            }
                                            // Each rebuilt row is added before the next
                                            // ‡-separated piece is processed.
                                            masterDataTable.Rows.Add(dataRow);
                                        }
                                        // With the step of 1 set by this kind's header, the offset
                                        // here rises by one per chunk.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 판매 - 매입 SALE_D 수신]
                            //PDA 판매 - 매입 SALE_D 송수신 [SALE_D] - DB insert
                            else if (S.Trim().IndexOf("[SALE_D]") >= 0)
                            {
                                // Sale details go into a fresh dataTable while the [SALE_H] rows
                                // stay in masterDataTable.
                                gubun = "[SALE_D]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    // The step goes back to 20, so each chunk counts as 20 rows.
                                    // Example: a total of 45 gives the replies [SALE_D]0,
                                    // [SALE_D]20 and [SALE_D]40, and the third chunk brings 60,
                                    // clamped to 45, which calls parseDB.
                                    rowStringLength = 20;
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT=", ""));
                                    // 34 columns, the widest layout in this method; rows need 34
                                    // fields in this order to fill every column.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("ymdSale");
                                    dataTable.Columns.Add("noPos");
                                    dataTable.Columns.Add("noSeq");
                                    // seq is the only typed column, Int32. The DataRow indexer
                                    // converts the incoming text to an integer, and a value that
                                    // is not a valid integer makes it throw, which the catch turns
                                    // into an [ERROR] reply.
                                    dataTable.Columns.Add("seq"
                                                        , Type.GetType("System.Int32"));
                                    dataTable.Columns.Add("dsSale");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("spec");
                                    dataTable.Columns.Add("qtySale");
                                    dataTable.Columns.Add("prSale");

                                    dataTable.Columns.Add("prSaleDc");
                                    dataTable.Columns.Add("prBuy");
                                    dataTable.Columns.Add("prBuyOrg");
                                    dataTable.Columns.Add("amtSale");
                                    dataTable.Columns.Add("amtBuy");
                                    dataTable.Columns.Add("dcGoods");
                                    dataTable.Columns.Add("dcSpc");
                                    dataTable.Columns.Add("dcMember");
                                    dataTable.Columns.Add("dcSum");
                                    dataTable.Columns.Add("dcCut");
                                    dataTable.Columns.Add("dcReceipt");
                                    dataTable.Columns.Add("dcTot");
                                    dataTable.Columns.Add("unit");
                                    dataTable.Columns.Add("dsTax");
                                    dataTable.Columns.Add("amtVat");
                                    dataTable.Columns.Add("prBottle");
                                    dataTable.Columns.Add("amtBottle");
                                    dataTable.Columns.Add("cdPosition");
                                    dataTable.Columns.Add("noSpc");
                                    dataTable.Columns.Add("qtySpc");
                                    dataTable.Columns.Add("ynDc");
                                    dataTable.Columns.Add("ynPriceFix");
                                    dataTable.Columns.Add("dsGoods");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // The offset test and collection are the same as for the
                                    // untyped kinds; only seq differs in how its value is stored.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // The advance uses the step of 20 that this kind's header
                                        // set.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 판매 - 상자에 든 상품  BOXGOODS  수신]
                            //PDA 판매 - 상자에 든 상품  BOXGOODS  송수신 [BOXGOODS] - DB insert
                            else if (S.Trim().IndexOf("[BOXGOODS]") >= 0)
                            {
                                // Same exchange with a 9-column layout: the box code and name come
                                // first, then the contained goods code, name, spec and qtyNepum.
                                gubun = "[BOXGOODS]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    // This header also sets the step to 20, so the following kinds
                                    // start from that value until another header changes it.
                                    rowStringLength = 20;
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // The table is rebuilt for every header, so rows from an
                                    // earlier BOXGOODS upload are not kept.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("cdBoxGoods");
                                    dataTable.Columns.Add("nmBoxGoods");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("spec");
                                    dataTable.Columns.Add("qtyNepum");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("updateSysDate");

                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // Example: a total of 15 with the step of 20 is finished
                                        // by the first chunk, clamped from 20 to 15.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 판매 - 수량할인 SPC 상품명 nmGoods 수신]
                            //PDA 판매 - 수량할인 SPC 상품명 nmGoods 송수신 [SPC] - DB insert
                            else if (S.Trim().IndexOf("[SPC]") >= 0)
                            {
                                // Same exchange with 8 columns, ending with noDeviceChg. This kind
                                // sets no step of its own and uses the current rowStringLength.
                                gubun = "[SPC]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // A fresh table per header keeps the column count at 8 for
                                    // this kind's rows.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("dsSpc");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("prSale");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("updateSysDate");
                                    dataTable.Columns.Add("noDeviceChg");


                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    // Rows are added as for the other kinds, with fields placed by
                                    // position.
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // Clamping and the equality test below decide between
                                        // asking for more rows and calling parseDB.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 판매 - 인쇄용 바코드 BARCODE - ymdInsert, quantity, iSmall  수신]
                            //PDA 판매 - 인쇄용 바코드 BARCODE -ymdInsert, quantity, iSmall  송수신 [BARCODE] - DB insert
                            else if (S.Trim().IndexOf("[BARCODE]") >= 0)
                            {
                                // Same exchange with 10 columns. ymdInsert and qtyPrint are stored
                                // as text, like every untyped column.
                                gubun = "[BARCODE]"; S = S.Replace(gubun, "");
                                if (S.IndexOf("ROWCOUNT") >= 0)
                                {
                                    dbRowLength = basicModul.ToInt(S.Replace("ROWCOUNT="
                                                                            , ""));
                                    // The column order starts cdStore, dsPrint, cdTemplate and id
                                    // before the insert date and the goods code.
                                    dataTable = new DataTable();

                                    dataTable.Columns.Add("cdStore");
                                    dataTable.Columns.Add("dsPrint");
                                    dataTable.Columns.Add("cdTemplate");
                                    dataTable.Columns.Add("id");
                                    dataTable.Columns.Add("ymdInsert");
                                    dataTable.Columns.Add("cdGoods");
                                    dataTable.Columns.Add("nmGoods");
                                    dataTable.Columns.Add("qtyPrint");
                                    dataTable.Columns.Add("updateSysDate");
                                    dataTable.Columns.Add("noDeviceChg");


                                    dbRowIndex = 0;

                                    sendData(gubun + dbRowIndex.ToString());
                                    expression(gubun, noPda, "[업로드]ROWCOUNT=" + dbRowLength);
                                }
                                else
                                {
                                    if (dbRowIndex <= dbRowLength - 1)
                                    {
                                        foreach (string sRow in S.Split(new char[] { '‡' }))
                                        {
                                            string[] splitedField = sRow.Split(new char[] { '†' });
                                            DataRow dataRow = dataTable.NewRow();
                                            for (int i = 0; i < splitedField.Length; i++)
                                            {
                                                dataRow[i] = splitedField[i];
                                            }
                                            dataTable.Rows.Add(dataRow);
                                        }
                                        // The step comes from whatever value rowStringLength holds
                                        // at this point.
                                        dbRowIndex += rowStringLength;
                                        if (dbRowIndex >= dbRowLength) dbRowIndex = dbRowLength;

                                        if (dbRowIndex == dbRowLength) parseDB(gubun);
                                        else
                                        {
                                            sendData(gubun + dbRowIndex.ToString());
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region [PDA 전송 완료 확인 송수신]
                            //PDA 전송 완료 확인 송수신 [COMPLETE] - 수신확인이 완료되면 오류메시지 송신
                            else if (S.Trim().IndexOf("[COMPLETE]") >= 0)
                            {
                                // The reply is [COMPLETE] followed by whatever text alertMessage
                                // holds; the field is cleared before the send, so the next session
                                // starts with no message. An empty alertMessage gives a bare
                                // [COMPLETE].
                                gubun = "[COMPLETE]"; string msg = gubun + alertMessage; alertMessage = ""; sendData(msg);
                            }
                            #endregion
                            #region [PDA 업로드 종료 송수신]
                            ////PDA 업로드 종료 송신 [END]
                            else if (S.Trim().IndexOf("[END]") >= 0)
                            {
                                // Ends an upload session and reports it with the device number.
                                expression("[END]", noPda, "[업로드]종료");
                                // Replacing dataTable with an empty table drops the detail rows
                                // kept from this session; masterDataTable and the offset fields
                                // are not reset here.
                                dataTable = new DataTable();
                                // [NET_STEP] is sent only at the end of an upload; the download
                                // end further down sends nothing back.
                                sendData("[NET_STEP]");
                            }
                            #endregion
                        }
                        else if (S.IndexOf("[DOWNLOAD]") >= 0)
                        {
                            // Download requests ask the server to send data to the device. The tag
                            // is removed, but no marker check is made; any markers present are
                            // simply stripped after the resend check.
                            S = S.Replace("[DOWNLOAD]", "");
                            // A [RESEND] repeats the last row text the server sent, held in
                            // sendRowString, after the one-second wait, and then skips the rest of
                            // the pass.
                            if (S.Trim().IndexOf("[RESEND]") >= 0)
                            {
                                Thread.Sleep(1000);      //  1초대기
                                // The same text goes out again unchanged, so the device receives
                                // the identical chunk it asked about.
                                sendData(sendRowString); 
                                // The log line is the request text followed by up to 50 characters
                                // of the resent data.
                                basicModul.LogSave(S + sendRowString.Substring(0, Math.Min(50, sendRowString.Length)), @".\LOG_DATA\", noPda);
                                continue;
                            }

                            // After this, only the kind tag and its parameters are left for the
                            // dispatch below.
                            S = S.Replace(parityStringStart, "").Replace(parityStringEnd, "");

                            #region [PDA 다운로드 시작 송수신]
                            //PDA 시작 송신 [START]  fix_date=[START][NOPDA]dsKindPda†fix_date


                            if (S.Trim().IndexOf("[START]") >= 0)
                            {
                                // The start request has the form shown above: after [START][NOPDA]
                                // is removed, the text is split on † and element 1, the part after
                                // the first †, is kept in fixDateTime. Example: X†Y gives Y.
                                // Without any † the split yields one element, indexing [1] throws,
                                // and the catch reports it.
                                fixDateTime = S.Replace("[START][NOPDA]", "").Split('†')[1];
                                // The download start replies with the server clock at once,
                                // without the one-second pause used at the upload start.
                                sendData("[DATETIME]" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // The start is reported after the reply has been handed to
                                // sendData.
                                expression("[START]", noPda, "[다운로드]시작");
                            }
                            #endregion
                            #region [PDA 기초정보 - 코드 MS_CODE 발송]
                            //PDA 기초정보 - 코드 MS_CODE 발송
                            else if (S.Trim().IndexOf("[MS_CODE]") >= 0)
                            {
                                // From here every download kind has two requests. One containing
                                // ROWCOUNT reads its [KEY=value] filters and calls the kind's DB
                                // method with the tag and those values. Any other request carries
                                // an offset after the tag, which is stored in dbRowIndex before
                                // sendRow sends from there. Unlike uploads, the tag stays in S, so
                                // the filter search runs over the whole request.
                                gubun = "[MS_CODE]";
                                // The word ROWCOUNT anywhere in the request selects the count
                                // step; it does not need a value after it for download kinds.
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    ///[CD_KIND=XXXX]
                                    string cdKindKey = "[CD_KIND=";
                                    // Filter parsing, repeated for every key below: find the key,
                                    // start right after it and read up to the next ]. Example:
                                    // [MS_CODE]ROWCOUNT[CD_KIND=AB] has the key at 17, so begin is
                                    // 26, ] is at 28 and cdKind is AB. A missing key leaves the
                                    // value empty.
                                    int start = S.IndexOf(cdKindKey);
                                    string cdKind = "";
                                    // When the key is present but no ] follows it, end is -1,
                                    // Substring gets a negative length and throws, and the catch
                                    // sends [ERROR] instead of calling msCodeDB.
                                    if (start >= 0)
                                    {
                                        // IndexOf is run again rather than reusing start; both
                                        // give the same position because S does not change in
                                        // between.
                                        int begin = S.IndexOf(cdKindKey) + cdKindKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        // The value is everything between the = and the first ]
                                        // after it, so a value containing ] is cut short at that
                                        // point.
                                        cdKind = S.Substring(begin, end - begin);
                                    }
                                    // msCodeDB gets the tag and the kind code, which is empty when
                                    // the request carried no [CD_KIND=] part.
                                    msCodeDB(gubun, cdKind);
                                }
                                else
                                {
                                    //원했던 데이터 수신 완료 후 요청 들어오면 send
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    // The offset is whatever text follows the tag, e.g.
                                    // [MS_CODE]20 sets dbRowIndex to 20, and sendRow sends this
                                    // kind's rows from there.
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 매장 MS_STORE 발송]
                            //PDA 기초정보 - 매장 MS_STORE 발송
                            else if (S.Trim().IndexOf("[MS_STORE]") >= 0)
                            {
                                gubun = "[MS_STORE]";
                                // This kind takes no filters, so the count request goes straight
                                // to msStoreDB.
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0) msStoreDB(gubun);
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    // Offset requests for every download kind follow this same
                                    // pattern of storing the number and calling sendRow with the
                                    // tag.
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 거래처 MS_TRD 발송]
                            //PDA 기초정보 - 거래처 MS_TRD 발송
                            else if (S.Trim().IndexOf("[MS_TRD]") >= 0)
                            {
                                // Two filters are read, each by its own search from the start of
                                // S, so [CD_TRDPL=] and [DS_TRDPL=] may appear in either order.
                                gubun = "[MS_TRD]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    ///[CD_TRDPL=XXXX]
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    int start = S.IndexOf(cdTrdplKey);
                                    string cdTrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTrdpl = S.Substring(begin, end - begin);
                                    }

                                    // start is reused for the second key; its earlier value no
                                    // longer matters once cdTrdpl has been read.
                                    string dsTrdplKey = "[DS_TRDPL=";
                                    string dsTrdpl = "";
                                    start = S.IndexOf(dsTrdplKey);
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(dsTrdplKey) + dsTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        dsTrdpl = S.Substring(begin, end - begin);
                                    }

                                    // Both values go to msTrdDB as text; either is empty when its
                                    // key was missing from the request.
                                    msTrdDB(gubun, cdTrdpl, dsTrdpl);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 회원 MS_MEMBER 발송]
                            //PDA 기초정보 - 회원 MS_MEMBER 발송
                            else if (S.Trim().IndexOf("[MS_MEMBER]") >= 0)
                            {
                                gubun = "[MS_MEMBER]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    // The member set is chosen by [TRD_01], [TRD_02] or [TRD_03],
                                    // mapped to 0, 1 and 2 and tested in that order, so a request
                                    // holding two of them uses the first. A count request with
                                    // none of the three calls no DB method at all.
                                    if (S.Trim().IndexOf("[TRD_01]") >= 0) msMemberDB(gubun, "0");
                                    else if (S.Trim().IndexOf("[TRD_02]") >= 0) msMemberDB(gubun, "1");
                                    else if (S.Trim().IndexOf("[TRD_03]") >= 0) msMemberDB(gubun, "2");

                                    S = S.Replace("[TRD_01]","").Replace("[TRD_02]","");
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 사원 MS_SAWON 발송]
                            //PDA 기초정보 - 사원 MS_SAWON 발송
                            else if (S.Trim().IndexOf("[MS_SAWON]") >= 0)
                            {
                                // Two filters, [PDA_GUBUN=] and [CD_SAWON=], are read with the
                                // same key-to-bracket search.
                                gubun = "[MS_SAWON]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //PDA_GUBUN=XXXXX
                                    string pdaGubunKey = "[PDA_GUBUN=";
                                    int start = S.IndexOf(pdaGubunKey);
                                    string pdaGubun = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(pdaGubunKey) + pdaGubunKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        pdaGubun = S.Substring(begin, end - begin);
                                    }

                                    string cdSawonKey = "[CD_SAWON=";
                                    start = S.IndexOf(cdSawonKey);
                                    string cdSawon = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdSawonKey) + cdSawonKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdSawon = S.Substring(begin, end - begin);
                                    }

                                    // Both values go to msSawonDB as text, either possibly empty.
                                    msSawonDB(gubun, pdaGubun, cdSawon);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (발주)(슈퍼전용) SL_ORDER_H 발송 PK: CD_STORE, YMD_ORDER, NO_ORDER]
                            //PDA 기초정보 - (발주)(슈퍼전용) SL_ORDER_H 발송 PK: CD_STORE, YMD_ORDER, NO_ORDER
                            else if (S.Trim().IndexOf("[SL_ORDER_H]") >= 0)
                            {
                                // The order header query takes the order date and number as
                                // filters, each read independently of the other.
                                gubun = "[SL_ORDER_H]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_ORDER=XXXXXXXX
                                    string ymdOrderKey = "[YMD_ORDER=";
                                    int start = S.IndexOf(ymdOrderKey);
                                    string ymdOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdOrderKey) + ymdOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdOrder = S.Substring(begin, end - begin);
                                    }

                                    //NO_ORDER=XXXXXXXX
                                    string noOrderKey = "[NO_ORDER=";
                                    start = S.IndexOf(noOrderKey);
                                    string noOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noOrderKey) + noOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noOrder = S.Substring(begin, end - begin);
                                    }

                                    // Both values are passed as the text found in the request;
                                    // neither is checked for length or format here.
                                    slOrderHDB(gubun, ymdOrder, noOrder);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (발주)(슈퍼전용) SL_ORDER_D 발송 PK: CD_STORE, YMD_ORDER, NO_ORDER]
                            //PDA 기초정보 - (발주)(슈퍼전용) SL_ORDER_D 발송 PK: CD_STORE, YMD_ORDER, NO_ORDER 
                            else if (S.Trim().IndexOf("[SL_ORDER_D]") >= 0)
                            {
                                // The order detail query adds the goods code to the date and
                                // number of the header query, three filters in all.
                                gubun = "[SL_ORDER_D]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_ORDER=XXXXXXXX
                                    string ymdOrderKey = "[YMD_ORDER=";
                                    int start = S.IndexOf(ymdOrderKey);
                                    string ymdOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdOrderKey) + ymdOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdOrder = S.Substring(begin, end - begin);
                                    }

                                    //NO_ORDER=XXXXXXXX
                                    string noOrderKey = "[NO_ORDER=";
                                    start = S.IndexOf(noOrderKey);
                                    string noOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noOrderKey) + noOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noOrder = S.Substring(begin, end - begin);
                                    }

                                    //CD_GOODS=XXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    // slOrderDDB receives all three values, any of which may be
                                    // empty.
                                    slOrderDDB(gubun, ymdOrder, noOrder, cdGoods);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (행사) MS_SPC_H 발송 PK: CD_STORE, DS_SPC, NO_SPC]
                            //PDA 기초정보 - (행사) MS_SPC 발송 PK: CD_STORE, DS_SPC, NO_SPC
                            else if (S.Trim().IndexOf("[MS_SPC_H]") >= 0)
                            {
                                // The [MS_SPC_H] test cannot catch an [MS_SPC_D] request, since
                                // neither tag contains the other.
                                gubun = "[MS_SPC_H]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //DS_SPC=XXX
                                    string dsSpcKey = "[DS_SPC=";
                                    int start = S.IndexOf(dsSpcKey);
                                    string dsSpc = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(dsSpcKey) + dsSpcKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        dsSpc = S.Substring(begin, end - begin);
                                    }

                                    //NO_SPC=XXX
                                    string noSpcKey = "[NO_SPC=";
                                    start = S.IndexOf(noSpcKey);
                                    string noSpc = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noSpcKey) + noSpcKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noSpc = S.Substring(begin, end - begin);
                                    }

                                    // msSpcHDB gets the two values as read, empty when missing.
                                    msSpcHDB(gubun, dsSpc, noSpc);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (행사) MS_SPC_D 발송 PK: CD_STORE, DS_SPC, NO_SPC]
                            //PDA 기초정보 - (행사) MS_SPC 발송 PK: CD_STORE, DS_SPC, NO_SPC
                            else if (S.Trim().IndexOf("[MS_SPC_D]") >= 0)
                            {
                                // Three filters for this kind: goods code, class code and
                                // trading-partner code.
                                gubun = "[MS_SPC_D]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    int start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //CD_CLASS=XXXX
                                    string cdClassKey = "[CD_CLASS=";
                                    start = S.IndexOf(cdClassKey);
                                    string cdClass = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdClassKey) + cdClassKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdClass = S.Substring(begin, end - begin);
                                    }

                                    //CD_TRDPL=XXXXX
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    start = S.IndexOf(cdTrdplKey);
                                    string cdTrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTrdpl = S.Substring(begin, end - begin);
                                    }

                                    // All three go to msSpcDDB as text.
                                    msSpcDDB(gubun, cdGoods, cdClass, cdTrdpl);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 대분류 MS_GOODSCLASS 발송]
                            //PDA 기초정보 - 대분류 MS_GOODSCLASS 발송
                            else if (S.Trim().IndexOf("[MS_GOODSCLASS]") >= 0)
                            {
                                gubun = "[MS_GOODSCLASS]";
                                // No filters; the count request goes straight to msGoodsClassDB.
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0) msGoodsClassDB(gubun);
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 진열 대분류 MS_GOODSPOSITION 발송]
                            //PDA 기초정보 - 진열 대분류 MS_GOODSPOSITION 발송
                            else if (S.Trim().IndexOf("[MS_GOODSPOSITION]") >= 0)
                            {
                                gubun = "[MS_GOODSPOSITION]";
                                // No filters; the count request goes straight to
                                // msGoodsPositionDB.
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0) msGoodsPositionDB(gubun);
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 자주팔리는 물건 QUICK_REPORT 발송]
                            //PDA 기초정보 - 자주팔리는 물건 QUICK_REPORT 발송
                            else if (S.Trim().IndexOf("[QUICK_REPORT]") >= 0)
                            {
                                gubun = "[QUICK_REPORT]";
                                // No filters; the count request goes straight to quickReportDB.
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0) quickReportDB(gubun);
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 상품(검색용 위한 가격관련) MS_GOODS 발송]
                            //PDA 기초정보 - 상품(검색용 위한 가격관련) MS_GOODS 발송
                            else if (S.Trim().IndexOf("[MS_GOODS]") >= 0)
                            {
                                // This test comes before [MS_GOODS_STANDARD], but that tag does
                                // not contain [MS_GOODS] because its bracket does not close after
                                // GOODS, so standard requests still reach their own branch further
                                // down.
                                gubun = "[MS_GOODS]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //PDA_GUBUN=XXXXX
                                    string pdaGubunKey = "[PDA_GUBUN=";
                                    int start = S.IndexOf(pdaGubunKey);
                                    string pdaGubun = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(pdaGubunKey) + pdaGubunKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        pdaGubun = S.Substring(begin, end - begin);
                                    }

                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //CD_TRDPL=XXXXX
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    start = S.IndexOf(cdTrdplKey);
                                    string cdTrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTrdpl = S.Substring(begin, end - begin);
                                    }

                                    // msGoodsDB receives three filters, each empty when its key is
                                    // absent.
                                    msGoodsDB(gubun, pdaGubun, cdGoods, cdTrdpl);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 재고 입력용물품 SILSA_GOODS 발송]
                            //PDA 기초정보 - 재고 입력용물품 SILSA_GOODS 발송. PK: CD_GOODS, CD_WAREHOUSE
                            else if (S.Trim().IndexOf("[SILSA_GOODS]") >= 0)
                            {
                                // Two filters: goods code and warehouse code.
                                gubun = "[SILSA_GOODS]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    int start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //CD_WAREHOUSE=X
                                    string cdWarehouseKey = "[CD_WAREHOUSE=";
                                    start = S.IndexOf(cdWarehouseKey);
                                    string cdWarehouse = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdWarehouseKey) + cdWarehouseKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdWarehouse = S.Substring(begin, end - begin);
                                    }

                                    // silsaGoodsDB gets both values as read from the request.
                                    silsaGoodsDB(gubun, cdGoods, cdWarehouse);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (저장전임시저장 배열)발주 (점주) SL_ORDER_REQUEST 발송 또는 삭제 PK: CD_STORE, YMD_REQUEST, NO_REQUEST]
                            //PDA 기초정보 - (저장전임시저장 배열)발주 (점주) SL_ORDER_REQUEST 발송 PK: CD_STORE, YMD_REQUEST, NO_REQUEST]
                            else if (S.Trim().IndexOf("[SL_ORDER_REQUEST]") >= 0)
                            {
                                // Two filters are read. A count request that also contains
                                // [DELETE] calls slOrderRequestDeleteDB with the same two values
                                // instead of slOrderRequestDB; both receive the tag.
                                gubun = "[SL_ORDER_REQUEST]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //DS_ORDER=XXXXXXXX
                                    string dsOrderKey = "[DS_ORDER=";
                                    int start = S.IndexOf(dsOrderKey);
                                    string dsOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(dsOrderKey) + dsOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        dsOrder = S.Substring(begin, end - begin);
                                    }
                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }



                                    //발주품목을 삭제
                                    if (S.Trim().IndexOf("[DELETE]") >= 0) slOrderRequestDeleteDB(gubun, dsOrder, cdGoods);
                                    else slOrderRequestDB(gubun, dsOrder, cdGoods);
                                }
                                else
                                {
                                    // Offset requests are served the same way whether or not the
                                    // count step was a delete.
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (매입전표 완료R송신 실제마감체크) SL_BUY_H 발송 PK: CD_STORE, YMD_BUY, NO_BUY]
                            //PDA 기초정보 - (매입전표 완료R송신 실제마감체크) SL_BUY_H 발송 PK: CD_STORE, YMD_BUY, NO_BUY
                            else if (S.Trim().IndexOf("[SL_BUY_H]") >= 0)
                            {
                                // Three filters are read. With [DELETE], slBuyDeleteDB receives
                                // only the date and number, so cdTrdpl is used only by slBuyHDB.
                                gubun = "[SL_BUY_H]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_BUY=XXXXXXXX
                                    string ymdBuyKey = "[YMD_BUY=";
                                    int start = S.IndexOf(ymdBuyKey);
                                    string ymdBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdBuyKey) + ymdBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdBuy = S.Substring(begin, end - begin);
                                    }

                                    //NO_BUY=XXXXXXXX
                                    string noBuyKey = "[NO_BUY=";
                                    start = S.IndexOf(noBuyKey);
                                    string noBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noBuyKey) + noBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noBuy = S.Substring(begin, end - begin);
                                    }

                                    //CD_TRDPL=XXXXX
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    start = S.IndexOf(cdTrdplKey);
                                    string cdTrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTrdpl = S.Substring(begin, end - begin);
                                    }

                                    //저장전 전표삭제 
                                    if (S.Trim().IndexOf("[DELETE]") >= 0) slBuyDeleteDB(gubun, ymdBuy, noBuy);
                                    else slBuyHDB(gubun, ymdBuy, noBuy, cdTrdpl);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (매입전표 완료R송신- 실제마감체크) SL_BUY_D 발송 PK: CD_STORE, YMD_BUY, NO_BUY, CD_GOODS]
                            //PDA 기초정보 - (매입전표 완료R송신 - 실제마감체크) SL_BUY_D 발송 PK: CD_STORE, YMD_BUY, NO_BUY, CD_GOODS
                            else if (S.Trim().IndexOf("[SL_BUY_D]") >= 0)
                            {
                                // The [SL_BUY_D] test cannot catch an [SL_ORDER_BUY_D] request,
                                // since that tag does not contain [SL_BUY_D]; two filters are read
                                // here.
                                gubun = "[SL_BUY_D]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_BUY=XXXXXXXX
                                    string ymdBuyKey = "[YMD_BUY=";
                                    int start = S.IndexOf(ymdBuyKey);
                                    string ymdBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdBuyKey) + ymdBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdBuy = S.Substring(begin, end - begin);
                                    }

                                    //NO_BUY=XXXXXXXX
                                    string noBuyKey = "[NO_BUY=";
                                    start = S.IndexOf(noBuyKey);
                                    string noBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noBuyKey) + noBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noBuy = S.Substring(begin, end - begin);
                                    }

                                    // slBuyDDB gets the date and number as text.
                                    slBuyDDB(gubun, ymdBuy, noBuy);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (발주매입품의목록 완료데이터 - 거래처별 목록) SL_ORDER_BUY_D 발송 PK: CD_STORE, YMD_ORDER, NO_ORDER, YMD_BUY, CD_TRDPL]
                            //PDA 기초정보 - (발주매입품의목록 완료데이터 - 거래처별 목록) SL_ORDER_BUY_D 발송 PK: CD_STORE, YMD_ORDER, NO_ORDER, YMD_BUY, CD_TRDPL
                            else if (S.Trim().IndexOf("[SL_ORDER_BUY_D]") >= 0)
                            {
                                // Five filters, the most of any kind: order date, order number,
                                // purchase date, trading-partner code and price type.
                                gubun = "[SL_ORDER_BUY_D]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_ORDER=XXXXXXXX
                                    string ymdOrderKey = "[YMD_ORDER=";
                                    int start = S.IndexOf(ymdOrderKey);
                                    string ymdOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdOrderKey) + ymdOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdOrder = S.Substring(begin, end - begin);
                                    }

                                    //NO_ORDER=XXXXXXXX
                                    string noOrderKey = "[NO_ORDER=";
                                    start = S.IndexOf(noOrderKey);
                                    string noOrder = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noOrderKey) + noOrderKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noOrder = S.Substring(begin, end - begin);
                                    }

                                    //YMD_BUY=XXXXXXXX
                                    string ymdBuyKey = "[YMD_BUY=";
                                    start = S.IndexOf(ymdBuyKey);
                                    string ymdBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdBuyKey) + ymdBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdBuy = S.Substring(begin, end - begin);
                                    }

                                    //CD_TRDPL=XXXXX
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    start = S.IndexOf(cdTrdplKey);
                                    string cdTrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTrdpl = S.Substring(begin, end - begin);
                                    }

                                    //DS_PRICE=XXXXX
                                    string dsPriceKey = "[DS_PRICE=";
                                    start = S.IndexOf(dsPriceKey);
                                    string dsPrice = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(dsPriceKey) + dsPriceKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        dsPrice = S.Substring(begin, end - begin);
                                    }

                                    // All five values go to slOrderBuyDDB in the order they are
                                    // read.
                                    slOrderBuyDDB(gubun, ymdOrder, noOrder, ymdBuy, cdTrdpl, dsPrice);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - //재고무결성 체크 CHECK_SILSA_CLOSE  발송 PK:       ]
                            //PDA 기초정보 ////재고무결성 체크 CHECK_SILSA_CLOSE  발송 PK:      
                            else if (S.Trim().IndexOf("[CHECK_SILSA_CLOSE]") >= 0)
                            {
                                // Two filters, the purchase date and number, are read for this
                                // check.
                                gubun = "[CHECK_SILSA_CLOSE]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_BUY=XXXXXXXX
                                    string ymdBuyKey = "[YMD_BUY=";
                                    int start = S.IndexOf(ymdBuyKey);
                                    string ymdBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdBuyKey) + ymdBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdBuy = S.Substring(begin, end - begin);
                                    }

                                    //NO_BUY=XXXXXXXX
                                    string noBuyKey = "[NO_BUY=";
                                    start = S.IndexOf(noBuyKey);
                                    string noBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noBuyKey) + noBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noBuy = S.Substring(begin, end - begin);
                                    }

                                    // checkSilsaCloseDB receives both values, empty when missing.
                                    checkSilsaCloseDB(gubun, ymdBuy, noBuy);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (순수조회) SEARCH_SPC  발송 PK:      ]
                            //PDA 기초정보 (순수조회) SEARCH_SPC  발송 PK:      
                            else if (S.Trim().IndexOf("[SEARCH_SPC]") >= 0)
                            {
                                // Four filters: date, goods code, trading-partner code and class
                                // code.
                                gubun = "[SEARCH_SPC]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_BUY=XXXXXXXX
                                    string ymdBuyKey = "[YMD_BUY=";
                                    int start = S.IndexOf(ymdBuyKey);
                                    string ymdBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdBuyKey) + ymdBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdBuy = S.Substring(begin, end - begin);
                                    }

                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //CD_TRDPL=XXXXX
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    start = S.IndexOf(cdTrdplKey);
                                    string cdTrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTrdpl = S.Substring(begin, end - begin);
                                    }

                                    //CD_CLASS=XXXX
                                    string cdClassKey = "[CD_CLASS=";
                                    start = S.IndexOf(cdClassKey);
                                    string cdClass = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdClassKey) + cdClassKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdClass = S.Substring(begin, end - begin);
                                    }

                                    // searchSpcDB gets all four as text.
                                    searchSpcDB(gubun, ymdBuy, cdGoods, cdTrdpl, cdClass);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - BUY 중복 전표체크 CHECK_DUPPLICATION_BUY 발송 PK:        ]
                            //PDA 기초정보 BUY 중복 전표체크 CHECK_DUPPLICATION_BUY  발송 PK:        
                            else if (S.Trim().IndexOf("[CHECK_DUPPLICATION_BUY]") >= 0)
                            {
                                // Three filters; the amount is read as text like every other
                                // filter and passed on unconverted.
                                gubun = "[CHECK_DUPPLICATION_BUY]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //YMD_BUY=XXXXXXXX
                                    string ymdBuyKey = "[YMD_BUY=";
                                    int start = S.IndexOf(ymdBuyKey);
                                    string ymdBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdBuyKey) + ymdBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdBuy = S.Substring(begin, end - begin);
                                    }

                                    //CD_TRDPL=XXXXX
                                    string cdTrdplKey = "[CD_TRDPL=";
                                    start = S.IndexOf(cdTrdplKey);
                                    string cdtrdpl = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTrdplKey) + cdTrdplKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdtrdpl = S.Substring(begin, end - begin);
                                    }

                                    //AMT_BUY=XXXXX
                                    string amtBuyKey = "[AMT_BUY=";
                                    start = S.IndexOf(amtBuyKey);
                                    string amtBuy = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(amtBuyKey) + amtBuyKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        amtBuy = S.Substring(begin, end - begin);
                                    }

                                    // checkDuplicationBuy receives the date, trading-partner code
                                    // and amount strings as read.
                                    checkDuplicationBuy(gubun, ymdBuy, cdtrdpl, amtBuy);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - (Refresh 누르면 삭재고 재확인) SL_SILSA_TEMP 발송 PK: CD_STORE, CD_GOODS, NO_POS]
                            //PDA 기초정보 (Refresh 누르면 삭재고 재확인) SL_SILSA_TEMP 발송 PK: CD_STORE, CD_GOODS, NO_POS
                            else if (S.Trim().IndexOf("[SL_SILSA_TEMP]") >= 0)
                            {
                                // Three filters: goods code, warehouse code and device number.
                                gubun = "[SL_SILSA_TEMP]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    int start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //CD_WAREHOUSE=X
                                    string cdWarehouseKey = "[CD_WAREHOUSE=";
                                    start = S.IndexOf(cdWarehouseKey);
                                    string cdWarehouse = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdWarehouseKey) + cdWarehouseKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdWarehouse = S.Substring(begin, end - begin);
                                    }

                                    //NO_POS=X
                                    string noPosKey = "[NO_POS=";
                                    start = S.IndexOf(noPosKey);
                                    string noPos = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(noPosKey) + noPosKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        noPos = S.Substring(begin, end - begin);
                                    }

                                    // slSilsaTempDB gets the three values as read.
                                    slSilsaTempDB(gubun, cdGoods, cdWarehouse, noPos);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 수량할인 발주 HOLD임시저장 SL_SPC_TEMP 발송 또는 삭제 PK:        ]
                            //PDA 기초정보 수량할인 발주 HOLD임시저장 SL_SPC_TEMP  발송 또는 삭제 PK:        
                            else if (S.Trim().IndexOf("[SL_SPC_TEMP]") >= 0)
                            {
                                // Two filters. A count request that also contains [DELETE] calls
                                // slSpcTempDeleteDB with the same values instead of slSpcTempDB.
                                gubun = "[SL_SPC_TEMP]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //DS_SPC=XXXX
                                    string dsSpcKey = "[DS_SPC=";
                                    int start = S.IndexOf(dsSpcKey);
                                    string dsSpc = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(dsSpcKey) + dsSpcKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        dsSpc = S.Substring(begin, end - begin);
                                    }

                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //발주품목을 삭제
                                    if (S.Trim().IndexOf("[DELETE]") >= 0) slSpcTempDeleteDB(gubun, dsSpc, cdGoods);
                                    else slSpcTempDB(gubun, dsSpc, cdGoods);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 출력내용 임시저장 SL_PRINT_TEMP 발송 또는 삭제 PK:        ]
                            //PDA 기초정보 출력내용 임시저장 SL_PRINT_TEMP  발송 또는 삭제 PK:        
                            else if (S.Trim().IndexOf("[SL_PRINT_TEMP]") >= 0)
                            {
                                // Five filters are read; [DELETE] switches the call from
                                // slPrintTempDB to slPrintTempDeleteDB, and both get the same five
                                // values.
                                gubun = "[SL_PRINT_TEMP]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //DS_PRINT=XXXXXXXXXX
                                    string dsPrintKey = "[DS_PRINT=";
                                    int start = S.IndexOf(dsPrintKey);
                                    string dsPrint = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(dsPrintKey) + dsPrintKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        dsPrint = S.Substring(begin, end - begin);
                                    }

                                    //CD_TEMPLATE=XXXX
                                    string cdTemplateKey = "[CD_TEMPLATE=";
                                    start = S.IndexOf(cdTemplateKey);
                                    string cdTemplate = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdTemplateKey) + cdTemplateKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdTemplate = S.Substring(begin, end - begin);
                                    }

                                    //CD_SAWON=XXXX
                                    string cdSawonKey = "[CD_SAWON=";
                                    start = S.IndexOf(cdSawonKey);
                                    string cdSawon = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdSawonKey) + cdSawonKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdSawon = S.Substring(begin, end - begin);
                                    }

                                    //YMD_INSERT=XXXXXXXX
                                    string ymdInsertKey = "[YMD_INSERT=";
                                    start = S.IndexOf(ymdInsertKey);
                                    string ymdInsrt = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(ymdInsertKey) + ymdInsertKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        ymdInsrt = S.Substring(begin, end - begin);
                                    }

                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }

                                    //발주품목을 삭제
                                    if (S.Trim().IndexOf("[DELETE]") >= 0) slPrintTempDeleteDB(gubun, dsPrint, cdTemplate, cdSawon, ymdInsrt, cdGoods);
                                    else slPrintTempDB(gubun, dsPrint, cdTemplate, cdSawon, ymdInsrt, cdGoods);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 기초정보 - 상품 규격 확인차 검색 MS_GOODS_STANDARD 발송]
                            //PDA 기초정보 - 상품 규격 확인차 검색 MS_GOODS_STANDARD 발송
                            else if (S.Trim().IndexOf("[MS_GOODS_STANDARD]") >= 0)
                            {
                                // One filter, the goods code, read with the same key-to-bracket
                                // search.
                                gubun = "[MS_GOODS_STANDARD]";
                                if (S.Trim().IndexOf("ROWCOUNT") >= 0)
                                {
                                    //CD_GOODS=XXXXXXXXXXXXXXX
                                    string cdGoodsKey = "[CD_GOODS=";
                                    int start = S.IndexOf(cdGoodsKey);
                                    string cdGoods = "";
                                    if (start >= 0)
                                    {
                                        int begin = S.IndexOf(cdGoodsKey) + cdGoodsKey.Length;
                                        int end = S.IndexOf("]", begin);
                                        cdGoods = S.Substring(begin, end - begin);
                                    }
                                    // msGoodsStandardDB gets the tag and the code, which is empty
                                    // when the key is missing.
                                    msGoodsStandardDB(gubun, cdGoods);
                                }
                                else
                                {
                                    dbRowIndex = basicModul.ToInt(S.Trim().Replace(gubun, ""));
                                    sendRow(gubun);
                                }
                            }
                            #endregion
                            #region [PDA 다운로드 종료 송수신]
                            ////PDA 다운로드 종료 송신 [END]
                            else if (S.Trim().IndexOf("[END]") >= 0)
                            {
                                // Ends a download session and reports it; unlike the upload end,
                                // no reply is sent to the device.
                                expression("[END]", noPda, "[다운로드]종료");
                                // The empty table replaces dataTable, while masterDataTable and
                                // the offset fields keep their values.
                                dataTable = new DataTable();
                            }
                            #endregion
                        }
                    }
                    else break;
                }
                catch (Exception error)
                {
                    // Any failure in a pass lands here. The step goes back to 20 and dataTable is
                    // emptied, so the next upload header starts from a known step, while
                    // masterDataTable, dbRowIndex and dbRowLength keep their values.
                    rowStringLength = 20;
                    dataTable = new DataTable();
                    // The device receives [ERROR] followed by the exception message.
                    sendData("[ERROR]" + error.Message);
                    expression("송수신오류", noPda, error.Message);
                    // A failure caused by a dropped connection leaves Connected false, and the
                    // loop ends. Otherwise the loop carries on and waits for the next message on
                    // the same socket.
                    if (acceptSocket.Connected == false)
                    {
                        expression("송수신오류", noPda, "클라이언트가 종료했습니다.");
                        // This break, like the zero-length read, leads to the code after the loop.
                        // Under a lock on the form it scans HTSocketHolder for the entry whose
                        // value is this same socket object, passes that entry's key, cast to long,
                        // to StopTheThread, and stops scanning at the first match. A key that is
                        // not a boxed long would make the cast throw.
                        break;
                    }
                }
            }
            // 단말기 접속이 끊기면 그 슬롯을 비운다.
            lock (this)
                foreach (System.Collections.DictionaryEntry slot in HTSocketHolder)
                    if (slot.Value == acceptSocket) { StopTheThread((long)slot.Key); break; }
        }
        #endregion
    }
}
