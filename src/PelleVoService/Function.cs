/*
 * Patient, card and registration lookups and writes for a web-facing outpatient service, built as
 * plain SQL over local tables through DataExecHelp and returned as Hashtables whose keys the
 * callers depend on. Patient lookups try the local tables first. When connectFlag allows, they
 * fall back to the regional platform through HealthCardManager, and LoadPatientInfo then copies
 * the platform record into a new local card, so a read can also create a card. Card creation,
 * insurance classification (GetPact via CheckPact) and registration (OpReg) share the fixed
 * operator and department from CurOper and CurDept. Failures are logged through WriteLogo, and
 * most public methods rethrow an exception whose message is the full text of the original.
 */
using System;
using System.Collections;
using System.Data;
using HISPre.DataBaseHelp;
using HISPre.Bussiness.HISBussiness;
using Neusoft.FrameWork.Models;
using Neusoft.HISFC.BizLogic.HealthCard;
using Neusoft.FrameWork.Function;
namespace HISPre.Bussiness.PelleVoService
{
    /// <summary>
    /// Static helpers only; the only shared state is the lazily built operator and department
    /// objects and the thread-static outputs of CreateCardPatInfoForBreak.
    /// </summary>
    public class Function
    {
        /// <summary>
        /// Built on first use by the CurOper and CurDept getters and kept for the life of the
        /// process.
        /// </summary>
        private static NeuObject curOper = null;
        private static NeuObject curDept = null;

        /// <summary>
        /// Operator identity used for cards created from platform data; built once with a fixed ID
        /// and name and then shared by every caller.
        /// </summary>
        public static NeuObject CurOper
        {
            get
            {
                if (curOper == null)
                {
                    curOper = new NeuObject();
                    curOper.ID = "Web001";
                    curOper.Name = "WebService";
                }
                return curOper;
            }
        }

        /// <summary>
        /// Department sent as DepartmentCode in every platform request this class makes; built once
        /// with a fixed ID and name on first access.
        /// </summary>
        public static NeuObject CurDept
        {
            get
            {
                if (curDept == null)
                {
                    curDept = new NeuObject();
                    curDept.ID = "2001";
                    curDept.Name = "新院门诊";
                }
                return curDept;
            }
        }

        #region  军卫平台调用

