/*
 * Gives the tests direct access to the database. Clear empties every listed table. Insert builds
 * an INSERT with @p0, @p1, … placeholders. Execute and Query each open their own connection, bind
 * the values through Command and close the connection again. Values go over as varchar text or
 * NULL, so the database converts each one to its column's type.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MartPdaServer.Tests
{
    /// <summary>
    /// The test's own rows, put in and read back through SqlClient and the SQL Server stand-in.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// When the MART_DB environment variable is set, it replaces the built-in connection
        /// string.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("MART_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=MART;User ID=mart;Password=mart";

        /// <summary>
        /// Clear deletes from these tables one by one; a table missing from this list keeps its
        /// rows from one test to the next.
        /// </summary>
        static readonly string[] Tables = { "MS_STORE", "MS_CODE", "MS_PRINT_H", "MS_PRINT_TEMP", "MS_TRD", "MS_MEMBER", "MS_SAWON",
            "MS_SAWON_STORE", "MS_GOODS_CLASS", "MS_GOODS_POSITION", "MS_GOODS", "MS_GOODS_TRD", "MS_SPC_H", "MS_SPC_D", "MS_SPC_TEMP",
            "SL_ORDER_REQUEST", "SL_ORDER_H", "SL_ORDER_D", "SL_BUY_H", "SL_BUY_D", "SL_ACCT", "SL_SALE_H", "SL_SALE_D",
            "SL_STOCK_MONTH", "SL_SILSA", "SL_SILSA_TEMP" };

        public static void Clear()
        {
            foreach (string table in Tables) Execute("DELETE FROM " + table);
        }

        /// <summary>Runs sql with values bound to @p0, @p1, …</summary>
        public static int Execute(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = Command(connection, sql, values))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static DataTable Query(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = Command(connection, sql, values))
            {
                connection.Open();
                DataTable table = new DataTable();
                // DataTable.Load reads every row before the using blocks close the reader's
                // connection, so the returned table stays usable afterwards.
                table.Load(command.ExecuteReader());
                return table;
            }
        }

        /// <summary>Puts one row in table: columns and values alternate.</summary>
        public static void Insert(string table, params object[] columnsAndValues)
        {
            string columns = "", names = "";
            // An odd item at the end, a column name with no value, is dropped by the integer
            // division: 5 items give 2 pairs.
            object[] values = new object[columnsAndValues.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                columns += (i > 0 ? ", " : "") + columnsAndValues[2 * i];
                names += (i > 0 ? ", " : "") + "@p" + i;
                values[i] = columnsAndValues[2 * i + 1];
            }
            Execute("INSERT INTO " + table + " (" + columns + ") VALUES (" + names + ")", values);
        }

        static SqlCommand Command(SqlConnection connection, string sql, object[] values)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.Add("@p" + i, SqlDbType.VarChar, 8000).Value = values[i] == null ? (object)DBNull.Value : values[i].ToString();
            return command;
        }
    }
}
