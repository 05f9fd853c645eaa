/*
 * Runs outpatient registration against the hospital database through DataExecHelp, with every
 * statement built as SQL text by FormatSql. It first finds patients by card, ID number or patient
 * ID and maps their rows into PatientInfo. It lists registration levels, and the departments,
 * doctors and schedules on offer today or over the following seven days. It can also create or
 * update a patient record along with its card and card-history rows. Registration takes two calls:
 * LockRegist reserves a slot by raising the schedule counters and writing a lock row in state 1,
 * then OpReg writes the registration and fee rows and moves that lock to state 2. UnLockRegist and
 * UnLockRegistOverTime release unconfirmed locks and take the counters back down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using HISPre.DataBaseHelp;
using Neusoft.FrameWork.Models;
using Neusoft.FrameWork.Function;
using Neusoft.HISFC.Models.Base;
using Neusoft.HISFC.Models.Registration;
using Neusoft.HISFC.Models.Account;
using Neusoft.HISFC.Models.RADT;


namespace HISPre.Bussiness.HISBussiness
{
    /// <summary>
    /// 门诊业务类，包括患者检索，挂号费用检索，挂号保存
    /// </summary>
    public class OutpatientBussiness
    {
        #region 门诊检索部分

        /// <summary>
        /// 根据卡号和卡类型获得患者卡信息，返回患者的基本信息
        /// </summary>
        /// <param name="CardNo">卡号</param>
        /// <param name="CardType">卡类型</param>
        /// <param name="accountCard">卡信息</param>
        /// <param name="ErrorMsg">错误信息</param>
        /// <returns>成功 2 找不到卡资料 -2 卡资料重复 -3 找不到患者 -4</returns>
        public int GetPatientCardInfo(string CardNo, string CardType, out AccountCard accountCard, out string ErrorMsg)
        {
            ErrorMsg = null;
            accountCard = null;

            // Matches the card on markno plus type. The card_no column it returns is the key used
            // below to load the patient from com_patientinfo, so the card table and the patient
            // table are linked only through that value.
            string strSql = FormatSql(
@"select card_no, markno, type, state
  from fin_opb_accountcard
 where markno = '{0}'
   and type = '{1}'", CardNo, CardType);

            DataTable dataTable = DataExecHelp.GetDataTable(strSql);
            // A null table and an empty one are handled the same way, so a failed query and a
            // missing card both give -2.
            if (dataTable == null || dataTable.Rows.Count <= 0)
            {
                ErrorMsg = "找不到卡资料！";
                return -2;
            }

            // Two or more card rows for one markno and type count as an error (-3), because the
            // code will not choose between them.
            if (dataTable.Rows.Count > 1)
            {
                ErrorMsg = "卡资料重复！";
                return -3;
            }

            DataRow dtCard = dataTable.Rows[0];

            // accountCard was set to null at the start of the method, so this branch runs on every
            // call that gets this far and the caller always receives a new AccountCard.
            if (accountCard == null)
            {
                accountCard = new AccountCard();
            }

            // Columns are read by position in the order of the select: 0 card_no, 1 markno, 2
            // type, 3 state. Only card_no is trimmed. The state text is converted to an integer
            // and cast to MarkOperateTypes.
            accountCard.Patient.PID.CardNO = dtCard[0].ToString().Trim();
            accountCard.MarkNO = dtCard[1].ToString();
            accountCard.MarkType.ID = dtCard[2].ToString();
            accountCard.MarkStatus = (MarkOperateTypes)NConvert.ToInt32(dtCard[3].ToString());

            // A card row whose card_no is blank has no patient to load, so it returns -4 before
            // any patient query runs.
            if (string.IsNullOrEmpty(accountCard.Patient.PID.CardNO))
            {
                ErrorMsg = "未找到对应患者信息！";
                return -4;
            }

            PatientInfo patientInfo = null;
            // GetPatientInfoByPatientID returns 1 for a single match and 0 when there is no row or
            // more than one. Any result of 0 or less becomes -4, and this method replaces the
            // specific message from that call with its own generic one.
            int resultValue = this.GetPatientInfoByPatientID(accountCard.Patient.PID.CardNO, out patientInfo, out ErrorMsg);
            if (resultValue <= 0)
            {
                ErrorMsg = "未找到对应患者信息！";
                return -4;
            }
            // This replaces the whole Patient object built above. The CardNO therefore comes from
            // the com_patientinfo row that was just loaded, which carries the same card_no value.
            accountCard.Patient = patientInfo;

            // Success here is 2, not 1 as in the other lookups in this class, so callers must test
            // for that value.
            return 2;
        }

        /// <summary>
        /// 根据身份证号获取患者基本信息，返回检索出来的患者个数
        /// </summary>
        /// <param name="IDCardNO">身份证号</param>
        /// <param name="ErrorMsg">错误信息</param>
        /// <returns>成功 1 失败 -1 找不到该患者 -2 检索出的患者不唯一 -3</returns>
        public int GetPatientInfoByIDCardNO(string IDCardNO, out PatientInfo PatInfo, out string ErrorMsg)
        {
            PatInfo = null;
            ErrorMsg = "";
            int resultValue = 0;

            #region SQL
            // Uses the same 62-column select as GetPatientInfoByPatientID and filters on idenno
            // instead. ConvertToPatInfo reads every column by position, so both queries must keep
            // the same column order.
            string strSql = FormatSql(
    @"
SELECT card_no,
       name, --姓名
       spell_code, --拼音码
       wb_code, --五笔
       birthday, --出生日期
       sex_code, --性别
       idenno, --身份证号
       blood_code, --血型
       prof_code, --职业
       work_home, --工作单位
       work_tel, --单位电话
       work_zip, --单位邮编
       home, --户口或家庭所在
       home_tel, --家庭电话
       home_zip, --户口或家庭邮政编码
       district, --籍贯
       nation_code, --民族
       linkman_name, --联系人姓名
       linkman_tel, --联系人电话
       linkman_add, --联系人住址
       rela_code, --联系人关系
       mari, --婚姻状况
       coun_code, --国籍
       paykind_code, --结算类别
       paykind_name, --结算类别名称
       pact_code, --合同代码
       pact_name, --合同单位名称
       mcard_no, --医疗证号
       area_code, --出生地
       framt, --医疗费用
       ic_cardno, --电脑号
       anaphy_flag, --药物过敏
       hepatitis_flag, --重要疾病
       act_code, --帐户密码
       act_amt, --帐户总额
       lact_sum, --上期帐户余额
       lbank_sum, --上期银行余额
       arrear_times, --欠费次数
       arrear_sum, --欠费金额
       inhos_source, --住院来源
       lihos_date, --最近住院日期
       inhos_times, --住院次数
       louthos_date, --最近出院日期
       fir_see_date, --初诊日期
       lreg_date, --最近挂号日期
       disoby_cnt, --违约次数
       end_date, --结束日期
       mark, --备注
       oper_code, --操作员
       oper_date, --操作日期
       is_encryptname,
       normalname,
       IDCARDTYPE, --证件类型
       VIP_FLAG, --vip标识
       MONTHER_NAME, --母亲姓名
       IS_TREATMENT, --是否急诊
       CASE_NO, --病案号 
       INSURANCE_ID, --保险公司编码
       INSURANCE_NAME, --保险公司名称
       HOME_DOOR_NO, --家庭住址门牌号
       LINKMAN_DOOR_NO, --联系人地址门牌号
       EMAIL --email地址
  FROM com_patientinfo a --病人基本信息表
  where idenno = '{0}'", IDCardNO);
            #endregion

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // No match gives -2 and more than one match gives -3, each with the ID number in
            // ErrorMsg. PatInfo stays null on both paths.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                ErrorMsg = "未找到指定患者，IDCardNO = " + IDCardNO;
                return -2;
            }
            else if (dataTableTemp.Rows.Count != 1)
            {
                ErrorMsg = "找到重复的患者记录，IDCardNO = " + IDCardNO;
                return -3;
            }

            DataRow drPatInfo = dataTableTemp.Rows[0];

            // One row is mapped into a new PatientInfo; ConvertToPatInfo returns null only for a
            // null row, and that cannot happen here.
            PatInfo = ConvertToPatInfo(drPatInfo);
            resultValue = 1;

            return resultValue;
        }
        /// <summary>
        /// 根据病历号获取患者信息
        /// </summary>
        /// <param name="PatientID">病历号</param>
        /// <param name="ErrorMsg">出错信息</param>
        /// <returns>成功 1 找不到或不唯一 0</returns>
        public int GetPatientInfoByPatientID(string PatientID, out PatientInfo PatInfo, out string ErrorMsg)
        {
            PatInfo = null;
            ErrorMsg = "";
            // resultValue stays 0 on both the not-found and the duplicate path, so only ErrorMsg
            // tells the two apart. GetPatientCardInfo relies on this by testing for a result of 0
            // or less.
            int resultValue = 0;

            #region SQL
            // Filters on card_no, the patient ID that fin_opb_accountcard links to. It returns the
            // same columns, in the same order, as the ID-number query above.
            string strSql = FormatSql(
    @"
SELECT card_no,
       name, --姓名
       spell_code, --拼音码
       wb_code, --五笔
       birthday, --出生日期
       sex_code, --性别
       idenno, --身份证号
       blood_code, --血型
       prof_code, --职业
       work_home, --工作单位
       work_tel, --单位电话
       work_zip, --单位邮编
       home, --户口或家庭所在
       home_tel, --家庭电话
       home_zip, --户口或家庭邮政编码
       district, --籍贯
       nation_code, --民族
       linkman_name, --联系人姓名
       linkman_tel, --联系人电话
       linkman_add, --联系人住址
       rela_code, --联系人关系
       mari, --婚姻状况
       coun_code, --国籍
       paykind_code, --结算类别
       paykind_name, --结算类别名称
       pact_code, --合同代码
       pact_name, --合同单位名称
       mcard_no, --医疗证号
       area_code, --出生地
       framt, --医疗费用
       ic_cardno, --电脑号
       anaphy_flag, --药物过敏
       hepatitis_flag, --重要疾病
       act_code, --帐户密码
       act_amt, --帐户总额
       lact_sum, --上期帐户余额
       lbank_sum, --上期银行余额
       arrear_times, --欠费次数
       arrear_sum, --欠费金额
       inhos_source, --住院来源
       lihos_date, --最近住院日期
       inhos_times, --住院次数
       louthos_date, --最近出院日期
       fir_see_date, --初诊日期
       lreg_date, --最近挂号日期
       disoby_cnt, --违约次数
       end_date, --结束日期
       mark, --备注
       oper_code, --操作员
       oper_date, --操作日期
       is_encryptname,
       normalname,
       IDCARDTYPE, --证件类型
       VIP_FLAG, --vip标识
       MONTHER_NAME, --母亲姓名
       IS_TREATMENT, --是否急诊
       CASE_NO, --病案号 
       INSURANCE_ID, --保险公司编码
       INSURANCE_NAME, --保险公司名称
       HOME_DOOR_NO, --家庭住址门牌号
       LINKMAN_DOOR_NO, --联系人地址门牌号
       EMAIL --email地址
  FROM com_patientinfo a --病人基本信息表
  WHERE card_no = '{0}'", PatientID);
            #endregion

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // A missing patient and a duplicate one both return 0 with PatInfo null. A duplicate
            // card_no is reported instead of taking the first row.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                ErrorMsg = "未找到指定患者，PatientID = " + PatientID;
                return resultValue;
            }
            else if (dataTableTemp.Rows.Count != 1)
            {
                ErrorMsg = "找到重复的患者记录，PatientID = " + PatientID;
                return resultValue;
            }

            DataRow drPatInfo = dataTableTemp.Rows[0];

            PatInfo = ConvertToPatInfo(drPatInfo);
            resultValue = 1;

            return resultValue;
        }

        /// <summary>
        /// 转换DataRow 为PatInfo
        /// </summary>
        /// <param name="drPatInfo"></param>
        /// <returns></returns>
        private PatientInfo ConvertToPatInfo(DataRow drPatInfo)
        {
            // A null row gives null rather than an empty PatientInfo.
            if (drPatInfo == null) return null;

            PatientInfo PatInfo = new PatientInfo();

            // Indexes follow the select in both patient queries: 0 card_no through 35 lact_sum,
            // then 47 mark through 61 EMAIL. Columns 36 to 46 (bank balance, arrears,
            // hospital-stay and visit dates, disoby_cnt, end_date) are selected but not copied
            // into the object.
            PatInfo.PID.CardNO = drPatInfo[0].ToString();//病历号
            PatInfo.Name = drPatInfo[1].ToString();//姓名
            PatInfo.SpellCode = drPatInfo[2].ToString();//拼音代码
            PatInfo.WBCode = drPatInfo[3].ToString();//五笔码
            // Birthday goes through its string form into NConvert.ToDateTime, so the result
            // depends on how the DataRow value converts to text.
            PatInfo.Birthday = NConvert.ToDateTime(drPatInfo[4].ToString());//出生日期
            PatInfo.Sex.ID = drPatInfo[5].ToString();//性别
            PatInfo.IDCard = drPatInfo[6].ToString();//身份证号
            PatInfo.BloodType.ID = drPatInfo[7].ToString();//血型
            PatInfo.Profession.ID = drPatInfo[8].ToString();//职业
            PatInfo.CompanyName = drPatInfo[9].ToString();//工作单位
            PatInfo.PhoneBusiness = drPatInfo[10].ToString();//单位电话
            PatInfo.BusinessZip = drPatInfo[11].ToString();//单位邮编
            PatInfo.AddressHome = drPatInfo[12].ToString();//户口或家庭所在
            PatInfo.PhoneHome = drPatInfo[13].ToString();//家庭电话
            PatInfo.HomeZip = drPatInfo[14].ToString();//户口或家庭邮政编码
            PatInfo.DIST = drPatInfo[15].ToString();//籍贯
            PatInfo.Nationality.ID = drPatInfo[16].ToString();//民族
            PatInfo.Kin.Name = drPatInfo[17].ToString();//联系人姓名
            PatInfo.Kin.RelationPhone = drPatInfo[18].ToString();//联系人电话
            PatInfo.Kin.RelationAddress = drPatInfo[19].ToString();//联系人住址
            PatInfo.Kin.Relation.ID = drPatInfo[20].ToString();//联系人关系
            PatInfo.MaritalStatus.ID = drPatInfo[21].ToString();//婚姻状况
            PatInfo.Country.ID = drPatInfo[22].ToString();//国籍
            PatInfo.Pact.PayKind.ID = drPatInfo[23].ToString();//结算类别
            PatInfo.Pact.PayKind.Name = drPatInfo[24].ToString();//结算类别名称
            PatInfo.Pact.ID = drPatInfo[25].ToString();//合同单位代码
            PatInfo.Pact.Name = drPatInfo[26].ToString();//合同单位名称
            PatInfo.SSN = drPatInfo[27].ToString();//医疗证号
            PatInfo.AreaCode = drPatInfo[28].ToString();//出生地
            // framt fills FT.TotCost. The account password, total and previous balance (columns 33
            // to 35) go into the Card sub-object.
            PatInfo.FT.TotCost = NConvert.ToDecimal(drPatInfo[29].ToString());//医疗费用
            PatInfo.Card.ICCard.ID = drPatInfo[30].ToString();//电脑号
            PatInfo.Disease.IsAlleray = NConvert.ToBoolean(drPatInfo[31].ToString());//药物过敏
            PatInfo.Disease.IsMainDisease = NConvert.ToBoolean(drPatInfo[32].ToString());//重要疾病
            PatInfo.Card.NewPassword = drPatInfo[33].ToString();//帐户密码
            PatInfo.Card.NewAmount = NConvert.ToDecimal(drPatInfo[34].ToString());//帐户总额
            PatInfo.Card.OldAmount = NConvert.ToDecimal(drPatInfo[35].ToString());//上期帐户余额
            PatInfo.Memo = drPatInfo[47].ToString();//备注
            // The operator code and the operation date are kept as plain strings in the
            // general-purpose User01 and User02 fields, not as typed values.
            PatInfo.User01 = drPatInfo[48].ToString();//操作员
            PatInfo.User02 = drPatInfo[49].ToString();//操作日期
            PatInfo.IsEncrypt = NConvert.ToBoolean(drPatInfo[50].ToString());//是否加密
            PatInfo.NormalName = drPatInfo[51].ToString();//普通姓名

            // Columns 52 to 61 are the later additions at the end of the select: ID document type,
            // VIP flag, mother's name, emergency flag, case number, insurer, and the two door
            // numbers and email.
            PatInfo.IDCardType.ID = drPatInfo[52].ToString(); //证件类型
            PatInfo.VipFlag = NConvert.ToBoolean(drPatInfo[53]);    //vip标识
            PatInfo.MatherName = drPatInfo[54].ToString(); //母亲姓名
            PatInfo.IsTreatment = NConvert.ToBoolean(drPatInfo[55]);    //是否急诊
            PatInfo.PID.CaseNO = drPatInfo[56].ToString(); //病案号
            PatInfo.Insurance.ID = drPatInfo[57].ToString();//保险公司编码
            PatInfo.Insurance.Name = drPatInfo[58].ToString();//保险公司名称
            PatInfo.AddressHomeDoorNo = drPatInfo[59].ToString(); //家庭住址门牌号
            // LINKMAN_DOOR_NO at index 60 goes to Kin.RelationDoorNo. HOME_DOOR_NO at index 59
            // went to AddressHomeDoorNo on the line above.
            PatInfo.Kin.RelationDoorNo = drPatInfo[60].ToString();//联系人地址
            PatInfo.Email = drPatInfo[61].ToString(); //email地址

            return PatInfo;
        }
        #endregion

        #region 挂号信息检索部分

        /// <summary>
        /// 根据ID查询挂号级别
        /// </summary>
        /// <param name="LevelID">挂号级别</param>
        /// <returns>挂号级别列表</returns>
        public List<RegLevel> QueryRegLevel(string LevelID)
        {
            string strSql = string.Empty;

            #region sql
            // The two empty literal columns pad the result so that the level code starts at index
            // 2, which is what the mapping loop expects. Passing 'ALL' returns every level.
            // valid_state is selected but not filtered on, so invalid levels are returned too.
            strSql = FormatSql(
@"SELECT '',
       '',
       reglevl_code, --挂号级别代码
       reglevl_name, --挂号级别名称
       input_code, --助记码
       sort_id, --显示顺序
       valid_state, --是否有效,1有效/0无效
       is_expert, --是否专家号,1是/0否
       is_faculty, --是否专科号,1是/0否
       is_special,
       is_default, --是否默认项,1是/0否
       oper_code, --操作员
       oper_date, --操作时间
       is_emergency
  FROM fin_opr_reglevel --挂号级别维护
    where (reglevl_code = '{0}' or 'ALL' = '{0}')",
                LevelID);
            #endregion

            DataTable dtReglevel = DataExecHelp.GetDataTable(strSql);

            // Returns null, not an empty list, when nothing matches, so callers must check for
            // null before iterating.
            if (dtReglevel == null || dtReglevel.Rows.Count <= 0)
            {
                return null;
            }

            List<RegLevel> regLevels = new List<RegLevel>();
            RegLevel regLevel = null;

            foreach (DataRow dr in dtReglevel.Rows)
            {
                regLevel = new RegLevel();

                // Indexes 2 to 13 follow the select. Each flag column goes through
                // NConvert.ToBoolean; the level table itself describes them as 1/0.
                regLevel.ID = dr[2].ToString();//挂号级别代码
                regLevel.Name = dr[3].ToString();//挂号级别名称
                regLevel.UserCode = dr[4].ToString();//助记码
                regLevel.SortID = NConvert.ToInt32(dr[5].ToString());//显示顺序
                regLevel.IsValid = NConvert.ToBoolean(dr[6].ToString());//是否有效
                regLevel.IsExpert = NConvert.ToBoolean(dr[7].ToString());//是否专家号
                regLevel.IsFaculty = NConvert.ToBoolean(dr[8].ToString());//是否专科号
                regLevel.IsSpecial = NConvert.ToBoolean(dr[9].ToString());//是否特诊
                regLevel.IsDefault = NConvert.ToBoolean(dr[10].ToString()); //是否默认项
                regLevel.Oper.ID = dr[11].ToString();//操作员代码
                regLevel.Oper.OperTime = NConvert.ToDateTime(dr[12].ToString());//操作时间
                regLevel.IsEmergency = NConvert.ToBoolean(dr[13].ToString()); //是否急诊

                regLevels.Add(regLevel);
            }

            return regLevels;
        }
        /// <summary>
        /// 检索科室列表
        /// </summary>
        /// <returns>科室列表</returns>
        public List<NeuObject> GetDeptList(string Type, string regLevel)
        {
            string strSql = string.Empty;

            // Null, empty or "ALL" levels are treated as default/emergency without a database
            // call. Any other level is looked up with IsDefaultOrEmergencyLevel.
            bool isDefaultOrEmergency = false;

            if (string.IsNullOrEmpty(regLevel) || regLevel == "ALL")
            {
                isDefaultOrEmergency = true;
            }
            else
            {
                isDefaultOrEmergency = this.IsDefaultOrEmergencyLevel(regLevel);
            }

            // For default or emergency levels the query ignores the level and returns only
            // department schedules (schema_type '0'). For other levels it filters on reglevl_code
            // and returns both department and doctor schedules.
            if (isDefaultOrEmergency)
            {
                // Type "0" covers today only: SEE_DATE from midnight of sysdate+0 up to midnight
                // of sysdate+1. Any other Type uses offsets 1 and 8, the seven days after today.
                // For example, run on the 10th, Type "1" returns schedules dated the 11th through
                // the 17th.
                if (Type == "0")
                {
                    #region SQL
                    // string.Format is used directly because both arguments are fixed numeric
                    // literals that need no quote doubling.
                    strSql = string.Format(
@"select distinct s.dept_code   as DepRowId,
                s.dept_name   as DepDesc,
                s.schema_type
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and s.schema_type = '0'",
                        "0", "1");
                    #endregion
                }
                else
                {
                    #region SQL
                    strSql = string.Format(
@"select distinct s.dept_code   as DepRowId,
                s.dept_name   as DepDesc,
                s.schema_type
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and s.schema_type = '0'",
                        "1", "8");
                    #endregion
                }
            }
            else
            {
                if (Type == "0")
                {
                    #region SQL
                    // The same two date windows are used, now combined with a level filter.
                    // regLevel goes through FormatSql, so any quote in it is doubled before it is
                    // placed in the literal.
                    strSql = FormatSql(
@"select distinct s.dept_code as DepRowId, s.dept_name as DepDesc, s.schema_type
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and (s.reglevl_code = '{2}' or 'ALL' = '{2}')",
                        "0", "1", regLevel);
                    #endregion
                }
                else
                {
                    #region SQL
                    strSql = FormatSql(
@"select distinct s.dept_code as DepRowId, s.dept_name as DepDesc, s.schema_type
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and (s.reglevl_code = '{2}' or 'ALL' = '{2}')",
                        "1", "8",
                        regLevel);
                    #endregion
                }
            }

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // An empty result comes back as null rather than an empty list.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return null;
            }

            List<NeuObject> neuObjects = new List<NeuObject>();
            NeuObject neuObject = null;

            foreach (DataRow dr in dataTableTemp.Rows)
            {
                neuObject = new NeuObject();

                neuObject.ID = dr["DepRowId"].ToString().Trim();//科室代码
                neuObject.Name = dr["DepDesc"].ToString().Trim();//科室名称
                // Memo carries schema_type so the caller can tell department rows from doctor
                // rows. Because distinct covers three columns, a department with both kinds of
                // schedule appears twice.
                neuObject.Memo = dr["schema_type"].ToString().Trim();//科室还是医生的记录  Memo   

                neuObjects.Add(neuObject);
            }

            return neuObjects;
        }
        /// <summary>
        /// 检索医生列表
        /// </summary>
        /// <returns>医生列表</returns>
        public List<Employee> GetDoctList(string Type, string regLevel, string deptID)
        {
            string strSql = string.Empty;

            // Uses the same today/next-seven-days windows as GetDeptList, chosen by Type. Both
            // regLevel and deptID accept 'ALL' as a wildcard. Unlike GetDeptList and
            // GetArrmntList, no default or emergency widening is applied to the level here.
            if (Type == "0")//专科号
            {
                #region SQL
                strSql = FormatSql(
@"select distinct s.dept_code, s.dept_name, s.doct_code, s.doct_name
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and (s.reglevl_code = '{2}' or 'ALL' = '{2}')
   and (s.dept_code = '{3}' or 'ALL' = '{3}')",
                    "0", "1", regLevel, deptID);
                #endregion
            }
            else//专家号
            {
                #region SQL
                strSql = FormatSql(
@"select distinct s.dept_code, s.dept_name, s.doct_code, s.doct_name
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and (s.reglevl_code = '{2}' or 'ALL' = '{2}')
   and (s.dept_code = '{3}' or 'ALL' = '{3}')",
                    "1", "8", regLevel, deptID);
                #endregion
            }

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // No matching schedule gives null.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return null;
            }

            List<Employee> employees = new List<Employee>();
            Employee employee = null;

            foreach (DataRow dr in dataTableTemp.Rows)
            {
                employee = new Employee();

                // distinct covers the department and doctor columns, so a doctor scheduled in two
                // departments in the window appears once for each department.
                employee.ID = dr["doct_code"].ToString().Trim();
                employee.Name = dr["doct_name"].ToString().Trim();
                employee.Dept.ID = dr["dept_code"].ToString().Trim();
                employee.Dept.Name = dr["dept_name"].ToString().Trim();

                employees.Add(employee);
            }

            return employees;
        }
        /// <summary>
        /// 检索医生排班或者科室排班列表
        /// </summary>
        /// <param name="regLevel">挂号级别代码</param>
        /// <param name="deptID">科室代码</param>
        /// <param name="doctID">医生代码</param>
        /// <param name="noonCode">午别代码</param>
        /// <param name="schemaType">
        /// 排班类型，0科室/1医生   
        ///      结合挂号业务,该属性表明是医生号还是科室号，科室号组装门诊挂号单时应空缺
        /// </param>
        /// <returns>医生排班或者科室排班列表</returns>
        public List<Schema> GetArrmntList(string regLevel, string deptID, string doctID, string noonCode, string schemaType)
        {
            string strSql = string.Empty;

            // An empty, default or emergency level is widened to 'ALL', so any level's schedule
            // for today matches. deptID, doctID and noonCode accept 'ALL' the same way.
            if (string.IsNullOrEmpty(regLevel))
            {
                regLevel = "ALL";
            }
            else if (IsDefaultOrEmergencyLevel(regLevel))
            {
                regLevel = "ALL";
            }

            #region SQL
            // Placeholders are numbered out of order: {0} dept, {1} doctor, {2} level, {3} noon,
            // {4}/{5} the day offsets, {6} schemaType. The window is fixed to today. schemaType
            // has no 'ALL' escape, so only an exact schedule-type value matches.
            strSql = FormatSql(
@"SELECT id, --序号
       schema_type, --排班类型，0科室/1医生
       see_date, --看诊日期
       week, --星期
       noon_code, --午别
       dept_code, --科室代号
       dept_name, --科室名称
       doct_code, --医师代号
       doct_name, --医生姓名
       doct_type, --1在职/2返聘
       reg_lmt, --挂号限额
       reged, --挂号已挂
       valid_flag, --1正常/0停诊
       reason_no, --停诊原因
       reason_name, --停诊原因名称
       stop_opcd, --停止人
       stop_date, --停止时间
       remark, --备注
       oper_code, --操作员
       oper_date, --最近改动日期
       begin_time,
       end_time,
       tel_lmt,
       tel_reged,
       tel_reging,
       spe_lmt,
       spe_reged,
       append_flag,
       order_no,
       reglevl_code,
       reglevl_name
  FROM fin_opr_schema --医师出诊表
 where valid_flag = '1'
   and schema_type = '{6}'
   and (dept_code = '{0}' or 'ALL' = '{0}')
   and (doct_code = '{1}' or 'ALL' = '{1}')
   and (reglevl_code = '{2}' or 'ALL' = '{2}')
   and (noon_code = '{3}' or 'ALL' = '{3}')
   and SEE_DATE >=
       to_date(to_char((sysdate + {4}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and SEE_DATE <
       to_date(to_char((sysdate + {5}), 'yyyy-MM-dd'), 'yyyy-MM-dd')",
                deptID, doctID, regLevel, noonCode,
                "0", "1",
                schemaType);
            #endregion

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // Null is returned when no schedule matches today.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return null;
            }

            List<Schema> schemas = new List<Schema>();
            Schema schema = null;

            foreach (DataRow drTemp in dataTableTemp.Rows)
            {
                schema = new Schema();

                // ConvertSchema fills each new Schema by column position, so this select must keep
                // the same 31 columns in the same order as the one in GetSchema.
                this.ConvertSchema(drTemp, ref schema);

                schemas.Add(schema);
            }
            return schemas;
        }

        /// <summary>
        /// Reads the fee row for a pact and a registration level and returns its four charge
        /// amounts, or null when no row exists. QueryRegFee uses this to fill a register's fees
        /// during LockRegist.
        /// </summary>
        public RegLvlFee GetRegLvFee(string pact_Code, string regLevelID)
        {
            // DEPT_CODE is selected but not filtered on, and only Rows[0] is used. When several
            // rows exist for one pact and level, whichever the database returns first decides the
            // fees, since there is no ORDER BY.
            string strSql = FormatSql(
@"SELECT ID, --流水号
       PACT_CODE, --合同单位
       REGLEVL_CODE, --挂号级别
       DEPT_CODE, --适用范围 ALL全院,其余为特殊科室代码
       REG_FEE, --挂号费
       CHCK_FEE, --检查费
       DIAG_FEE, --诊察费
       OTH_FEE, --附加费
       OPER_CODE, --操作员
       OPER_DATE, --操作时间
       DIAG_PUBFEE
  FROM fin_opr_regfeeonpact
 WHERE pact_code = '{0}'
   and reglevl_code = '{1}'",
                pact_Code,
                regLevelID);
            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return null;
            }
            RegLvlFee regLvlFee = new RegLvlFee();
            decimal regFee = 0m;
            decimal chkFee = 0m;
            decimal ownDigFee = 0m;
            decimal othFee = 0m;

            // TryParse leaves 0 when a column is null or does not parse, so a missing amount
            // becomes a zero fee rather than an error.
            decimal.TryParse(dataTableTemp.Rows[0]["REG_FEE"].ToString(), out regFee);
            decimal.TryParse(dataTableTemp.Rows[0]["CHCK_FEE"].ToString(), out chkFee);
            decimal.TryParse(dataTableTemp.Rows[0]["DIAG_FEE"].ToString(), out ownDigFee);
            decimal.TryParse(dataTableTemp.Rows[0]["OTH_FEE"].ToString(), out othFee);

            // DIAG_PUBFEE is selected but not copied, so PubDigFee is not set on the returned
            // object.
            regLvlFee.RegFee = regFee;
            regLvlFee.ChkFee = chkFee;
            regLvlFee.OwnDigFee = ownDigFee;
            regLvlFee.OthFee = othFee;

            return regLvlFee;
        }

        /// <summary>
        /// 是否为急诊或者默认挂号级别
        /// </summary>
        /// <param name="regLevel"></param>
        /// <returns></returns>
        private bool IsDefaultOrEmergencyLevel(string regLevel)
        {
            string strSql = string.Empty;

            #region SQL
            // Returns a row only when the level exists and is flagged emergency or default. An
            // unknown level code gives no row, so the method returns false.
            strSql = FormatSql(
@"select 1
  from fin_opr_reglevel a
 where a.reglevl_code = '{0}'
   and (a.is_emergency = 1 or a.is_default = 1)", regLevel);
            #endregion

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region 创建补卡补充患者信息
        /// <summary>
        /// 创建补卡补充患者信息
        /// </summary>
        /// <remarks>
        /// 患者信息 基本信息={com_patientinfo} 证件信息＝{com_patientideninfo} 卡信息={fin_opb_accountcard}  
        /// </remarks>
        /// <returns></returns>
        public static bool CreateCardPatInfo(ref AccountCard accountCard, byte[] photoIden, string userID)
        {
            bool resultValue = false;

            // Without a card or a patient, the method returns false before building any SQL.
            if (accountCard == null || accountCard.Patient == null)
            {
                return resultValue;
            }

            // Statements are queued in this order: patient insert or update, an optional
            // ID-document insert, the card insert, and the card-history insert. The list is then
            // run in a single call at the end. The photo update is kept apart and passed on its
            // own.
            ArrayList arrayList = new ArrayList();
            string srtPatientInfo = "";
            string strAccountCard = "";
            string strAccountCardRecord = "";
            string strIdenInfo = "";
            string strsqlPhoto = "";

            #region 非空填写

            #region 患者基本信息
            // An existing patient, identified by a non-empty CardNO, gets only idenno and home_tel
            // updated. Every other field on accountCard.Patient is ignored on this path.
            if (!string.IsNullOrEmpty(accountCard.Patient.PID.CardNO))
            {
                srtPatientInfo = FormatSql(
@"update com_patientinfo p
   set p.idenno = '{1}', p.home_tel = '{2}'
 where p.card_no = '{0}'", accountCard.Patient.PID.CardNO, accountCard.Patient.IDCard, accountCard.Patient.PhoneHome);
            }
            else
            {
                // A new patient gets a padded sequence number. It is written straight into
                // accountCard, which is passed by ref, so the caller sees the generated ID even
                // when the later batch does not succeed.
                accountCard.Patient.PID.CardNO = GetAutoCardNo();

                #region 创建档案

                // Only name, birthday, sex, ID number, home address, home phone, contact phone,
                // pay kind and pact come from the caller. All other columns take literal defaults:
                // zero amounts and counts, empty dates through to_date(''), sysdate for
                // first-visit and operation dates, and '01' for IDCARDTYPE.
                string strPatientInfo = @"INSERT INTO com_patientinfo --病人基本信息表
  (card_no, --就诊卡号
   ic_cardno, --电脑号
   name, --姓名
   spell_code, --拼音码
   wb_code, --五笔
   birthday, --出生日期
   sex_code, --性别
   idenno, --身份证号
   blood_code, --血型
   prof_code, --职业
   work_home, --工作单位
   work_tel, --单位电话
   work_zip, --单位邮编
   home, --户口或家庭所在
   home_tel, --家庭电话
   home_zip, --户口或家庭邮政编码
   district, --籍贯
   nation_code, --民族
   linkman_name, --联系人姓名
   linkman_tel, --联系人电话
   linkman_add, --联系人住址
   rela_code, --联系人关系
   mari, --婚姻状况
   coun_code, --国籍
   paykind_code, --结算类别
   paykind_name, --结算类别名称
   pact_code, --合同代码
   pact_name, --合同单位名称
   mcard_no, --医疗证号
   area_code, --出生地
   framt, --医疗费用
   anaphy_flag, --药物过敏
   hepatitis_flag, --重要疾病
   act_code, --帐户密码
   act_amt, --帐户总额
   lact_sum, --上期帐户余额
   lbank_sum, --上期银行余额
   arrear_times, --欠费次数
   arrear_sum, --欠费金额
   inhos_source, --住院来源
   lihos_date, --最近住院日期
   inhos_times, --住院次数
   louthos_date, --最近出院日期
   fir_see_date, --初诊日期
   lreg_date, --最近挂号日期
   disoby_cnt, --违约次数
   end_date, --结束日期
   mark, --备注
   oper_code, --操作员
   oper_date, --操作日期
   IS_ENCRYPTNAME,
   normalname,
   --==================
   IDCARDTYPE, --证件类型
   VIP_FLAG, --vip标识
   MONTHER_NAME, --母亲姓名
   IS_TREATMENT, --是否急诊
   CASE_NO, --病案号 
   INSURANCE_ID, --保险公司编码
   INSURANCE_NAME, --保险公司名称
   LINKMAN_DOOR_NO, --联系人地址门牌号
   HOME_DOOR_NO, --家庭住址门牌号
   EMAIL --email地址
   )
VALUES
  ('{0}', --就诊卡号
   '', --电脑号
   '{1}', --姓名
   '', --拼音码
   '', --五笔
   to_date('{2}', 'yyyy-mm-dd HH24:mi:ss'), --出生日期
   '{3}', --性别
   '{4}', --身份证号
   '', --血型
   '', --职业
   '', --工作单位
   '', --单位电话
   '', --单位邮编
   '{5}', --户口或家庭所在
   '{6}', --家庭电话
   '', --户口或家庭邮政编码
   '', --籍贯
   '', --民族
   '', --联系人姓名
   '{7}', --联系人电话
   '', --联系人住址
   '', --联系人关系
   '', --婚姻状况
   '', --国籍
   '{8}', --结算类别
   '{9}', --结算类别名称
   '{10}', --合同代码
   '{11}', --合同单位名称
   '', --医疗证号
   '', --出生地
   '0', --医疗费用
   '0', --药物过敏
   '0', --重要疾病
   '', --帐户密码
   0, --帐户总额
   0, --上期帐户余额
   0, --上期银行余额
   0, --欠费次数
   0, --欠费金额
   '', --住院来源
   to_date('', 'yyyy-mm-dd HH24:mi:ss'), --最近住院日期
   0, --住院次数
   to_date('', 'yyyy-mm-dd HH24:mi:ss'), --最近出院日期
   sysdate, --初诊日期
   to_date('', 'yyyy-mm-dd HH24:mi:ss'), --最近挂号日期
   0, --违约次数
   to_date('', 'yyyy-mm-dd HH24:mi:ss'), --结束日期
   '{12}', --备注
   '{13}', --操作员
   sysdate,
   '0',
   '',
   '01', --证件类型
   '0', --vip标识
   '', --母亲姓名
   '0', --是否急诊
   '', -- 病案号     
   '', --保险公司编码
   '', --保险公司名称
   '', --联系人地址门牌号
   '', --家庭住址门牌号
   '' --email地址
   )
";

                #endregion

                // Birthday is written with DateTime.ToString(), which follows the process culture.
                // It is then parsed with 'yyyy-mm-dd HH24:mi:ss', so the insert needs a culture
                // whose default format has that layout. The memo argument is passed as an empty
                // string.
                srtPatientInfo = FormatSql(strPatientInfo,
                    accountCard.Patient.PID.CardNO, //病历号
                    accountCard.Patient.Name, //姓名
                    accountCard.Patient.Birthday.ToString(), //出生日期
                    accountCard.Patient.Sex.ID, //性别
                    accountCard.Patient.IDCard, //身份证号
                    accountCard.Patient.AddressHome, //户口所在地
                    accountCard.Patient.PhoneHome, //家庭电话
                    accountCard.Patient.Kin.RelationPhone, //联系人电话
                    accountCard.Patient.Pact.PayKind.ID, //结算类别
                    accountCard.Patient.Pact.PayKind.Name, //结算类别名
                    accountCard.Patient.Pact.ID, //合同单位
                    accountCard.Patient.Pact.Name, //合同单位名
                    "", //备注
                    userID //操作员
                    );
            }

            arrayList.Add(srtPatientInfo);
            #endregion

            #region 证件表
            // The check matches on card_no, document type and number. A document row is queued
            // only when none exists, so repeat calls for the same document do not add duplicates.
            if (!HasPatientIdenInfo(accountCard.Patient.PID.CardNO, accountCard.Patient.IDCardType.ID, accountCard.Patient.IDCard))
            {
                string strPatientIdenInfo = "insert into com_patientideninfo --患者证件信息表\r\n"
                                            + "  (card_no, --病历号\r\n"
                                            + "   identype, --证件类型\r\n"
                                            + "   idenname, --证件名称\r\n"
                                            + "   idenno) --证件号\r\n"
                                            + "values\r\n"
                                            + "  ('{0}', --病历号\r\n"
                                            + "   '{1}', --证件类型\r\n"
                                            + "   '{2}', --证件名称\r\n"
                                            + "   '{3}') --证件号";
                strIdenInfo = FormatSql(strPatientIdenInfo,
                                    accountCard.Patient.PID.CardNO,//病历号
                                    accountCard.Patient.IDCardType.ID, //证件类型
                                    accountCard.Patient.IDCardType.Name, //证件名称
                                    accountCard.Patient.IDCard //证件号
                                    );
                arrayList.Add(strIdenInfo);
            }
            #endregion

            #region 病历卡表
            // Without its own mark number, the card uses the patient ID as its markno. Because
            // accountCard is passed by ref, the caller sees that value too.
            if (string.IsNullOrEmpty(accountCard.MarkNO))
            {
                accountCard.MarkNO = accountCard.Patient.PID.CardNO;
            }

            //插入卡
            string strInsertAccountCard = "insert into fin_opb_accountcard a\r\n"
                         + "  (card_no, --病历卡号 \r\n"
                         + "   markno, --身份标识卡号           \r\n"
                         + "   type, --身份标识卡类别 1磁卡 2ic卡 3保障卡\r\n"
                         + "   state, --状态'1'正常'0'退卡'2'停用\r\n"
                         + "   reflag,\r\n"
                         + "   createoper,\r\n"
                         + "   createdate,\r\n"
                         + "   securitycode)\r\n"
                         + "values\r\n"
                         + "  ('{0}', --病历卡号 \r\n"
                         + "   '{1}', --身份标识卡号 \r\n"
                         + "   '{2}', --身份标识卡类别 1磁卡 2ic卡 3保障卡\r\n"
                         + "   '{3}', --状态'1'正常'0'退卡'2'停用  \r\n"
                         + "   '{4}',\r\n"
                         + "   '{5}',\r\n"
                         + "   sysdate,\r\n"
                         + "   '{6}')";
            // Status '1' and reflag '0' are fixed literals, and createdate comes from the database
            // clock. The operator is userID and securitycode is taken from accountCard.
            strAccountCard = FormatSql(strInsertAccountCard,
                accountCard.Patient.PID.CardNO, //病历卡号
                accountCard.MarkNO, //身份表示卡号
                accountCard.MarkType.ID, //身份标识卡类别
                "1", //卡状态
                "0",
                userID, //操作员
                accountCard.SecurityCode
                );
            arrayList.Add(strAccountCard);
            #endregion

            #region 卡使用、变动记录表
            //创建病历时，将发卡的医疗卡插入卡使用、变动记录表中 

            string strInsertAccountCardRecord = "insert into fin_opb_accountcard_record --卡使用、变动记录表\r\n"
                        + "  (sequence_no, --交易流水号\r\n"
                        + "   markno, --身份标识卡号\r\n"
                        + "   type, --身份标识卡类别 1磁卡 2ic卡 3保障卡\r\n"
                        + "   card_no, --病历卡号\r\n"
                        + "   operate, --变动类型0开始使用1停止使用2取消使用\r\n"
                        + "   oper_code, --操作员\r\n"
                        + "   oper_date, --操作时间\r\n"
                        + "   cardmoney) --卡成本费\r\n"
                        + "values\r\n"
                        + "  (seq_fin_opb_accountcard_record.nextval, --交易流水号\r\n"
                        + "   '{0}', --身份标识卡号\r\n"
                        + "   '{1}', --身份标识卡类别 1磁卡 2ic卡 3保障卡\r\n"
                        + "   '{2}', --病历卡号\r\n"
                        + "   '{3}', --变动类型0开始使用1停止使用2取消使用\r\n"
                        + "   '{4}', --操作员\r\n"
                        + "   sysdate, --操作时间\r\n"
                        + "   {5}) --卡成本费";

            // The history row takes its sequence number from seq_fin_opb_accountcard_record. It
            // receives the literal '1' in the operate column and a card cost of 0.
            strAccountCardRecord = FormatSql(strInsertAccountCardRecord,
                accountCard.MarkNO, //身份标识卡号
                accountCard.MarkType.ID, //身份标识卡类别
                accountCard.Patient.PID.CardNO, //病历卡号
                "1", //卡状态
                userID, //操作员
                "0"
                );
            arrayList.Add(strAccountCardRecord);
            #endregion

            #region 修改证件信息表
            // The photo update targets the document row by card_no and IDENTYPE and binds the
            // bytes to :a. It runs only when photoIden is not null, through
            // ExecArrayListWithPhoto.
            strsqlPhoto = FormatSql(
@"update com_patientideninfo
set photo=:a
where card_no='{0}' and IDENTYPE='{1}'", accountCard.Patient.PID.CardNO, accountCard.Patient.IDCardType.ID);
            #endregion

            #endregion

            // The boolean from whichever executor runs is returned unchanged. No partial result is
            // reported.
            if (photoIden == null)
            {
                resultValue = DataExecHelp.ExecArrayList(arrayList);
            }
            else
            {
                resultValue = DataExecHelp.ExecArrayListWithPhoto(arrayList, strsqlPhoto, photoIden);
            }

            return resultValue;
        }

        /// <summary>
        /// 获取自动就诊卡号
        /// </summary>
        /// <returns></returns>
        private static string GetAutoCardNo()
        {
            try
            {
                string strSql = @"select seq_opb_autocardno.nextval from dual";
                DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
                // Left-pads the sequence value with zeros to ten characters; for example 12345
                // becomes "0000012345". A value of ten or more digits is returned as it is.
                return dataTableTemp.Rows[0][0].ToString().PadLeft(10, '0');
            }
            catch (Exception ex)
            {
                // Any failure, including an empty result that makes Rows[0] throw, is rethrown as
                // a new Exception whose message is the full text of the original.
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether com_patientideninfo already holds a row for this patient, document type
        /// and document number, by counting matches and testing for a count above zero.
        /// </summary>
        private static bool HasPatientIdenInfo(string cardNo, string idenType, string ideno)
        {
            try
            {
                string strSql = FormatSql(
@"select count(*)
  from com_patientideninfo a
 where a.card_no = '{0}'
   and a.identype = '{1}'
   and a.idenno = '{2}'", cardNo, idenType, ideno);

                DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
                int value = 0;
                // A count that does not parse leaves value at 0, and the method then returns
                // false.
                int.TryParse(dataTableTemp.Rows[0][0].ToString(), out value);
                if (value > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        #endregion

        #region 锁号业务

        /// <summary>
        /// 锁号,挂号结算，由于挂号结算业务和挂号业务有交叉，重构时应请注意
        /// </summary>
        /// <param name="register">挂号信息</param>
        /// <returns>成功 1 失败 -1 号源已满 0</returns>
        public int LockRegist(ref Register register, Schema regSchema, string userID, bool isBuyBL, bool isFeeReg)
        {
            // A null register, a blank patient ID or a missing level on the fee object gives -1
            // before any database work.
            if (register == null || string.IsNullOrEmpty(register.PID.CardNO))
            {
                return -1;
            }

            if (register.RegLvlFee.RegLevel == null)
            {
                return -1;
            }

            bool isSucess = false;

            #region SQL
            string schemaFormat = "";
            string strSql = "";

            // GetControlParam throws when the parameter row is missing, so an unconfigured system
            // makes this method throw rather than return a code.
            string strSelectdParam = this.GetControlParam("400026");

            // Reloads the schedule by ID so the counters and order_no used below are the current
            // database values. This overwrites what the caller passed in, and GetSchema throws if
            // the ID is not found.
            this.GetSchema(regSchema.Templet.ID, ref regSchema);

            // Special levels compare spe_lmt with spe_reged; other levels compare reg_lmt with
            // reged. For example, a quota of 30 with 30 already taken leaves 0 free, so the method
            // returns 0 and writes nothing; with 29 taken, one slot is free.
            if (register.RegLvlFee.RegLevel.IsSpecial)//特诊
            {
                if (regSchema.Templet.SpeQuota - regSchema.SpedQTY < 1)
                {
                    return 0;
                }
                // The special path raises only spe_reged and the normal path only reged. Both
                // raise order_no by 1, guarded on the order_no value just read.
                schemaFormat = this.IncreaseFormat(regSchema.Templet.ID, false, false, false, true, regSchema.SeeNO);
            }
            else
            {
                if (regSchema.Templet.RegQuota - regSchema.RegedQTY < 1)
                {
                    return 0;
                }
                schemaFormat = this.IncreaseFormat(regSchema.Templet.ID, true, false, false, false, regSchema.SeeNO);
            }

            // When the parameter is empty, "-1" or "0", the see number is order_no plus tel_reging
            // minus tel_reged. Otherwise it is order_no alone. Example: order_no 12, tel_reging 3,
            // tel_reged 1 gives 14 here and 15 after the increment below; with the parameter set
            // it gives 13.
            if (string.IsNullOrEmpty(strSelectdParam) || strSelectdParam == "-1" || strSelectdParam == "0")
            {
                register.DoctorInfo.SeeNO = Convert.ToInt32(regSchema.SeeNO + regSchema.TelingQTY - regSchema.TeledQTY);
            }
            else
            {
                register.DoctorInfo.SeeNO = regSchema.SeeNO;
            }

            register.DoctorInfo.SeeNO += 1;

            // The lock serial comes from its own sequence and is handed back in register.User01.
            // OpReg and UnLockRegist both need this value later to find the lock row.
            string hosTranNo = DataExecHelp.GetSequnces(@"select SEQ_OPR_LOCKREGIST.Nextval from dual");
            register.User01 = hosTranNo;

            string strFormat =
@"insert into fin_opr_lockregist
  (hostranno,
   schemaid,
   applydate,
   applytype,
   waitnum,
   seeno,
   userid,
   valid_flag,
   card_no,
   state)
values
  ('{0}', '{1}', sysdate, '{2}', '{3}', '{4}', '{5}', '1', '{6}', '{7}')";
            // applytype is "3" for special levels and "1" otherwise, which is how UnLockRegist
            // knows which counter to lower. waitnum and seeno both receive the computed see
            // number, and state '1' marks the row as locked.
            strSql = FormatSql(strFormat,
                hosTranNo, regSchema.Templet.ID,
                register.RegLvlFee.RegLevel.IsSpecial ? "3" : "1", register.DoctorInfo.SeeNO, register.DoctorInfo.SeeNO,
                userID, register.PID.CardNO, "1");

            #endregion

            // The schedule counter update and the lock row go out as one batch. The update only
            // applies while order_no is still the value read above, so when another lock took a
            // slot in between, the batch fails and the method returns -1 before any fee lookup.
            ArrayList sqlList = new ArrayList();
            sqlList.Add(schemaFormat);
            sqlList.Add(strSql);

            isSucess = DataExecHelp.ExecArrayList(sqlList);

            if (isSucess == false)
            {
                return -1;
            }

            // Fills the register's fee fields from the pact and level only after the lock is
            // written. isFeeReg false zeroes all four fees. Without a fee row the lock is released
            // and the method returns -1.
            isSucess = this.QueryRegFee(isFeeReg, isBuyBL, ref register);
            if (isSucess == false)
            {
                this.UnLockRegist(hosTranNo, userID);
                return -1;
            }

            // 1 means the counters were raised, the lock row was written and the fee fields on
            // register were filled.
            return 1;
        }
        /// <summary>
        /// 挂号业务 保存完整的患者挂号信息
        /// </summary>
        /// <param name="register">挂号信息</param>
        /// <returns>成功 1 失败 -1</returns>
        public int OpReg(ref Register register, string userID, DateTime curentDate, string strHosTranNo)
        {
            #region 发票 挂号记录

            #region 产生卡明细

            // Fee rows are built from the amounts already on register.RegLvlFee, normally filled
            // by QueryRegFee during LockRegist. A registration with every amount at zero produces
            // no fee rows.
            List<AccountCardFee> cardFeeRecord = this.BuildRegFee(register);

            #endregion
            // The clinic number and the invoice number each take a sequence value before anything
            // is written. Both are set on register and stay there whatever the batch result.
            string clinicID = this.GetClinicNo();
            string invoiceNO = GetClinicInvoiceNo();

            register.ID = clinicID;//门诊号
            register.InvoiceNO = invoiceNO;
            if (cardFeeRecord.Count > 0)
            {
                // Each fee row is stamped with the same invoice and print invoice number, clinic
                // number, patient, operator and curentDate. Each is also marked IStatus 1 and
                // unbalanced with an empty balance number.
                foreach (AccountCardFee cardFee in cardFeeRecord)
                {
                    cardFee.InvoiceNo = invoiceNO;
                    cardFee.Print_InvoiceNo = invoiceNO;
                    cardFee.ClinicNO = register.ID;
                    cardFee.Patient.PID.CardNO = register.PID.CardNO;
                    cardFee.Patient.Name = register.Name;
                    cardFee.IStatus = 1;
                    cardFee.FeeOper.Oper.ID = userID;
                    cardFee.FeeOper.Oper.Name = userID;
                    cardFee.FeeOper.OperTime = curentDate;
                    cardFee.Oper.Oper.ID = userID;
                    cardFee.Oper.Oper.Name = userID;
                    cardFee.Oper.OperTime = curentDate;
                    cardFee.IsBalance = false;
                    cardFee.BalanceNo = "";
                }
            }
            #endregion

            #region 查询当日序号 哪一级
            // The per-day see counter is keyed by date, type flag, subject and noon. A doctor ID
            // gives flag "1" with the doctor code; otherwise a department gives "2" with its code;
            // with neither, flag "4" is used with subject "ALL". A doctor takes priority when both
            // are set.
            string doct_dept_flag = "";
            string doct_dept_code = "";
            // ToShortDateString follows the process culture, but the SQL parses the date with a
            // 'yyyy-mm-dd' mask. The counter lookup therefore needs a culture whose short date has
            // that layout.
            string See_date = register.DoctorInfo.SeeDate.ToShortDateString();
            string noon_code = register.DoctorInfo.Templet.Noon.ID;
            if (!string.IsNullOrEmpty(register.DoctorInfo.Templet.Doct.ID))
            {
                doct_dept_flag = "1";
                doct_dept_code = register.DoctorInfo.Templet.Doct.ID;
            }
            else if (!string.IsNullOrEmpty(register.DoctorInfo.Templet.Dept.ID))
            {
                doct_dept_flag = "2";
                doct_dept_code = register.DoctorInfo.Templet.Dept.ID;
            }
            else
            {
                doct_dept_flag = "4";
                doct_dept_code = "ALL";
            }
            #endregion

            #region 获取当前序号（需要提升seesequence表的current_value）

            string strUpdateSeeSeq = "update fin_opr_seesequence --挂号看诊序号表\r\n" +
                            "   set current_value = current_value + 1 --当前序号\r\n" +
                            " where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')\r\n" +
                            "   and see_type = '{1}'\r\n" +
                            "   and see_subject = '{2}'\r\n" +
                            "   and noon_code = '{3}'";
            string strIncreaseSql = FormatSql(strUpdateSeeSeq, See_date, doct_dept_flag, doct_dept_code, noon_code);

            string strInsertSeeSeq = "insert into fin_opr_seesequence --挂号看诊序号表\r\n" +
                          "  (see_date, --看诊日期\r\n" +
                          "   see_type, --看诊类型 1医生，2科室\r\n" +
                          "   see_subject, --看诊科目，包括医生、科室\r\n" +
                          "   reglevl_code, --挂号级别\r\n" +
                          "   current_value, --当前序号\r\n" +
                          "   noon_code) --午别\r\n" +
                          "values\r\n" +
                          "  (to_date('{0}', 'yyyy-mm-dd hh24:mi:ss'), --看诊日期\r\n" +
                          "   '{1}', --看诊类型 1医生，2科室\r\n" +
                          "   '{2}', --看诊科目，包括医生、科室\r\n" +
                          "   ' ', --挂号级别\r\n" +
                          "   '1', --当前序号\r\n" +
                          "   '{3}')";
            string strInsertSql = FormatSql(strInsertSeeSeq, See_date, doct_dept_flag, doct_dept_code, noon_code);

            string strCurrentSql = FormatSql(
                @"select current_value --当前序号
  from fin_opr_seesequence --挂号看诊序号表
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'", See_date, doct_dept_flag, doct_dept_code, noon_code);

            // The order matters: increment, then insert, then select. The first registration of a
            // day for a subject and noon inserts current_value 1 and gets see number 1; the next
            // one updates the row to 2 and reads 2.
            ArrayList alCurrentSeeSeq = new ArrayList();
            alCurrentSeeSeq.Add(strIncreaseSql);
            alCurrentSeeSeq.Add(strInsertSql);
            alCurrentSeeSeq.Add(strCurrentSql);

            //如果Update数量为0执行insert
            string currentSeeSeq = DataExecHelp.ExecCurrentSeeSeq(alCurrentSeeSeq);
            // This replaces the SeeNO that LockRegist computed from the schedule's order_no. The
            // registration row therefore records the per-day sequence value.
            register.DoctorInfo.SeeNO = Convert.ToInt32(currentSeeSeq);
            #endregion

            #region FORMAT

            // Placeholders {0} to {55} map in order to the 56 argument slots after the format,
            // with see_date written as null. {47} appears only inside the SQL comment after
            // sysdate, so oper_date comes from the database clock and InputOper.OperTime is not
            // stored.
            string strInsertReg = @"INSERT INTO fin_opr_register --挂号主表
  (clinic_code, --门诊号/发票号
   card_no, --就诊卡号
   reg_date, --挂号日期
   noon_code, --午别
   name, --姓名
   idenno, --身份证号
   sex_code, --性别
   birthday, --出生日
   paykind_code, --结算类别号
   paykind_name, --结算类别名称
   pact_code, --合同号
   pact_name, --合同单位名称
   mcard_no, --医疗证号
   reglevl_code, --挂号级别
   reglevl_name, --挂号级别名称
   dept_code, --科室号
   dept_name, --科室名称
   seeno, --看诊序号
   doct_code, --医师代号
   doct_name, --医师姓名
   see_date, --看诊日期
   ynregchrg, --挂号收费标志
   ynbook, --是否预约            
   ynfr, --1初诊/2复诊
   reg_fee, --挂号费
   chck_fee, --检查费
   diag_fee, --诊察费
   oth_fee, --附加费
   own_cost, --自费金额
   pub_cost, --报销金额
   pay_cost, --自付金额
   valid_flag, --退号标志
   oper_code, --操作员代码
   ynsee, --是否看诊            
   check_flag, --1未核查/2已核查          
   rela_phone, --联系电话
   address, --地址
   trans_type, --交易类型
   card_type, --证件类型
   begin_time, --开始时间段
   end_time, --结束时间段
   cancel_opcd, --作废人
   cancel_date, --作废时间
   invoice_no,
   recipe_no,
   append_flag,
   order_no,
   schema_no,
   oper_date, --操作时间
   in_source,
   is_sendinhoscase,
   IS_ENCRYPTNAME,
   normalname,
   eco_cost,
   IS_Account,
   Is_Emergency,
   mark1
   )
VALUES
  ('{0}', --门诊号/发票号
   '{1}', --就诊卡号
   to_date('{2}', 'yyyy-mm-dd HH24:mi:ss'), --挂号日期
   '{3}', --午别
   '{4}', --姓名
   '{5}', --身份证号
   '{6}', --性别
   to_date('{7}', 'yyyy-mm-dd HH24:mi:ss'), --出生日
   '{8}', --结算类别号
   '{9}', --结算类别名称
   '{10}', --合同号
   '{11}', --合同单位名称
   '{12}', --医疗证号
   '{13}', --挂号级别
   '{14}', --挂号级别名称
   '{15}', --科室号
   '{16}', --科室名称
   '{17}', --看诊序号
   '{18}', --医师代号
   '{19}', --医师姓名
   null, --看诊日期
   '{20}', --挂号收费标志
   '{21}', --是否预约            
   '{22}', --1初诊/2复诊
   '{23}', --挂号费
   '{24}', --检查费
   '{25}', --诊察费
   '{26}', --附加费
   '{27}', --自费金额
   '{28}', --报销金额
   '{29}', --自付金额
   '{30}', --有效标志
   '{31}', --操作员代码
   '{32}', --是否看诊            
   '{33}', --1未核查/2已核查            
   '{34}', --联系电话
   '{35}', --地址
   '{36}', --交易类型
   '{37}', --证件类型
   to_date('{38}', 'yyyy-mm-dd HH24:mi:ss'), --开始时间
   to_date('{39}', 'yyyy-mm-dd HH24:mi:ss'), --开始时间
   '{40}', --作废人
   to_date('{41}', 'yyyy-mm-dd hh24:mi:ss'),
   '{42}',
   '{43}',
   '{44}',
   '{45}',
   '{46}',
   sysdate, -- to_date('{47}', 'yyyy-mm-dd hh24:mi:ss'),
   '{48}',
   '{49}',
   '{50}',
   '{51}',
   '{52}',
   '{53}',
   '{54}',
   '{55}'
   )";

            #endregion

            // Booleans are written as 0/1 through NConvert.ToInt32 and enums are cast to int:
            // RegType fills ynbook, Status fills valid_flag, TranType fills trans_type. Dates use
            // the default ToString(), and the SQL parses them with the 'yyyy-mm-dd HH24:mi:ss'
            // mask.
            string strFormat = FormatSql(
                strInsertReg,
                register.ID, //门诊号
                register.PID.CardNO, //病历号
                register.DoctorInfo.SeeDate.ToString(), //挂号日期
                register.DoctorInfo.Templet.Noon.ID, //午别
                register.Name, //姓名
                register.IDCard, //身份证号
                register.Sex.ID, //性别
                register.Birthday.ToString(), //出生日期
                register.Pact.PayKind.ID, //结算类别
                register.Pact.PayKind.Name, //结算类别名
                register.Pact.ID, //合同单位
                register.Pact.Name, //合同单位名
                register.SSN, //医疗证号
                register.DoctorInfo.Templet.RegLevel.ID, //挂号级别
                register.DoctorInfo.Templet.RegLevel.Name, //挂号级别名
                register.DoctorInfo.Templet.Dept.ID, //科室号
                register.DoctorInfo.Templet.Dept.Name, //科室名
                register.DoctorInfo.SeeNO, //看诊序号
                register.DoctorInfo.Templet.Doct.ID, //医生代号
                register.DoctorInfo.Templet.Doct.Name, //医生姓名
                NConvert.ToInt32(register.IsFee), //是否收费
                (int)register.RegType, //挂号方式
                NConvert.ToInt32(register.IsFirst), //初复诊
                register.RegLvlFee.RegFee, //挂号费
                register.RegLvlFee.ChkFee, //检查费
                register.RegLvlFee.OwnDigFee, //诊察费
                register.RegLvlFee.OthFee, //附加费
                register.OwnCost, //自费
                register.PubCost, //公费
                register.PayCost, //自付
                (int)register.Status, //有效状态
                userID, //操作员
                NConvert.ToInt32(register.IsSee), //看诊
                NConvert.ToInt32(register.CheckOperStat.IsCheck), //核查
                register.PhoneHome, //电话
                register.AddressHome, //住址
                (int)register.TranType, //交易类
                register.CardType.ID, //证件类
                register.DoctorInfo.Templet.Begin.ToString(), //开始
                register.DoctorInfo.Templet.End.ToString(), //结束
                register.CancelOper.ID, //退号操作员
                register.CancelOper.OperTime.ToString(), //退号时间
                register.InvoiceNO, //发票号
                register.RecipeNO,
                NConvert.ToInt32(register.DoctorInfo.Templet.IsAppend), 
                register.OrderNO,
                register.DoctorInfo.Templet.ID,
                register.InputOper.OperTime.ToString(),
                register.InSource.ID,
                NConvert.ToInt32(register.CaseState),
                NConvert.ToInt32(register.IsEncrypt),
                register.NormalName,
                register.EcoCost,
                Convert.ToInt32(register.IsAccount).ToString(),
                NConvert.ToInt32(register.DoctorInfo.Templet.RegLevel.IsEmergency),
                register.Mark1);

            ArrayList arrInsert = new ArrayList();
            arrInsert.Add(strFormat);

            #region 卡信息
            // One fee insert is added per fee row. tot_cost and the own, pub and pay amounts are
            // placed unquoted as numbers. The balance operator and date are blank, with
            // balance_date going through to_date('').
            if (cardFeeRecord.Count > 0)
            {
                foreach (AccountCardFee cf in cardFeeRecord)
                {

                    string sqlAccountCardFee = "insert into fin_opb_accountcardfee\r\n" +
                                               "  (invoice_no,\r\n" +
                                               "   trans_type,\r\n" +
                                               "   card_no,\r\n" +
                                               "   markno,\r\n" +
                                               "   type,\r\n" +
                                               "   tot_cost,\r\n" +
                                               "   fee_oper,\r\n" +
                                               "   fee_date,\r\n" +
                                               "   oper_code,\r\n" +
                                               "   oper_date,\r\n" +
                                               "   balance_flag,\r\n" +
                                               "   balance_no,\r\n" +
                                               "   balance_opcd,\r\n" +
                                               "   balance_date,\r\n" +
                                               "   cancel_flag,\r\n" +
                                               "   print_invoiceno,\r\n" +
                                               "   fee_type,\r\n" +
                                               "   clinic_no,\r\n" +
                                               "   remark,\r\n" +
                                               "   own_cost,\r\n" +
                                               "   pub_cost,\r\n" +
                                               "   pay_cost)\r\n" +
                                               "values\r\n" +
                                               "  ('{0}',\r\n" +
                                               "   '{1}',\r\n" +
                                               "   '{2}',\r\n" +
                                               "   '{3}',\r\n" +
                                               "   '{4}',\r\n" +
                                               "   {5},\r\n" +
                                               "   '{6}',\r\n" +
                                               "   to_date('{7}', 'yyyy-mm-dd hh24:mi:ss'),\r\n" +
                                               "   '{8}',\r\n" +
                                               "   to_date('{9}', 'yyyy-mm-dd hh24:mi:ss'),\r\n" +
                                               "   '{10}',\r\n" +
                                               "   '{11}',\r\n" +
                                               "   '{12}',\r\n" +
                                               "   to_date('{13}', 'yyyy-mm-dd hh24:mi:ss'),\r\n" +
                                               "   '{14}',\r\n" +
                                               "   '{15}',\r\n" +
                                               "   '{16}',\r\n" +
                                               "   '{17}',\r\n" +
                                               "   '{18}',\r\n" +
                                               "   {19},\r\n" +
                                               "   {20},\r\n" +
                                               "   {21})";
                    // strFormat is reused here, which is fine because the registration statement
                    // was already added to arrInsert above. cancel_flag receives cf.IStatus, which
                    // was set to 1 above.
                    strFormat = FormatSql(sqlAccountCardFee,
                                    cf.InvoiceNo,
                                    ((int)cf.TransType).ToString(),
                                    cf.CardNo,
                                    cf.MarkNO,
                                    cf.MarkType.ID,
                                    cf.Tot_cost,
                                    cf.FeeOper.Oper.ID,
                                    cf.FeeOper.OperTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    cf.Oper.Oper.ID,
                                    cf.Oper.OperTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    0,//是否结算
                                    "",//结算流水号
                                    "",
                                    "",
                                    cf.IStatus,//“作废状态”
                                    cf.Print_InvoiceNo,//收据票号
                                    ((int)cf.FeeType).ToString(),//费用类型
                                    cf.ClinicNO,//门诊号
                                    cf.Remark,//备注
                                    cf.Own_cost,//个人支付
                                    cf.Pub_cost,//公费支付
                                    cf.Pay_cost);//自付
                    arrInsert.Add(strFormat);
                }
            }
            #endregion

            #region 解锁
            // The lock is marked confirmed (state "2") in the same batch as the registration. A
            // lock only becomes confirmed if every insert above succeeds, and only while it is
            // still locked (state "1"): a cancelled or expired lock fails the whole batch.
            string strlock = FormatSql(
@"update fin_opr_lockregist a
   set a.state = '{0}', a.suredate = sysdate
 where a.hostranno = '{1}'
   and a.state = '1'", "2", strHosTranNo);

            arrInsert.Add(strlock);
            #endregion

            // Returns 1 only when the executor reports success for the whole list, and -1
            // otherwise. In both cases register keeps the clinic number, invoice number and see
            // number assigned above.
            bool resultValue = DataExecHelp.ExecArrayList(arrInsert);
            if (resultValue == true)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// 解锁
        /// </summary>
        /// <param name="strHosTranNo">锁号流水号，解锁后锁号表中状态为已取消（State=3）</param>
        /// <returns>成功 1 已确认或不存在 -1 已解锁 0 执行失败 -3</returns>
        public int UnLockRegist(string strHosTranNo, string userID)
        {
            string strSql = FormatSql(
@"select hostranno,
       schemaid,
       applydate,
       applytype,
       waitnum,
       seeno,
       userid,
       valid_flag,
       card_no,
       state,
       suredate,
       canceldate,
       recoverdate
  from fin_opr_lockregist
 where hostranno = '{0}'", strHosTranNo);

            // The lock is read by its serial, and a missing lock gives -1.
            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return -1;
            }

            string state = dataTableTemp.Rows[0]["state"].ToString().Trim();

            // State "2" is a lock confirmed by OpReg and cannot be released (-1). States "3"
            // (cancelled here) and "4" (expired by UnLockRegistOverTime) return 0 and change
            // nothing.
            if (state == "2")
            {
                return -1;
            }

            if (state == "3" || state == "4")
            {
                return 0;
            }

            string applyType = dataTableTemp.Rows[0]["applytype"].ToString().Trim();

            decimal regInc = 0m;
            decimal telInc = 0m;
            decimal specialModeInc = 0m;

            // applytype chooses which counter goes back down: "1" reged, "2" tel_reging, "3"
            // spe_reged. Any other value is treated like "1". LockRegist writes only "1" or "3".
            switch (applyType)
            {
                case "1":
                    regInc = 1;
                    break;
                case "2":
                    telInc = 1;
                    break;
                case "3":
                    specialModeInc = 1;
                    break;
                default:
                    regInc = 1;
                    break;
            }

            #region SQL
            string schemaID = dataTableTemp.Rows[0]["schemaid"].ToString().Trim();
            // The state = '1' guard means that if another call moves the lock out of the locked
            // state between the read above and this update, the lock row is left as it is.
            string strSql1 = FormatSql(
@"update fin_opr_lockregist a
   set a.state = '3', a.canceldate = sysdate
 where a.hostranno = '{0}'
   and a.state = '1'", strHosTranNo);

            // order_no is not lowered, so a released slot's see number is not reused and the next
            // lock continues from the higher order_no. Only the one counter chosen above changes;
            // the other two subtract 0.
            string strFormat =
@"update fin_opr_schema
   set reged      = reged - {0},
       tel_reging = tel_reging - {1},
       spe_reged  = spe_reged - {2}
 where id = '{3}'";

            string strSql2 = FormatSql(strFormat,
                regInc,
                telInc,
                specialModeInc,
                schemaID);
            #endregion

            ArrayList arrayList = new ArrayList();
            arrayList.Add(strSql1);
            arrayList.Add(strSql2);

            // Both statements go in one list. The method returns 1 when the executor reports
            // success and -3 when it does not.
            bool resultValue = DataExecHelp.ExecArrayList(arrayList);
            if (resultValue == true)
            {
                return 1;
            }

            return -3;
        }

        /// <summary>
        /// 查询挂号锁定表，状态锁定已经超过过期时间的，则执行挂号解锁
        /// </summary>
        /// <param name="overTime">过期时间（分钟）</param>
        /// <returns></returns>
        public int UnLockRegistOverTime(int overTime, string userID)
        {
            // Selects every valid lock still in state '1', together with the database sysdate, so
            // expiry is measured on the database clock rather than the local one.
            string strSql = @"select hostranno,
       schemaid,
       applydate,
       applytype,
       waitnum,
       seeno,
       userid,
       valid_flag,
       card_no,
       state,
       suredate,
       canceldate,
       recoverdate,
       sysdate
  from fin_opr_lockregist a
 where a.valid_flag = '1'
   and a.state = '1'";

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // With nothing locked there is nothing to release, and the method reports 1.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return 1;
            }

            string hosTranNo = "";
            DateTime applyDate = DateTime.MinValue;
            DateTime sysDate = DateTime.Now;

            foreach (DataRow dr in dataTableTemp.Rows)
            {
                string state = dr["state"].ToString().Trim();

                if (state != "1")
                {
                    continue;
                }

                applyDate = Convert.ToDateTime(dr["applydate"]);
                sysDate = Convert.ToDateTime(dr["sysdate"]);

                // A lock expires once applydate plus overTime minutes is not after sysdate. With
                // overTime 15 and applydate 10:00, it is skipped at 10:14 and released at 10:15.
                // An overTime of 0 releases every lock read.
                if (applyDate.AddMinutes(overTime) > sysDate)
                {
                    continue;
                }

                string applyType = dr["applytype"].ToString().Trim();

                decimal regInc = 0m;
                decimal telInc = 0m;
                decimal specialModeInc = 0m;

                // Uses the same applytype-to-counter mapping as UnLockRegist, so expiry gives back
                // exactly what the lock took.
                switch (applyType)
                {
                    case "1":
                        regInc = 1;
                        break;
                    case "2":
                        telInc = 1;
                        break;
                    case "3":
                        specialModeInc = 1;
                        break;
                    default:
                        regInc = 1;
                        break;
                }

                #region SQL
                string schemaID = dr["schemaid"].ToString().Trim();
                hosTranNo = dr["hostranno"].ToString().Trim();
                // Expired locks move to state '4' with a recoverdate. This keeps them apart from
                // locks cancelled through UnLockRegist, which use state '3'.
                string strSql1 = FormatSql(
@"update fin_opr_lockregist a
   set a.state = '4', a.recoverdate = sysdate
 where a.hostranno = '{0}'
   and a.state = '1'", hosTranNo);

                string strFormat =
    @"update fin_opr_schema
   set reged      = reged - {0},
       tel_reging = tel_reging - {1},
       spe_reged  = spe_reged - {2}
 where id = '{3}'";

                string strSql2 = FormatSql(strFormat,
                    regInc,
                    telInc,
                    specialModeInc,
                    schemaID);
                #endregion

                ArrayList arrayList = new ArrayList();
                arrayList.Add(strSql1);
                arrayList.Add(strSql2);

                // Each expired lock is released in its own batch, so a failure on one lock leaves
                // the others to be processed.
                bool resultValue = DataExecHelp.ExecArrayList(arrayList);
            }
            // Returns 1 whether or not any lock was actually released.
            return 1;
        }

        /// <summary>
        /// 获取排班信息
        /// </summary>
        /// <param name="SchemaID">排班ID</param>
        /// <param name="regSchema">挂号排班信息</param>
        /// <returns>排班信息</returns>
        public bool GetSchema(string SchemaID, ref Schema regSchema)
        {
            try
            {
                // Selects the same 31 columns, in the same order, as GetArrmntList, because
                // ConvertSchema reads them by position.
                string strSql = FormatSql(
@"SELECT id, --序号
       schema_type, --排班类型，0科室/1医生
       see_date, --看诊日期
       week, --星期
       noon_code, --午别
       dept_code, --科室代号
       dept_name, --科室名称
       doct_code, --医师代号
       doct_name, --医生姓名
       doct_type, --1在职/2返聘
       reg_lmt, --挂号限额
       reged, --挂号已挂
       valid_flag, --1正常/0停诊
       reason_no, --停诊原因
       reason_name, --停诊原因名称
       stop_opcd, --停止人
       stop_date, --停止时间
       remark, --备注
       oper_code, --操作员
       oper_date, --最近改动日期
       begin_time,
       end_time,
       tel_lmt,
       tel_reged,
       tel_reging,
       spe_lmt,
       spe_reged,
       append_flag,
       order_no,
       reglevl_code,
       reglevl_name
  FROM fin_opr_schema --医师出诊表
 where id = '{0}'", SchemaID);

                DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
                if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
                {
                    // A missing schedule throws. The message uses regSchema.Templet.ID from the
                    // caller's object, which in LockRegist is the same ID that was queried.
                    throw new Exception("没有找到相应的排班记录，Schema.ID = " + regSchema.Templet.ID);
                }

                DataRow drTemp = dataTableTemp.Rows[0];

                this.ConvertSchema(drTemp, ref regSchema);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a new Exception carrying the original's full text.
                // The method returns true or throws; it never returns false.
                throw new Exception(ex.ToString());
            }

            return true;
        }
        private void ConvertSchema(DataRow drTemp, ref Schema regSchema)
        {
            // A null row leaves regSchema unchanged.
            if (drTemp == null) return;

            regSchema.Templet.ID = drTemp[0].ToString();
            regSchema.Templet.EnumSchemaType = (EnumSchemaType)NConvert.ToInt32(drTemp[1].ToString());
            regSchema.SeeDate = NConvert.ToDateTime(drTemp[2].ToString());
            regSchema.Templet.Week = (DayOfWeek)NConvert.ToInt32(drTemp[3].ToString());
            regSchema.Templet.Noon.ID = drTemp[4].ToString();
            regSchema.Templet.Dept.ID = drTemp[5].ToString();
            regSchema.Templet.Dept.Name = drTemp[6].ToString();
            regSchema.Templet.Doct.ID = drTemp[7].ToString();
            // The literal doctor code "None" is cleared to empty, so checks such as the
            // doctor-or-department test in OpReg treat the schedule as having no doctor.
            if (regSchema.Templet.Doct.ID == "None")
            {
                regSchema.Templet.Doct.ID = "";
            }
            regSchema.Templet.Doct.Name = drTemp[8].ToString();
            regSchema.Templet.DoctType.ID = drTemp[9].ToString();
            // The quota and counter pairs (RegQuota/RegedQTY, TelQuota with TeledQTY/TelingQTY,
            // SpeQuota/SpedQTY) feed the capacity check and see number in LockRegist.
            regSchema.Templet.RegQuota = NConvert.ToDecimal(drTemp[10].ToString());
            regSchema.RegedQTY = NConvert.ToDecimal(drTemp[11].ToString());
            regSchema.Templet.IsValid = NConvert.ToBoolean(drTemp[12].ToString());
            regSchema.Templet.StopReason.ID = drTemp[13].ToString();
            regSchema.Templet.StopReason.Name = drTemp[14].ToString();
            regSchema.Templet.Stop.ID = drTemp[15].ToString();
            regSchema.Templet.Stop.OperTime = NConvert.ToDateTime(drTemp[16].ToString());
            regSchema.Templet.Memo = drTemp[17].ToString();
            regSchema.Templet.Oper.ID = drTemp[18].ToString();
            regSchema.Templet.Oper.OperTime = NConvert.ToDateTime(drTemp[19].ToString());
            regSchema.Templet.Begin = NConvert.ToDateTime(drTemp[20].ToString());
            regSchema.Templet.End = NConvert.ToDateTime(drTemp[21].ToString());
            regSchema.Templet.TelQuota = NConvert.ToDecimal(drTemp[22].ToString());
            regSchema.TeledQTY = NConvert.ToDecimal(drTemp[23].ToString());
            regSchema.TelingQTY = NConvert.ToDecimal(drTemp[24].ToString());
            regSchema.Templet.SpeQuota = NConvert.ToDecimal(drTemp[25].ToString());
            regSchema.SpedQTY = NConvert.ToDecimal(drTemp[26].ToString());
            regSchema.Templet.IsAppend = NConvert.ToBoolean(drTemp[27].ToString());
            // order_no becomes SeeNO. LockRegist passes this value to IncreaseFormat as the guard,
            // and also builds the see number from it.
            regSchema.SeeNO = NConvert.ToInt32(drTemp[28].ToString());
            regSchema.Templet.RegLevel.ID = drTemp[29].ToString();
            regSchema.Templet.RegLevel.Name = drTemp[30].ToString();
        }
        /// <summary>
        /// 锁号业务，更新排班数据
        /// </summary>
        /// <param name="schemaID">排班ID</param>
        /// <param name="IsReged">是否挂号</param>
        /// <param name="IsTeling">是否表明来电正在挂号</param>
        /// <param name="IsTeled">是否医院来电挂号完成</param>
        /// <param name="IsSped">是否特诊挂号完成</param>
        /// <param name="seeNO">读取排班时的order_no，已变则不更新</param>
        /// <returns>增加挂号数量的SQL语句</returns>
        private string IncreaseFormat(string schemaID, bool IsReged, bool IsTeling, bool IsTeled, bool IsSped, int seeNO)
        {
            string strValue = "";

            // seeNumInc starts at 1, so order_no advances on every call except when IsTeling is
            // set. In that case the in-progress phone counter rises but order_no stays put.
            int regInc = 0;
            int telIngInc = 0;
            int telInc = 0;
            int specialInc = 0;
            int seeNumInc = 1;

            if (IsReged) regInc = 1;
            if (IsTeling) { telIngInc = 1; seeNumInc = 0; }
            if (IsTeled) telInc = 1;
            if (IsSped) specialInc = 1;

            #region SQL
            // Parameter order is reged, tel_reged, tel_reging, spe_reged, order_no. telInc goes to
            // tel_reged and telIngInc to tel_reging. nvl lets a null order_no start from 0, so the
            // first slot becomes 1. The row is updated only while order_no is still seeNO.
            string strSql = 
@"UPDATE fin_opr_schema --医师出诊表
   SET reged      = reged + '{0}', --挂号已挂
       tel_reged  = tel_reged + '{1}', --来电已挂
       tel_reging = tel_reging + '{2}', --来电已预约
       spe_reged  = spe_reged + '{3}', --特诊已挂       
       order_no   = nvl(order_no, 0) + {4}
 WHERE id = '{5}'
   AND nvl(order_no, 0) = {6}";

            // Example: schedule S, IsReged true, seeNO 12 gives reged + '1', order_no set to
            // nvl(order_no,0) + 1, where id = 'S' and nvl(order_no,0) = 12. If another lock has
            // already moved order_no to 13, no row is updated.
            strValue = FormatSql(strSql,
                regInc,
                telInc,
                telIngInc,
                specialInc,
                seeNumInc,
                schemaID,
                seeNO);
            #endregion
            return strValue;
        }

        #endregion


        /// <summary>
        /// 查询挂号费用
        /// </summary>
        /// <param name="isFee">如果未选中收取挂号费按钮金额都为0</param>
        /// <param name="register"></param>
        /// <returns></returns>
        public bool QueryRegFee(bool isFee, bool isBuyBL, ref Register register)
        {
            // Returns true without any database call, so LockRegist keeps the lock with all fees
            // at zero.
            if (!isFee)
            {
                register.RegLvlFee.RegFee = 0m;
                register.RegLvlFee.ChkFee = 0m;
                register.RegLvlFee.OwnDigFee = 0m;
                register.RegLvlFee.OthFee = 0m;
                return true;
            }
            // The pact and the level come from register. When no fee row exists the method returns
            // false, and LockRegist then releases the lock.
            RegLvlFee regFee = this.GetRegLvFee(register.Pact.ID, register.DoctorInfo.Templet.RegLevel.ID);

            if (regFee == null)
            {
                return false;
            }

            register.RegLvlFee.RegFee = regFee.RegFee;//挂号费
            register.RegLvlFee.ChkFee = regFee.ChkFee;//检查费
            register.RegLvlFee.OwnDigFee = regFee.OwnDigFee;//诊察费

            // isBuyBL controls only the additional fee; the registration, check and diagnosis fees
            // are always copied. Example: fees 5, 0, 10 and 1 give OthFee 1 with isBuyBL and 0
            // without it.
            if (isBuyBL)
            {
                register.RegLvlFee.OthFee = regFee.OthFee;//附加费 
            }
            else
            {
                register.RegLvlFee.OthFee = 0m;//附加费 
            }

            return true;
        }

        /// <summary>
        /// 构造挂号费用信息
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        private List<AccountCardFee> BuildRegFee(Register register)
        {
            List<AccountCardFee> cardFeeRecord = new List<AccountCardFee>();
            AccountCardFee cardFee = null;

            // One fee row is built per positive amount, in the order registration, check,
            // additional, diagnosis. Amounts of zero or below are skipped.
            if (register.RegLvlFee.RegFee > 0)//挂号费
            {
                cardFee = this.BuildAccountCardFee(AccCardFeeType.REGISTER, register.RegLvlFee.RegFee, 0);
                cardFeeRecord.Add(cardFee);
            }

            if (register.RegLvlFee.ChkFee > 0)//检查费
            {
                cardFee = this.BuildAccountCardFee(AccCardFeeType.CHECK, register.RegLvlFee.ChkFee, 0);
                cardFeeRecord.Add(cardFee);
            }

            if (register.RegLvlFee.OthFee > 0)//附加费
            {
                cardFee = this.BuildAccountCardFee(AccCardFeeType.APPEND, register.RegLvlFee.OthFee, 0);
                cardFeeRecord.Add(cardFee);
            }

            // The diagnosis row joins the own and public parts. For example, own 10 and public 0
            // give one row with Tot_cost 10; PubDigFee is not set anywhere in this class.
            if (register.RegLvlFee.OwnDigFee + register.RegLvlFee.PubDigFee > 0)//诊查费
            {
                cardFee = this.BuildAccountCardFee(AccCardFeeType.DIG,
                                                        register.RegLvlFee.OwnDigFee,
                                                        register.RegLvlFee.PubDigFee);
                cardFeeRecord.Add(cardFee);
            }

            return cardFeeRecord;
        }

        private AccountCardFee BuildAccountCardFee(AccCardFeeType feeType, decimal ownCost, decimal pubCost)
        {
            AccountCardFee cardFee = new AccountCardFee();

            cardFee.FeeType = feeType;
            cardFee.TransType = TransTypes.Positive;//交易类型
            cardFee.IStatus = 1;
            cardFee.Own_cost = ownCost;
            cardFee.Pub_cost = pubCost;
            // Tot_cost is the sum of the two parts. Pay_cost is not assigned here, and OpReg
            // writes whatever value the object holds.
            cardFee.Tot_cost = ownCost + pubCost;

            return cardFee;
        }

        /// <summary>
        /// 从sequence获取clinic_no
        /// </summary>
        /// <returns>流水号</returns>
        public string GetClinicNo()
        {
            try
            {
                string strSql = @"select seq_fin_clinicno.nextval from dual";
                DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
                // Returns the raw sequence value as text, with no padding, unlike GetAutoCardNo.
                // Any failure is rethrown as a new Exception.
                return dataTableTemp.Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// 从挂号结算的序号表获取发票号 SEQ_fin_regBalance
        /// </summary>
        private static string GetClinicInvoiceNo()
        {
            try
            {
                string strSql = @"select seq_fin_regbalance.nextval from dual";
                DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
                // The value from this separate sequence becomes the invoice number on the
                // registration and the invoice and print invoice number on every fee row of that
                // registration.
                return dataTableTemp.Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// 获取合同单位信息
        /// </summary>
        /// <param name="pactCode">编码</param>
        /// <returns>成功返回合同单位信息 失败返回null</returns>
        public PactInfo GetPactUnitInfoByPactCode(string pactCode)
        {
            // A null or empty pact code returns null without querying.
            if (string.IsNullOrEmpty(pactCode))
            {
                return null;
            }

            string strSql = FormatSql(
@"select pact_code,
       pact_name,
       paykind_code,
       pub_ratio,
       pay_ratio,
       own_ratio,
       eco_ratio,
       arr_ratio,
       baby_flag,
       mcard_flag,
       control_flag,
       flag,
       day_limit,
       month_limit,
       year_limit,
       once_limit,
       PRICE_FORM,
       BED_LIMIT,
       AIR_LIMIT,
       SORT_ID,
       SIMPLE_NAME,
       DLL_NAME,
       DLL_DESCRIPTION,
       pactsystype
  from fin_com_pactunitinfo
 where pact_code = '{0}'

", pactCode);

            DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
            // An unknown pact gives null; when several rows exist, only the first one is
            // converted.
            if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
            {
                return null;
            }

            return this.ConvertPact(dataTableTemp.Rows[0]);
        }

        private PactInfo ConvertPact(DataRow drRow)
        {
            if (drRow == null) return null;

            PactInfo pactInfo = new PactInfo();

            pactInfo.ID = drRow["pact_code"].ToString();//编码 PACT_CODE 
            pactInfo.Name = drRow["pact_name"].ToString();//名称 PACT_NAME 
            pactInfo.PayKind.ID = drRow["paykind_code"].ToString();//结算类别 PAYKIND_CODE 
            // Ratio and limit columns are trimmed before NConvert.ToDecimal, so padded text values
            // still convert.
            pactInfo.Rate.PubRate = NConvert.ToDecimal(drRow["pub_ratio"].ToString().Trim());//公费比例 PUB_RATIO 
            pactInfo.Rate.PayRate = NConvert.ToDecimal(drRow["pay_ratio"].ToString().Trim());//自负比例 PAY_RATIO 
            pactInfo.Rate.OwnRate = NConvert.ToDecimal(drRow["own_ratio"].ToString().Trim());//自费比例 OWN_RATIO 
            pactInfo.Rate.RebateRate = NConvert.ToDecimal(drRow["eco_ratio"].ToString().Trim());//优惠比例 ECO_RATIO 
            pactInfo.Rate.ArrearageRate = NConvert.ToDecimal(drRow["arr_ratio"].ToString().Trim());//欠费比例 ARR_RATIO 
            pactInfo.Rate.IsBabyShared = NConvert.ToBoolean(drRow["baby_flag"].ToString());//婴儿共享BABY_FLAG 
            pactInfo.IsNeedMCard = NConvert.ToBoolean(drRow["mcard_flag"].ToString().Trim());//是否需医疗证 MCARD_FLAG 
            pactInfo.IsInControl = NConvert.ToBoolean(drRow["control_flag"].ToString().Trim());//是否限额控制CONTROL_FLAG 
            pactInfo.ItemType = drRow["flag"].ToString().Trim();//记账项目类型FLAG 
            pactInfo.DayQuota = NConvert.ToDecimal(drRow["day_limit"].ToString().Trim());//医保控制D_LIMIT 
            pactInfo.MonthQuota = NConvert.ToDecimal(drRow["month_limit"].ToString().Trim());//医保控制M_LIMIT 
            pactInfo.YearQuota = NConvert.ToDecimal(drRow["year_limit"].ToString().Trim());//医保控制Y_LIMIT 

            pactInfo.OnceQuota = NConvert.ToDecimal(drRow["once_limit"].ToString().Trim());//医保控制O_LIMIT 
            string priceform = drRow["PRICE_FORM"].ToString();

            // PRICE_FORM codes "0" to "3" are turned into display text. Any other value, including
            // an empty one, gets the same text as "0".
            if (priceform == "0")
            {
                pactInfo.PriceForm = "默认价";
            }
            else if (priceform == "1")
            {
                pactInfo.PriceForm = "特诊价";
            }
            else if (priceform == "2")
            {
                pactInfo.PriceForm = "儿童价";
            }
            else if (priceform == "3")
            {
                pactInfo.PriceForm = "购入价";
            }
            else
            {
                pactInfo.PriceForm = "默认价";
            }
            pactInfo.BedQuota = NConvert.ToDecimal(drRow["BED_LIMIT"].ToString());
            pactInfo.AirConditionQuota = NConvert.ToDecimal(drRow["AIR_LIMIT"].ToString());
            pactInfo.SortID = NConvert.ToInt32(drRow["SORT_ID"]);//排序号SORT_ID 
            pactInfo.ShortName = drRow["SIMPLE_NAME"].ToString();//简称
            pactInfo.PactDllName = drRow["DLL_NAME"].ToString();
            pactInfo.PactDllDescription = drRow["DLL_DESCRIPTION"].ToString();
            pactInfo.PactSystemType = drRow["pactsystype"].ToString().Trim();
            // pactsystype is replaced in place with a label: "1", "2" and "3" each have their own,
            // and anything else, including empty, gets the last label.
            switch (pactInfo.PactSystemType)
            {
                case "1":
                    pactInfo.PactSystemType = "门诊";
                    break;
                case "2":
                    pactInfo.PactSystemType = "住院";
                    break;
                case "3":
                    pactInfo.PactSystemType = "系统";
                    break;
                default:
                    pactInfo.PactSystemType = "全院";
                    break;
            }
            return pactInfo;
        }

        /// <summary>
        /// 检索系统参数
        /// </summary>
        /// <param name="controlCode">代码</param>
        /// <returns>成功返回系统参数 找不到时抛出异常</returns>
        public string GetControlParam(string controlCode)
        {
            try
            {
                string strSql = FormatSql(@"select a.control_value from com_controlargument a where a.control_code = '{0}'", controlCode);

                DataTable dataTableTemp = DataExecHelp.GetDataTable(strSql);
                // A missing parameter throws, and the catch below wraps it again. The caller
                // therefore sees an Exception whose message holds the full text of the inner one.
                if (dataTableTemp == null || dataTableTemp.Rows.Count <= 0)
                {
                    throw new Exception("没有找到系统参数，control_code = " + controlCode);
                }

                // Only the first row is read, and its value is trimmed.
                return dataTableTemp.Rows[0][0].ToString().Trim();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// 格式化SQL语句，字符串参数中的单引号转义
        /// </summary>
        /// <param name="format">SQL格式串</param>
        /// <param name="args">参数</param>
        /// <returns>SQL语句</returns>
        private static string FormatSql(string format, params object[] args)
        {
            // A null argument array returns the format unchanged, so any placeholders stay in the
            // text as written.
            if (args == null)
            {
                return format;
            }

            object[] safeArgs = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                // Only string arguments have their single quotes doubled: O'Brien becomes
                // O''Brien, which inside '{0}' reads 'O''Brien'. Numbers, booleans and other types
                // pass through untouched, and string.Format renders them with the current culture.
                string text = args[i] as string;
                safeArgs[i] = text == null ? args[i] : text.Replace("'", "''");
            }
            return string.Format(format, safeArgs);
        }
    }
}
