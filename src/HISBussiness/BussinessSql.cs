/*
 * Holds the SQL text used by outpatient registration and appointment booking: patient and card
 * records, doctor schedules and their booking counters, number locks, registration fees, sequence
 * numbers, contract units and system parameters. Each constant carries composite-format slots such
 * as {0}, mostly inside quoted literals, so callers fill them with string.Format in index order
 * and the values become part of the statement text. SqlQueryPatientInfo has no WHERE clause and is
 * completed by appending one of the WHERE fragments that follow it. Filters written as "(col =
 * '{n}' or 'ALL' = '{n}')" are switched off by passing ALL.
 */
using Neusoft.HISFC.Models.Registration;
using HISPre.DataBaseHelp;
using Neusoft.HISFC.Models.Base;
using Neusoft.FrameWork.Function;
namespace HISPre.Bussiness.HISBussiness
{
    /// <summary>
    /// 挂号预约sql语句
    /// </summary>
    public class BussinessSql
    {

        #region 获取病人基本信息
        /// <summary>
        /// 获取病人信息
        /// </summary>
        public const string SqlQueryPatientInfo = @"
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
 ";


        /// <summary>
        /// 通过病历号查询病人信息 参数：病历号
        /// </summary>
        public const string SqlQueryPatientInfoByPatientID = @" WHERE card_no = '{0}'";


        /// <summary>
        /// 通过身份证查询病患信息 参数：身份证号
        /// </summary>
        public const string SqlQueryPatientInfoByIDCardNO =
            @" where idenno = '{0}'";


        /// <summary>
        /// 通过卡号查询卡信息 参数《身份标识卡号，类型》
        /// </summary>
        public const string SqlQueryCardInfoByMarkNO = @"select card_no, markno, type, state
  from fin_opb_accountcard
 where markno = '{0}'
   and type = '{1}'";

        /// <summary>
        /// 获取卡自动编号
        /// </summary>
        public const string SqlGetCardNo = "select seq_opb_autocardno.nextval from dual";

        /// <summary>
        /// 更新病患信息
        /// </summary>
        public const string SqlUpdatePaticentInfoIndo = @"update com_patientinfo p
   set p.idenno = '{1}', p.home_tel = '{2}'
 where p.card_no = '{0}'";


        /// <summary>
        /// 插入病患信息
        /// </summary>
        public const string SqlInsertcompatientinfo = @"INSERT INTO com_patientinfo --病人基本信息表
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

        /// <summary>
        /// 判断该患者是否已经有了这个类型的证件号
        /// </summary>
        public const string SqlSelectpatientidenifno =
            @"select count(*)
  from com_patientideninfo a
 where a.card_no = '{0}'
   and a.identype = '{1}'
   and a.idenno = '{2}'";
        /// <summary>
        /// 插入患者证件信息
        /// </summary>
        public const string SqlInsertpatientideninfo =
    @"insert into com_patientideninfo --患者证件信息表
  (card_no, --病历号
   identype, --证件类型
   idenname, --证件名称
   idenno) --证件号
values
  ('{0}', --病历号
   '{1}', --证件类型
   '{2}', --证件名称
   '{3}') --证件号";

        /// <summary>
        /// 插入病人就诊卡信息
        /// </summary>
        public const string SqlInsertACCOUNTCARD =
    @"insert into fin_opb_accountcard a
  (card_no, --病历卡号 
   markno, --身份标识卡号           
   type, --身份标识卡类别 1磁卡 2ic卡 3保障卡
   state, --状态'1'正常'0'退卡'2'停用
   reflag,
   createoper,
   createdate,
   securitycode)
values
  ('{0}', --病历卡号 
   '{1}', --身份标识卡号 
   '{2}', --身份标识卡类别 1磁卡 2ic卡 3保障卡
   '{3}', --状态'1'正常'0'退卡'2'停用  
   '{4}',
   '{5}',
   sysdate,
   '{6}')";

        /// <summary>
        /// 插入病人就诊卡操作信息
        /// </summary>
        public const string SqlInsertACCOUNTCARDrecord =
    @"insert into fin_opb_accountcard_record --卡使用、变动记录表
  (sequence_no, --交易流水号
   markno, --身份标识卡号
   type, --身份标识卡类别 1磁卡 2ic卡 3保障卡
   card_no, --病历卡号
   operate, --变动类型0开始使用1停止使用2取消使用
   oper_code, --操作员
   oper_date, --操作时间
   cardmoney) --卡成本费
values
  (seq_fin_opb_accountcard_record.nextval, --交易流水号
   '{0}', --身份标识卡号
   '{1}', --身份标识卡类别 1磁卡 2ic卡 3保障卡
   '{2}', --病历卡号
   '{3}', --变动类型0开始使用1停止使用2取消使用
   '{4}', --操作员
   sysdate, --操作时间
   {5}) --卡成本费";

