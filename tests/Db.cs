/*
 * Helpers that let tests put their own rows into the database the library connects to, with SQL
 * that takes positional parameters. NewId gives each row a key unique within and across runs, so
 * tests can share one database without clearing it. Patient, Card, Level and Schedule build
 * fixtures on top of Exec. Run opens a fresh connection for each statement, so every helper
 * commits at once and is visible to the code under test. Hs builds the Hashtable shape the service
 * methods take as input.
 */
using System;
using System.Collections;
using System.Threading;
using HISPre.DataBaseHelp;
using Npgsql;

namespace HISPre.Tests
{
    /// <summary>Makes the tests' own rows, with parameterised SQL, in the database the library uses.</summary>
    public static class Db
    {
        /// <summary>
        /// Shared by every caller; only changed through Interlocked, so ids stay distinct when
        /// tests run in parallel.
        /// </summary>
        private static int counter;
        /// <summary>
        /// Fixed once per process: the clock time plus a random number from 100 to 998, so a rerun
        /// against the same database does not reuse an earlier run's keys.
        /// </summary>
        private static readonly string RunId = DateTime.Now.ToString("HHmmss") + new Random().Next(100, 999);

        static Db()
        {
            // Runs before any Db member is first used, pointing HEALTHCARD_STORE at a new empty
            // temp file that PlatformCard appends to.
            Environment.SetEnvironmentVariable("HEALTHCARD_STORE", System.IO.Path.GetTempFileName());
        }

        /// <summary>A value no other test or run uses.</summary>
        public static string NewId(string prefix)
        {
            // For example, prefix "E" with RunId "093015512" and the first increment gives
            // "E0930155121"; the counter is shared across prefixes, so numbers differ even between
            // prefixes.
            return prefix + RunId + Interlocked.Increment(ref counter);
        }

        /// <summary>A patient with one card; returns the patient's card_no.</summary>
        public static string Patient(string idenNo, string sex, string phone, string markNo, string markType)
        {
            // card_no is the patient key; the returned value is this, while kiosk calls identify
            // the patient by markNo.
            string cardNo = NewId("P");
            Exec("insert into com_patientinfo (card_no, name, birthday, sex_code, idenno, home, home_tel, pact_code, pact_name) "
                + "values ($1, $2, '1980-05-06', $3, $4, '测试地址', $5, '1', '普通')", cardNo, "患者" + cardNo, sex, idenNo, phone);
            // A null markNo makes a patient without a card row, for callers that pass card_no
            // directly.
            if (markNo != null)
            {
                // State 1 is the card state these tests use when they register with a card.
                Card(cardNo, markNo, markType, 1);
            }
            return cardNo;
        }

        public static void Card(string cardNo, string markNo, string markType, int state)
        {
            Exec("insert into fin_opb_accountcard (card_no, markno, type, state) values ($1, $2, $3, $4)", cardNo, markNo, markType, state);
        }

        /// <summary>A card on the health-card platform stand-in's file.</summary>
        public static void PlatformCard(string cardNumber, string idenNo, string name, string sex, string phone)
        {
            // Appends one line of ten tab-separated fields: card number, id number, name, sex, a
            // fixed birthday, the phone twice, the address twice and an empty last field.
            System.IO.File.AppendAllText(Environment.GetEnvironmentVariable("HEALTHCARD_STORE"),
                string.Join("\t", cardNumber, idenNo, name, sex, "1975-07-08", phone, phone, "平台地址", "平台地址", "") + "\n");
        }

        /// <summary>A registration level with a fee row for pact 1: reg 1, check 2, diagnosis 10, additional 3.</summary>
        public static string Level(bool special, int isDefault, int emergency)
        {
            // Creates the level and its pact-1 fee row together; a level without that fee row
            // would have no fees for pact 1.
            string code = NewId("L");
            Exec("insert into fin_opr_reglevel (reglevl_code, reglevl_name, valid_state, is_special, is_default, is_emergency) "
                + "values ($1, $2, '1', $3, $4, $5)", code, "级别" + code, special ? "1" : "0", isDefault, emergency);
            // Other fee sums follow from these: 1 + 2 + 10 = 13 without the additional fee and 16
            // with it.
            Exec("insert into fin_opr_regfeeonpact (pact_code, reglevl_code, reg_fee, chck_fee, diag_fee, oth_fee) values ('1', $1, 1, 2, 10, 3)", code);
            return code;
        }

        /// <summary>Today's schedule (schema_type 0 a department's, 1 a doctor's); returns its id.</summary>
        public static string Schedule(string level, string schemaType, string dept, string doct, int regLmt, int speLmt)
        {
            // The schedule is for current_date, morning noon code 1, 08:00 to 12:00, with every
            // taken counter at zero and regLmt and speLmt as the ordinary and special quotas.
            string id = NewId("SC");
            Exec("insert into fin_opr_schema (id, schema_type, see_date, noon_code, dept_code, dept_name, doct_code, doct_name, reg_lmt, reged, "
                + "valid_flag, begin_time, end_time, tel_lmt, tel_reged, tel_reging, spe_lmt, spe_reged, order_no, reglevl_code, reglevl_name) "
                + "values ($1, $2, current_date, '1', $3, '科室' || $3, $4, '医生' || $4, $5, 0, '1', current_date + time '08:00', "
                + "current_date + time '12:00', 0, 0, 0, $6, 0, 0, $7, '级别' || $7)", id, schemaType, dept, doct, regLmt, speLmt, level);
            return id;
        }

        public static int Exec(string sql, params object[] values)
        {
            // Returns the affected-row count.
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        public static string Scalar(string sql, params object[] values)
        {
            // Convert.ToString gives an empty string for a null or DBNull result, so a query with
            // no rows reads as "".
            return Run(sql, values, command => Convert.ToString(command.ExecuteScalar()));
        }

        /// <summary>A caller's Hashtable from key, value pairs.</summary>
        public static Hashtable Hs(params string[] pairs)
        {
            Hashtable hs = new Hashtable();
            // Needs an even count; an odd count makes pairs[i + 1] throw IndexOutOfRangeException,
            // and a repeated key keeps its last value.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                hs[pairs[i]] = pairs[i + 1];
            }
            return hs;
        }

        private static T Run<T>(string sql, object[] values, Func<NpgsqlCommand, T> work)
        {
            // Uses the library's own connection string, so fixtures land in the database the
            // service reads.
            using (NpgsqlConnection connection = new NpgsqlConnection(DataExecHelp.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    // Parameters are added in argument order and bound to $1, $2 and so on by
                    // position; null becomes DBNull.Value.
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                    }
                    return work(command);
                }
            }
        }
    }
}