        /// <summary>
        /// 获取病人基本信息
        /// </summary>
        /// <param name="IdenNO">身份证号</param>
        /// <param name="connectFlag">是否链接区域平台查询</param>
        /// <returns></returns>
        public static Hashtable GetPatientInfoByIdenNO(string IdenNO, string Sex, string patientName, bool connectFlag)
        {
            // Errors inside the platform branch are logged and swallowed, so the method then
            // returns null; any other error is wrapped and rethrown.
            try
            {
                // Quotes in the ID number are doubled by SqlText before it is placed inside the
                // quoted literal; only the first matching row is read below.
                string sql = string.Format(@"select p.card_no,
       p.name,
       p.idenno,
       to_char(p.birthday, 'yyyy-MM-dd') birthday,
       p.sex_code,
       p.home_tel,
       p.home,
       p.linkman_name,
       p.linkman_tel,
       p.is_valid,
       p.pact_code,
       p.pact_name
  from com_patientinfo p
 where p.idenno = '{0}'", SqlText(IdenNO));
                DataTable dt = DataExecHelp.GetDataTable(sql);
                Hashtable hs = new Hashtable();

                // Local record missing: the platform is consulted only when connectFlag is true,
                // otherwise hs stays empty and null is returned.
                if (dt == null || dt.Rows.Count <= 0)
                {
                    try
                    {
                        if (connectFlag)
                        {
                            // The query object carries the ID number, its type code, the name and
                            // a platform-style sex code of "1" or "2", worked out below.
                            HealthCard healthCard = new HealthCard();
                            healthCard.DepartmentCode = CurDept.ID;
                            healthCard.Id = IdenNO;
                            healthCard.IdType = "01";
                            healthCard.Name = patientName;
                            if (string.IsNullOrEmpty(Sex))
                            {
                                // Takes the character at index 16 of an 18-character number,
                                // otherwise the last one, at index 14. A number shorter than 15
                                // characters throws here, and that exception is caught and logged
                                // below.
                                Sex = IdenNO.Length == 18 ? IdenNO.Substring(16, 1) : IdenNO.Substring(14, 1);
                                // Odd digit gives "1" and even digit gives "2"; for example a 17th
                                // character of 7 gives "1". Any other character, such as a letter,
                                // is sent unchanged.
                                switch (Sex)
                                {
                                    case "1":
                                    case "3":
                                    case "5":
                                    case "7":
                                    case "9":
                                        Sex = "1";
                                        break;
                                    case "2":
                                    case "4":
                                    case "6":
                                    case "8":
                                    case "0":
                                        Sex = "2";
                                        break;
                                }
                            }
                            else
                            {
                                // A caller-supplied sex of "男" or "M" maps to "1"; every other
                                // non-empty value, including "女" and "F", maps to "2".
                                if (Sex == "男" || Sex == "M")
                                {
                                    Sex = "1";
                                }
                                else
                                {
                                    Sex = "2";
                                }
                            }
                            healthCard.Sex = Sex;
                            WriteLogo("从区域平台上获取患者基本信息到本地  " + IdenNO);
                            // LoadPatientInfo is called only when CheckAreaHasCard reports the
                            // platform knows this person, so no local card is created for unknown
                            // numbers.
                            if (CheckAreaHasCard(ref healthCard))
                            {
                                string cardNO = "";
                                string pactID = "";
                                string pactName = "";
                                // Besides reading the platform record, this creates a local card
                                // and returns its number in cardNO, so after this call the next
                                // lookup finds the patient in com_patientinfo.
                                bool flagResult = LoadPatientInfo(ref healthCard, out cardNO, out pactID, out pactName);
                                if (flagResult)
                                {
                                    // Same key set as the local branch below, so callers such as
                                    // OpReg can read either result the same way; the values come
                                    // from the platform object instead of table columns.
                                    hs.Add("card_no", cardNO);
                                    hs.Add("name", healthCard.Name);
                                    hs.Add("IdenNO", healthCard.Id);
                                    hs.Add("birthday", healthCard.Birthday);
                                    hs.Add("linkman_name", "");
                                    // The platform mobile number fills linkman_tel, the platform
                                    // phone fills home_tel, and the ID-card address fills home;
                                    // linkman_name has no platform source and is empty.
                                    hs.Add("linkman_tel", healthCard.Mphone);
                                    hs.Add("home_tel", healthCard.Phone);
                                    hs.Add("home", healthCard.IdAddress);
                                    hs.Add("is_valid", "1");
                                    // Platform sex codes "1" and "2" are turned into the display
                                    // text used by the local branch; any other code becomes "未知".
                                    if (healthCard.Sex == "1")
                                    {
                                        hs.Add("sex", "男");
                                    }
                                    else if (healthCard.Sex == "2")
                                    {
                                        hs.Add("sex", "女");
                                    }
                                    else
                                    {
                                        hs.Add("sex", "未知");
                                    }
                                    hs.Add("PactID", pactID);
                                    hs.Add("PactName", pactName);
                                }
                                else
                                {
                                    WriteLogo("从区域平台上获取患者基本信息到本地失败！  " + IdenNO);
                                }
                            }
                            else
                            {
                                WriteLogo("区域平台不存在患者基本信息  " + IdenNO);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogo(e.Message);
                    }
                }
                else
                {
                    // Local hit: every value is the column's string form, with birthday already
                    // formatted as yyyy-MM-dd by the query.
                    hs.Add("card_no", dt.Rows[0]["card_no"].ToString());
                    hs.Add("name", dt.Rows[0]["name"].ToString());
                    hs.Add("IdenNO", dt.Rows[0]["idenno"].ToString());
                    hs.Add("birthday", dt.Rows[0]["birthday"].ToString());
                    hs.Add("linkman_name", dt.Rows[0]["linkman_name"].ToString());
                    hs.Add("linkman_tel", dt.Rows[0]["linkman_tel"].ToString());
                    hs.Add("home_tel", dt.Rows[0]["home_tel"].ToString());
                    hs.Add("home", dt.Rows[0]["home"].ToString());
                    hs.Add("is_valid", dt.Rows[0]["is_valid"].ToString());
                    // The stored sex code is trimmed and compared with "M" and "F"; any other
                    // value gives "未知".
                    if (dt.Rows[0]["sex_code"].ToString().Trim() == "M")
                    {
                        hs.Add("sex", "男");
                    }
                    else if (dt.Rows[0]["sex_code"].ToString().Trim() == "F")
                    {
                        hs.Add("sex", "女");
                    }
                    else
                    {
                        hs.Add("sex", "未知");
                    }
                    hs.Add("PactID", dt.Rows[0]["pact_code"].ToString());
                    hs.Add("PactName", dt.Rows[0]["pact_name"].ToString());
                }

                // An empty table here means neither the local table nor the platform produced a
                // patient, and callers get null rather than an empty table.
                if (hs == null || hs.Count <= 0)
                {
                    return null;
                }
                else
                {
                    return hs;
                }

            }
            catch (Exception e)
            {
                // The new exception keeps only the text of the original, including its stack
                // trace, not its type.
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 根据卡号获取病人基本信息
        /// </summary>
        /// <param name="CardNO"></param>
        /// <param name="connectFlag">是否链接区域平台查询</param>
        /// <returns></returns>
        public static Hashtable GetCardInfoByMarkNO(string markNO, string markType, bool connectFlag)
        {
            try
            {
                Hashtable hs = new Hashtable();
                // Mark type "Card_No" is answered without any query: the mark itself is taken as
                // the card number and reported with state "1".
                if (markType == "Card_No")
                {
                    hs.Add("card_no", markNO);
                    hs.Add("markno", markNO);
                    hs.Add("type", markType);
                    hs.Add("state", "1");
                    return hs;
                }
                // Rows with state 0 are excluded and the rest are ordered by state, so the first
                // row read is the one with the lowest remaining state.
                string sql = string.Format(@"select a.card_no, a.markno, a.type, a.state
  from fin_opb_accountcard a
 where a.markno = '{0}'
   and a.type = '{1}'
   and a.state != 0
 order by a.state", SqlText(markNO), SqlText(markType));
                DataTable dt = DataExecHelp.GetDataTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    hs.Add("card_no", dt.Rows[0][0].ToString());
                    hs.Add("markno", dt.Rows[0][1].ToString());
                    hs.Add("type", dt.Rows[0][2].ToString());
                    hs.Add("state", dt.Rows[0][3].ToString());
                }
                else if (connectFlag)
                {
                    // As in GetPatientInfoByIdenNO, platform errors are logged and swallowed,
                    // leaving hs empty so the method returns null.
                    try
                    {

                        HealthCard healthCard = new HealthCard();
                        // The platform is queried only for marks that do not start with the
                        // UnitCode of a fresh HealthCard; marks with that prefix return null when
                        // no local row exists.
                        if (!markNO.StartsWith(healthCard.UnitCode))
                        {
                            healthCard.DepartmentCode = CurDept.ID;
                            healthCard.CardNumber = markNO;
                            healthCard.CardType = "0";

                            string cardNO = "";
                            string pactID = "";
                            string pactName = "";
                            // The lookup is by card number with card type "0"; on success a local
                            // card is created, and its number is returned together with the
                            // platform's card number as markno.
                            bool flagResult = LoadPatientInfo(ref healthCard, out cardNO, out pactID, out pactName);
                            if (flagResult)
                            {
                                hs.Add("card_no", cardNO);
                                hs.Add("markno", healthCard.CardNumber);
                                hs.Add("type", markType);
                                hs.Add("state", "1");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogo(e.Message);
                    }
                }

                if (hs == null || hs.Count <= 0)
                {
                    return null;
                }
                else
                {
                    return hs;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 根据卡号获取病人基本信息
        /// </summary>
        /// <param name="CardNO"></param>
        /// <returns></returns>
        public static Hashtable GetCardInfoByCardNO(string CardNO, string markType)
        {
            try
            {
                Hashtable hs = new Hashtable();
                // Same filter and ordering as GetCardInfoByMarkNO, but keyed by card number, and
                // it never contacts the platform.
                string sql = string.Format(@"select a.card_no, a.markno, a.type, a.state
  from fin_opb_accountcard a
 where a.card_no = '{0}'
   and a.type = '{1}'
   and a.state != 0
 order by a.state", SqlText(CardNO), SqlText(markType));
                DataTable dt = DataExecHelp.GetDataTable(sql);
                // No matching active row gives null; otherwise only the first row in state order
                // is returned.
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                hs.Add("card_no", dt.Rows[0][0].ToString());
                hs.Add("markno", dt.Rows[0][1].ToString());
                hs.Add("type", dt.Rows[0][2].ToString());
                hs.Add("state", dt.Rows[0][3].ToString());
                return hs;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 根据卡号获取病人基本信息
        /// </summary>
        /// <param name="CardNO"></param>
        /// <returns></returns>
        public static Hashtable GetPatientInfoByCardNO(string CardNO)
        {
            try
            {
                // Local-only counterpart of GetPatientInfoByIdenNO that returns the same keys,
                // with sex shown as "男", "女" or "未知".
                string sql = string.Format(@"select p.card_no,
       p.name,
       p.idenno,
       to_char(p.birthday, 'yyyy-MM-dd') birthday,
       p.sex_code,
       p.home_tel,
       p.home,
       p.linkman_name,
       p.linkman_tel,
       p.is_valid,
       p.pact_code,
       p.pact_name
  from com_patientinfo p
 where p.card_no = '{0}'", SqlText(CardNO));
                DataTable dt = DataExecHelp.GetDataTable(sql);
                // An unknown card number gives null, not an empty table.
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return null;
                }
                Hashtable hs = new Hashtable();
                hs.Add("card_no", dt.Rows[0]["card_no"].ToString());
                hs.Add("name", dt.Rows[0]["name"].ToString());
                hs.Add("IdenNO", dt.Rows[0]["idenno"].ToString());
                hs.Add("birthday", dt.Rows[0]["birthday"].ToString());
                hs.Add("linkman_name", dt.Rows[0]["linkman_name"].ToString());
                hs.Add("linkman_tel", dt.Rows[0]["linkman_tel"].ToString());
                hs.Add("home_tel", dt.Rows[0]["home_tel"].ToString());
                hs.Add("home", dt.Rows[0]["home"].ToString());
                hs.Add("is_valid", dt.Rows[0]["is_valid"].ToString());
                if (dt.Rows[0]["sex_code"].ToString().Trim() == "M")
                {
                    hs.Add("sex", "男");
                }
                else if (dt.Rows[0]["sex_code"].ToString().Trim() == "F")
                {
                    hs.Add("sex", "女");
                }
                else
                {
                    hs.Add("sex", "未知");
                }
                hs.Add("PactID", dt.Rows[0]["pact_code"].ToString());
                hs.Add("PactName", dt.Rows[0]["pact_name"].ToString());

                return hs;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 创建新卡,如果健康卡，则需要上传到区域平台
        /// </summary>
        /// <param name="?"></param>
        public static bool CreateCardPatInfo(Hashtable hs)
        {
            try
            {
                //声明实体
                Neusoft.HISFC.Models.Account.AccountCard cardInfo = new Neusoft.HISFC.Models.Account.AccountCard();

                // The "update" key must be present; only the exact trimmed text "true" reuses the
                // given card_no, and any other value leaves the card number empty.
                if (string.Equals(hs["update"].ToString().Trim(), "true"))
                {
                    //更新原有的信息，卡号需要设置为原来的卡号
                    cardInfo.Patient.PID.CardNO = hs["card_no"].ToString();
                }
                else
                {
                    cardInfo.Patient.PID.CardNO = ""; //留空则自动生成新卡
                }
                // Every key read here must exist in hs, because a missing key makes ToString
                // throw; that exception is wrapped and rethrown by the catch below.
                cardInfo.Patient.Name = hs["PatientName"].ToString();
                cardInfo.Patient.Birthday = DateTime.Parse(hs["Birthday"].ToString());
                // "男" gives "M"; any other text gives "F".
                cardInfo.Patient.Sex.ID = hs["Sex"].ToString() == "男" ? "M" : "F";
                cardInfo.Patient.IDCard = hs["IdenNO"].ToString();
                cardInfo.Patient.IDCardType.ID = "01";
                cardInfo.Patient.IDCardType.Name = "身份证";
                cardInfo.Patient.AddressHome = hs["Address"].ToString();
                cardInfo.Patient.PhoneHome = hs["Mobile"].ToString();
                cardInfo.Patient.Kin.RelationPhone = hs["Tel"].ToString();
                cardInfo.MarkNO = hs["markno"].ToString();
                cardInfo.MarkType.ID = hs["marktype"].ToString();

                string pactCode = "";
                string pactName = "";
                string pactKindCode = "";
                string pactKindName = "";
                // The contract unit is never taken from hs: it is chosen from the ID number by
                // GetPact, so a person listed in fs_local_cbmd gets the insured contract.
                GetPact(cardInfo.Patient.IDCard, out pactCode, out pactName, out pactKindCode, out pactKindName);
                cardInfo.Patient.Pact.PayKind.ID = pactKindCode;
                cardInfo.Patient.Pact.PayKind.Name = pactKindName;
                cardInfo.Patient.Pact.ID = pactCode;
                cardInfo.Patient.Pact.Name = pactName;

                // The photo is optional: a missing key or a value that is not a byte array gives
                // null here.
                byte[] image = hs["IdenPhoto"] as byte[];
                string userId = hs["UserId"].ToString();
                bool result = OutpatientBussiness.CreateCardPatInfo(ref cardInfo, image, userId);
                // A failed local creation stops here, before any platform upload is attempted.
                if (result == false)
                {
                    return result;
                }
                // Only health-card mark types are uploaded, matched either by containing "健康" or
                // by the exact ID "Health_CARD" that LoadPatientInfo assigns.
                if (cardInfo.MarkType.ID.Contains("健康") || cardInfo.MarkType.ID == "Health_CARD")
                {
                    HealthCard healthCard = new HealthCard();
                    string healthCardNO = cardInfo.MarkNO.Trim();
                    // Only marks that start with the platform UnitCode are uploaded; the
                    // GetCardInfoByMarkNO fallback uses the same prefix test, with the opposite
                    // branch.
                    if (healthCardNO.StartsWith(healthCard.UnitCode))
                    {
                        healthCard.DepartmentCode = CurDept.ID;
                        healthCard.CardNumber = healthCardNO;
                        healthCard.Name = cardInfo.Patient.Name;
                        if (cardInfo.Patient.Sex.ID == "M")
                        {
                            healthCard.Sex = "1";
                        }
                        else
                        {
                            healthCard.Sex = "2";
                        }
                        healthCard.IdType = cardInfo.Patient.IDCardType.ID;   //身份证
                        healthCard.Id = cardInfo.Patient.IDCard;
                        // Birthday is sent as DateTime.ToString() in the current culture's format,
                        // not a fixed pattern.
                        healthCard.Birthday = cardInfo.Patient.Birthday.ToString();
                        healthCard.Phone = cardInfo.Patient.Kin.RelationPhone;
                        healthCard.Mphone = cardInfo.Patient.PhoneHome;
                        healthCard.Address = cardInfo.Patient.AddressHome;
                        healthCard.IdAddress = cardInfo.Patient.AddressHome;
                        healthCard.Profession = "";
                        healthCard.Photo = image;

                        bool flag = false;
                        HealthCardManager healthCardMgr = new HealthCardManager();
                        // A CreateCard result of 3 is the only value treated as a successful
                        // upload; every other value goes through the flag update below.
                        if (healthCardMgr.CreateCard(healthCard) == 3)
                        {
                            flag = true;
                            WriteLogo("直接办理新卡，上传成功。" + flag.ToString());
                        }

                        if (!flag)
                        {
                            // Marks the local card row with upload_flag '2'. It is keyed by the
                            // card number held by cardInfo after the ref call, the trimmed mark
                            // number and the mark type.
                            string sqlUpdate = @"update fin_opb_accountcard
   set upload_flag = '{3}'
 where card_no = '{0}'
   and markno = '{1}'
   and type = '{2}'";
                            sqlUpdate = string.Format(sqlUpdate, SqlText(cardInfo.Patient.PID.CardNO), SqlText(healthCardNO), SqlText(cardInfo.MarkType.ID), "2");
                            ArrayList alSql = new ArrayList();
                            alSql.Add(sqlUpdate);
                            // The outcome of this update is only logged and does not change the
                            // return value.
                            result = DataExecHelp.ExecArrayList(alSql);
                            WriteLogo("上传区域平台不成功的话，更新卡上传标记为2(区域平台上传不成功)。" + result.ToString());
                        }
                    }
                }

                // The local card already exists at this point, so true is returned even when the
                // upload failed.
                return true;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 获取排班信息
        /// </summary>
        /// <param name="SchemaID"></param>
        public static Hashtable GetSchemaInfo(string SchemaID)
        {
            try
            {
                Hashtable hs = new Hashtable();

                // Each fee is looked up for the schedule's registration level under contract '01',
                // and nvl returns '0' when no fee row exists. For example, reg 5, check 3 and diag
                // 2 give regfee 10. rlmt is reg_lmt minus reged, so 30 and 12 give 18; trml
                // subtracts both done and pending telephone bookings from tel_lmt.
                string sql = string.Format(@"select s.schema_type,
       s.noon_code,
       to_char(s.see_date, 'yyyy-mm-dd hh24:mi:ss') as see_date,
       s.dept_code,
       s.doct_code,
       nvl((select re.reg_fee + re.chck_fee + re.diag_fee
             from fin_opr_regfeeonpact re
            where re.reglevl_code = s.reglevl_code
              and re.pact_code = '01'),
           '0') as regfee,
       s.doct_name,
       s.dept_name,
       s.reglevl_code,
       s.reglevl_name,
       nvl((select re.reg_fee
             from fin_opr_regfeeonpact re
            where re.reglevl_code = s.reglevl_code
              and re.pact_code = '01'),
           '0') as reg_fee,
       nvl((select re.chck_fee
             from fin_opr_regfeeonpact re
            where re.reglevl_code = s.reglevl_code
              and re.pact_code = '01'),
           '0') as chck_fee,
       nvl((select re.diag_fee
             from fin_opr_regfeeonpact re
            where re.reglevl_code = s.reglevl_code
              and re.pact_code = '01'),
           '0') as diag_fee,
       
       '0' as oth_fee,
       s.id as schemaid,
       to_char(s.begin_time, 'yyyy-mm-dd hh24:mi:ss') as begin_time,
       to_char(s.end_time, 'yyyy-mm-dd hh24:mi:ss') as end_time,
       s.reg_lmt - s.reged as rlmt,
       s.tel_lmt - s.tel_reged - s.tel_reging trml
  from fin_opr_schema s
 where id = '{0}'", SqlText(SchemaID));
                DataTable dt = DataExecHelp.GetDataTable(sql);
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return null;
                }

                // The first four values and regfee are read by column position. Inserting or
                // reordering columns in the select would silently move other values into these
                // keys.
                hs.Add("schema_type", dt.Rows[0][0].ToString());
                hs.Add("noon_code", dt.Rows[0][1].ToString());
                hs.Add("see_date", dt.Rows[0][2].ToString());
                hs.Add("DeptId", dt.Rows[0][3].ToString());
                // Department and doctor keys are renamed to DeptId, DoctId, DeptName and DoctName,
                // the same keys GetRegInfo returns.
                hs.Add("DoctId", dt.Rows[0]["doct_code"].ToString());
                hs.Add("regfee", dt.Rows[0][5].ToString());
                hs.Add("DoctName", dt.Rows[0]["doct_name"].ToString());
                hs.Add("DeptName", dt.Rows[0]["dept_name"].ToString());
                hs.Add("reglevl_code", dt.Rows[0]["reglevl_code"].ToString());
                hs.Add("reglevl_name", dt.Rows[0]["reglevl_name"].ToString());
                hs.Add("reg_fee", dt.Rows[0]["reg_fee"].ToString());
                hs.Add("chck_fee", dt.Rows[0]["chck_fee"].ToString());
                hs.Add("diag_fee", dt.Rows[0]["diag_fee"].ToString());
                hs.Add("oth_fee", dt.Rows[0]["oth_fee"].ToString());
                hs.Add("schemaid", dt.Rows[0]["schemaid"].ToString());
                hs.Add("begin_time", dt.Rows[0]["begin_time"].ToString());
                hs.Add("end_time", dt.Rows[0]["end_time"].ToString());
                hs.Add("rlmt", dt.Rows[0]["rlmt"].ToString());
                hs.Add("trml", dt.Rows[0]["trml"].ToString());

                return hs;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 检查在线支付的话，是否挂号
        /// </summary>
        /// <param name="?"></param>
        public static bool CheckRegCheckTran(string strTranNo, out string clinicNO)
        {
            clinicNO = "";
            // A null or empty transaction number returns false without querying.
            if (string.IsNullOrEmpty(strTranNo))
            {
                return false;
            }
            // Only registrations made in the last 24 hours (reg_date after sysdate minus one day)
            // are matched against mark1, so an older registration with the same transaction number
            // is not found.
            string sql = string.Format(@"select a.clinic_code
  from fin_opr_register a
 where a.reg_date > sysdate - 1
   and a.mark1 = '{0}'", SqlText(strTranNo));
            DataTable dt = DataExecHelp.GetDataTable(sql);
            if (dt == null || dt.Rows.Count <= 0)
            {
                return false;
            }
            // When several registrations match, the first row returned is used.
            clinicNO = dt.Rows[0][0].ToString().Trim();

            return true;
        }

        /// <summary>
        /// 获取挂号信息
        /// </summary>
        /// <param name="clinicNO"></param>
        /// <returns></returns>
        public static Hashtable GetRegInfo(string clinicNO)
        {
            try
            {
                Hashtable hs = new Hashtable();

                // Every value is returned as the column's default string form, so date columns use
                // the current culture's DateTime format.
                string sql = string.Format(@"select clinic_code,
       card_no,
       reg_date,
       noon_code,
       name,
       idenno,
       sex_code,
       birthday,
       rela_phone,
       address,
       pact_code,
       pact_name,
       reglevl_code,
       reglevl_name,
       dept_code,
       dept_name,
       schema_no,
       order_no,
       seeno,
       begin_time,
       end_time,
       doct_code,
       doct_name,
       own_cost,
       pub_cost,
       pay_cost,
       oper_code,
       oper_date
  from fin_opr_register
 where clinic_code = '{0}'", SqlText(clinicNO));
                DataTable dt = DataExecHelp.GetDataTable(sql);
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return null;
                }

                hs.Add("clinic_code", dt.Rows[0]["clinic_code"].ToString());
                hs.Add("card_no", dt.Rows[0]["card_no"].ToString());
                hs.Add("reg_date", dt.Rows[0]["reg_date"].ToString());
                hs.Add("noon_code", dt.Rows[0]["noon_code"].ToString());
                hs.Add("name", dt.Rows[0]["name"].ToString());
                // idenno, dept_code, dept_name, doct_code and doct_name are renamed to IdenNO,
                // DeptId, DeptName, DoctId and DoctName to match the keys of the other lookups;
                // the remaining keys keep their column names.
                hs.Add("IdenNO", dt.Rows[0]["idenno"].ToString());
                hs.Add("sex_code", dt.Rows[0]["sex_code"].ToString());
                hs.Add("birthday", dt.Rows[0]["birthday"].ToString());
                hs.Add("rela_phone", dt.Rows[0]["rela_phone"].ToString());
                hs.Add("address", dt.Rows[0]["address"].ToString());
                hs.Add("pact_code", dt.Rows[0]["pact_code"].ToString());
                hs.Add("pact_name", dt.Rows[0]["pact_name"].ToString());
                hs.Add("reglevl_code", dt.Rows[0]["reglevl_code"].ToString());
                hs.Add("reglevl_name", dt.Rows[0]["reglevl_name"].ToString());
                hs.Add("DeptId", dt.Rows[0]["dept_code"].ToString());
                hs.Add("DeptName", dt.Rows[0]["dept_name"].ToString());
                hs.Add("schema_no", dt.Rows[0]["schema_no"].ToString());
                hs.Add("order_no", dt.Rows[0]["order_no"].ToString());
                hs.Add("seeno", dt.Rows[0]["seeno"].ToString());
                hs.Add("begin_time", dt.Rows[0]["begin_time"].ToString());
                hs.Add("end_time", dt.Rows[0]["end_time"].ToString());
                hs.Add("DoctId", dt.Rows[0]["doct_code"].ToString());
                hs.Add("DoctName", dt.Rows[0]["doct_name"].ToString());
                hs.Add("own_cost", dt.Rows[0]["own_cost"].ToString());
                hs.Add("pub_cost", dt.Rows[0]["pub_cost"].ToString());
                hs.Add("pay_cost", dt.Rows[0]["pay_cost"].ToString());
                hs.Add("oper_code", dt.Rows[0]["oper_code"].ToString());
                hs.Add("oper_date", dt.Rows[0]["oper_date"].ToString());

                return hs;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 添加挂号记录
        /// </summary>
        /// <param name="?"></param>
        public static bool OpReg(Hashtable hs, ref string clinicNO, ref string SeeNo, DateTime dtCurrent, Hashtable hscardinfo, Hashtable hspatientinfo)
        {
            try
            {
                ArrayList alSql = new ArrayList();
                //获取流水号
                OutpatientBussiness ob = new OutpatientBussiness();
                // The clinic number is fetched first and is handed back through the ref parameter
                // even if the insert later fails.
                clinicNO = ob.GetClinicNo();

                // The date is cut to midnight, so all registrations on the same day of dtCurrent
                // share one sequence row.
                string dateSeesequence = dtCurrent.ToString("yyyy-MM-dd 00:00:00");
                //更新序号
                string sqlUpdateNo = @"update fin_opr_seesequence --挂号看诊序号表
   set current_value = current_value + 1 --当前序号
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'";

                // The sequence row is keyed by the see type "4", subject "ALL" and noon code "1",
                // and the same four values fill the update, insert and select below.
                sqlUpdateNo = string.Format(sqlUpdateNo, dateSeesequence, "4", "ALL", "1");
                string sqlInsertNo = @"insert into fin_opr_seesequence --挂号看诊序号表
  (see_date, --看诊日期
   see_type, --看诊类型 1医生，2科室
   see_subject, --看诊科目，包括医生、科室
   reglevl_code, --挂号级别
   current_value, --当前序号
   noon_code) --午别
values
  (to_date('{0}', 'yyyy-mm-dd hh24:mi:ss'), --看诊日期
   '{1}', --看诊类型 1医生，2科室
   '{2}', --看诊科目，包括医生、科室
   ' ', --挂号级别
   '1', --当前序号
   '{3}')";
                sqlInsertNo = string.Format(sqlInsertNo, dateSeesequence, "4", "ALL", "1");

                string sqlSelectCurrentNo = @"select current_value --当前序号
  from fin_opr_seesequence --挂号看诊序号表
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'";
                sqlSelectCurrentNo = string.Format(sqlSelectCurrentNo, dateSeesequence, "4", "ALL", "1");

                ArrayList alSeqSql = new ArrayList();
                alSeqSql.Add(sqlUpdateNo);
                alSeqSql.Add(sqlInsertNo);
                alSeqSql.Add(sqlSelectCurrentNo);
                // The three statements are passed in the order update, insert, select, and the
                // resulting number becomes SeeNo. This happens in its own call, separate from the
                // insert batch run at the end.
                SeeNo = DataExecHelp.ExecCurrentSeeSeq(alSeqSql);

                string sqlInsert = SqlModel.SqlInsertReg;
                // SqlModel.SqlInsertReg is filled by position with 31 values (placeholders 0 to
                // 30), so adding or moving a value changes every later column. SeeNo is used at
                // positions 15 and 28, and the transaction number goes last.
                sqlInsert = string.Format(sqlInsert, clinicNO,
                                                    SqlText(hspatientinfo["card_no"].ToString()),
                                                    "", //患者编码
                                                    SqlText(hspatientinfo["name"].ToString()),  //患者姓名
                                                    SqlText(hspatientinfo["IdenNO"].ToString()), //身份证号
                                                    hspatientinfo["sex"].ToString() == "男" ? "M" : "F",
                                                    SqlText(hspatientinfo["birthday"].ToString()), //出生年月
                                                    SqlText(hs["paykind_code"].ToString()), //支付方式
                                                    SqlText(hs["paykind_name"].ToString()),
                                                    SqlText(hs["pact_code"].ToString()), //合同单位
                                                    SqlText(hs["pact_name"].ToString()), //合同单位
                                                    "", //地址
                                                    "", //电话
                                                    "", //联系人
                                                    "", //关系
                                                    SeeNo,
                                                    "", //clinicNo
                                                    "", //费用
                                                    "", //自费
                                                    "", //报销
                                                    "", //监护人
                                                    "", //结算标记
                                                    "", //收费员
                                                    SqlText(hs["UserId"].ToString()), //操作员
                                                    SqlText(hspatientinfo["linkman_tel"].ToString()), //监护人电话
                                                    "0001-01-01 00:00:00",
                                                    "0001-01-01 00:00:00",
                                                    "",
                                                    SeeNo,
                                                    "",
                                                    SqlText(hs["TranNo"].ToString())
                                                    );

                alSql.Add(sqlInsert);
                // The insert is the only statement in this batch, so the return value reports only
                // whether the registration row was written.
                return DataExecHelp.ExecArrayList(alSql);
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }
        #endregion

        #region  从区域平台上获取患者信息
        /// <summary>
        /// 判断区域平台是否存在病人卡片
        /// </summary>
        /// <returns></returns>
        public static bool CheckAreaHasCard(ref HealthCard healthCard)
        {
            // Returns true only when HadCard returns 4; every other result, and any exception
            // thrown by the call, is passed to the caller as it is.
            HealthCardManager healthCardManager = new HealthCardManager();
            int resultValue = healthCardManager.HadCard(healthCard);
            if (resultValue == 4)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 根据区域平台获取患者信息
        /// </summary>
        /// <returns></returns>
        public static bool LoadPatientInfo(ref HealthCard healthCard, out string cardNO,out string pact_Code,out string pact_Name)
        {
            // The outputs are set to empty first, so every return path leaves them defined.
            cardNO = "";
            pact_Code = "";
            pact_Name = "";
            if (healthCard == null)
                return false;
            HealthCardManager healthCardManager = new HealthCardManager();
            // Only a result of 3 continues; any other value returns false with empty outputs. The
            // fields of healthCard are read after this call.
            int resultValue = healthCardManager.GetPatientInfo(healthCard);
            if (resultValue == 3)
            {
                string sex = "";
                // Platform "1" gives "M"; anything else, including an empty code, gives "F".
                if (healthCard.Sex == "1")
                {
                    sex = "M";
                }
                else
                {
                    sex = "F";
                }
                pact_Code = "";
                pact_Name = "";
                string pactKind_Code = "";
                string pactKind_Name = "";
                GetPact(healthCard.Id, out pact_Code, out pact_Name, out pactKind_Code, out pactKind_Name);
                // The platform mobile number is preferred for the home phone, with the fixed phone
                // used when the mobile is empty; the fixed phone is always used as the relation
                // phone.
                string mobile = healthCard.Mphone;
                if (string.IsNullOrEmpty(mobile))
                {
                    mobile = healthCard.Phone;
                }

                Neusoft.HISFC.Models.Account.AccountCard cardInfo = new Neusoft.HISFC.Models.Account.AccountCard();
                // An empty card number lets OutpatientBussiness.CreateCardPatInfo assign one, and
                // it is read back from cardInfo after that call.
                cardInfo.Patient.PID.CardNO = "";
                cardInfo.Patient.Name = healthCard.Name;
                // DateTime.Parse throws on a birthday it cannot parse, and this method does not
                // catch it; both callers log and swallow that exception in their own catch.
                cardInfo.Patient.Birthday = DateTime.Parse(healthCard.Birthday);
                cardInfo.Patient.Sex.ID = sex;
                cardInfo.Patient.IDCard = healthCard.Id;
                cardInfo.Patient.IDCardType.ID = "01";
                cardInfo.Patient.IDCardType.Name = "身份证";
                cardInfo.Patient.AddressHome = healthCard.Address;
                cardInfo.Patient.PhoneHome = mobile;
                cardInfo.Patient.Kin.RelationPhone = healthCard.Phone;
                cardInfo.Patient.Pact.PayKind.ID = pactKind_Code;
                cardInfo.Patient.Pact.PayKind.Name = pactKind_Name;
                cardInfo.Patient.Pact.ID = pact_Code;
                cardInfo.Patient.Pact.Name = pact_Name;
                // The local card carries the platform card as its mark, so a later lookup of that
                // mark finds it here.
                cardInfo.MarkNO = healthCard.CardNumber;
                cardInfo.MarkType.ID = "Health_CARD";

                // The card is recorded as created by the fixed CurOper operator, and the platform
                // photo is stored with it.
                bool flag = OutpatientBussiness.CreateCardPatInfo(ref cardInfo, healthCard.Photo, CurOper.ID);
                cardNO = cardInfo.Patient.PID.CardNO;
                return flag;
            }
            return false;
        }

        /// <summary>
        /// 判断是否医保
        /// </summary>
        /// <param name="IdenNO"></param>
        public static bool CheckPact(string IdenNO)
        {
            // A null or empty ID number gives false without querying.
            if (string.IsNullOrEmpty(IdenNO))
                return false;
            // The ID number counts as insured when at least one row in fs_local_cbmd has it in
            // zjhm; a count that does not parse stays 0 and gives false.
            string sql = string.Format(@"select count(1) from fs_local_cbmd a where a.zjhm = '{0}'", SqlText(IdenNO));
            DataTable dt = DataExecHelp.GetDataTable(sql);
            int n = 0;
            int.TryParse(dt.Rows[0][0].ToString(), out n);
            if (n > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断是否医保
        /// </summary>
        /// <param name="IdenNO"></param>
        /// <param name="pact_code"></param>
        /// <param name="pact_name"></param>
        public static void GetPact(string IdenNO, out string pact_code, out string pact_name, out string pactKind_code, out string pactKind_Name)
        {
            // There are exactly two outcomes: the insured contract "2"/"02" when CheckPact finds
            // the ID number, and the self-pay contract "1"/"01" otherwise.
            pact_code = "";
            pact_name = "";
            pactKind_code = "";
            pactKind_Name = "";
            if (CheckPact(IdenNO))
            {
                pact_code = "2";
                pact_name = "居民医保";
                pactKind_code = "02";
                pactKind_Name = "医保";
            }
            else
            {
                pact_code = "1";
                pact_name = "普通";
                pactKind_code = "01";
                pactKind_Name = "自费";
            }
        }
        #endregion

        #region 转换用

        /// <summary>
        /// 区域平台约号，办理普通院内卡。
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool CreateCardPatInfoForBreak(Hashtable hs,bool isGrantCard)
        {
            // hs must hold ZJHM, HZXM, HZSR and LXDH; a missing key throws, and this method does
            // not catch it.
            string ZJHM = hs["ZJHM"].ToString().Trim();
            // Same rule as in GetPatientInfoByIdenNO: index 16 for 18 characters, otherwise index
            // 14. A shorter number throws, and this method has no catch.
            string strSex = ZJHM.Length == 18 ? ZJHM.Substring(16, 1) : ZJHM.Substring(14, 1);
            // An odd digit gives "M" and an even digit gives "F", as com_patientinfo stores them. Any
            // other character is left as it is.
            switch (strSex)
            {
                case "1":
                case "3":
                case "5":
                case "7":
                case "9":
                    strSex = "M";
                    break;
                case "2":
                case "4":
                case "6":
                case "8":
                case "0":
                    strSex = "F";
                    break;
            }
            Neusoft.HISFC.Models.Account.AccountCard cardInfo = new Neusoft.HISFC.Models.Account.AccountCard();
            cardInfo.Patient.PID.CardNO = "";
            // HZSR must be a date string that DateTime.Parse accepts.
            cardInfo.Patient.Name = hs["HZXM"].ToString();
            cardInfo.Patient.Birthday = DateTime.Parse(hs["HZSR"].ToString());
            // The sex stored here is "M" or "F", taken from the ID number.
            cardInfo.Patient.Sex.ID = strSex;
            cardInfo.Patient.IDCard = hs["ZJHM"].ToString();
            cardInfo.Patient.IDCardType.ID = "01";
            cardInfo.Patient.IDCardType.Name = "身份证";
            // The card is typed "Card_No", the mark type that GetCardInfoByMarkNO answers directly
            // without a query, and no mark number is set.
            cardInfo.MarkType.ID = "Card_No";
            cardInfo.Patient.AddressHome = "";
            // LXDH fills both the home phone and the relation phone, and the address stays empty.
            cardInfo.Patient.PhoneHome = hs["LXDH"].ToString();
            cardInfo.Patient.Kin.RelationPhone = hs["LXDH"].ToString();

            // These assign the thread-static fields declared below, not locals, so the chosen
            // contract stays readable after the call.
            pact_Code = "";
            pact_Name = "";
            string pactKind_Code = "";
            string pactKind_Name = "";
            GetPact(hs["ZJHM"].ToString().Trim(), out pact_Code, out pact_Name, out pactKind_Code, out pactKind_Name);
            cardInfo.Patient.Pact.PayKind.ID = pactKind_Code;
            cardInfo.Patient.Pact.PayKind.Name = pactKind_Name;
            cardInfo.Patient.Pact.ID = pact_Code;
            cardInfo.Patient.Pact.Name = pact_Name;

            // No photo is stored, and the card is recorded under the fixed CurOper operator.
            bool result = OutpatientBussiness.CreateCardPatInfo(ref cardInfo, null, CurOper.ID);
            if (result)
            {
                WriteLogo("根据预约挂号办理普通院内卡成功！" + ZJHM);
            }
            else
            {
                WriteLogo("根据预约挂号办理普通院内卡失败！" + ZJHM);
            }
            // The new card number is left in the thread-static cardNO field for the caller to
            // read.
            cardNO = cardInfo.Patient.PID.CardNO;
            return result;
        }

        #endregion

        /// <summary>
        /// These statics are written by CreateCardPatInfoForBreak and act as its extra outputs.
        /// Each thread has its own, so a caller reads what its own last call left.
        /// </summary>
        [ThreadStatic]
        public static string pact_Code = "";
        [ThreadStatic]
        public static string pact_Name = "";
        [ThreadStatic]
        public static string cardNO = "";
        /// <summary>
        /// Appends one line per call in the form "time-----message" to a fixed file path, opening
        /// and closing the file each time. Any exception, such as a missing drive or a locked file,
        /// is swallowed, so logging never interrupts a caller.
        /// </summary>
        public static void WriteLogo(string message)
        {
            try
            {
                System.IO.TextWriter tw = System.IO.File.AppendText(@"D:\log.txt");
                tw.WriteLine(DateTime.Now.ToString() + "-----" + message);
                tw.Close();
            }
            catch { }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