        /// <summary>
        /// 病历照片
        /// </summary>
        public const string SqlInsertPhoto =
        @"update com_patientideninfo
set photo=:a
where card_no='{0}' and IDENTYPE='{1}'";
        #endregion         
        #region 挂号维护

        /// <summary>
        /// 根据主键查询医师出诊数据 参数:医师出诊表主键
        /// </summary>
        public const string SqlGetSchema = @"SELECT id, --序号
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
 where id = '{0}'";

        /// <summary>
        /// 根据各种条件查询医师出诊表
        ///  参数：科室号 医生号 挂号级别 午别 开始天数 当前时间 结算类别  排班类型(科室、医生) 是否删除
        /// </summary>
        public const string SqlGetSchemaList = @"SELECT id, --序号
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
       to_date(to_char((sysdate + {5}), 'yyyy-MM-dd'), 'yyyy-MM-dd')";

        /// <summary>
        /// 更改挂号出诊计数
        /// </summary>
        public const string SqlIncreaseSchema = @"UPDATE fin_opr_schema --医师出诊表
   SET reged      = reged + '{0}', --挂号已挂
       tel_reged  = tel_reged + '{1}', --来电已挂
       tel_reging = tel_reging + '{2}', --来电已预约
       spe_reged  = spe_reged + '{3}', --特诊已挂       
       order_no   = nvl(order_no, 0) + {4}
 WHERE id = '{5}'";



        #endregion

        #region 锁号

        /// <summary>
        /// 获取锁号序号
        /// </summary>
        public const string SqlLockRegistSeq = @"select SEQ_OPR_LOCKREGIST.Nextval from dual"; 

        /// <summary>
        /// 加锁号
        /// </summary>
        public const string SqlInsertLockRegist =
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

        /// <summary>
        /// 确定加锁号
        /// </summary>
        public const string SqlSureLockRegist =
     @"update fin_opr_lockregist a
   set a.state = '{0}', a.suredate = sysdate
 where a.hostranno = '{1}'";

        #endregion

        #region 根据合同单位和合同级别获取合同单位挂号费

        /// <summary>
        /// 根据合同单位,挂号级别查合同单位挂号费表 参数：合同单位 挂号级别
        /// </summary>
        public const string SqlQueryRegFee = @"SELECT ID, --流水号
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
   and reglevl_code = '{1}'";


        #endregion

        #region 获取各种相关编码流水号
        /// <summary>
        /// 生成挂号流水号
        /// </summary>
        public const string SqlGetClinicSeq = "select seq_fin_clinicno.nextval from dual";
        /// <summary>
        /// 生成挂号发票流水号
        /// </summary>
        public const string SqlGetClinicInvoiceNoSeq = "select seq_fin_regbalance.nextval from dual";
        /// <summary>
        ///更新序号 参数：午别、看诊日期、科室医生代码
        /// </summary>
        public const string SqlUpdateSeeSeq =
    @"update fin_opr_seesequence --挂号看诊序号表
   set current_value = current_value + 1 --当前序号
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'";

        /// <summary>
        ///插入新的看诊序号 参数：看诊日期 午别 类型（部门或医生） 科室医生代码
        /// </summary>
        public const string SqlInsertSeeSqu =
    @"insert into fin_opr_seesequence --挂号看诊序号表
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

        /// <summary>
        /// 获取序号 参数：看诊日期 类型 科室医生代码 午别
        /// </summary>
        public const string SqlGetCurrentSeeNO =
    @"select current_value --当前序号
  from fin_opr_seesequence --挂号看诊序号表
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'";

        #endregion



        #region 插入挂号、医保

        /// <summary>
        /// 插入挂号数据到数据库
        /// </summary>
        public const string SqlInsertReg = @"INSERT INTO fin_opr_register --挂号主表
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

