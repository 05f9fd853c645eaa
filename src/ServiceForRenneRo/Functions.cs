/*
 * Static helpers: a Hashtable lookup returning a value's text or an empty string, and an exact,
 * case-sensitive match against ID_CARD.
 */
using System.Collections;
using Neusoft.FrameWork.Models;

namespace HISPre.Bussiness.ServiceForRenneRo
{
    public class Functions
    {
        public static string GetParamValue(Hashtable hsParam, string Key)
        {
            if (hsParam != null && hsParam.ContainsKey(Key))
            {
                // A key present with a null value throws here, since ToString is called on null.
                return hsParam[Key].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 判断是否为身份证类型
        /// </summary>
        /// <param name="markTypeID">检测类型</param>
        /// <returns>Bool 是否是身份证验证</returns>
        public static bool CheckIsIDCard(string markTypeID)
        {
            return markTypeID == "ID_CARD";
        }
    }
}
