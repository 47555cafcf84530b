/*
 * Uploads rows to one shared server the way a terminal does, then checks the database tables they
 * land in. ServerFixture supplies the running server and its port to every test in the class.
 * Before each test the constructor calls Db.Clear and inserts store 0001. The Upload helpers send
 * a ROWCOUNT frame, then the rows in batches, and return the last reply, while Row, Number and
 * Goods read and seed tables through Db. Several tests send a header kind and then a detail kind
 * on one connection, and some follow with [COMPLETE] or [END] frames.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

namespace MartPdaServer.Tests
{
    public class UploadTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared across the class; it holds the port and the server run whose log some tests read.
        /// </summary>
        readonly ServerFixture server;

        public UploadTests(ServerFixture server)
        {
            this.server = server;
            Db.Clear();
            Db.Insert("MS_STORE", "CD_STORE", "0001", "NM_STORE", "본점");
        }

        /// <summary>
        /// Sends rows as the terminal uploads them: ROWCOUNT=n, then batches of 20 rows joined by ‡
        /// with fields joined by †; returns the reply to the last batch.
        /// </summary>
        static string Upload(Terminal terminal, string gubun, params string[][] rows)
        {
            // The empty line prefix leaves each frame unchanged.
            return Upload(terminal, "", gubun, rows);
        }

        /// <summary>The same with line "[ONLINE]" in front of each frame, as the terminal sends an online upload.</summary>
        static string Upload(Terminal terminal, string line, string gubun, params string[][] rows)
        {
            // The ROWCOUNT frame goes first and must be answered with the kind followed by 0. 45
            // rows would then go as batches of 20, 20 and 5, and only the reply to the batch of 5
            // is returned. With no rows no batch is sent and null comes back.
            Assert.Equal(gubun + "0", terminal.Request(line + Terminal.Upload(gubun + "ROWCOUNT=" + rows.Length)));
            string reply = null;
            for (int i = 0; i < rows.Length; i += 20)
                reply = terminal.Request(line + Terminal.Upload(gubun + string.Join("‡", rows.Skip(i).Take(20).Select(r => string.Join("†", r)))));
            return reply;
        }

        string Upload(string gubun, params string[][] rows)
        {
            // Opens a new connection for a single upload and closes it afterwards.
            using (Terminal terminal = new Terminal(server.Port)) return Upload(terminal, gubun, rows);
        }

        static DataRow Row(string sql, params object[] values)
        {
            // Single fails the test unless the query returns exactly one row.
            return Db.Query(sql, values).Rows.Cast<DataRow>().Single();
        }

        static decimal Number(object value)
        {
            // Numeric columns may come back as different numeric types; converting to decimal lets
            // them compare with decimal literals.
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        static void Goods(string cdGoods, params object[] more)
        {
            // Seeds a goods row for store 0001 named 옛이름, in use, with buy price 900 and sale
            // price 1200; more appends further column and value pairs.
            Db.Insert("MS_GOODS", new object[] { "CD_STORE", "0001", "CD_GOODS", cdGoods, "NM_GOODS", "옛이름", "YN_USE", "Y", "PR_BUY", 900, "PR_SALE", 1200 }.Concat(more).ToArray());
        }

        [Fact]
        public void InputGoodsAddsNewGoodsAndSkipsExistingOnes()
        {
            // G1 already exists, so only G2 of the two uploaded rows is new.
            Goods("G1");

            // As the checks below show, fields 4 and 5 are the buy and sale prices, 8 is the
            // staff, 9 is a yyyyMMddHHmm time, and 10 to 12 are position, trade partner and class.
            string reply = Upload("[INPUTGOODS]",
                new[] { "0001", "G2", "새상품", "1kg", "1000", "1500", "0.33", "0", "S1", "202612051030", "P1", "B01", "0101" },
                new[] { "0001", "G1", "바꾼이름", "", "1", "2", "0", "0", "S1", "202612051030", "", "", "" });

            // The count covers both rows, including the skipped G1.
            Assert.Equal("[INPUTGOODS]2", reply);
            DataRow added = Row("SELECT * FROM MS_GOODS WHERE CD_GOODS = 'G2'");
            Assert.Equal(new object[] { "새상품", "1kg", "P1", "B01", "0101", "S1", "PDA" },
                         new[] { added["NM_GOODS"], added["NM_SPEC"], added["CD_POSITION"], added["CD_TRDPL"], added["CD_CLASS"], added["CD_SAWON_CHG"], added["PRG_INSERT"] });
            Assert.Equal(new[] { 1000m, 1500m }, new[] { Number(added["PR_BUY"]), Number(added["PR_SALE"]) });
            Assert.Equal(new DateTime(2026, 12, 5, 10, 30, 0), added["DT_CHANGE"]);
            // The existing G1 keeps its old name, and its skip shows only in terminal 02's log.
            Assert.Equal("옛이름", Row("SELECT NM_GOODS FROM MS_GOODS WHERE CD_GOODS = 'G1'")[0]);
            Assert.True(ProgramRun.WaitFor(() => server.Run.Log("02").Contains("중복신규상품SKIP")));
            // An online download of MS_GOODS filtered on G2 must return the new name in its third
            // field.
            Assert.Equal("새상품", server.Download("[MS_GOODS]", "[PDA_GUBUN=1][CD_GOODS=G2][CD_TRDPL=]", "[ONLINE]").Single()[2]);
        }

        [Fact]
        public void OrderStoresRequestsWithCancelsNegative()
        {
            // An earlier request for G1 with quantity 9; only two rows may remain afterwards, so
            // the upload replaces it.
            Db.Insert("SL_ORDER_REQUEST", "CD_STORE", "0001", "DS_ORDER", "2", "CD_GOODS", "G1", "QTY_REQUEST", 9);

            // Field 1 is the order kind: "1" stores the quantity negated, so G2's 4 becomes -4,
            // while "2" keeps G1's 3.
            Upload("[ORDER]",
                new[] { "0001", "2", "G1", "라면", "개", "3", "900", "1200", "S1", "202612051030" },
                new[] { "0001", "1", "G2", "우유", "개", "4", "500", "800", "S1", "202612051030" });

            DataTable rows = Db.Query("SELECT CD_GOODS, QTY_REQUEST, CD_SAWON, DT_CHANGE FROM SL_ORDER_REQUEST ORDER BY CD_GOODS");
            Assert.Equal(new[] { 3m, -4m }, rows.Rows.Cast<DataRow>().Select(r => Number(r["QTY_REQUEST"])));
            Assert.Equal("S1", rows.Rows[0]["CD_SAWON"]);
            Assert.Equal(new DateTime(2026, 12, 5, 10, 30, 0), rows.Rows[1]["DT_CHANGE"]);
        }

        [Fact]
        public void UnitAmtUpdatesNamesAndPrices()
        {
            Goods("G1");

            // Here the sale price comes before the buy price: 1300 goes to PR_SALE and 950 to
            // PR_BUY. The new name fills both name columns and 5 goes to QTY_SAFETY.
            Upload("[UNITAMT]", new[] { "0001", "G1", "새이름", "개", "1300", "950", "0.27", "5", "1", "S1", "202612051030", "P2", "B02", "매입처", "0102", "Y" });

            DataRow goods = Row("SELECT * FROM MS_GOODS WHERE CD_GOODS = 'G1'");
            Assert.Equal(new object[] { "새이름", "새이름", "P2", "B02", "0102", "Y", "1" },
                         new[] { goods["NM_GOODS"], goods["NM_GOODS_SHORT"], goods["CD_POSITION"], goods["CD_TRDPL"], goods["CD_CLASS"], goods["YN_SALEEND"], goods["DS_TAX"] });
            Assert.Equal(new[] { 1300m, 950m, 5m }, new[] { Number(goods["PR_SALE"]), Number(goods["PR_BUY"]), Number(goods["QTY_SAFETY"]) });
        }

        [Fact]
        public void SilsaStoresCountsOnlyWhileACountIsOpen()
        {
            // The fields include month 202612, warehouse W1, goods G1 and, at index 9, the counted
            // quantity 7.
            string[] count = { "0001", "202612", "W1", "G1", "라면", "개", "1200", "900", "10", "7", "3", "S1", "202612051030" };

            // With no YMD_SILSA set, the first upload is refused and its row is not kept; setting
            // the date opens the count, so the second upload is stored.
            string refused = Upload("[SILSA]", count);
            Db.Execute("UPDATE MS_STORE SET YMD_SILSA = '20261201'");
            Upload("[SILSA]", count);

            // The refusal follows the count reply as [TEMPERROR] text ending in [DATA_DEL].
            Assert.Equal("[SILSA]1[TEMPERROR]실사 준비가 안되었습니다.\n\n실사한 PDA자료는 삭제합니다.[DATA_DEL]", refused);
            DataRow row = Row("SELECT * FROM SL_SILSA_TEMP");
            // NO_POS gets 02 although no field of the row carries it.
            Assert.Equal(new object[] { "202612", "G1", "W1", "02", "S1" }, new[] { row["YM_SILSA"], row["CD_GOODS"], row["CD_WAREHOUSE"], row["NO_POS"], row["CD_SAWON_CHG"] });
            Assert.Equal(7m, Number(row["QTY_SILSA"]));
        }

        /// <summary>
        /// Index 1 is the date, 2 the slip number, 4 the trade partner, 5 the warehouse, 6 the duty
        /// amount, 11 the cash amount, 13 and 14 the order date and number it refers to, 15 the
        /// staff and 17 the device.
        /// </summary>
        static string[] BuyHeader(string ymdBuy)
        {
            return new[] { "0001", ymdBuy, "0001", "0", "B01", "W1", "1000", "100", "0", "0", "1100", "1100", "0", "20261201", "0001", "S1",
                           "2026-12-05 10:30:00", "02", "0", "0", "0", "1" };
        }

        /// <summary>
        /// Index 3 is the goods, 5 the buy price 1100 written back to the goods row, 7 the quantity
        /// 2, and 13 the sale price 1500.
        /// </summary>
        static string[] BuyLine(string ymdBuy)
        {
            return new[] { "0001", ymdBuy, "0001", "G1", "라면", "1100", "1000", "2", "1000", "100", "0", "0", "2200", "1500", "개", "1",
                           "2", "1100", "0", "0", "0", "0", "", "" };
        }

        [Fact]
        public void BuyStoresSlipLinesPriceHistoryAccountAndOrderReference()
        {
            Goods("G1");
            // Code kind 11, code 07 supplies CD_ACCT for the cash account row.
            Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "11", "CD_CODE", "07", "NM_CODE3", "3");
            Db.Insert("SL_ORDER_H", "CD_STORE", "0001", "YMD_ORDER", "20261201", "NO_ORDER", "0001", "DS_ORDER", "0", "CD_TRDPL", "B01");
            // Slip 0001 already exists for that date, so the uploaded slip 0001 is stored as 0002,
            // and every reference below uses 0002.
            Db.Insert("SL_BUY_H", "CD_STORE", "0001", "YMD_BUY", "20261205", "NO_BUY", "0001", "CD_TRDPL", "B09");

            using (Terminal terminal = new Terminal(server.Port))
            {
                Assert.Equal("[BUY_H]1", Upload(terminal, "[BUY_H]", BuyHeader("20261205")));
                Assert.Equal("[BUY_D]1", Upload(terminal, "[BUY_D]", BuyLine("20261205")));
            }

            DataRow slip = Row("SELECT * FROM SL_BUY_H WHERE NO_BUY = '0002'");
            // NO_ACCT_REF joins store, date and account number: 0001 + 20261205 + 001 gives
            // 000120261205001.
            Assert.Equal(new object[] { "B01", "W1", "000120261205001", "S1", "02" }, new[] { slip["CD_TRDPL"], slip["CD_WAREHOUSE"], slip["NO_ACCT_REF"], slip["CD_SAWON_CHG"], slip["NO_DEVICE_CHG"] });
            Assert.Equal(new[] { 1000m, 1100m }, new[] { Number(slip["AMT_DUTY"]), Number(slip["AMT_CASH"]) });
            DataRow line = Row("SELECT * FROM SL_BUY_D");
            Assert.Equal(new object[] { "0002", "G1" }, new[] { line["NO_BUY"], line["CD_GOODS"] });
            Assert.Equal(new[] { 1m, 2m, 1100m }, new[] { Number(line["SEQ"]), Number(line["QTY_BUY"]), Number(line["PR_BUY"]) });
            DataRow account = Row("SELECT * FROM SL_ACCT");
            Assert.Equal(new object[] { "001", "07", "B01" }, new[] { account["NO_ACCT"], account["CD_ACCT"], account["CD_TRDPL"] });
            Assert.Equal(1100m, Number(account["AMT_OUT"]));
            // The referenced order gets the buy date plus the new slip number: 20261205 + 0002.
            Assert.Equal("202612050002", Row("SELECT NO_BUY_REF FROM SL_ORDER_H")[0]);
            DataRow goods = Row("SELECT * FROM MS_GOODS WHERE CD_GOODS = 'G1'");
            Assert.Equal(new object[] { "라면", "20261205", "20261205" }, new[] { goods["NM_GOODS"], goods["YMD_BUY_FIRST"], goods["YMD_BUY_LAST"] });
            Assert.Equal(new[] { 1100m, 1500m }, new[] { Number(goods["PR_BUY"]), Number(goods["PR_SALE"]) });
            DataRow history = Row("SELECT * FROM MS_GOODS_TRD");
            Assert.Equal(new object[] { "B01", "G1", "20261205", "0002" }, new[] { history["CD_TRDPL"], history["CD_GOODS"], history["YMD_BUY"], history["NO_BUY_RCP"] });
        }

        [Fact]
        public void OnlineEditWithoutCashDropsTheAccountEntryAndANextEditWithCashAddsOne()
        {
            Goods("G1");
            Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "11", "CD_CODE", "07", "NM_CODE3", "3");
            // An existing slip with 1100 in cash, linked through NO_ACCT_REF to account row 001.
            Db.Insert("SL_BUY_H", "CD_STORE", "0001", "YMD_BUY", "20261205", "NO_BUY", "0001", "CD_TRDPL", "B01", "AMT_CASH", 1100, "NO_ACCT_REF", "000120261205001");
            Db.Insert("SL_ACCT", "CD_STORE", "0001", "YMD_OCCUR", "20261205", "NO_ACCT", "001", "CD_ACCT", "07", "AMT_OUT", 1100);

            foreach (string amtCash in new[] { "0", "5000" })
            {
                string[] header = BuyHeader("20261205");
                // Index 11 is the cash amount: the first pass sends 0 and the second 5000.
                header[11] = amtCash;
                using (Terminal terminal = new Terminal(server.Port))
                {
                    // With the [ONLINE] prefix the upload edits slip 0001 in place, so exactly one
                    // slip row exists at the end.
                    Assert.Equal("[BUY_H]1", Upload(terminal, "[ONLINE]", "[BUY_H]", header));
                    Assert.Equal("[BUY_D]1", Upload(terminal, "[ONLINE]", "[BUY_D]", BuyLine("20261205")));
                }
                // A cash amount of zero removes the account row.
                if (amtCash == "0") Assert.Equal(0, Db.Query("SELECT * FROM SL_ACCT").Rows.Count);
            }

            DataRow slip = Row("SELECT * FROM SL_BUY_H"), account = Row("SELECT * FROM SL_ACCT");
            Assert.Equal(5000m, Number(slip["AMT_CASH"]));
            Assert.Equal(5000m, Number(account["AMT_OUT"]));
            // The new account row's store, date and number must be joined again into the slip's
            // reference.
            Assert.Equal((string)account["CD_STORE"] + account["YMD_OCCUR"] + account["NO_ACCT"], slip["NO_ACCT_REF"]);
        }

        /// <summary>
        /// Index 3 is the sequence, 4 the kind, 5 to 7 the sale, buy and cash amounts, 9 card, 13
        /// and 14 the discounts, 17 duty, 19 tax, 21 the member or partner, 22 the staff, 23 the
        /// sale time built from the yyyyMMdd date with 10:30:00, and 25 the signature.
        /// </summary>
        static string[] SaleHeader(string ymdSale, string noSeq, string dsSale, string cdMember)
        {
            return new[] { "0001", ymdSale, "01", noSeq, dsSale, "3000", "2000", "1000", "0", "2000", "0", "0", "0", "0", "0", "0", "0",
                           "2700", "0", "300", "0", cdMember, "S1", ymdSale.Substring(0, 4) + "-" + ymdSale.Substring(4, 2) + "-" + ymdSale.Substring(6) + " 10:30:00",
                           "2026-12-05 10:31:00", "" };
        }

        /// <summary>
        /// Index 4 is the line number, 5 the kind, 6 the goods, 9 the quantity 2, 10 the price
        /// 1500, 14 the amount 3000, 18 and 20 the discounts, 25 the VAT 273, and 28 the position.
        /// </summary>
        static string[] SaleLine(string ymdSale, string noSeq, string dsSale)
        {
            return new[] { "0001", ymdSale, "01", noSeq, "1", dsSale, "G1", "라면", "", "2", "1500", "1500", "1000", "1000", "3000", "2000",
                           "0", "0", "0", "0", "0", "0", "0", "개", "0", "273", "0", "0", "P1", "", "0", "Y", "N", "0" };
        }

        [Fact]
        public void SaleStoresSlipsWithReceiptNumbersLinesVisitsAndSaleHistory()
        {
            // The slips are dated today, and the visit date and sale history below are checked
            // against it.
            string today = DateTime.Now.ToString("yyyyMMdd");
            Db.Insert("MS_MEMBER", "CD_STORE", "0001", "CD_MEMBER", "1234567890", "NM_MEMBER", "홍길동", "CNT_VISIT", 4, "AMT_SALE", 10000);
            // Receipt 0001 already exists today, so uploaded slips 1 and 2 become receipts 0002
            // and 0003, in sequence order.
            Db.Insert("SL_SALE_H", "CD_STORE", "0001", "YMD_SALE", today, "NO_POS", "01", "NO_RCP", "0001", "AMT_SALE", 1);
            Goods("G1");
            byte[] sign = new byte[9000];
            new Random(3).NextBytes(sign);
            string[] signed = SaleHeader(today, "2", "S", "S00001");
            // Index 25 carries the signature image as base64: 9000 random bytes that must come
            // back byte for byte.
            signed[25] = Convert.ToBase64String(sign);

            using (Terminal terminal = new Terminal(server.Port))
            {
                // A member slip of kind 0, followed by a kind S slip for trade partner S00001.
                Upload(terminal, "[SALE_H]", SaleHeader(today, "1", "0", "1234567890"), signed);
                Assert.Equal("[SALE_D]2", Upload(terminal, "[SALE_D]", SaleLine(today, "1", "0"), SaleLine(today, "2", "S")));
            }

            DataRow member = Row("SELECT * FROM SL_SALE_H WHERE NO_RCP = '0002'"), customer = Row("SELECT * FROM SL_SALE_H WHERE NO_RCP = '0003'");
            Assert.Equal(new object[] { "1234567890", "S1", "" }, new[] { member["CD_MEMBER"], member["CD_SAWON"], member["CD_TRDPL_SALE"] });
            Assert.Equal(new[] { 3000m, 2000m, 1000m, 2000m, 0m, 2700m, 300m },
                         new[] { "AMT_SALE", "AMT_BUY", "AMT_CASH", "AMT_CARD", "AMT_GIFT", "AMT_DUTY", "AMT_TAX" }.Select(c => Number(member[c])));
            Assert.Equal(DateTime.Today.AddHours(10).AddMinutes(30), member["DT_SALE"]);
            Assert.Equal("S00001", customer["CD_TRDPL_SALE"]);
            Assert.Equal(sign, customer["TRUST_SIGN_IMAGE"]);
            DataTable lines = Db.Query("SELECT * FROM SL_SALE_D ORDER BY NO_RCP");
            Assert.Equal(new object[] { "0002", "0003" }, lines.Rows.Cast<DataRow>().Select(r => r["NO_RCP"]));
            Assert.Equal(new object[] { "G1", "P1", "0" }, new[] { lines.Rows[0]["CD_GOODS"], lines.Rows[0]["CD_POSITION"], lines.Rows[0]["DS_SALE"] });
            Assert.Equal(new[] { 2m, 1500m, 273m }, new[] { Number(lines.Rows[0]["QTY_SALE"]), Number(lines.Rows[0]["PR_SALE"]), Number(lines.Rows[0]["AMT_VAT"]) });
            DataRow visit = Row("SELECT * FROM MS_MEMBER");
            // Visits go from 4 to 5 and sales from 10000 + 3000 to 13000.
            Assert.Equal(new[] { 5m, 13000m }, new[] { Number(visit["CNT_VISIT"]), Number(visit["AMT_SALE"]) });
            Assert.Equal(today, visit["YMD_VISIT"]);
            DataRow history = Row("SELECT * FROM MS_GOODS_TRD");
            Assert.Equal(new object[] { "S00001", "G1", today, "0003" }, new[] { history["CD_TRDPL"], history["CD_GOODS"], history["YMD_SALE"], history["NO_SALE_RCP"] });
            // Terminal 02's quick report row must show 6000, the two uploaded 3000 slips together.
            Assert.Equal(6000m, Number(server.Download("[QUICK_REPORT]").Single(r => r[0] == "02")[3]));
        }

        [Fact]
        public void ReturnedSaleStoresEveryAmountNegative()
        {
            string[] header = SaleHeader("20261205", "1", "B", ""), line = SaleLine("20261205", "1", "B");
            // Header fields 13 and 14 and line fields 18 and 20 carry discounts of 100.
            header[13] = header[14] = line[18] = line[20] = "100";

            using (Terminal terminal = new Terminal(server.Port))
            {
                Upload(terminal, "[SALE_H]", header);
                Assert.Equal("[SALE_D]1", Upload(terminal, "[SALE_D]", line));
            }

            DataRow slip = Row("SELECT * FROM SL_SALE_H"), sold = Row("SELECT * FROM SL_SALE_D");
            Assert.Equal(new[] { -3000m, -100m, -100m }, new[] { "AMT_SALE", "DC_MEMBER", "DC_CUT" }.Select(c => Number(slip[c])));
            // Return kind B negates every amount: the line amount 3000 less 100 and 100 is 2800,
            // stored as -2800.
            Assert.Equal(new[] { -2m, -100m, -100m, -2800m }, new[] { "QTY_SALE", "DC_MEMBER", "DC_CUT", "AMT_SALE" }.Select(c => Number(sold[c])));
        }

        [Fact]
        public void BuyAndSaleAreRefusedWhileAStockCountIsOpen()
        {
            // An open stock count date must refuse both buy and sale uploads.
            Db.Execute("UPDATE MS_STORE SET YMD_SILSA = '20261201'");

            string buy = Upload("[BUY_H]", BuyHeader("20261205"));
            string sale = Upload("[SALE_H]", SaleHeader("20261205", "1", "0", ""));

            // Both refusals end in [DATA_SKIP].
            Assert.Equal("[BUY_H]1[TEMPERROR]실사도중에는 매입을 저장 할 수 없습니다.[DATA_SKIP]", buy);
            Assert.Equal("[SALE_H]1[TEMPERROR]실사도중에는 판매를 저장 할 수 없습니다.[DATA_SKIP]", sale);
        }

        [Fact]
        public void SaleInAClosedMonthReopensItAndAlertsOnComplete()
        {
            // Month 202611 is closed, and the sale below is dated inside it.
            Db.Insert("SL_STOCK_MONTH", "CD_STORE", "0001", "YM_STOCK", "202611", "CD_GOODS", "G1", "QTY_BASE", 5, "YN_CLOSE", "Y");
            Db.Insert("SL_STOCK_MONTH", "CD_STORE", "0001", "YM_STOCK", "202612", "CD_GOODS", "G1", "QTY_BASE", 3, "YN_CLOSE", "N");
            // Code kind 60 already holds row 0007, so the alert row below becomes 0008.
            Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "60", "CD_CODE", "0007", "NM_CODE1", "202510");

            using (Terminal terminal = new Terminal(server.Port))
            {
                Upload(terminal, "[SALE_H]", SaleHeader("20261115", "1", "0", ""));
                Assert.Equal("[SALE_D]1", Upload(terminal, "[SALE_D]", SaleLine("20261115", "1", "0")));
                // The first [COMPLETE] after the back-dated sale carries the alert, and a second
                // one gets none.
                Assert.Equal("[COMPLETE][ALERT_SALE_TEMP]", terminal.Request(Terminal.Upload("[COMPLETE]")));
                Assert.Equal("[COMPLETE]", terminal.Request(Terminal.Upload("[COMPLETE]")));
            }

            Assert.Equal("N", Row("SELECT YN_CLOSE FROM SL_STOCK_MONTH")[0]);
            DataRow code = Row("SELECT * FROM MS_CODE WHERE CD_CODE = '0008'");
            // The alert row records the reopened month, the slip kind text, the sale date and the
            // staff.
            Assert.Equal(new object[] { "60", "202611", "판매전표", "20261115", "S1" }, new[] { code["CD_KIND"], code["NM_CODE1"], code["NM_CODE2"], code["NM_CODE3"], code["CD_SAWON_CHG"] });
            // No earlier slip exists on that day, so receipt number 0001 is kept.
            Assert.Equal("0001", Row("SELECT NO_RCP FROM SL_SALE_H")[0]);
            Assert.Equal(1, Db.Query("SELECT * FROM SL_SALE_D").Rows.Count);
        }

        [Fact]
        public void BoxGoodsLinksTheBoxToItsGoods()
        {
            Goods("BOX1");

            // Field 3 names the contained goods and field 6 gives the count of 20 per box.
            Upload("[BOXGOODS]", new[] { "0001", "BOX1", "라면박스", "G1", "라면", "", "20", "S1", "202612051030" });

            DataRow box = Row("SELECT * FROM MS_GOODS");
            Assert.Equal(new object[] { "G1", "S1", "PDA" }, new[] { box["CD_GOODS_T"], box["CD_SAWON_CHG"], box["PRG_CHG"] });
            Assert.Equal(20m, Number(box["QTY_NEPUM"]));
        }

        [Fact]
        public void SpcHoldsTheQuantityDiscountPrice()
        {
            Upload("[SPC]", new[] { "0001", "0", "G1", "라면", "900", "S1", "202612051030", "02" });

            DataRow spc = Row("SELECT * FROM MS_SPC_TEMP");
            Assert.Equal(new object[] { "0", "G1", "S1", "02" }, new[] { spc["DS_SPC"], spc["CD_GOODS"], spc["CD_SAWON"], spc["NO_DEVICE_CHG"] });
            Assert.Equal(900m, Number(spc["PR_SALE"]));
        }

        [Fact]
        public void BarcodeStoresThePrintLine()
        {
            Upload("[BARCODE]", new[] { "0001", "1", "003", "S1", "20261205", "G1", "라면", "2", "202612051030", "02" });

            DataRow print = Row("SELECT * FROM MS_PRINT_TEMP");
            // Template code "003" is stored as the integer 3.
            Assert.Equal(new object[] { "1", 3, "S1", "20261205", "G1", "02" }, new[] { print["DS_PRINT"], print["CD_TEMPLATE"], print["CD_SAWON"], print["YMD_INSERT"], print["CD_GOODS"], print["NO_DEVICE_CHG"] });
            Assert.Equal(2m, Number(print["QTY_PRINT"]));
        }

        [Fact]
        public void FailingRowRollsBackTheWholeUploadAndEndGoesToTheNextStep()
        {
            using (Terminal terminal = new Terminal(server.Port))
            {
                // The second row's buy price 천원 is not a number, so the whole upload fails.
                string reply = Upload(terminal, "[INPUTGOODS]",
                    new[] { "0001", "G2", "새상품", "", "1000", "1500", "0.33", "0", "S1", "202612051030", "", "", "" },
                    new[] { "0001", "G3", "잘못", "", "천원", "1500", "0.33", "0", "S1", "202612051030", "", "", "" });
                Assert.StartsWith("[ERROR][INPUTGOODS]", reply);
                Assert.Contains("천원", reply);
                // [END] after a failed upload is still answered with [NET_STEP].
                Assert.Equal("[NET_STEP]", terminal.Request(Terminal.Upload("[END]")));
            }

            // The valid G2 row must be rolled back together with the failed row.
            Assert.Equal(0, Db.Query("SELECT * FROM MS_GOODS").Rows.Count);
            Assert.True(ProgramRun.WaitFor(() => server.Run.Log("02").Contains("[업로드]종료")));
            Assert.Contains("[업로드DB에러][INPUTGOODS]", server.Run.Log("02"));
        }
    }
}
