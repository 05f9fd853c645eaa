/*
 * Collects Oracle statement templates for patient lookup, account cards, card fees, schedules,
 * registration and visit numbering. Values go in through numbered {n} slots, each wrapped in
 * quotes except the card-fee total. The registration insert stores a value in mark1 that the
 * transaction check searches for within the past day. The three visit-sequence statements share
 * one key of date, type, subject and noon code, so the same arguments address the same counter
 * row.
 */
using Neusoft.FrameWork.Models;
using Neusoft.HISFC.Models.Base;
using Neusoft.HISFC.Models.Registration;

namespace HISPre.Bussiness.PelleVoService
{
    public class SqlModel
    {
        /// <summary>
        /// Returns every patient row whose identity number equals {0}, so duplicates give several
        /// rows; birthday comes back as date-only yyyy-MM-dd text.
        /// </summary>
        public const string SqlGetPatientInfoByIdenno = @"select p.card_no,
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
 where p.idenno = '{0}'";

        /// <summary>
        /// Same columns as the identity-number lookup, filtered instead by card number {0}.
        /// </summary>
        public const string SqlGetPatientInfoByCardNO = @"select p.card_no,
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
 where p.card_no = '{0}'";


        //检测卡号
        public const string SqlGetCardInfoByCardType = @"select a.card_no, a.markno, a.type, a.state
  from fin_opb_accountcard a
 where a.markno = '{0}'
   and a.type = '{1}'
   and a.state != 0
 order by a.state";

        /// <summary>
        /// Matches on card_no instead of markno; rows with state 0 or a null state are left out,
        /// and ascending order puts the lowest remaining state first.
        /// </summary>
        public const string SqlGetCardInfoByCardNO = @"select a.card_no, a.markno, a.type, a.state
  from fin_opb_accountcard a
 where a.card_no = '{0}'
   and a.type = '{1}'
   and a.state != 0
 order by a.state";


        /// <summary>
        /// count(1) always yields one row, giving 0 rather than null when no entry has zjhm equal
        /// to {0}.
        /// </summary>
        public const string SqlLocalPactCheck = @"select count(1) from fs_local_cbmd a where a.zjhm = '{0}'";

        /// <summary>
        /// The photo goes in through the :1 bind parameter, while card number {0} and identity type
        /// {1} are written into the text.
        /// </summary>
        public const string SqlSaveIdenPhoto = @"update com_patientideninfo
   set photo = :1
 where card_no = '{0}'
   and identype = '{1}'";


        /// <summary>
        /// Slot {3}, the new flag value, comes first in the text but is the fourth argument; {0} to
        /// {2} are card number, markno and type.
        /// </summary>
        public const string SqlUpdateUploadFlag = @"update fin_opb_accountcard
   set upload_flag = '{3}'
 where card_no = '{0}'
   and markno = '{1}'
   and type = '{2}'";

        /// <summary>
        /// Unlike its neighbours this is a writable instance field. Slots map as {0} invoice_no,
        /// {1} card_no, {2} markno, {3} type, {4} tot_cost unquoted so it must be numeric text, {5}
        /// both fee_oper and oper_code, {6} PRINT_INVOICENO, {7} CLINIC_NO, {8} REMARK, {9}
        /// pay_type; both dates take sysdate.
        /// </summary>
        public string sqlInsertcardfee = @"insert into fin_opb_accountcardfee
                                              (invoice_no,--0
                                               trans_type,
                                               card_no,--1
                                               markno,--2
                                               type,  --3
                                               tot_cost, --4
                                               fee_oper,--5
                                               fee_date,
                                               oper_code, --5
                                               oper_date,
                                               balance_flag, 
                                               balance_no,
                                               balance_opcd,
                                              
                                               cancel_flag,
                                             
                                               PRINT_INVOICENO, --6
                                                FEE_TYPE,
                                                CLINIC_NO, --7
                                                REMARK, --8
                                                pay_type
                                                        )
                                            values
                                              ('{0}',
                                                '1',
                                                '{1}',
                                                '{2}',
                                                '{3}',
                                                {4}, 
                                                '{5}',
                                                sysdate,
                                               '{5}',
                                                sysdate, 
                                                '0', '', '', '1','{6}','2','{7}','{8}','{9}'
                                                )";


        /// <summary>
        /// Fees come only from the pact code '01' row for the schedule's level, and nvl turns a
        /// missing row into '0'; regfee is the three parts summed, e.g. 5 + 0 + 10 = 15. rlmt is
        /// remaining counter quota (reg_lmt 30, reged 12 gives 18), trml remaining phone quota
        /// after booked and in-progress ones.
        /// </summary>
        public const string SqlGetScheamInfo = @"select s.schema_type,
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
 where id = '{0}'";


