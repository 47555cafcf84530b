/*
 * Wraps SQL Server commands behind methods that report failure through two ref strings instead of
 * throwing: returnCode starts as "0000", becomes "1000" when a connection cannot be opened (in
 * DBExecuteSQLTrans, on any failure) and "2000" when the command fails, with the exception message
 * in returnValue. Methods given a connection string open and close their own connection. The Trans
 * methods run on the caller's connection and transaction, and DBExecuteDataReader on the caller's
 * connection or one it opens and hands back, leaving the close to the caller. Every
 * stored-procedure variant ends in the string-array DBExecuteStoredProcedureDataTable; the others
 * convert DataRows to strings or wrap the resulting table in a DataSet. Parameters pair names and
 * values by index.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MART_PDA_SERVER
{
    public class DBTools
    {
        string connectionString = StaticClass.connectionString;
        public DBTools()
        {
        }
        /// <summary>
        /// 호출하는 메소드에서 반드시 Close 해 줄 것
        /// </summary>
        public int DBExecuteSQLTrans(string SQL, string[] parameterName, string[] parameterValue,
                                       SqlConnection SqlConnection, SqlTransaction sqlTransaction, ref string returnCode, ref string returnValue)
        {
            // Runs a non-query inside the caller's transaction and returns the rows affected. The
            // connection is neither opened nor closed here, and a failure only sets the codes, so
            // commit or rollback stays with the caller. Any failure, including a value that is not
            // valid Base64 for an image, reports "1000" and returns 0. Because 0 is also a
            // possible count, test returnCode rather than the result.
            returnCode = "0000";
            returnValue = "";
            int n = 0;
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            try
            {
                sqlCommand = new SqlCommand(SQL, SqlConnection, sqlTransaction);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Clear();
                int count = parameterName.Length;
                int parameterLength = 100;
                for (int i = 0; i < count; i++)
                {
                    // A name with ":image" after at least one character (IndexOf > 0), e.g.
                    // "@photo:image", marks a binary value. The suffix is stripped, which writes
                    // "@photo" back into the caller's name array, and the value is Base64-decoded
                    // into an Image parameter sized to its byte count.
                    if (parameterName[i].IndexOf(":image") > 0)
                    {
                        parameterName[i] = parameterName[i].Replace(":image", "");
                        byte[] file = Convert.FromBase64String(parameterValue[i]);
                        parameterLength = file.Length;
                        sqlCommand.Parameters.Add(parameterName[i], SqlDbType.Image, parameterLength);
                        sqlCommand.Parameters[parameterName[i]].Value = file;
                    }
                    else
                    {
                        // Text values become VarChar sized to the larger of their length and 100:
                        // "abc" gets 100, a 250-character value gets 250. The value array must be
                        // at least as long as the name array, or the index throws and is reported
                        // as a failure.
                        parameterLength = parameterValue[i].Length > 100 ? parameterValue[i].Length : 100;
                        sqlCommand.Parameters.Add(parameterName[i], SqlDbType.VarChar, parameterLength);
                        sqlCommand.Parameters[parameterName[i]].Value = parameterValue[i];
                    }
                }
                n = sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ee)
            {
                returnCode = "1000";
                returnValue = ee.Message;
                return 0;
            }
            return n;
        }

        /// <summary>
        /// SQL 텍스트 실행
        /// </summary>
        public int DBExecuteSQL(string connectString, string SQL, string[] parameterName, string[] parameterValue, ref string returnCode, ref string returnValue)
        {
            // Opens a connection of its own and closes it after both success and command failure.
            // A failed open gives "1000" and a failed command "2000", and both return 0. Every
            // parameter is VarChar here, and no ":image" suffix is recognized.
            returnCode = "0000";
            returnValue = "";
            int n = 0;

            SqlConnection SqlConnection;
            try
            {
                SqlConnection = new SqlConnection(connectString); SqlConnection.Open();
            }
            catch (Exception ee)
            {
                returnCode = "1000";
                returnValue = ee.Message;
                return 0;
            }

            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            try
            {
                sqlCommand = new SqlCommand(SQL, SqlConnection);
                sqlCommand.Parameters.Clear();
                int count = parameterName.Length;
                int parameterLength = 100;
                for (int i = 0; i < count; i++)
                {
                    parameterLength = parameterValue[i].Length > 100 ? parameterValue[i].Length : 100;
                    sqlCommand.Parameters.Add(parameterName[i], SqlDbType.VarChar, parameterLength);
                    sqlCommand.Parameters[parameterName[i]].Value = parameterValue[i];
                }
                // ExecuteNonQuery reports the rows affected for INSERT, UPDATE and DELETE, and -1
                // for other statements.
                n = sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ee)
            {
                SqlConnection.Close();
                returnCode = "2000";
                returnValue = ee.Message;
                return 0;
            }
            SqlConnection.Close();
            return n;
        }

        //************************************************************************************
        // 입출력 구분 DataSet
        //
        // 입출력 구분 Parameter array 로 수정
        //
        //************************************************************************************
        /// <summary>
        /// 저장 프로시듀어를 이용한 DataSet 리턴
        /// </summary>
        public DataSet DBExecuteStoredProcedure(string connectString,
                                                 string storedProcedureName,
                                                 string[] parameterName,
                                                 ref string[] parameterValue,
                                                 SqlDbType[] parameterType,
                                                 string tableName,
                                                 ref string returnCode,
                                                 ref string returnValue)
        {
            // Every direction is Input, so nothing is copied back even though parameterValue is
            // passed by ref.
            int icnt = parameterName.Length;
            ParameterDirection[] parameterDirection = new ParameterDirection[icnt];
            for (int i = 0; i < icnt; i++) parameterDirection[i] = ParameterDirection.Input;

            DataTable dataTable = DBExecuteStoredProcedureDataTable(connectString, storedProcedureName, parameterName, ref parameterValue, parameterDirection, parameterType, tableName, ref returnCode, ref returnValue);

            DataSet DataSet = new DataSet();
            // If the connection fails, dataTable is null and the DataSet goes back empty with the
            // error code.
            if (dataTable != null) DataSet.Tables.Add(dataTable);
            return DataSet;
        }
        /// <summary>
        /// Names and values come from two DataRows and are matched by column position with the
        /// direction and type arrays.
        /// </summary>
        public DataSet DBExecuteStoredProcedure(string connectString,
                                                 string storedProcedureName,
                                                 DataRow parameterNameDataRow,
                                                 ref DataRow parameterValueDataRow,
                                                 ParameterDirection[] parameterDirection,
                                                 SqlDbType[] parameterType,
                                                 string tableName,
                                                 ref string returnCode,
                                                 ref string returnValue)
        {
            // Every ItemArray element is taken as its string form (DBNull as "").
            string[] parameterName = Array.ConvertAll(parameterNameDataRow.ItemArray, Convert.ToString);
            string[] parameterValue = Array.ConvertAll(parameterValueDataRow.ItemArray, Convert.ToString);

            // A DBNull item arrives as "", which the core overload sends as a database NULL, so a
            // null in the value row stays null going in.
            DataTable dataTable = DBExecuteStoredProcedureDataTable(connectString, storedProcedureName, parameterName, ref parameterValue, parameterDirection, parameterType, tableName, ref returnCode, ref returnValue);

            // The value row is overwritten with the string forms, including any Output or
            // InputOutput results, whether or not the call succeeded. Its columns must therefore
            // accept those strings.
            parameterValueDataRow.ItemArray = parameterValue;

            DataSet DataSet = new DataSet();
            if (dataTable != null) DataSet.Tables.Add(dataTable);

            return DataSet;
        }
        /// <summary>
        /// Output and InputOutput results come back in parameterValue once the procedure succeeds.
        /// </summary>
        public DataSet DBExecuteStoredProcedure(string connectString,
                                                 string storedProcedureName,
                                                 string[] parameterName,
                                                 ref string[] parameterValue,
                                                 ParameterDirection[] parameterDirection,
                                                 SqlDbType[] parameterType,
                                                 string tableName,
                                                 ref string returnCode,
                                                 ref string returnValue)
        {

            DataTable dataTable = DBExecuteStoredProcedureDataTable(connectString, storedProcedureName,
                                                                     parameterName, ref parameterValue,
                                                                     parameterDirection, parameterType,
                                                                     tableName,
                                                                     ref returnCode, ref returnValue);

            DataSet DataSet = new DataSet();
            if (dataTable != null) DataSet.Tables.Add(dataTable);

            return DataSet;
        }

        /// <summary>
        /// ParameterDirection 이 Input Parameter
        /// </summary>
        public DataTable DBExecuteStoredProcedureDataTable(string connectString,
                                                            string storedProcedureName,
                                                            string[] parameterName,
                                                            string[] parameterValue,
                                                            SqlDbType[] parameterType,
                                                            string tableName,
                                                            ref string returnCode,
                                                            ref string returnValue)
        {
            // With every direction Input, no values are written back to parameterValue.
            int icnt = parameterName.Length;
            ParameterDirection[] parameterDirection = new ParameterDirection[icnt];
            for (int i = 0; i < icnt; i++) parameterDirection[i] = ParameterDirection.Input;

            DataTable dataTable = DBExecuteStoredProcedureDataTable(connectString, storedProcedureName, parameterName, ref parameterValue,
                                                                   parameterDirection, parameterType, tableName, ref returnCode, ref returnValue);
            return dataTable;
        }
        /// <summary>
        /// DataRow ItemArray로 입력 받음
        /// </summary>
        public DataTable DBExecuteStoredProcedureDataTable(string connectString,
                                                               string storedProcedureName,
                                                               DataRow parameterNameDataRow,
                                                               ref DataRow parameterValueDataRow,
                                                               ParameterDirection[] parameterDirection,
                                                               SqlDbType[] parameterType,
                                                               string tableName,
                                                               ref string returnCode,
                                                               ref string returnValue)
        {
            // Uses the same string conversion and row write-back as the DataRow overload of
            // DBExecuteStoredProcedure, but returns the table itself, which is null when the
            // connection cannot be opened.
            string[] parameterName = Array.ConvertAll(parameterNameDataRow.ItemArray, Convert.ToString);
            string[] parameterValue = Array.ConvertAll(parameterValueDataRow.ItemArray, Convert.ToString);

            DataTable dataTable = DBExecuteStoredProcedureDataTable(connectString,
                                                                    storedProcedureName, parameterName, ref parameterValue,
                                                                    parameterDirection, parameterType, tableName,
                                                                    ref returnCode, ref returnValue);
            parameterValueDataRow.ItemArray = parameterValue;
            return dataTable;
        }
        /// <summary>
        /// 입출력 구분에 따른 DataTable 리턴
        /// </summary>
        public DataTable DBExecuteStoredProcedureDataTable(string connectString,
                                                               string storedProcedureName,
                                                               string[] parameterName,
                                                               ref string[] parameterValue,
                                                               ParameterDirection[] parameterDirection,
                                                               SqlDbType[] parameterType,
                                                               string tableName,
                                                               ref string returnCode,
                                                               ref string returnValue)
        {
            // Opens a connection of its own, adds one parameter per name with the given type,
            // direction and size, and fills a DataTable through a SqlDataAdapter. It then copies
            // Output and InputOutput values back into parameterValue as strings. A failed open
            // returns null with "1000"; a later failure returns "2000" with whatever table existed
            // by then.
            returnCode = "0000";
            returnValue = "";
            DataTable dataTable = null;

            SqlConnection SqlConnection;
            try
            {
                SqlConnection = new SqlConnection(connectString);
                SqlConnection.Open();
            }
            catch (Exception ee)
            {
                returnCode = "1000";
                returnValue = ee.Message;
                return dataTable;
            }

            try
            {
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                SqlCommand sqlCommand = new SqlCommand(storedProcedureName, SqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Clear();
                int iparameterCount = parameterName.Length;
                int iparameterLength = 100;
                for (int i = 0; i < iparameterCount; i++)
                {
                    // Size is the value length with a floor of 100, so "" gives 100. For
                    // variable-length types, an Output parameter's returned value is also held to
                    // this size.
                    iparameterLength = parameterValue[i].Length > 100 ? parameterValue[i].Length : 100;
                    sqlCommand.Parameters.Add(parameterName[i],
                                                parameterType[i],
                                                iparameterLength);
                    // An empty string is sent as a database NULL.
                    sqlCommand.Parameters[parameterName[i]].Value = (parameterValue[i] == "" ? (object)DBNull.Value : parameterValue[i]);
                    // The type and direction arrays are indexed like the names, so each must be at
                    // least as long as parameterName.
                    sqlCommand.Parameters[parameterName[i]].Direction = parameterDirection[i];
                }
                dataAdapter.SelectCommand = sqlCommand;
                dataTable = new DataTable();
                // Fill runs the procedure on the already open connection and loads the returned
                // rows. A procedure that returns no rows still leaves an empty table.
                dataAdapter.Fill(dataTable);

                // Output values are read only after Fill has consumed the results, because SQL
                // Server delivers them then. A DBNull output becomes "" through ToString, and
                // ReturnValue-direction parameters are not copied.
                dataTable.TableName = tableName;
                // Parameter Out -> return value
                for (int i = 0; i < iparameterCount; i++)
                    if (parameterDirection[i] == ParameterDirection.Output || parameterDirection[i] == ParameterDirection.InputOutput)
                        parameterValue[i] = sqlCommand.Parameters[parameterName[i]].Value.ToString();
            }
            catch (Exception ee)
            {
                // A failure during or after Fill returns the empty, unnamed table created before
                // it. An earlier failure, such as a short type array, returns null.
                SqlConnection.Close();
                returnCode = "2000";
                returnValue = ee.Message;
                return dataTable;
            }
            SqlConnection.Close();
            return dataTable;
        }

        /// <summary>
        /// SQL 텍스트 실행결과값을 DataSet으로 리턴
        /// </summary>
        public DataSet DBExecuteSQLDataSet(string connectString, string SQL, string[] parameterName, string[] parameterValue, string tableName, ref string returnCode, ref string returnValue)
        {
            // The table from DBExecuteSQLDataTable is wrapped in a new DataSet, which stays empty
            // when that table is null.
            DataSet DataSet = new DataSet();
            DataTable dataTable = DBExecuteSQLDataTable(connectString, SQL, parameterName, parameterValue, tableName, ref returnCode, ref returnValue);

            if (dataTable != null) DataSet.Tables.Add(dataTable);
            return DataSet;
        }

        /// <summary>
        /// SQL 텍스트 실행결과값을 DataTable으로 리턴
        /// </summary>
        public DataTable DBExecuteSQLDataTable(string connectString, string SQL, string[] parameterName, string[] parameterValue, string tableName, ref string returnCode, ref string returnValue)
        {
            // Runs a text query on a connection of its own and reads the result rows into a
            // DataTable named tableName, with every parameter sent as VarChar. A failed open
            // returns null with "1000". A failed query returns "2000" and may return null or an
            // unnamed table.
            returnCode = "0000";
            returnValue = "";
            DataTable dataTable = null;

            SqlConnection SqlConnection;
            try
            {
                SqlConnection = new SqlConnection(connectString); SqlConnection.Open();
            }
            catch (Exception ee)
            {
                returnCode = "1000";
                returnValue = ee.Message;
                return dataTable;
            }

            try
            {
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                SqlCommand sqlCommand = new SqlCommand(SQL, SqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Clear();
                int count = parameterName.Length;
                int parameterLength = 100;
                for (int i = 0; i < count; i++)
                {
                    // An empty name skips its slot, so fixed-size arrays can carry unused entries.
                    // The value array must still reach every index.
                    if (parameterName[i] != "")
                    {
                        parameterLength = parameterValue[i].Length > 100 ? parameterValue[i].Length : 100;
                        sqlCommand.Parameters.Add(parameterName[i], SqlDbType.VarChar, parameterLength);
                        sqlCommand.Parameters[parameterName[i]].Value = parameterValue[i];
                    }
                }

                SqlDataReader reader = sqlCommand.ExecuteReader();
                dataTable = new DataTable();
                // All rows are loaded before the connection is closed below, so the returned table
                // does not depend on the reader.
                dataTable.Load(reader, LoadOption.OverwriteChanges);

                dataTable.TableName = tableName;
            }
            catch (Exception ee)
            {
                SqlConnection.Close();
                returnCode = "2000";
                returnValue = ee.Message;
                return dataTable;
            }
            SqlConnection.Close();
            return dataTable;
        }

        /// <summary>
        /// 호출하는 메소드에서 반드시 Close 해 줄 것
        /// </summary>
        public SqlDataReader DBExecuteDataReader(ref SqlConnection SqlConnection, string connectString, string SQL, string[] parameterName, string[] parameterValue, ref string returnCode, ref string returnValue)
        {
            // Runs a text query and returns the open reader. When SqlConnection is null, a new
            // connection is opened and handed back through the ref; otherwise the given connection
            // is used as it is and must already be open. Nothing is closed here: after a "2000"
            // failure the reader is null, but a connection opened here stays open in the ref.
            returnCode = "0000";
            returnValue = "";
            SqlDataReader reader = null;

            if (SqlConnection == null)
            {
                try
                {
                    SqlConnection = new SqlConnection(connectString); SqlConnection.Open();
                }
                catch (Exception ee)
                {
                    returnCode = "1000";
                    returnValue = ee.Message;
                    return reader;
                }
            }

            try
            {
                SqlCommand sqlCommand = new SqlCommand(SQL, SqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Clear();
                int count = parameterName.Length;
                int parameterLength = 100;
                for (int i = 0; i < count; i++)
                {
                    parameterLength = parameterValue[i].Length > 100 ? parameterValue[i].Length : 100;
                    sqlCommand.Parameters.Add(parameterName[i], SqlDbType.VarChar, parameterLength);
                    sqlCommand.Parameters[parameterName[i]].Value = parameterValue[i];
                }

                // Unless the connection string enables MARS, no other command can run on this
                // connection until the reader is closed.
                reader = sqlCommand.ExecuteReader();
            }
            catch (Exception ee)
            {
                returnCode = "2000";
                returnValue = ee.Message;
                return reader;
            }
            return reader;
        }


        /// <summary>
        /// 전송 후 반드시 Close 해 줄 것
        /// </summary>
        public SqlDataReader DBExecuteDataReaderTrans(string SQL, string[] parameterName, string[] parameterValue,
                                       SqlConnection SqlConnection, SqlTransaction sqlTransaction, ref string returnCode, ref string returnValue)
        {
            // Builds the command on the caller's connection and transaction, and reports a failure
            // as "2000" with a null reader. Unless MARS is enabled, the reader must be closed
            // before any other command, commit or rollback runs on that connection.
            returnCode = "0000";
            returnValue = "";
            SqlDataReader reader = null;
            try
            {
                SqlCommand sqlCommand = new SqlCommand(SQL, SqlConnection, sqlTransaction);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Clear();
                int count = parameterName.Length;
                int parameterLength = 100;
                for (int i = 0; i < count; i++)
                {
                    parameterLength = parameterValue[i].Length > 100 ? parameterValue[i].Length : 100;
                    sqlCommand.Parameters.Add(parameterName[i], SqlDbType.VarChar, parameterLength);
                    sqlCommand.Parameters[parameterName[i]].Value = parameterValue[i];
                }

                reader = sqlCommand.ExecuteReader();
            }
            catch (Exception ee)
            {
                returnCode = "2000";
                returnValue = ee.Message;
                return reader;
            }
            return reader;
        }


    }
}
