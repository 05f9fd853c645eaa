/*
 * Reads valid entries of one dictionary type from com_dictionary and maps each row to a Const.
 * Every public lookup goes through GetConstList: the whole type uses the ALL code, a single code
 * takes the first row, and an input-code search loads the whole type and scans it in memory. No
 * results are cached, so each call queries the database again.
 */
using System;
using System.Collections.Generic;
using Neusoft.HISFC.Models.Base;
using System.Data;
using HISPre.DataBaseHelp;

namespace HISPre.Bussiness.HISBussiness
{
    /// <summary>
    /// 字典管理类
    /// </summary>
    public class Manage
    {
        
        #region 字典管理

        /// <summary>
        ///  通过Type获取字典列表
        /// </summary>
        /// <param name="type">字典类别</param>
        /// <returns>字典列表</returns>
        private static List<Const> GetConstList(string type, string code)
        {
            // Slot {1} set to ALL turns off the code filter. Rows are returned in sort_id order,
            // so both the returned lists and the first-match lookups follow display order.
            string strSql = @"select type,
       code,
       name,
       mark,
       spell_code,
       wb_code,
       input_code,
       sort_id,
       VALID_STATE,
       oper_code,
       oper_date
  from com_dictionary
 where type = '{0}'
   and (code = '{1}' or 'ALL' = '{1}')
   and VALID_STATE = '1'
 order by sort_id";
            // Quotes are doubled before the values are put into the quoted literals. A null
            // argument is written by string.Format as empty text.
            strSql = string.Format(strSql, EscapeSqlValue(type), EscapeSqlValue(code));

            DataTable dt = DataExecHelp.GetDataTable(strSql);
            List<Const> lstConst = new List<Const>();
            // An empty or null result gives an empty list rather than null, so callers can iterate
            // it directly.
            if (dt == null || dt.Rows.Count <= 0)
            { 
                return lstConst;
            }

            Const itemConst = null;
            foreach (DataRow row in dt.Rows)
            {
                // A new Const is made for every row, so each list entry is a separate object.
                itemConst = new Const();
                itemConst.ID = row["code"].ToString().Trim();
                itemConst.Name = row["name"].ToString().Trim();
                itemConst.Memo = row["mark"].ToString().Trim();
                itemConst.SpellCode = row["spell_code"].ToString().Trim();
                itemConst.WBCode = row["wb_code"].ToString().Trim();
                // Values are trimmed, so later matches on UserCode compare against text without
                // padding.
                itemConst.UserCode = row["input_code"].ToString().Trim();
                
                itemConst.SortID = Neusoft.FrameWork.Function.NConvert.ToInt32(row["sort_id"].ToString());
                itemConst.IsValid = Neusoft.FrameWork.Function.NConvert.ToBoolean(row["VALID_STATE"].ToString());
                
                itemConst.OperEnvironment.ID = row["oper_code"].ToString().Trim();
                // The date is parsed from the column's string form with Convert.ToDateTime, which
                // uses the current culture.
                itemConst.OperEnvironment.OperTime = Convert.ToDateTime(row["oper_date"].ToString());

                lstConst.Add(itemConst);
            }

            return lstConst;
        
        }

        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        /// <param name="value">参数值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside its SQL literal. For example,
            // O'B becomes O''B, which Oracle reads back as O'B.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        ///  通过Type获取字典列表
        /// </summary>
        /// <param name="type">字典类别</param>
        /// <returns>字典列表</returns> 
        public static List<Const> GetConst(string type)
        {
            // Passing ALL makes the query's "'ALL' = '{1}'" test true, so every valid code of the
            // type is returned.
            return GetConstList(type, "ALL");
        }

        /// <summary>
        /// 通过字典代码获取字典实体
        /// </summary>
        /// <param name="code">字典代码</param>
        /// <returns>字典实体</returns>
        public static Const GetConst(string type, string code)
        {
            List<Const> lstConst = GetConstList(type, code);
            if (lstConst != null && lstConst.Count > 0)
            {
                // The first entry in sort_id order is returned, so if a code appears more than
                // once, the one with the lowest sort_id wins.
                return lstConst[0];
            }
            else
                return null;
        }

        /// <summary>
        /// 通过助记符查找字典实体
        /// </summary>
        /// <param name="inputCode">助记符</param>
        /// <returns>成功：字典实体,失败:null</returns>
        public static Const GetConstByInputCode(string type, string inputCode)
        {
            // The entire type is fetched on every call. When there are repeated lookups, loading
            // the list once and using the list overload avoids extra queries.
            List<Const> lstConst = GetConst(type);
            return GetConstByInputCode(lstConst, inputCode); 
        }

        /// <summary>
        /// 通过字典列表和助记符查找字典实体
        /// </summary>
        /// <param name="lstConst">字典列表</param>
        /// <param name="inputCode">助记码</param>
        /// <returns></returns>
        public static Const GetConstByInputCode(List<Const> lstConst, string inputCode)
        {
            Const item = null;
            if (lstConst != null && lstConst.Count > 0)
            {
                foreach (Const con in lstConst)
                {
                    // Uses exact, case-sensitive string equality against the trimmed UserCode, so
                    // an inputCode with surrounding spaces or different case finds nothing.
                    if (con.UserCode == inputCode)
                    {
                        item = con;
                        break;
                    }
                }
            }
            // Returns null when the list is null or empty, or when no entry matches.
            return item;
        }

        #endregion
    }
}
