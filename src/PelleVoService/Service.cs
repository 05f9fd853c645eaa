/*
 * Answers patient card requests: an identity check by ID number, a card lookup, issuing a card,
 * and an outpatient registration. Each public method reads its inputs from a Hashtable or from
 * arguments and queries patient, card, pact and schedule data through Function. It fills the
 * matching XML template with string.Format and stores the result in ReturnMessage. It returns "0"
 * when a reply was built, or "1" when an exception was caught, with the exception text in
 * ErrMessage. OpReg also uses the shared HsRegTranNo table to keep one transaction number from
 * being processed twice at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HISPre.Bussiness.PelleVoService
{
    /// <summary>
    /// Callers read ReturnMessage only after a "0" return. The business outcome is the ResultMark
    /// or CardStatus inside that XML, not the return value.
    /// </summary>
    public class Service : CommonServices
    {
        #region 身份证核对建卡
        /// <summary>
        /// 就诊卡身份验证接口
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public string IDCardCheck(Hashtable hs)
        {
            // The outer handler catches everything, including the exception rethrown by the inner
            // handler, and turns it into a "1" return with ErrMessage set.
            try
            {
                // Ten placeholders. ResultMark "1" means the patient was found and "0" means no
                // patient record, in which case only PactID and PactName (placeholders 8 and 9)
                // are filled.
                string strResult = "<ResultData><ResultMark>{0}</ResultMark><PatientId>{1}</PatientId>" +
                    "<PatientName>{2}</PatientName><Sex>{3}</Sex><Birthday>{4}</Birthday><Mobile>{5}</Mobile>" +
                    "<CardNo>{6}</CardNo><CardType>{7}</CardType><PactID>{8}</PactID><PactName>{9}</PactName></ResultData>";

                string IDenNo = "";
                string Sex = "";
                string patientName = "";

                try
                {
                    // If the IdenNO, Sex or PatientName key is absent, ToString throws on null and
                    // control passes to the inner catch below.
                    IDenNo = hs["IdenNO"].ToString();
                    Sex = hs["Sex"].ToString();
                    patientName = hs["PatientName"].ToString();
                    // A null result means no matching patient. The inner catch also handles a
                    // lookup that fails with a "no record" message.
                    Hashtable patInfoHS = Function.GetPatientInfoByIdenNO(IDenNo, Sex, patientName, true);
                    if (patInfoHS == null)//系统中无法查询到患者信息
                    {
                        string strPactCode = "";
                        string strPactName = "";
                        string strSIPact = "";//社保合同单位
                        string strSILevel = "";//社保合同级别
                        // The pact code and name are looked up from the ID number even when no
                        // patient exists, so a new patient still gets a contract unit in the
                        // reply. The two social insurance outputs are not used here.
                        Function.GetPact(IDenNo, out strPactCode, out strPactName, out strSIPact, out strSILevel);

                        this.ReturnMessage = string.Format(strResult,
                        "0",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        strPactCode,//合同单位编码
                        strPactName);//合同单位名称
                        return "0";
                    }
                    else
                    {
                        // The phone from the request is written back only when the stored home_tel
                        // is empty and a non-empty Mobile was supplied. A stored number is never
                        // overwritten.
                        string inputPhone = patInfoHS["home_tel"].ToString();
                        string phone = hs["Mobile"].ToString();
                        if (string.IsNullOrEmpty(inputPhone) && !string.IsNullOrEmpty(phone))
                        {
                            // Any exception from this update is dropped, so a failed write still
                            // lets the lookup reply be built.
                            try
                            {
                                // The in-memory record is updated first, so the reply built below
                                // shows the new phone even if the database write fails.
                                patInfoHS["home_tel"] = phone;
                                // Placeholder 0 is the card_no used in WHERE, 1 is the ID number
                                // and 2 is the mobile. Each value has single quotes doubled, so
                                // O'Neil becomes O''Neil inside the SQL literal. The statement
                                // also rewrites idenno with the request value.
                                string reSt = string.Format(@"update com_patientinfo p
   set p.idenno = '{1}', p.home_tel = '{2}'
 where p.card_no = '{0}'", patInfoHS["card_no"].ToString().Replace("'", "''"),
                                hs["IdenNO"].ToString().Replace("'", "''"),
                                hs["Mobile"].ToString().Replace("'", "''"));
                                // ExecArrayList takes a list of statements, so the single update
                                // is wrapped in an ArrayList.
                                ArrayList coll = new ArrayList();
                                coll.Add(reSt);

                                DataBaseHelp.DataExecHelp.ExecArrayList(coll);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // Only the patient's Health_CARD card is looked up. With no such card,
                        // CardNo and CardType are sent as empty strings.
                        Hashtable cardHashtable = Function.GetCardInfoByCardNO(patInfoHS["card_no"].ToString(), "Health_CARD");

                        string markno_health = "";
                        string type = "";
                        if (cardHashtable != null && cardHashtable.Count > 0)
                        {
                            markno_health = cardHashtable["markno"].ToString();
                            type = cardHashtable["type"].ToString();
                        }

                        // Found case: ResultMark "1". The patient fields come from patInfoHS and
                        // the card fields from the Health_CARD lookup.
                        this.ReturnMessage = string.Format(strResult,
                        "1",
                        patInfoHS["card_no"].ToString(),
                        patInfoHS["name"].ToString(),
                        patInfoHS["sex"].ToString(),
                        patInfoHS["birthday"].ToString(),
                        patInfoHS["home_tel"].ToString(),
                        markno_health,
                        type,
                        patInfoHS["PactID"].ToString(),//合同单位编码
                        patInfoHS["PactName"].ToString());//合同单位名称


                    }
                }
                catch (Exception e)
                {
                    // An exception whose message contains "无记录" (no record) is treated the same as
                    // a null lookup and produces the ResultMark "0" reply with pact data.
                    if (e.Message.IndexOf("无记录") > -1)
                    {
                        string strPactCode = "";
                        string strPactName = "";
                        string strSIPact = "";//社保合同单位
                        string strISLevel = "";//社保合同级别
                        // The ID number is re-read from hs rather than from IDenNo, which may
                        // still be empty if the failure happened before it was assigned.
                        Function.GetPact(hs["IdenNO"].ToString(), out strPactCode, out strPactName, out strSIPact, out strISLevel);
                        this.ReturnMessage = string.Format(strResult,
                        "0",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        strPactCode,//合同单位编码
                        strPactName);//合同单位名称
                        return "0";
                    }
                    // Any other exception is wrapped with its full text, including the stack
                    // trace, so the outer handler's ErrMessage carries the original details.
                    throw new Exception(e.ToString());
                }
                // Reached only after the found branch has set ReturnMessage.
                return "0";
            }
            catch (Exception e)
            {
                ErrMessage = e.ToString();
                return "1";
            }
        }
        #endregion

        #region 查询诊疗卡信息
        /// <summary>
        /// 按诊疗卡查询卡信息
        /// </summary>
        /// <returns></returns>
        public string GetPatInfo(string markNO, string markType)
        {
            try
            {
                // Thirteen placeholders. CardStatus "9" means unknown card, "0" means valid and
                // "1" means invalid. The inline comment also lists codes 2 to 4, which this method
                // never sends.
                string strResult = @"<PatInfo>
                                        <CardStatus>{0}</CardStatus>
                                        <CardStatusExplain>{1}</CardStatusExplain>
                                        <PatientName>{2}</PatientName>
                                        <Birthday>{3}</Birthday>
                                        <IdenNO>{4}</IdenNO>
                                        <Sex>{5}</Sex>
                                        <Mobile>{6}</Mobile>
                                        <Address>{7}</Address>
                                        <Tel>{8}</Tel>
                                        <AccBalance>{9}</AccBalance>
                                        <PatientId>{10}</PatientId>
                                        <PactID>{11}</PactID>
                                        <PactName>{12}</PactName>
                                    </PatInfo>";
                //根据诊疗卡号获取诊疗卡信息
                Hashtable cardHashtable = Function.GetCardInfoByMarkNO(markNO, markType, true);

                // A card number with no record gets status "9" and the explanation "未使用卡" (unused
                // card), with all patient fields empty.
                if (cardHashtable == null || cardHashtable.Count <= 0)//如果诊疗卡不存在返回未知卡
                {
                    this.ReturnMessage = string.Format(strResult, "9",//未知卡
                                                                "未使用卡",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "",
                                                                "");
                    return "0";
                }

                // Only state "1" counts as valid. Any other state, and a valid card whose patient
                // record cannot be found, fall through to the invalid reply below.
                if (cardHashtable["state"].ToString() == "1")//诊疗卡有效查询患者信息
                {
                    Hashtable patInfoHS = Function.GetPatientInfoByCardNO(cardHashtable["card_no"].ToString());
                    if (patInfoHS != null && patInfoHS.Count > 0)
                    {
                        // home_tel fills both Mobile and Tel, home fills Address, and AccBalance
                        // is always sent empty.
                        ReturnMessage = string.Format(strResult, "0",//0有效 1无效 2作废 3挂失 4补卡
                                                            "有效卡",
                                                            patInfoHS["name"].ToString(),
                                                            patInfoHS["birthday"].ToString(),
                                                            patInfoHS["IdenNO"].ToString(),
                                                            patInfoHS["sex"].ToString(),
                                                            patInfoHS["home_tel"].ToString(),
                                                            patInfoHS["home"].ToString(),
                                                            patInfoHS["home_tel"].ToString(),
                                                            "",
                                                            patInfoHS["card_no"].ToString(),
                                                            patInfoHS["PactID"].ToString(),//合同单位编码
                                                            patInfoHS["PactName"].ToString());//合同单位名称
                        return "0";
                    }
                }
                //如果该诊疗卡无效返回空
                ReturnMessage = string.Format(strResult, "1", "无效卡", "", "", "", "", "", "", "", "", "", "", "", "");
                return "0";
            }
            catch (Exception e)
            {
                ErrMessage = e.ToString();
                return "1";
            }
        }
        #endregion

        #region 发卡
        /// <summary>
        /// 发卡
        /// </summary>
        /// <returns></returns>
        public string CreateCardPatInfo(Hashtable hs)
        {
            // ResultMark "0" means the card was issued. "1" means it was refused or failed, with
            // the reason in ResultMessage.
            string strMessage = "<ResultData><ResultMark>{0}</ResultMark><ResultMessage>{1}</ResultMessage></ResultData>";


            // The caller's Hashtable is changed in place. Because this Add runs outside the try, a
            // table that already holds "update" throws ArgumentException to the caller instead of
            // returning "1".
            hs.Add("update", "false");
            try
            {
                //根据身份证查询是否已建档
                Hashtable patInfoHS = Function.GetPatientInfoByIdenNO(hs["IdenNO"].ToString(), hs["Sex"].ToString(), hs["PatientName"].ToString(), true);
                if (patInfoHS != null && patInfoHS.Count > 0)
                {
                    // For an existing patient, hs gains that patient's card_no and has "update"
                    // switched to "true". Remove comes before Add because Hashtable.Add rejects a
                    // duplicate key. Function.CreateCardPatInfo then receives both values.
                    hs.Add("card_no", patInfoHS["card_no"].ToString());
                    ReturnMessage = string.Format(strMessage, "1", "该身份证已有基本信息。");
                    hs.Remove("update");
                    hs.Add("update","true");
                    // The patient's cards of the requested marktype are checked. If one holds a
                    // non-empty card_no, issuing is refused with "该身份证已办卡" (this ID already has a
                    // card).
                    Hashtable cardhs = Function.GetCardInfoByCardNO(hs["card_no"].ToString(), hs["marktype"].ToString());
                    if (cardhs != null && cardhs.Count > 0)
                    {

                        if (!string.IsNullOrEmpty(cardhs["card_no"].ToString()))
                        {
                            ReturnMessage = string.Format(strMessage, "1", "该身份证已办卡。");
                            return "0";
                        }
                    }
                }

                // A card number already present in the card data is refused, whether or not the
                // patient is new.
                Hashtable cardHashtable = Function.GetCardInfoByMarkNO(hs["markno"].ToString(), hs["marktype"].ToString(), true);
                if (cardHashtable != null && cardHashtable.Count > 0)
                {
                    ReturnMessage = string.Format(strMessage, "1", "该诊疗卡已使用。");
                    return "0";
                }

                // Both success and failure return "0". Only the ResultMark tells them apart.
                if (Function.CreateCardPatInfo(hs))
                {
                    ReturnMessage = string.Format(strMessage, "0", "办卡成功。");
                }
                else
                {
                    ReturnMessage = string.Format(strMessage, "1", "办卡失败。");
                }
                return "0";
            }
            catch (Exception e)
            {
                ErrMessage = e.ToString();
                return "1";
            }
        }
        #endregion

        #region 挂号
        /// <summary>
        /// 挂号
        /// </summary>
        /// <returns></returns>
        public string OpReg(Hashtable hs)
        {
            // TranNo is read before the try, so a missing key throws to the caller. Keeping it
            // here also makes it available to the catch for cleanup.
            string TranNo = hs["TranNo"].ToString();
            try
            {
                string clinicCode = string.Empty;
                string stError = "";
                // Twenty-eight placeholders. ResultMark "0" means registered now, "1" failed, "2"
                // already registered for this TranNo, and "3" another call with this TranNo is
                // still running.
                string strResult = @"<ResultData>
                                        <ResultMark>{0}</ResultMark>
                                        <ResultMessage>{1}</ResultMessage>
                                        <ClinicCode>{2}</ClinicCode>
                                        <PatientId>{3}</PatientId>
                                        <SeeNo>{4}</SeeNo>
                                        <RegisterDate>{5}</RegisterDate>
                                        <PatName>{6}</PatName>
                                        <IdenNO>{7}</IdenNO>
                                        <sex>{8}</sex>
                                        <birthday>{9}</birthday>
                                        <phone>{10}</phone>
                                        <address>{11}</address>
                                        <PactId>{12}</PactId>
                                        <PactName>{13}</PactName>
                                        <reglevlCode>{14}</reglevlCode>
                                        <reglevlName>{15}</reglevlName>
                                        <DeptId>{16}</DeptId>
                                        <DeptIName>{17}</DeptIName>
                                        <SchemaId>{18}</SchemaId>
                                        <orderNo>{19}</orderNo>
                                        <seeno>{20}</seeno>
                                        <BeginTime>{21}</BeginTime>
                                        <EndTime>{22}</EndTime>
                                        <DoctId>{23}</DoctId>
                                        <DoctName>{24}</DoctName>
                                        <regcost>{25}</regcost>
                                        <operCode>{26}</operCode>
                                        <operDate>{27}</operDate>
                                    </ResultData>";
                // HsRegTranNo holds the transaction numbers currently being processed. A
                // concurrent repeat gets mark "3" and falls through to return "0" without touching
                // the table.
                if (HsRegTranNo.ContainsKey(TranNo) == true)
                {
                    this.ReturnMessage = string.Format(strResult, "3", "挂号正在处理，请稍后！", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                }
                else
                {
                    // A TranNo that already has a registration returns the stored registration
                    // with mark "2". This makes a retry report the earlier result instead of
                    // registering twice.
                    if (Function.CheckRegCheckTran(TranNo, out clinicCode))
                    {
                        Hashtable regInfo = Function.GetRegInfo(clinicCode);
                        // The total cost is own_cost + pub_cost + pay_cost, and any value that
                        // fails to parse counts as 0. For example, "12.5", "" and "3" give 15.5.
                        decimal totalCost = 0;
                        decimal m = 0;

                        decimal.TryParse(regInfo["own_cost"].ToString(), out m);
                        totalCost = totalCost + m;

                        m = 0;
                        decimal.TryParse(regInfo["pub_cost"].ToString(), out m);
                        totalCost = totalCost + m;

                        m = 0;
                        decimal.TryParse(regInfo["pay_cost"].ToString(), out m);
                        totalCost = totalCost + m;

                        this.ReturnMessage = string.Format(strResult
                            , "2"
                            , "挂号成功，重复调用！"
                            , regInfo["clinic_code"].ToString()
                            , regInfo["card_no"].ToString()
                            , regInfo["seeno"].ToString()
                            , regInfo["reg_date"].ToString()
                            , regInfo["name"].ToString()
                            , regInfo["IdenNO"].ToString()//将身份证作为病历本号来处理
                            , regInfo["sex_code"].ToString()
                            , regInfo["birthday"].ToString()
                            , regInfo["rela_phone"].ToString()
                            , regInfo["address"].ToString()
                            , regInfo["pact_code"].ToString()
                            , regInfo["pact_name"].ToString()
                            , regInfo["reglevl_code"].ToString()
                            , regInfo["reglevl_name"].ToString()
                            , regInfo["DeptId"].ToString()
                            , regInfo["DeptName"].ToString()
                            , regInfo["schema_no"].ToString()
                            , regInfo["order_no"].ToString()
                            , regInfo["seeno"].ToString()
                            , regInfo["begin_time"].ToString()
                            , regInfo["end_time"].ToString()
                            , regInfo["DoctId"].ToString()
                            , regInfo["DoctName"].ToString()
                            , totalCost.ToString()
                            , regInfo["oper_code"].ToString()
                            , regInfo["oper_date"].ToString()
                            );
                        return "0";
                    }
                    

                    // The TranNo is claimed before any work starts. Each return after this point
                    // removes it, and the catch removes it too, so a later retry is not stuck at
                    // mark "3".
                    HsRegTranNo.Add(TranNo, "");

                    Hashtable schemaHashtable = null;
                    Hashtable cardHashtable = null;
                    Hashtable infoHashtable = null;

                    // An empty SchemaId skips the quota check entirely, because schemaHashtable
                    // stays null.
                    string schema_no = hs["SchemaId"].ToString();

                    if (string.IsNullOrEmpty(schema_no) == false)
                    {
                        schemaHashtable = Function.GetSchemaInfo(schema_no);
                    }

                    // A schedule whose rlmt (remaining quota) is below 1, for example "0", fails
                    // with "无限额" (no quota). A non-numeric rlmt makes decimal.Parse throw, which
                    // ends in the catch with "1".
                    if (schemaHashtable != null && schemaHashtable.ContainsKey("rlmt"))
                    {
                        if (decimal.Parse(schemaHashtable["rlmt"].ToString()) < 1)
                        {
                            this.ReturnMessage = string.Format(strResult, "1", "挂号失败,无限额！", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");

                            HsRegTranNo.Remove(TranNo);

                            return "0";
                        }
                    }


                    // The card must exist, and its card_no is then used to load the patient record
                    // passed to Function.OpReg.
                    cardHashtable = Function.GetCardInfoByMarkNO(hs["markno"].ToString(), hs["marktype"].ToString(), true);

                    if (cardHashtable == null || cardHashtable.Count <= 0)
                    {
                        this.ReturnMessage = string.Format(strResult, "1", "挂号失败,卡号无效！", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                        HsRegTranNo.Remove(TranNo);
                        return "0";
                    }

                    infoHashtable = Function.GetPatientInfoByCardNO(cardHashtable["card_no"].ToString());
                    if (infoHashtable == null || infoHashtable.Count == 0)
                    {
                        this.ReturnMessage = string.Format(strResult, "1", "挂号失败！", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                        HsRegTranNo.Remove(TranNo);
                        return "0";
                    }

                    // The registration time comes from GetServiceTimeInner, not the local clock. A
                    // value Convert.ToDateTime cannot parse ends in the catch.
                    DateTime regTime = Convert.ToDateTime(GetServiceTimeInner());
                    // On success, clinicCode receives the new registration's code, and the
                    // registration is then re-read to build the reply. stError is filled by
                    // reference but is not included in the reply.
                    if (Function.OpReg(hs, ref clinicCode, ref stError, regTime, cardHashtable, infoHashtable))
                    {
                        // Same reply layout and cost sum as the repeat-call path, but with mark
                        // "0".
                        Hashtable regInfo = Function.GetRegInfo(clinicCode);
                        decimal totalCost = 0;
                        decimal m = 0;

                        decimal.TryParse(regInfo["own_cost"].ToString(), out m);
                        totalCost = totalCost + m;

                        m = 0;
                        decimal.TryParse(regInfo["pub_cost"].ToString(), out m);
                        totalCost = totalCost + m;

                        m = 0;
                        decimal.TryParse(regInfo["pay_cost"].ToString(), out m);
                        totalCost = totalCost + m;

                        this.ReturnMessage = string.Format(strResult
                            , "0"
                            , "挂号成功！"
                            , regInfo["clinic_code"].ToString()
                            , regInfo["card_no"].ToString()
                            , regInfo["seeno"].ToString()
                            , regInfo["reg_date"].ToString()
                            , regInfo["name"].ToString()
                            , regInfo["IdenNO"].ToString()//将身份证作为病历本号来处理
                            , regInfo["sex_code"].ToString()
                            , regInfo["birthday"].ToString()
                            , regInfo["rela_phone"].ToString()
                            , regInfo["address"].ToString()
                            , regInfo["pact_code"].ToString()
                            , regInfo["pact_name"].ToString()
                            , regInfo["reglevl_code"].ToString()
                            , regInfo["reglevl_name"].ToString()
                            , regInfo["DeptId"].ToString()
                            , regInfo["DeptName"].ToString()
                            , regInfo["schema_no"].ToString()
                            , regInfo["order_no"].ToString()
                            , regInfo["seeno"].ToString()
                            , regInfo["begin_time"].ToString()
                            , regInfo["end_time"].ToString()
                            , regInfo["DoctId"].ToString()
                            , regInfo["DoctName"].ToString()
                            , totalCost.ToString()
                            , regInfo["oper_code"].ToString()
                            , regInfo["oper_date"].ToString()
                            );
                    }
                    else
                    {
                        this.ReturnMessage = string.Format(strResult, "1", "挂号失败！", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                    }
                    // Releases the TranNo after both success and failure, so the same number can
                    // be retried.
                    HsRegTranNo.Remove(TranNo);
                }
            }
            catch (Exception e)
            {


                // The cleanup runs inside its own try so that a failure while releasing the TranNo
                // cannot hide the original exception stored in ErrMessage.
                try
                {
                    HsRegTranNo.Remove(TranNo);
                }
                catch
                {
                }
                ErrMessage = e.ToString();
                return "1";
            }
            // Reached by the mark "3" path and after a completed attempt. The duplicate path and
            // the early failures return before this point.
            return "0";
        }
        #endregion

        #region 转换卡类型
        /// <summary>
        /// 转换卡类型
        /// </summary>
        /// <param name="markTypeID"></param>
        /// <returns></returns>
        private string ConvertMarkType(string markTypeID)
        {
            string markTypeName = markTypeID;
            // Maps Card_No, Health_CARD and Clinic_CARD to their display names. Any other value,
            // including null, falls to the default and gets "诊疗卡", the same as Card_No.
            switch (markTypeID)
            {
                case "Card_No":
                    markTypeName = "诊疗卡";
                    break;
                case "Health_CARD":
                    markTypeName = "健康卡";
                    break;
                case "Clinic_CARD":
                    markTypeName = "医卡通";
                    break;
                default:
                    markTypeName = "诊疗卡";
                    break;
            }
            return markTypeName;
        }
        #endregion
    }
}
