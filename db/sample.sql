-- A few rows to try every call with. The schedules are for the day the file is loaded.

insert into com_employee values ('Web001');

insert into com_controlargument values ('400026', '0');

insert into com_dictionary (type, code, name, input_code, sort_id, valid_state, oper_code, oper_date) values
  ('RenneRo_CardType', 'Card_No', '诊疗卡', '1', 1, '1', 'Web001', now()),
  ('RenneRo_CardType', 'Health_CARD', '健康卡', '2', 2, '1', 'Web001', now()),
  ('RenneRo_CardType', 'ID_CARD', '身份证', '3', 3, '1', 'Web001', now()),
  ('RenneRo_Sex', 'M', '男', '1', 1, '1', 'Web001', now()),
  ('RenneRo_Sex', 'F', '女', '2', 2, '1', 'Web001', now());

insert into fin_com_pactunitinfo (pact_code, pact_name, paykind_code, pub_ratio, pay_ratio, own_ratio, sort_id, price_form, pactsystype) values
  ('1', '普通', '01', 0, 0, 1, 1, '0', '1'),
  ('2', '居民医保', '02', 0.5, 0.5, 0, 2, '0', '1');

insert into fs_local_cbmd values ('110101198001010019');

insert into fin_opr_reglevel (reglevl_code, reglevl_name, input_code, sort_id, valid_state, is_expert, is_faculty, is_special, is_default, is_emergency) values
  ('01', '普通号', 'PT', 1, '1', '0', '0', '0', 1, 0),
  ('02', '专家号', 'ZJ', 2, '1', '1', '0', '0', 0, 0),
  ('03', '特诊号', 'TZ', 3, '1', '0', '0', '1', 0, 0),
  ('04', '急诊号', 'JZ', 4, '1', '0', '0', '0', 0, 1);

insert into fin_opr_regfeeonpact (id, pact_code, reglevl_code, dept_code, reg_fee, chck_fee, diag_fee, oth_fee, diag_pubfee) values
  ('1', '1', '01', 'ALL', 1, 0, 10, 2, 0),
  ('2', '1', '02', 'ALL', 1, 0, 20, 2, 0),
  ('3', '1', '03', 'ALL', 1, 5, 50, 2, 0),
  ('4', '2', '01', 'ALL', 1, 0, 8, 2, 0),
  ('5', '2', '02', 'ALL', 1, 0, 15, 2, 0);

insert into fin_opr_schema (id, schema_type, see_date, week, noon_code, dept_code, dept_name, doct_code, doct_name,
  reg_lmt, reged, valid_flag, begin_time, end_time, tel_lmt, tel_reged, tel_reging, spe_lmt, spe_reged,
  append_flag, order_no, reglevl_code, reglevl_name) values
  ('S1', '0', current_date, extract(dow from current_date), '1', '1001', '内科门诊', 'None', '',
   20, 0, '1', current_date + time '08:00', current_date + time '12:00', 0, 0, 0, 0, 0, '0', 0, '01', '普通号'),
  ('S2', '1', current_date, extract(dow from current_date), '2', '1001', '内科门诊', 'D001', '张医生',
   10, 0, '1', current_date + time '14:00', current_date + time '17:30', 0, 0, 0, 0, 0, '0', 0, '02', '专家号'),
  ('S3', '1', current_date, extract(dow from current_date), '1', '1002', '外科门诊', 'D002', '李医生',
   5, 0, '1', current_date + time '08:00', current_date + time '12:00', 0, 0, 0, 3, 0, '0', 0, '03', '特诊号');

-- a patient with a card, to look up and register
insert into com_patientinfo (card_no, name, birthday, sex_code, idenno, home, home_tel, linkman_tel, paykind_code, paykind_name, pact_code, pact_name, is_valid)
  values ('0000090001', '王芳', '1985-06-15', 'F', '110101198506150028', '北京市东城区', '13800000001', '13800000001', '01', '自费', '1', '普通', '1');
insert into com_patientideninfo (card_no, identype, idenname, idenno) values ('0000090001', '01', '身份证', '110101198506150028');
insert into fin_opb_accountcard (card_no, markno, type, state, reflag, createoper, createdate)
  values ('0000090001', 'K90001', 'Card_No', 1, '0', 'Web001', now());
