/*
 * Static helpers for database access over Npgsql. Each call opens its own connection from
 * ConnectionString and disposes it before returning. Every command is built by Command, so its SQL
 * text passes through OracleSql.ToPostgres first. Work with several statements runs inside
 * InTransaction, which commits only when the delegate returns normally. ExecArrayList and
 * ExecArrayListWithPhoto turn any exception into false, while GetDataTable, ExecCurrentSeeSeq and
 * GetSequnces let exceptions reach the caller.
 */
namespace HISPre.DataBaseHelp
{
    using System;
    using System.Collections;
    using System.Data;
    using HISPre.OracleStandIn;
    using Npgsql;

    /// <summary>
    /// 数据库访问帮助类。Every statement goes through OracleSql, which turns the few Oracle forms the
    /// database here can't parse into its own.
    /// </summary>
    public static class DataExecHelp
    {
        /// <summary>
        /// The connection string: setting HISPRE_DB, else the local database that db/setup.sh makes.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                // The variable is read on each access, so each new connection uses the value in
                // effect at that moment.
                return Environment.GetEnvironmentVariable("HISPRE_DB")
                    ?? "Host=127.0.0.1;Port=5432;Database=hispre;Username=hispre;Password=hispre";
            }
        }

        /// <summary>
        /// 查询，结果放入DataTable。A failing query throws with the database's message.
        /// </summary>
        public static DataTable GetDataTable(string sql)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, null, sql))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                DataTable dataTable = new DataTable();
                // Load reads every row before the reader and connection are disposed, so the table
                // stays usable after return; columns take the reader's names and types.
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// 在一个事务中执行多条语句：提交返回true，任一失败或未影响任何行时回滚并返回false。
        /// </summary>
        public static bool ExecArrayList(ArrayList sqlList)
        {
            // A null photoSql skips the photo step, leaving only the statement loop and its
            // zero-row rule.
            return ExecArrayListWithPhoto(sqlList, null, null);
        }

        /// <summary>
        /// Like ExecArrayList, and then photoSql with its :a bound to the photo's bytes.
        /// </summary>
        public static bool ExecArrayListWithPhoto(ArrayList sqlList, string photoSql, byte[] photo)
        {
            try
            {
                return InTransaction(delegate (NpgsqlConnection connection, NpgsqlTransaction transaction)
                {
                    foreach (object sql in sqlList)
                    {
                        // A statement that changes no row fails the whole batch. For example, an
                        // update whose where clause matches nothing throws here, so InTransaction
                        // never commits, every earlier statement is rolled back, and the catch
                        // below returns false.
                        if (Execute(connection, transaction, sql.ToString()) == 0)
                        {
                            throw new DataException("no row changed: " + sql);
                        }
                    }
                    if (photoSql != null)
                    {
                        // The Oracle-style bind name :a becomes Npgsql's @a before the bytes are
                        // bound. Unlike the list statements, this statement's row count is not
                        // checked.
                        using (NpgsqlCommand command = Command(connection, transaction, photoSql.Replace(":a", "@a")))
                        {
                            command.Parameters.AddWithValue("a", photo);
                            command.ExecuteNonQuery();
                        }
                    }
                    return true;
                });
            }
            catch (Exception)
            {
                // Connection errors, SQL errors and the zero-row DataException all end here as a
                // bare false, and the message is lost.
                return false;
            }
        }

        /// <summary>
        /// 取看诊序号：[0] update，未更新到行时执行 [1] insert，再由 [2] select 读出当前值，在一个事务中。
        /// </summary>
        public static string ExecCurrentSeeSeq(ArrayList sqlList)
        {
            return InTransaction(delegate (NpgsqlConnection connection, NpgsqlTransaction transaction)
            {
                // This is update-then-insert: when [0] finds no row, [1] creates it. The select in
                // [2] runs in the same transaction, so it sees what was just written. The list
                // needs at least three entries.
                if (Execute(connection, transaction, sqlList[0].ToString()) == 0)
                {
                    Execute(connection, transaction, sqlList[1].ToString());
                }
                using (NpgsqlCommand command = Command(connection, transaction, sqlList[2].ToString()))
                {
                    // Convert.ToString turns a null or DBNull result into an empty string.
                    // Exceptions are not caught here, unlike ExecArrayList.
                    return Convert.ToString(command.ExecuteScalar());
                }
            });
        }

        /// <summary>
        /// 取序列值：返回查询的第一个值。
        /// </summary>
        public static string GetSequnces(string sql)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, null, sql))
            {
                // A query that returns no row or a NULL value gives "", and a failing query throws
                // to the caller.
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Every statement reaches the database through here, rewritten by OracleSql.</summary>
        private static NpgsqlCommand Command(NpgsqlConnection connection, NpgsqlTransaction transaction, string sql)
        {
            // A null transaction means the statement runs on its own and commits at once.
            return new NpgsqlCommand(OracleSql.ToPostgres(sql), connection, transaction);
        }

        private static int Execute(NpgsqlConnection connection, NpgsqlTransaction transaction, string sql)
        {
            using (NpgsqlCommand command = Command(connection, transaction, sql))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// If work throws, Commit is skipped and disposing the transaction and connection rolls
        /// back everything work did. Only a normal return commits.
        /// </summary>
        private static T InTransaction<T>(Func<NpgsqlConnection, NpgsqlTransaction, T> work)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                T result = work(connection, transaction);
                transaction.Commit();
                return result;
            }
        }
    }
}
