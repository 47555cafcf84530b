/*
 * End-to-end tests of the download protocol. ServerFixture starts one server process for the test
 * class, set up for terminal 02 of store 0001. Each test writes its rows straight into the
 * database through Db, then asks for them over a Terminal connection. Download follows the
 * terminal's exchange: a ROWCOUNT request first, then one request per batch of 20, and it checks
 * the rows received against the count. xUnit builds a new DownloadTests for every test, so the
 * tables are cleared each time, while the server process stays up for the whole class.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Xunit;

namespace MartPdaServer.Tests
{
    /// <summary>One MART_PDA_SERVER.exe with the terminal PDA_02 of store 0001 for a class of tests.</summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Port is already chosen when the
        /// server is started with it.
        /// </summary>
        public readonly int Port = ProgramRun.FreePort();
        public readonly ProgramRun Run;

        public ServerFixture()
        {
            Run = new ProgramRun("MART_PDA_SERVER.exe", ServerStartTests.Config(ServerStartTests.Section("02", "0001", Port)));
            // The constructor waits until the terminal-02 log shows the start text, so no test
            // talks to the server before it is listening.
            ProgramRun.WaitFor(() => Run.Log("02").Contains("서버시작"));
        }

        /// <summary>
        /// Asks for gubun's rows as the terminal does: the ROWCOUNT request, then each batch of 20
        /// by its index, rows ended by CRLF and fields split at †.
        /// </summary>
        public List<string[]> Download(string gubun, string arguments = "", string line = "")
        {
            using (Terminal terminal = new Terminal(Port))
            {
                // line (such as [ONLINE]) goes only into the ROWCOUNT request; the batch requests
                // carry just gubun and the index.
                string reply = terminal.Request("[DOWNLOAD]" + line + gubun + "ROWCOUNT" + arguments);
                Assert.StartsWith(gubun + "ROWCOUNT=", reply);
                // The count follows gubun and the 9 characters of "ROWCOUNT=", and anything after
                // a † is extra text. For example, "[MS_GOODS]ROWCOUNT=1†G1…" gives 1.
                int count = int.Parse(reply.Substring(gubun.Length + 9).Split('†')[0]);
                List<string[]> rows = new List<string[]>();
                // Indexes run 0, 20, 40, …, so 25 rows take two requests (0 and 20) and 0 rows
                // take none.
                for (int index = 0; index < count; index += 20)
                {
                    string batch = terminal.Request("[DOWNLOAD]" + gubun + index);
                    Assert.StartsWith(gubun, batch);
                    // Each batch reply starts with gubun again, and empty entries are dropped, so
                    // a trailing CRLF adds no row.
                    rows.AddRange(batch.Substring(gubun.Length).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split('†')));
                }
                // The batches together must hold exactly the number of rows the ROWCOUNT reply
                // announced.
                Assert.Equal(count, rows.Count);
                return rows;
            }
        }

        public string Request(string text)
        {
            using (Terminal terminal = new Terminal(Port)) return terminal.Request(text);
        }

        public void Dispose()
        {
            Run.Dispose();
        }
    }

    public class DownloadTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;
        /// <summary>
        /// Worked out once, when the class is first used, in the yyyyMMdd form that the YMD_*
        /// columns hold.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

        public DownloadTests(ServerFixture server)
        {
            this.server = server;
            // Runs before every test, because xUnit makes a new instance for each one; the shared
            // server is not restarted.
            Db.Clear();
        }

        static decimal Number(string text)
        {
            // The invariant culture reads "." as the decimal point on any machine, and decimal
            // equality ignores trailing zeros, so "1.5000" still equals 1.5m.
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        static void Goods(string cdGoods, string nmGoods, params object[] more)
        {
            // Every goods row belongs to store 0001 and is in use; more adds further column-value
            // pairs after these.
            Db.Insert("MS_GOODS", new object[] { "CD_STORE", "0001", "CD_GOODS", cdGoods, "NM_GOODS", nmGoods, "YN_USE", "Y" }.Concat(more).ToArray());
        }

        [Fact]
        public void MsCodeSendsStoreCodesAndPrintTemplatesInBatchesOfTwenty()
        {
            for (int i = 1; i <= 24; i++)
                Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "02", "CD_CODE", i.ToString("00"), "NM_CODE1", "코드" + i, "DS_STATUS", "0");
            // The kind-99 code, the store-0002 code and the template with YN_USE N are not sent,
            // so 24 codes plus one template make the 25 rows.
            Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "99", "CD_CODE", "01", "DS_STATUS", "0");
            Db.Insert("MS_CODE", "CD_STORE", "0002", "CD_KIND", "02", "CD_CODE", "01", "DS_STATUS", "0");
            Db.Insert("MS_PRINT_H", "CD_STORE", "0001", "DS_PRINT", "1", "CD_TEMPLATE", 3, "NM_TEMPLATE", "가격표", "YN_USE", "Y");
            Db.Insert("MS_PRINT_H", "CD_STORE", "0001", "DS_PRINT", "1", "CD_TEMPLATE", 4, "NM_TEMPLATE", "안씀", "YN_USE", "N");

            // [CD_KIND=] with no value gives every kind, and 25 rows need two batch requests.
            List<string[]> rows = server.Download("[MS_CODE]", "[CD_KIND=]");
            List<string[]> kind02 = server.Download("[MS_CODE]", "[CD_KIND=02]");

            Assert.Equal(25, rows.Count);
            Assert.Equal(new[] { "0001", "02", "01", "코드1" }, rows[0].Take(4));
            Assert.Equal("24", rows[23][2]);
            // The print template comes last, with PN in the kind field and its template number 3
            // in the code field.
            Assert.Equal(new[] { "0001", "PN", "1", "3", "가격표" }, rows[24].Take(5));
            Assert.Equal(34, rows[24].Length);
            Assert.Equal("0", rows[24][33]);
            // Filtering by kind 02 leaves the 24 kind-02 codes and no template.
            Assert.Equal(Enumerable.Repeat("02", 24), kind02.Select(r => r[1]));
        }

        [Fact]
        public void MsStoreSendsEveryStoreWithReceiptTextsOnlyForItsOwn()
        {
            Db.Insert("MS_STORE", "CD_STORE", "0001", "NM_STORE", "본점", "RCP_TITLE1", "어서오세요");
            Db.Insert("MS_STORE", "CD_STORE", "0002", "NM_STORE", "지점", "RCP_TITLE1", "남의 인사");

            List<string[]> rows = server.Download("[MS_STORE]");

            string[] own = rows.Single(r => r[0] == "0001"), other = rows.Single(r => r[0] == "0002");
            Assert.Equal(new[] { "본점", "어서오세요" }, new[] { own[2], own[13] });
            // The other store's row is still sent, but its receipt title in field 13 is empty.
            Assert.Equal(new[] { "지점", "" }, new[] { other[2], other[13] });
        }

        [Fact]
        public void MsTrdSendsOpenPurchaseSuppliers()
        {
            Db.Insert("MS_TRD", "CD_STORE", "0001", "CD_TRDPL", "B01", "NM_TRDPL", "매입처", "DS_TRDPL", "B", "DS_STATUS", "0", "RATE_INCENTIVES", "1.5");
            Db.Insert("MS_TRD", "CD_STORE", "0001", "CD_TRDPL", "S01", "NM_TRDPL", "매출처", "DS_TRDPL", "S", "DS_STATUS", "0");
            Db.Insert("MS_TRD", "CD_STORE", "0001", "CD_TRDPL", "B02", "NM_TRDPL", "거래중지", "DS_TRDPL", "B", "DS_STATUS", "1");

            // Only B01 is a purchase supplier (B) with DS_STATUS 0; sales supplier S01 and B02
            // with DS_STATUS 1 are left out.
            string[] row = server.Download("[MS_TRD]", "[CD_TRDPL=][DS_TRDPL=]").Single();

            Assert.Equal(new[] { "0001", "B01", "매입처", "B", "0", "0" }, row.Take(6));
            // Compared as a number, since the rate may come back with any number of decimals.
            Assert.Equal(1.5m, Number(row[6]));
        }

        [Fact]
        public void MsMemberSendsMembersAndSalesCustomersByKind()
        {
            Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "05", "CD_CODE", "A", "NM_CODE1", "골드");
            Db.Insert("MS_MEMBER", "CD_STORE", "0001", "CD_MEMBER", "M01", "NM_MEMBER", "홍길동", "DS_MEMBER", "A", "DS_CLASS", "0",
                      "DS_STATUS", "0", "TEL_HOME", "02-123", "YN_TRUST", "0");
            Db.Insert("MS_TRD", "CD_STORE", "0001", "CD_TRDPL", "S01", "NM_TRDPL", "식당", "DS_TRDPL", "S", "DS_STATUS", "0",
                      "DS_PRICE", "2", "TEL_OFFICE", "031-1", "YN_TRUST", "N");

            // TRD_01 gives members and sales customers, TRD_02 only customers, and TRD_03 neither.
            List<string[]> both = server.Download("[MS_MEMBER]", "[TRD_01]");
            List<string[]> customers = server.Download("[MS_MEMBER]", "[TRD_02]");
            List<string[]> none = server.Download("[MS_MEMBER]", "[TRD_03]");

            // Field 4 names the member kind A through the MS_CODE kind-05 row inserted above.
            Assert.Equal(new[] { "0001", "M01", "홍길동", "A", "골드", "0", "회원", "02-123" }, both[0].Take(8));
            Assert.Equal("Y", both[0][10]);
            // The customer's DS_PRICE 2 fills field 3 and also sets the grade text in field 4.
            Assert.Equal(new[] { "0001", "S01", "식당", "2", "2등급", "1", "매출처", "031-1" }, both[1].Take(8));
            Assert.Equal(new[] { "S01" }, customers.Select(r => r[1]));
            Assert.Empty(none);
        }

        [Fact]
        public void MsSawonSendsStaffWithAuthorityOnlyToOtherTerminalKinds()
        {
            Db.Insert("MS_SAWON", "CD_STORE", "0001", "CD_SAWON", "S1", "NM_SAWON", "김직원", "NO_PASSWORD", "1234", "YN_AUTHORITY", "Y",
                      "DT_CHANGE", "2026-12-01 10:00:00");
            // Head-office store 0000 has 7 as the 253rd character of CONF. Only the PDA_GUBUN=2
            // reply carries that character and YN_AUTHORITY Y, as its last two fields.
            Db.Insert("MS_STORE", "CD_STORE", "0000", "CONF", new string('0', 252) + "7");

            string[] plain = server.Download("[MS_SAWON]", "[PDA_GUBUN=1][CD_SAWON=]").Single();
            string[] full = server.Download("[MS_SAWON]", "[PDA_GUBUN=2][CD_SAWON=S1]").Single();

            Assert.Equal(new[] { "0001", "S1", "김직원", "1234" }, plain.Take(4));
            // DT_CHANGE comes back as yyyyMMdd, and PDA_GUBUN=1 leaves the three fields after it
            // empty.
            Assert.Equal(new[] { "20261201", "", "", "" }, plain.Skip(15));
            Assert.Equal(new[] { "20261201", "", "Y", "7" }, full.Skip(15));
        }

        static void OrderHeader(string noOrder, string noBuyRef)
        {
            // The supplier row gives the name that is sent with each order in field 5.
            Db.Insert("MS_TRD", "CD_STORE", "0001", "CD_TRDPL", "B01", "NM_TRDPL", "매입처", "DS_TRDPL", "B", "DS_STATUS", "0");
            Db.Insert("SL_ORDER_H", "CD_STORE", "0001", "YMD_ORDER", "20261201", "NO_ORDER", noOrder, "DS_ORDER", "0", "CD_TRDPL", "B01",
                      "AMT_ORDER", 1000, "NO_BUY_REF", noBuyRef);
        }

        [Fact]
        public void SlOrderHSendsOrdersNotYetBought()
        {
            // A null NO_BUY_REF goes in as DBNull, so order 0001 is not yet bought. Order 0002
            // points to a buy slip and is left out.
            OrderHeader("0001", null);
            Db.Insert("SL_ORDER_H", "CD_STORE", "0001", "YMD_ORDER", "20261201", "NO_ORDER", "0002", "DS_ORDER", "0", "CD_TRDPL", "B01",
                      "NO_BUY_REF", "202612010001");

            string[] row = server.Download("[SL_ORDER_H]", "[YMD_ORDER=][NO_ORDER=]").Single();

            Assert.Equal(new[] { "0001", "20261201", "0001", "0", "B01", "매입처" }, row.Take(6));
            Assert.Equal(1000m, Number(row[10]));
        }

        [Fact]
        public void SlOrderDSendsOrderLinesWithGoodsAndBottlePrice()
        {
            OrderHeader("0001", "");
            Db.Insert("SL_ORDER_D", "CD_STORE", "0001", "YMD_ORDER", "20261201", "NO_ORDER", "0001", "CD_GOODS", "G1", "PR_ORDER", 500,
                      "QTY_ORDER", 2, "AMT_ORDER", 1000, "PR_SALE", 700);
            // G1 names bottle goods B1, whose PR_BUY of 100 comes back as field 15.
            Goods("G1", "라면", "NM_UNIT", "개", "DS_TAX", "0", "CD_BOTTLE", "B1");
            Goods("B1", "빈병", "PR_BUY", 100);

            string[] row = server.Download("[SL_ORDER_D]", "[YMD_ORDER=20261201][NO_ORDER=0001][CD_GOODS=]").Single();

            Assert.Equal(new[] { "0001", "20261201", "0001", "G1", "라면" }, row.Take(5));
            Assert.Equal(new[] { 500m, 2m }, new[] { Number(row[5]), Number(row[6]) });
            Assert.Equal(new[] { "개", "0" }, new[] { row[13], row[14] });
            Assert.Equal(100m, Number(row[15]));
        }

        static void Promotion(string dsSpc, string noSpc, string dtTo, string cdGoods, params object[] line)
        {
            // Every promotion header sells from 20260101 to dtTo and buys from 20261201 to
            // 20261231; line supplies the detail row's own columns.
            Db.Insert("MS_SPC_H", "CD_STORE", "0001", "DS_SPC", dsSpc, "NO_SPC", noSpc, "NM_SPC", "행사" + noSpc, "DT_FROM", "20260101",
                      "DT_TO", dtTo, "DT_FROM_BUY", "20261201", "DT_TO_BUY", "20261231", "YN_USE", "Y");
            Db.Insert("MS_SPC_D", new object[] { "CD_STORE", "0001", "DS_SPC", dsSpc, "NO_SPC", noSpc, "CD_GOODS", cdGoods }.Concat(line).ToArray());
        }

        [Fact]
        public void MsSpcHSendsRunningPromotions()
        {
            Promotion("0", "0001", "29991231", "G1");
            // Only 0001 is sent: 0002 ended on 20000101, and 0003 has DS_SPC 2.
            Promotion("0", "0002", "20000101", "G1");
            Promotion("2", "0003", "29991231", "G1");

            string[] row = server.Download("[MS_SPC_H]", "[DS_SPC=][NO_SPC=]").Single();

            Assert.Equal(new[] { "0001", "0", "0001", "행사0001" }, row.Take(4));
        }

        [Fact]
        public void MsSpcDSendsPromotionLinesOfTheGoods()
        {
            Promotion("0", "0001", "29991231", "G1", "PR_SALE", 900);
            Promotion("0", "0002", "29991231", "G2", "PR_SALE", 800);

            // Only G1's promotion line is asked for, so G2's line stays out.
            string[] row = server.Download("[MS_SPC_D]", "[CD_GOODS=G1][CD_CLASS=][CD_TRDPL=]").Single();

            Assert.Equal(new[] { "0001", "0", "0001", "G1" }, row.Take(4));
            Assert.Equal(900m, Number(row[5]));
        }

        [Fact]
        public void MsGoodsClassAndPositionSendFullNamesOfNestedCodes()
        {
            // Class codes nest by prefix: 0101 sits under 01 and 010101 under 0101, so the full
            // name joins each level with " > ".
            Db.Insert("MS_GOODS_CLASS", "CD_STORE", "0001", "CD_CLASS", "01", "NM_CLASS", "식품");
            Db.Insert("MS_GOODS_CLASS", "CD_STORE", "0001", "CD_CLASS", "0101", "NM_CLASS", "과자");
            Db.Insert("MS_GOODS_CLASS", "CD_STORE", "0001", "CD_CLASS", "010101", "NM_CLASS", "스낵");
            Db.Insert("MS_GOODS_POSITION", "CD_STORE", "0001", "CD_POSITION", "01", "NM_POSITION", "1번매대");
            Db.Insert("MS_GOODS_POSITION", "CD_STORE", "0001", "CD_POSITION", "0102", "NM_POSITION", "상단");

            // The download names drop the underscore that the table names have before CLASS and
            // POSITION.
            List<string[]> classes = server.Download("[MS_GOODSCLASS]");
            List<string[]> positions = server.Download("[MS_GOODSPOSITION]");

            Assert.Equal(new[] { "식품", "식품 > 과자", "식품 > 과자 > 스낵" }, classes.Select(r => r[3]));
            Assert.Equal(new[] { "0001", "0102", "상단", "1번매대 > 상단" }, positions[1]);
        }

        [Fact]
        public void QuickReportSummarisesTodaysSales()
        {
            // One receipt of 10000, sold at 10:00 today and paid entirely by card, with a buying
            // cost of 8000.
            Db.Insert("SL_SALE_H", "CD_STORE", "0001", "YMD_SALE", Today, "NO_POS", "01", "NO_RCP", "0001", "DS_SALE", "0", "AMT_SALE", 10000,
                      "AMT_BUY", 8000, "AMT_CARD", 10000, "AMT_CASH", 0, "AMT_CASHRCP", 0, "AMT_CHECK", 0, "AMT_TRUST", 0, "AMT_GIFT", 0,
                      "AMT_OKC", 0, "AMT_TMONEY", 0, "DT_SALE", DateTime.Today.AddHours(10).ToString("yyyy-MM-dd HH:mm:ss"));
            Db.Insert("SL_SALE_D", "CD_STORE", "0001", "YMD_SALE", Today, "NO_POS", "01", "NO_RCP", "0001", "SEQ", 1, "DS_SALE", "0",
                      "CD_GOODS", "G1", "QTY_SALE", 2, "PR_SALE", 5000, "AMT_BUY", 8000);
            Goods("G1", "라면", "CD_CLASS", "0101");
            Db.Insert("MS_GOODS_CLASS", "CD_STORE", "0001", "CD_CLASS", "01", "NM_CLASS", "식품");

            List<string[]> rows = server.Download("[QUICK_REPORT]");

            // Rows per group 00 to 05: group 03 has 24 rows, one of them "10~11", and group 04 has
            // two rows, one of them today.
            Assert.Equal(new[] { 1, 1, 1, 24, 2, 1 }, new[] { "00", "01", "02", "03", "04", "05" }.Select(g => rows.Count(r => r[0] == g)));
            string[] day = rows.Single(r => r[0] == "01"), goods = rows.Single(r => r[0] == "02");
            Assert.Equal(new[] { 10000m, 1m, 20m }, new[] { Number(day[2]), Number(day[3]), Number(day[4]) });
            Assert.Equal(new[] { "G1", "라면" }, goods.Skip(1).Take(2));
            // The sale at 10:00 falls in the 10~11 row of group 03.
            Assert.Equal(10000m, Number(rows.Single(r => r[0] == "03" && r[1] == "10~11")[4]));
            Assert.Equal(10000m, Number(rows.Single(r => r[0] == "04" && r[1] == Today)[2]));
            string[] share = rows.Single(r => r[0] == "05");
            // The goods' class 0101 is reported under the inserted class 01, which then holds a
            // share of 100.
            Assert.Equal(new[] { "01", "식품" }, share.Skip(1).Take(2));
            Assert.Equal(100m, Number(share[5]));
        }

        [Fact]
        public void MsGoodsSendsGoodsInUseWithTheirStock()
        {
            Db.Insert("MS_STORE", "CD_STORE", "0001");
            Goods("G1", "라면", "PR_SALE", 1000, "CD_GOODS_T", "G1", "QTY_NEPUM", 1, "DT_CHANGE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Goods("G2", "단종");
            // Goods always inserts YN_USE Y, so G2 is switched off afterwards and must not be
            // sent.
            Db.Execute("UPDATE MS_GOODS SET YN_USE = 'N' WHERE CD_GOODS = 'G2'");
            Db.Insert("SL_STOCK_MONTH", "CD_STORE", "0001", "YM_STOCK", Today.Substring(0, 6), "CD_GOODS", "G1", "QTY_BASE", 5);

            using (Terminal terminal = new Terminal(server.Port))
                Assert.Equal("[MS_GOODS]ROWCOUNT=1†G1000000000000-G1000000000000", terminal.Request("[DOWNLOAD][ONLINE][MS_GOODS]ROWCOUNT[PDA_GUBUN=1][CD_GOODS=][CD_TRDPL=]"));
            string[] row = server.Download("[MS_GOODS]", "[PDA_GUBUN=1][CD_GOODS=][CD_TRDPL=]", "[ONLINE]").Single();

            Assert.Equal(new[] { "0001", "G1", "라면" }, row.Take(3));
            Assert.Equal(1000m, Number(row[4]));
            // Field 16 is QTY_BASE 5 from this month's SL_STOCK_MONTH row.
            Assert.Equal(5m, Number(row[16]));
        }

        [Fact]
        public void MsGoodsOfflineAfterStartSendsGoodsChangedSinceTheFixDay()
        {
            // G1 was changed at 00:30 today and G2 at 23:30 yesterday.
            Goods("G1", "오늘", "DT_CHANGE", DateTime.Today.AddMinutes(30).ToString("yyyy-MM-dd HH:mm:ss"));
            Goods("G2", "어제", "DT_CHANGE", DateTime.Today.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm:ss"));

            // The START request sets today at 0000 as the fix time for terminal 02. The later
            // download without [ONLINE] then sends only goods changed since that time: G1 but not
            // G2.
            Assert.StartsWith("[DATETIME]", server.Request("[DOWNLOAD][START][NOPDA]02†" + Today + "0000"));
            string[] row = server.Download("[MS_GOODS]", "[PDA_GUBUN=1][CD_GOODS=][CD_TRDPL=]").Single();

            Assert.Equal("G1", row[1]);
        }

        [Fact]
        public void SilsaGoodsSendsStockOfTheOpenCountMonth()
        {
            // YMD_SILSA 20261201 makes 202612 the open count month, so the 202611 row with
            // quantity 9 is not sent.
            Db.Insert("MS_STORE", "CD_STORE", "0001", "YMD_SILSA", "20261201");
            Db.Insert("SL_SILSA", "CD_STORE", "0001", "YM_SILSA", "202612", "CD_GOODS", "G1", "CD_WAREHOUSE", "W1", "QTY_STOCK", 5);
            Db.Insert("SL_SILSA", "CD_STORE", "0001", "YM_SILSA", "202611", "CD_GOODS", "G1", "CD_WAREHOUSE", "W1", "QTY_STOCK", 9);

            string[] row = server.Download("[SILSA_GOODS]", "[CD_GOODS=][CD_WAREHOUSE=]").Single();

            Assert.Equal(new[] { "0001", "202612", "G1", "W1" }, row.Take(4));
            Assert.Equal(5m, Number(row[4]));
        }

        [Fact]
        public void SlOrderRequestSendsTheRequestAndDeleteRemovesIt()
        {
            Goods("G1", "라면", "NM_UNIT", "개");
            Db.Insert("SL_ORDER_REQUEST", "CD_STORE", "0001", "DS_ORDER", "2", "CD_GOODS", "G1", "QTY_REQUEST", 3, "CD_SAWON", "S1");

            string[] row = server.Download("[SL_ORDER_REQUEST]", "[DS_ORDER=2][CD_GOODS=G1]").Single();
            // The DELETE request takes the same arguments as the download and replies with only
            // the gubun and [DELETE].
            string deleted = server.Request("[DOWNLOAD][SL_ORDER_REQUEST][DELETE]ROWCOUNT[DS_ORDER=2][CD_GOODS=G1]");

            Assert.Equal(new[] { "0001", "2", "G1", "라면", "개" }, row.Take(5));
            Assert.Equal(3m, Number(row[5]));
            Assert.Equal("[SL_ORDER_REQUEST][DELETE]", deleted);
            Assert.Equal(0, Db.Query("SELECT * FROM SL_ORDER_REQUEST").Rows.Count);
        }

        static void BoughtSlip()
        {
            // NO_ACCT_REF spells store 0001, day 20261201 and number 001 in a row, matching the
            // SL_ACCT row inserted below, which the delete test expects to go with the slip.
            Db.Insert("SL_BUY_H", "CD_STORE", "0001", "YMD_BUY", "20261201", "NO_BUY", "0001", "DS_BUY", "0", "CD_TRDPL", "B01",
                      "AMT_DUTY", -1000, "AMT_TAX", -100, "DT_CHANGE", "2026-12-01 10:00:00", "NO_ACCT_REF", "000120261201001", "DS_STATUS", "B");
            Db.Insert("SL_BUY_D", "CD_STORE", "0001", "YMD_BUY", "20261201", "NO_BUY", "0001", "SEQ", 1, "CD_GOODS", "G1", "PR_BUY", 1100,
                      "QTY_BUY", -2, "AMT_DUTY", -2000, "AMT_TAX", -200, "PR_SALE", 1500);
            // NO_BUY_REF 202612010001 is YMD_BUY 20261201 followed by NO_BUY 0001, which ties
            // order 0003 to this slip.
            Db.Insert("SL_ORDER_H", "CD_STORE", "0001", "YMD_ORDER", "20261130", "NO_ORDER", "0003", "DS_ORDER", "0", "CD_TRDPL", "B01",
                      "AMT_ORDER", 1200, "NO_BUY_REF", "202612010001");
            Db.Insert("SL_ORDER_D", "CD_STORE", "0001", "YMD_ORDER", "20261130", "NO_ORDER", "0003", "CD_GOODS", "G1", "QTY_ORDER", 3, "PR_ORDER", 1100);
            Db.Insert("SL_ORDER_D", "CD_STORE", "0001", "YMD_ORDER", "20261130", "NO_ORDER", "0003", "CD_GOODS", "G2", "QTY_ORDER", 7, "PR_ORDER", 500);
            Db.Insert("SL_ACCT", "CD_STORE", "0001", "YMD_OCCUR", "20261201", "NO_ACCT", "001", "AMT_OUT", 1100);
        }

        [Fact]
        public void SlBuyHSendsSlipWithItsOrderAndDeleteRemovesSlipAccountAndOrderLink()
        {
            BoughtSlip();

            string[] row = server.Download("[SL_BUY_H]", "[YMD_BUY=][NO_BUY=][CD_TRDPL=]").Single();
            string deleted = server.Request("[DOWNLOAD][SL_BUY_H][DELETE]ROWCOUNT[YMD_BUY=20261201][NO_BUY=0001][CD_TRDPL=]");

            Assert.Equal(new[] { "0001", "20261201", "0001", "0", "B01" }, row.Take(5));
            // The slip's -1000 and -100 come back without their signs, as 1000 and 100.
            Assert.Equal(new[] { "1000", "100" }, new[] { row[6], row[7] });
            // Fields 10, 13 and 14 come from the linked order 0003: its amount 1200, its day and
            // its number.
            Assert.Equal(new[] { "1200", "20261130", "0003" }, new[] { row[10], row[13], row[14] });
            Assert.Equal("2026-12-01 10:00:00", row[16]);
            Assert.Equal("[SL_BUY_H][DELETE]", deleted);
            foreach (string table in new[] { "SL_BUY_H", "SL_BUY_D", "SL_ACCT" })
                Assert.Equal(0, Db.Query("SELECT * FROM " + table).Rows.Count);
            // The order itself stays, but its link to the deleted slip is cleared to NULL.
            Assert.Equal(DBNull.Value, Db.Query("SELECT NO_BUY_REF FROM SL_ORDER_H").Rows[0][0]);
        }

        [Fact]
        public void SlBuyDSendsLinesWithTheOrderedQuantityOfTheSameGoods()
        {
            BoughtSlip();
            Goods("G1", "라면", "DS_TAX", "1", "NM_UNIT", "개");

            string[] row = server.Download("[SL_BUY_D]", "[YMD_BUY=20261201][NO_BUY=0001]").Single();

            Assert.Equal(new[] { "0001", "20261201", "0001", "G1", "라면" }, row.Take(5));
            Assert.Equal(new[] { 1100m, 1000m, 2m }, new[] { Number(row[5]), Number(row[6]), Number(row[7]) });
            // 2200 is 1100 × 2. The last field, 3, is the QTY_ORDER of the same goods G1 in the
            // linked order, not the 7 of G2.
            Assert.Equal(new[] { "2200", "1500", "개", "1", "3" }, new[] { row[12], row[13], row[14], row[15], row[16] });
        }

        [Fact]
        public void SlOrderBuyDPricesOrderLinesByTheFirstMatchingPromotion()
        {
            Db.Insert("SL_ORDER_D", "CD_STORE", "0001", "YMD_ORDER", "20261201", "NO_ORDER", "0001", "CD_GOODS", "G1", "QTY_ORDER", 2, "PR_ORDER", 900);
            Db.Insert("SL_ORDER_D", "CD_STORE", "0001", "YMD_ORDER", "20261201", "NO_ORDER", "0001", "CD_GOODS", "G2", "QTY_ORDER", 1, "PR_ORDER", 900);
            Goods("G1", "라면", "PR_BUY", 1000, "PR_SALE", 1500, "DS_TAX", "0", "CD_CLASS", "0101");
            Goods("G2", "우유", "PR_BUY", 1000, "PR_SALE", 1500, "DS_TAX", "1");
            Db.Insert("MS_GOODS_TRD", "CD_STORE", "0001", "CD_TRDPL", "B01", "CD_GOODS", "G2", "PR_BUY", 950, "PR_SALE", 1400);
            // G1 matches both its own promotion 0001 and the class promotion 0002 on class 0101,
            // and the test expects 0001 to be the one taken.
            Promotion("0", "0001", "29991231", "G1", "PR_BUY", 800, "PR_SALE", 1200);
            Promotion("1", "0002", "29991231", "0101", "RT_BUY", 10, "RT_SALE", 20);

            // YMD_BUY 20261205 lies inside the buying window, 20261201 to 20261231, of every
            // promotion here.
            List<string[]> rows = server.Download("[SL_ORDER_BUY_D]", "[YMD_ORDER=20261201][NO_ORDER=0001][YMD_BUY=20261205][CD_TRDPL=B01][DS_PRICE=9]");

            Assert.Equal(new[] { "G1", "G2" }, rows.Select(r => r[3]));
            Assert.Equal(new[] { 800m, 1200m }, new[] { Number(rows[0][5]), Number(rows[0][7]) });
            Assert.Equal(new[] { "0", "0001" }, rows[0].Skip(15));
            // G2 has no promotion, so supplier B01's MS_GOODS_TRD prices of 950 and 1400 apply;
            // 863.64 equals 950 / 1.1 rounded to two places.
            Assert.Equal(new[] { 950m, 863.64m, 1400m }, new[] { Number(rows[1][5]), Number(rows[1][6]), Number(rows[1][7]) });
        }

        [Fact]
        public void CheckSilsaCloseSendsCountDateClosedMonthAndSlipStatus()
        {
            Db.Insert("MS_STORE", "CD_STORE", "0001", "YMD_SILSA", "20261201");
            // Month 202612 is closed (YN_CLOSE Y): a buy day in it gives Y, and one in 202611
            // gives N. No slip 0002 exists, yet both replies end in B.
            Db.Insert("SL_STOCK_MONTH", "CD_STORE", "0001", "YM_STOCK", "202612", "CD_GOODS", "G1", "YN_CLOSE", "Y");

            string[] closed = server.Download("[CHECK_SILSA_CLOSE]", "[YMD_BUY=20261205][NO_BUY=0002]").Single();
            string[] open = server.Download("[CHECK_SILSA_CLOSE]", "[YMD_BUY=20261105][NO_BUY=0002]").Single();

            Assert.Equal(new[] { "20261201", "Y", "B" }, closed);
            Assert.Equal(new[] { "20261201", "N", "B" }, open);
        }

        [Fact]
        public void SearchSpcSendsThePromotionPriceOfTheGoodsOrOfItsClass()
        {
            Goods("G1", "라면", "PR_BUY", 1000, "PR_SALE", 1500);
            Goods("G3", "우동", "CD_CLASS", "K1", "PR_BUY", 2000, "PR_SALE", 3000);
            // The rates come off the goods prices: G1 gives 1000 − 10% = 900 and 1500 − 20% =
            // 1200. G3, through its class K1, gives 1800 and 2400 from 2000 and 3000.
            Promotion("1", "0001", "29991231", "G1", "RT_BUY", 10, "RT_SALE", 20);
            Promotion("1", "0002", "29991231", "K1", "RT_BUY", 10, "RT_SALE", 20);

            string[] row = server.Download("[SEARCH_SPC]", "[YMD_BUY=20261205][CD_GOODS=G1][CD_TRDPL=][CD_CLASS=]").Single();
            string[] byClass = server.Download("[SEARCH_SPC]", "[YMD_BUY=20261205][CD_GOODS=G3][CD_TRDPL=][CD_CLASS=K1]").Single();

            Assert.Equal(new[] { "1", "0001" }, row.Take(2));
            Assert.Equal(new[] { 900m, 1200m }, new[] { Number(row[2]), Number(row[3]) });
            Assert.Equal(new[] { "1", "0002" }, byClass.Take(2));
            Assert.Equal(new[] { 1800m, 2400m }, new[] { Number(byClass[2]), Number(byClass[3]) });
        }

        [Fact]
        public void CheckDupplicationBuySendsSlipsOfTheSameSupplierAndAmount()
        {
            // Slip 0001 totals 4545 + 455 = 5000, matching AMT_BUY; slip 0002 totals 7000 and is
            // not sent.
            Db.Insert("SL_BUY_H", "CD_STORE", "0001", "YMD_BUY", "20261205", "NO_BUY", "0001", "CD_TRDPL", "B01", "AMT_DUTY", 4545, "AMT_TAX", 455);
            Db.Insert("SL_BUY_H", "CD_STORE", "0001", "YMD_BUY", "20261205", "NO_BUY", "0002", "CD_TRDPL", "B01", "AMT_DUTY", 7000);

            List<string[]> rows = server.Download("[CHECK_DUPPLICATION_BUY]", "[YMD_BUY=20261205][CD_TRDPL=B01][AMT_BUY=5000]");

            Assert.Equal(new[] { "20261205", "0001" }, rows.Single());
        }

        [Fact]
        public void SlSilsaTempSendsCountsWithTheirDifference()
        {
            Db.Insert("MS_STORE", "CD_STORE", "0001", "YMD_SILSA", "20261201");
            Goods("G1", "라면");
            Db.Insert("SL_SILSA", "CD_STORE", "0001", "YM_SILSA", "202612", "CD_GOODS", "G1", "CD_WAREHOUSE", "W1", "QTY_STOCK", 10);
            Db.Insert("SL_SILSA_TEMP", "CD_STORE", "0001", "YM_SILSA", "202612", "CD_GOODS", "G1", "CD_WAREHOUSE", "W1", "NO_POS", "01",
                      "QTY_SILSA", 7, "CD_SAWON_CHG", "S1");

            string[] row = server.Download("[SL_SILSA_TEMP]", "[CD_GOODS=][CD_WAREHOUSE=][NO_POS=01]").Single();

            Assert.Equal(new[] { "0001", "202612", "W1", "G1", "라면" }, row.Take(5));
            // Stock 10 comes from SL_SILSA, count 7 from the temp row, and the difference is 10 −
            // 7 = 3.
            Assert.Equal(new[] { 10m, 7m, 3m }, new[] { Number(row[8]), Number(row[9]), Number(row[10]) });
            Assert.Equal("S1", row[11]);
        }

        [Fact]
        public void SlSpcTempSendsTheHeldPromotionAndDeleteRemovesIt()
        {
            Goods("G1", "라면");
            // The download is named SL_SPC_TEMP, but its rows live in MS_SPC_TEMP.
            Db.Insert("MS_SPC_TEMP", "CD_STORE", "0001", "DS_SPC", "0", "CD_GOODS", "G1", "PR_SALE", 900, "CD_SAWON", "S1", "NO_DEVICE_CHG", "02");

            string[] row = server.Download("[SL_SPC_TEMP]", "[DS_SPC=0][CD_GOODS=G1]").Single();
            string deleted = server.Request("[DOWNLOAD][SL_SPC_TEMP][DELETE]ROWCOUNT[DS_SPC=0][CD_GOODS=G1]");

            Assert.Equal(new[] { "0001", "0", "G1", "라면" }, row.Take(4));
            Assert.Equal(900m, Number(row[4]));
            Assert.Equal("[SL_SPC_TEMP][DELETE]", deleted);
            Assert.Equal(0, Db.Query("SELECT * FROM MS_SPC_TEMP").Rows.Count);
        }

        [Fact]
        public void SlPrintTempSendsThePrintLineAndDeleteRemovesIt()
        {
            Goods("G1", "라면");
            Db.Insert("MS_PRINT_TEMP", "CD_STORE", "0001", "DS_PRINT", "1", "CD_TEMPLATE", 5, "CD_SAWON", "S1", "YMD_INSERT", "20261205",
                      "CD_GOODS", "G1", "QTY_PRINT", 2);
            // CD_TEMPLATE is stored as 5 but asked for as 005, and the row sends it back as 005.
            string arguments = "[DS_PRINT=1][CD_TEMPLATE=005][CD_SAWON=S1][YMD_INSERT=20261205][CD_GOODS=G1]";

            string[] row = server.Download("[SL_PRINT_TEMP]", arguments).Single();
            string deleted = server.Request("[DOWNLOAD][SL_PRINT_TEMP][DELETE]ROWCOUNT" + arguments);

            Assert.Equal(new[] { "0001", "1", "005", "S1", "20261205", "G1", "라면" }, row.Take(7));
            Assert.Equal(2m, Number(row[7]));
            Assert.Equal("[SL_PRINT_TEMP][DELETE]", deleted);
            Assert.Equal(0, Db.Query("SELECT * FROM MS_PRINT_TEMP").Rows.Count);
        }

        [Fact]
        public void MsGoodsStandardSendsTheHeadOfficeGoods()
        {
            // These goods belong to store 0000, not to the terminal's store 0001.
            Db.Insert("MS_GOODS", "CD_STORE", "0000", "CD_GOODS", "G1", "NM_GOODS", "라면", "NM_SPEC", "120g", "PR_BUY", 1000, "PR_SALE", 1500, "DS_TAX", "0");

            string[] row = server.Download("[MS_GOODS_STANDARD]", "[CD_GOODS=G1]").Single();

            Assert.Equal(new[] { "G1", "라면", "120g" }, row.Take(3));
            Assert.Equal(new[] { "1500", "0" }, row.Skip(4));
        }

        [Fact]
        public void ResendRepeatsTheLastBatchAndEndDropsTheRows()
        {
            Db.Insert("MS_CODE", "CD_STORE", "0001", "CD_KIND", "02", "CD_CODE", "01", "NM_CODE1", "코드", "DS_STATUS", "0");
            using (Terminal terminal = new Terminal(server.Port))
            {
                terminal.Request("[DOWNLOAD][MS_CODE]ROWCOUNT[CD_KIND=02]");
                string batch = terminal.Request("[DOWNLOAD][MS_CODE]0");
                Assert.StartsWith("[MS_CODE]0001†02†01†코드", batch);
                // RESEND returns the last batch again, unchanged.
                Assert.Equal(batch, terminal.Request("[DOWNLOAD][RESEND]"));
                // END gets no reply, so Send is used and the test watches the log instead.
                terminal.Send("[DOWNLOAD][END]");
                Assert.True(ProgramRun.WaitFor(() => server.Run.Log("02").Contains("[다운로드]종료")));
                // After END the rows are gone, so the same batch request returns just the gubun.
                Assert.Equal("[MS_CODE]", terminal.Request("[DOWNLOAD][MS_CODE]0"));
            }
        }

        [Fact]
        public void FailingStatementSendsTheDatabaseMessage()
        {
            // 9999999999999 does not fit in INT, so the conversion fails; the test takes the
            // expected message from a statement of its own.
            Db.Insert("MS_GOODS", "CD_STORE", "0000", "CD_GOODS", "G1", "NM_GOODS", "라면", "PR_SALE", "9999999999999");
            string message = Assert.Throws<SqlException>(() => Db.Query("SELECT CONVERT(INT, PR_SALE) FROM MS_GOODS")).Message;

            // The server must reply with [ERROR] followed by the database's message, unchanged.
            Assert.Equal("[ERROR]" + message, server.Request("[DOWNLOAD][MS_GOODS_STANDARD]ROWCOUNT[CD_GOODS=G1]"));
        }

        [Fact]
        public void UnreachableDatabaseSendsTheConnectionError()
        {
            int port = ProgramRun.FreePort();
            // The database port in the connection text is swapped for another free port, where
            // nothing answers.
            string config = ServerStartTests.Config(ServerStartTests.Section("02", "0001", port)).Replace("127.0.0.1,1433", "127.0.0.1," + ProgramRun.FreePort());
            using (ProgramRun run = new ProgramRun("MART_PDA_SERVER.exe", config))
            using (Terminal terminal = new Terminal(port))
            {
                string reply = terminal.Request("[DOWNLOAD][MS_STORE]ROWCOUNT");
                Assert.StartsWith("[ERROR]", reply);
                // The reply must hold more than [ERROR] alone; the connection error text follows
                // it.
                Assert.True(reply.Length > 10);
                Assert.True(ProgramRun.WaitFor(() => run.Log("02").Contains("송수신오류")));
            }
        }
    }
}