        /// <summary>
        /// A static writable field with slots {0} to {30}. reg_date and oper_date use sysdate, so
        /// {2} is the noon code, not a date. {6}, {25} and {26} are parsed as yyyy-mm-dd
        /// HH24:mi:ss; {18} to {21} are the fees and {22} own_cost, while pub_cost and pay_cost
        /// stay 0. {27} to {29} fill invoice_no, order_no and schema_no; {30} goes into mark1.
        /// </summary>
        public static string SqlInsertReg = @"INSERT INTO fin_opr_register --挂号主表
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
   mark1)
VALUES
  ('{0}', --门诊号/发票号
   '{1}', --就诊卡号
   sysdate, --挂号日期 {2}
   '{2}', --午别
   '{3}', --姓名
   '{4}', --身份证号
   '{5}', --性别
   to_date('{6}', 'yyyy-mm-dd HH24:mi:ss'), --出生日
   '{7}', --结算类别号
   '{8}', --结算类别名称
   '{9}', --合同号
   '{10}', --合同单位名称
   '', --医疗证号
   '{11}', --挂号级别
   '{12}', --挂号级别名称
   '{13}', --科室号
   '{14}', --科室名称
   '{15}', --看诊序号
   '{16}', --医师代号
   '{17}', --医师姓名
   null, --看诊日期
   '1', --挂号收费标志
   '0', --是否预约            
   '0', --1初诊/2复诊
   '{18}', --挂号费
   '{19}', --检查费
   '{20}', --诊察费
   '{21}', --附加费
   '{22}', --自费金额
   '0', --报销金额
   '0', --自付金额
   '1', --有效标志
   '{23}', --操作员代码
   '0', --是否看诊            
   '0', --1未核查/2已核查            
   '{24}', --联系电话
   '', --地址
   '1', --交易类型
   '', --证件类型
   to_date('{25}', 'yyyy-mm-dd HH24:mi:ss'), --开始时间
   to_date('{26}', 'yyyy-mm-dd HH24:mi:ss'), --开始时间
   '', --作废人
   to_date('0001-01-01 00:00:00', 'yyyy-mm-dd hh24:mi:ss'),
   '{27}', --发票号
   '',
   '',
   '{28}',
   '{29}', --schema_no
   sysdate,
   '',
   '0',
   '0',
   '',
   '0',
   '0', --IS_Account
   '0', --Is_Emergency
   '{30}')";


        /// <summary>
        /// sysdate - 1 limits the search to registrations from the last 24 hours, so a mark1 value
        /// stored before that is not found.
        /// </summary>
        public const string SqlRegCheckTran = @"select a.clinic_code
  from fin_opr_register a
 where a.reg_date > sysdate - 1
   and a.mark1 = '{0}'";

        /// <summary>
        /// Reads one registration by clinic_code {0}; dates come back as raw date columns, not
        /// formatted text.
        /// </summary>
        public const string SqlGetRegInfo = @"select clinic_code,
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
 where clinic_code = '{0}'";


        /// <summary>
        /// Adds 1 to the counter for the key; if no row matches, zero rows change and nothing is
        /// created.
        /// </summary>
        public const string SqlUpdateSeeSeq = @"update fin_opr_seesequence --挂号看诊序号表
   set current_value = current_value + 1 --当前序号
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'";


        /// <summary>
        /// Creates the counter row at 1, with reglevl_code a single space; an insert followed by
        /// two increments leaves current_value at 3.
        /// </summary>
        public const string SqlInsertSeeSqu = @"insert into fin_opr_seesequence --挂号看诊序号表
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
        /// Uses the same key and date format as the increment and insert, so identical arguments
        /// reach the same row.
        /// </summary>
        public const string SqlGetCurrentSeeNO = @"select current_value --当前序号
  from fin_opr_seesequence --挂号看诊序号表
 where see_date = to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')
   and see_type = '{1}'
   and see_subject = '{2}'
   and noon_code = '{3}'";

        /// <summary>
        /// {0} appears twice, so one value matches either the order id or zjhm; yyrq is compared as
        /// text against {1}.
        /// </summary>
        public const string SqlQueryBreakInfo = "select ZJLX,ZJHM from com_pellevo_booking WHERE (ORDERID='{0}' or zjhm='{0}') and yyrq='{1}'";
    }
}
