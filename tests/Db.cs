using System;
using System.Threading;
using HISPre.DataBaseHelp;
using Npgsql;

namespace HISPre.Tests
{
    /// <summary>Makes the tests' own rows, with parameterised SQL, in the database the library uses.</summary>
    public static class Db
    {
        private static int counter;
        private static readonly string RunId = DateTime.Now.ToString("HHmmss") + new Random().Next(100, 999);

        static Db()
        {
            Environment.SetEnvironmentVariable("HEALTHCARD_STORE", System.IO.Path.GetTempFileName());
        }

        /// <summary>A value no other test or run uses.</summary>
        public static string NewId(string prefix)
        {
            return prefix + RunId + Interlocked.Increment(ref counter);
        }

        public static int Exec(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(DataExecHelp.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                    }
                    return command.ExecuteNonQuery();
                }
            }
        }

        public static string Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(DataExecHelp.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                    }
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
        }
    }
}
