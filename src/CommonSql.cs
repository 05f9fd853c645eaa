/*
 * Holds two shared Oracle query strings: one reads a single employee code, the other returns the
 * database server's current time as text.
 */
using Neusoft.FrameWork.Models;
using Neusoft.HISFC.Models.RADT;

namespace HISPre.Bussiness
{
    public class CommonSql
    {
        public static string SqlNetTest = "select e.empl_code from com_employee e where rownum = 1";
        
        public static string SqlGetServiceTime = "select to_char(sysdate,'yyyy-MM-dd HH24:mi:ss') from dual";
        
    }
}
