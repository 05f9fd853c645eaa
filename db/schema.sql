-- The tables and sequences the library's SQL names, in the plainest types that let that SQL run on
-- PostgreSQL with orafce: text where the code writes '' (Oracle reads '' as NULL), numeric where the
-- SQL does arithmetic or compares with a number, timestamp for dates, bytea for the photo.

create table com_employee (empl_code text);

create table com_dictionary (
  type text, code text, name text, mark text, spell_code text, wb_code text, input_code text,
  sort_id numeric, valid_state text, oper_code text, oper_date timestamp);

create table com_controlargument (control_code text, control_value text);

create table com_patientinfo (
  card_no text, ic_cardno text, name text, spell_code text, wb_code text, birthday timestamp,
  sex_code text, idenno text, blood_code text, prof_code text, work_home text, work_tel text,
  work_zip text, home text, home_tel text, home_zip text, district text, nation_code text,
  linkman_name text, linkman_tel text, linkman_add text, rela_code text, mari text, coun_code text,
  paykind_code text, paykind_name text, pact_code text, pact_name text, mcard_no text, area_code text,
  framt numeric, anaphy_flag text, hepatitis_flag text, act_code text, act_amt numeric,
  lact_sum numeric, lbank_sum numeric, arrear_times numeric, arrear_sum numeric, inhos_source text,
  lihos_date timestamp, inhos_times numeric, louthos_date timestamp, fir_see_date timestamp,
  lreg_date timestamp, disoby_cnt numeric, end_date timestamp, mark text, oper_code text,
  oper_date timestamp, is_encryptname text, normalname text, idcardtype text, vip_flag text,
  monther_name text, is_treatment text, case_no text, insurance_id text, insurance_name text,
  home_door_no text, linkman_door_no text, email text, is_valid text);

create table com_patientideninfo (card_no text, identype text, idenname text, idenno text, photo bytea);

create table fs_local_cbmd (zjhm text);

create table com_pellevo_booking (orderid text, zjlx text, zjhm text, yyrq text);

create table fin_opb_accountcard (
  card_no text, markno text, type text, state numeric, reflag text, createoper text,
  createdate timestamp, securitycode text, upload_flag text);

create table fin_opb_accountcard_record (
  sequence_no numeric, markno text, type text, card_no text, operate text, oper_code text,
  oper_date timestamp, cardmoney numeric);

create table fin_opb_accountcardfee (
  invoice_no text, trans_type text, card_no text, markno text, type text, tot_cost numeric,
  fee_oper text, fee_date timestamp, oper_code text, oper_date timestamp, balance_flag text,
  balance_no text, balance_opcd text, balance_date timestamp, cancel_flag text, print_invoiceno text,
  fee_type text, clinic_no text, remark text, own_cost numeric, pub_cost numeric, pay_cost numeric,
  pay_type text);

create table fin_com_pactunitinfo (
  pact_code text, pact_name text, paykind_code text, pub_ratio numeric, pay_ratio numeric,
  own_ratio numeric, eco_ratio numeric, arr_ratio numeric, baby_flag text, mcard_flag text,
  control_flag text, flag text, day_limit numeric, month_limit numeric, year_limit numeric,
  once_limit numeric, price_form text, bed_limit numeric, air_limit numeric, sort_id numeric,
  simple_name text, dll_name text, dll_description text, pactsystype text);

create table fin_opr_reglevel (
  reglevl_code text, reglevl_name text, input_code text, sort_id numeric, valid_state text,
  is_expert text, is_faculty text, is_special text, is_default numeric, oper_code text,
  oper_date timestamp, is_emergency numeric);

create table fin_opr_regfeeonpact (
  id text, pact_code text, reglevl_code text, dept_code text, reg_fee numeric, chck_fee numeric,
  diag_fee numeric, oth_fee numeric, oper_code text, oper_date timestamp, diag_pubfee numeric);

create table fin_opr_schema (
  id text, schema_type text, see_date timestamp, week text, noon_code text, dept_code text,
  dept_name text, doct_code text, doct_name text, doct_type text, reg_lmt numeric, reged numeric,
  valid_flag text, reason_no text, reason_name text, stop_opcd text, stop_date timestamp,
  remark text, oper_code text, oper_date timestamp, begin_time timestamp, end_time timestamp,
  tel_lmt numeric, tel_reged numeric, tel_reging numeric, spe_lmt numeric, spe_reged numeric,
  append_flag text, order_no numeric, reglevl_code text, reglevl_name text);

create table fin_opr_seesequence (
  see_date timestamp, see_type text, see_subject text, reglevl_code text, current_value numeric,
  noon_code text);

create table fin_opr_lockregist (
  hostranno text, schemaid text, applydate timestamp, applytype text, waitnum text, seeno text,
  userid text, valid_flag text, card_no text, state text, suredate timestamp, canceldate timestamp,
  recoverdate timestamp);

create table fin_opr_register (
  clinic_code text, card_no text, reg_date timestamp, noon_code text, name text, idenno text,
  sex_code text, birthday timestamp, paykind_code text, paykind_name text, pact_code text,
  pact_name text, mcard_no text, reglevl_code text, reglevl_name text, dept_code text,
  dept_name text, seeno text, doct_code text, doct_name text, see_date timestamp, ynregchrg text,
  ynbook text, ynfr text, reg_fee text, chck_fee text, diag_fee text, oth_fee text, own_cost text,
  pub_cost text, pay_cost text, valid_flag text, oper_code text, ynsee text, check_flag text,
  rela_phone text, address text, trans_type text, card_type text, begin_time timestamp,
  end_time timestamp, cancel_opcd text, cancel_date timestamp, invoice_no text, recipe_no text,
  append_flag text, order_no text, schema_no text, oper_date timestamp, in_source text,
  is_sendinhoscase text, is_encryptname text, normalname text, eco_cost text, is_account text,
  is_emergency text, mark1 text);

create sequence seq_opb_autocardno;
create sequence seq_fin_opb_accountcard_record;
create sequence seq_opr_lockregist;
create sequence seq_fin_clinicno;
create sequence seq_fin_regbalance;
