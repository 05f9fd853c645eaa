/*
 * Runs database queries for a connectivity check and the server time, returning "0" on success and
 * "1" on failure as a string status. Details go into the public fields, ErrMessage for exceptions
 * and ReturnMessage for result XML, which callers read after the call.
 */
namespace HISPre.Bussiness
{
    using System;
    using System.Collections;
    using System.Data;
    using HISPre.DataBaseHelp;

    public class CommonServices
    {
        /// <summary>
        /// Static, so shared by every instance and subclass.
        /// </summary>
        protected static Hashtable HsRegTranNo = new Hashtable();
        protected static Hashtable HsTranNo = new Hashtable();
        /// <summary>
        /// Overwritten with full exception text on failure; success paths never reset it.
        /// </summary>
        public string ErrMessage = "调用接口正常。";
        public string ReturnMessage = "";

        public virtual string NetTest()
        {
            try
            {
                DataTable dataTable = DataExecHelp.GetDataTable(CommonSql.SqlNetTest);
                // An empty result throws at Rows[0], which the catch turns into "1".
                if (dataTable != null && !string.IsNullOrEmpty(dataTable.Rows[0][0].ToString()))
                {
                    return "0";
                }
                return "1";
            }
            catch (Exception exception)
            {
                this.ErrMessage = exception.ToString();
                return "1";
            }
        }

        public virtual string GetServiceTime()
        {
            try
            {
                string format = "<ResultData><ServiceTime>{0}</ServiceTime></ResultData>";
                DataTable dataTable = DataExecHelp.GetDataTable(CommonSql.SqlGetServiceTime);
                // The raw value is inserted into the XML without escaping.
                this.ReturnMessage = string.Format(format, dataTable.Rows[0][0].ToString());
                return "0";
            }
            catch (Exception exception)
            {
                this.ErrMessage = exception.ToString();
                return "1";
            }
        }

        protected string GetServiceTimeInner()
        {
            // Unlike GetServiceTime, exceptions here propagate to the caller.
            return DataExecHelp.GetDataTable(CommonSql.SqlGetServiceTime).Rows[0][0].ToString();
        }
    }
}