		  /// <summary>
        /// 插入挂号费用到数据库
        /// </summary>
        public const string SqlInsertRegFee = @"insert into fin_opb_accountcardfee
  (invoice_no,
   trans_type,
   card_no,
   markno,
   type,
   tot_cost,
   fee_oper,
   fee_date,
   oper_code,
   oper_date,
   balance_flag,
   balance_no,
   balance_opcd,
   balance_date,
   cancel_flag,
   print_invoiceno,
   fee_type,
   clinic_no,
   remark,
   own_cost,
   pub_cost,
   pay_cost)
values
  ('{0}',
   '{1}',
   '{2}',
   '{3}',
   '{4}',
   {5},
   '{6}',
   to_date('{7}', 'yyyy-mm-dd hh24:mi:ss'),
   '{8}',
   to_date('{9}', 'yyyy-mm-dd hh24:mi:ss'),
   '{10}',
   '{11}',
   '{12}',
   to_date('{13}', 'yyyy-mm-dd hh24:mi:ss'),
   '{14}',
   '{15}',
   '{16}',
   '{17}',
   '{18}',
   {19},
   {20},
   {21})";

        #endregion
        #region 次日预约
        /// <summary>
        /// 根据锁号序号获取锁号信息
        /// </summary>
        public const string SqlGetRegistLockInfo = @"select hostranno,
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
 where hostranno = '{0}'";

        /// <summary>
        /// 查询可解锁记录
        /// </summary>
        public const string SqlGetLockRegistAppInfo = @"select hostranno,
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

        /// <summary>
        /// 解锁状态改为超时释放
        /// </summary>
        public const string SqlUnLockRegistOverTime =
    @"update fin_opr_lockregist a
   set a.state = '4', a.recoverdate = sysdate
 where a.hostranno = '{0}'";

        /// <summary>
        /// 更新反加挂号预约记录
        /// </summary>
        public const string SqlUnLockRegSchema = @"update fin_opr_schema
   set reged      = reged - {0},
       tel_reging = tel_reging - {1},
       spe_reged  = spe_reged - {2}
 where id = '{3}'";

        /// <summary>
        /// 更新锁号记录信息
        /// </summary>
        public const string SqlUnLockRegistInfo =
    @"update fin_opr_lockregist a
   set a.state = '3', a.canceldate = sysdate
 where a.hostranno = '{0}'";

        #endregion

        #region 挂号级别

        /// <summary>
        /// 查询挂号级别
        /// </summary>
        public const string SqlQueryRegistLevel = 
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
    where (reglevl_code = '{0}' or 'ALL' = '{0}')";

        /// <summary>
        /// 查询是否单挂号级别
        /// </summary>
        public const string SqlQueryIsDefaultOrEmergency = @"select 1
  from fin_opr_reglevel a
 where a.reglevl_code = '{0}'
   and (a.is_emergency = 1 or a.is_default = 1)";
        #endregion

        #region 挂号科室、医生
        /// <summary>
        /// 获取预约科室列表
        /// </summary>
        public const string SqlGetSchemaDepaList = @"select distinct s.dept_code as DepRowId, s.dept_name as DepDesc, s.schema_type
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and (s.reglevl_code = '{2}' or 'ALL' = '{2}')";


        /// <summary>
        /// 按科室预约
        /// </summary>
        public const string SqlGetSchemaDepaListDept = @"select distinct s.dept_code   as DepRowId,
                s.dept_name   as DepDesc,
                s.schema_type
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and s.schema_type = '0'";

        /// <summary>
        /// 获取预约医师列表
        /// </summary>
        public const string SqlGetSchemaDoctList = @"select distinct s.dept_code, s.dept_name, s.doct_code, s.doct_name
  from fin_opr_schema s
 where s.SEE_DATE >=
       to_date(to_char((sysdate + {0}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.SEE_DATE <
       to_date(to_char((sysdate + {1}), 'yyyy-MM-dd'), 'yyyy-MM-dd')
   and s.valid_flag = '1'
   and (s.reglevl_code = '{2}' or 'ALL' = '{2}')
   and (s.dept_code = '{3}' or 'ALL' = '{3}')";
        #endregion

        #region 结算类别
        /// <summary>
        /// Reads one contract unit's row from fin_com_pactunitinfo by pact code {0}, covering its
        /// paykind, ratio columns and day, month, year and once limits. Only the pact code narrows
        /// the result, so a code with no row gives an empty result. The same code is the first key
        /// of SqlQueryRegFee, which also needs a registration level. The blank lines before the
        /// closing quote are part of the statement text, and Oracle ignores them.
        /// </summary>
        public const string SqlGetPactInfo = @"select pact_code,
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

";
 
	#endregion

        #region 系统参数设置
        /// <summary>
        /// Returns the single control_value column of com_controlargument for the control code put
        /// in slot {0}. The value comes back as whatever the column stores, and an unknown code
        /// gives no row rather than a default value.
        /// </summary>
        public const string SqlQueryControlargument = @"select a.control_value from com_controlargument a where a.control_code = '{0}'"; 
        #endregion
    }
}
