/*
 * Serves a set of outpatient service calls, each taking a Hashtable of request values and
 * returning an XML fragment, with a result code and a message in two out parameters. The calls
 * cover patient card lookup and card creation, lists of registration levels, departments, doctors
 * and schedules, fee calculation, and a two-step registration that first locks a slot and then
 * pays for it, plus cancelling locks one by one or by timeout. Every public method first sets
 * failure defaults for the out values, and catches any exception into code "-99" with the
 * exception message. Card types and sexes from the caller are mapped to internal codes through
 * Manage.GetConstByInputCode, and the patient, schedule and fee work is passed to the shared
 * OutpatientBussiness instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using HISPre.Bussiness.HISBussiness;

namespace HISPre.Bussiness.ServiceForRenneRo
{
    /// <summary>
    /// Every public method has the same shape: it takes hsParam, sets ResCode and ErrMsg, and
    /// returns a string that is empty on every failure path. Callers must check ResCode rather than
    /// the returned text, because an empty result is also returned on some success paths.
    /// </summary>
    public class PelleVoService : CommonServices
    {
        /// <summary>
        /// This one instance serves all methods of this service object, so every lookup, lock and
        /// payment call made through the same service object goes through it.
        /// </summary>
        private OutpatientBussiness outPatientManage = new OutpatientBussiness();
        private Manage manage = new Manage();

        /// <summary>
        /// 凭卡号查询病人基本信息
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string GetCardInfo(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // The eight placeholders are filled at the success return. AccBalance is always
            // written as 0 and UserStatus as an empty string.
            string Template = "<PatientID>{0}</PatientID><Name>{1}</Name><Sex>{2}</Sex><Birthday>{3}</Birthday><Address>{4}</Address><Tel>{5}</Tel><AccBalance>{6}</AccBalance><UserStatus>{7}</UserStatus>";

            // These defaults stay in place for the early returns below that do not set their own
            // values. For example, if both CardNo and IDCardNO are empty, the caller gets "" with
            // ResCode "-99" and the "parameter empty" message.
            ResCode = "-99";
            ErrMsg = "参数为空！";
            try
            {
                string CardNo = Functions.GetParamValue(hsParam, "CardNo");//卡号
                string CardType = Functions.GetParamValue(hsParam, "CardType");//卡类型
                string IDCardNO = Functions.GetParamValue(hsParam, "IDCardNO");//身份证号

                // One identifier must be present. A call that sends only CardType stops here.
                if (string.IsNullOrEmpty(CardNo) && string.IsNullOrEmpty(IDCardNO))
                    return "";

                //卡类型字典对照
                Neusoft.HISFC.Models.Base.Const cardTypeConst = Manage.GetConstByInputCode(ConstantRenneRo.RenneRo_CardType.ToString(), CardType);
                // A card type with no mapping, or a mapping whose ID is empty, is rejected before
                // any patient lookup, because cardTypeConst.ID is passed to the card query below.
                if (cardTypeConst == null || string.IsNullOrEmpty(cardTypeConst.ID))
                {
                    ErrMsg = "参数错误，卡类型未对照";
                    return "";
                }

                // When the mapped card type is an ID-card type, the value sent as CardNo is really
                // an ID number. It is moved to IDCardNO, and CardNo is cleared so that the card
                // lookup below is skipped. For example, CardNo "X" with an ID-card type becomes
                // IDCardNO "X" and CardNo "".
                if (Functions.CheckIsIDCard(cardTypeConst.ID))
                {
                    IDCardNO = CardNo;
                    CardNo = "";
                }

                int intRes = 0;
                Neusoft.HISFC.Models.Account.AccountCard accInfo = null;
                // The card lookup runs only for a real card number. On a result of zero or less,
                // that number becomes ResCode, and ErrMsg holds the text set by the lookup.
                if (!string.IsNullOrEmpty(CardNo))
                {
                    intRes = outPatientManage.GetPatientCardInfo(CardNo, cardTypeConst.ID, out accInfo, out ErrMsg);
                    if (intRes <= 0)
                    {
                        ResCode = intRes.ToString();
                        return "";
                    }
                }

                Neusoft.HISFC.Models.RADT.PatientInfo pInfo = null;
                if (accInfo == null || accInfo.Patient == null || string.IsNullOrEmpty(accInfo.Patient.PID.CardNO))
                {
                    if (!string.IsNullOrEmpty(IDCardNO))
                    {
                        intRes = outPatientManage.GetPatientInfoByIDCardNO(IDCardNO, out pInfo, out ErrMsg);//凭身份证检索
                        if (intRes <= 0)
                        {
                            ResCode = intRes.ToString();
                            return "";
                        }
                    }
                }
                else
                {
                    // A card hit with a card number on its patient uses that patient directly, and
                    // the ID number is not consulted.
                    pInfo = accInfo.Patient;
                }

                // Success for this call is reported as "2", as in CreateJKCard and the list
                // queries. The booking calls further down use "1".
                ResCode = "2";
                ErrMsg = "";
                // The birthday is written as yyyy-MM-dd. The other values are placed as they are,
                // with no XML escaping of name or address.
                return string.Format(Template, pInfo.PID.CardNO, pInfo.Name, pInfo.Sex.ID, pInfo.Birthday.ToString("yyyy-MM-dd"), pInfo.AddressHome, pInfo.PhoneHome, 0, "");
            }
            catch (Exception ex)
            {
                // Any exception, including one from a lookup, ends with "-99" and the exception
                // message instead of the failure defaults set at the start.
                ResCode = "-99";
                ErrMsg=ex.Message;
                return "";
            }
         }

        /// <summary>
        ///  开通就诊卡
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string CheckJKCard(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // The same failure defaults as GetCardInfo apply. This method returns an empty string
            // on every path, so only ResCode and ErrMsg carry the outcome.
            ResCode = "-99";
            ErrMsg = "参数为空！";
           

            try
            {
                string CardNo = Functions.GetParamValue(hsParam, "CardNo");//卡号

                //卡类型字典对照
                string CardType = Functions.GetParamValue(hsParam, "CardType");
              

                // This starts empty, unlike in GetCardInfo, and gets a value only when the mapped
                // card type is an ID-card type.
                string IDCardNO = string.Empty;
                //检查参数
                if (string.IsNullOrEmpty(CardNo))
                    return "";

                //卡类型字典对照
                Neusoft.HISFC.Models.Base.Const cardTypeConst = Manage.GetConstByInputCode(ConstantRenneRo.RenneRo_CardType.ToString(), CardType);
                // An unmapped card type stops the check with ResCode still "-99".
                if (cardTypeConst == null || string.IsNullOrEmpty(cardTypeConst.ID))
                {
                    ErrMsg = "参数错误，卡类型未对照";
                    return "";
                }

                // The same swap as in GetCardInfo applies: an ID-card type turns CardNo into the
                // ID number. Because CardNo was non-empty on entry, exactly one of the two
                // branches below always runs.
                if (Functions.CheckIsIDCard(cardTypeConst.ID))
                {
                    IDCardNO = CardNo;
                    CardNo = "";
                }

                int intRes = 0;
                // The records found by the lookup are not returned. Only the lookup's result code
                // decides the outcome.
                if (!string.IsNullOrEmpty(CardNo))
                {
                    Neusoft.HISFC.Models.Account.AccountCard accInfo = null;
                    intRes = outPatientManage.GetPatientCardInfo(CardNo, cardTypeConst.ID, out accInfo, out ErrMsg);
                    if (intRes <= 0)
                    {
                        ResCode = intRes.ToString();
                        return "";
                    }                    
                }
                else if(!string.IsNullOrEmpty(IDCardNO))
                {
                    // The ID-number branch is the same existence check done by ID number, with the
                    // same handling of a code of zero or less.
                    Neusoft.HISFC.Models.RADT.PatientInfo pInfo = null;
                    intRes = outPatientManage.GetPatientInfoByIDCardNO(IDCardNO, out pInfo, out ErrMsg);//凭身份证检索
                    if (intRes <= 0)
                    {
                        ResCode = intRes.ToString();
                        return "";
                    }
                }

                // On success, ResCode is the positive value returned by whichever lookup ran, not
                // a fixed code. ErrMsg is cleared because the lookup may have written text into
                // it.
                ResCode = intRes.ToString();
                ErrMsg = "";
                return "";

            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }

        }

        /// <summary>
        /// 患者开卡
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string CreateJKCard(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // The failure defaults here say the parameters are incorrect. They remain in place
            // when a required value is missing.
            ResCode = "-99";
            ErrMsg = "参数不正确！";

            try
            {
                //<IDCardNO>身份证号～ </IDCardNO><CardNo>流水号～ </CardNo><CardType>卡类型～ </CardType><UserId>用户ID～ </UserId>

                string IDCardNO = Functions.GetParamValue(hsParam, "IDCardNO");//身份证号
                // IDCardNO, CardNo, CardType and UserId are all required by the check below. Name,
                // sex, birthday, address and phone are optional and are read later.
                string CardNo = Functions.GetParamValue(hsParam, "CardNo");//卡号
                string CardType = Functions.GetParamValue(hsParam, "CardType");//卡类型
                string UserId = Functions.GetParamValue(hsParam, "UserId");//UserId

                //检查参数
                if (string.IsNullOrEmpty(IDCardNO) || string.IsNullOrEmpty(CardNo) || string.IsNullOrEmpty(CardType) || string.IsNullOrEmpty(UserId))
                    return "";


                //<Name >名字～ </Name><Sex >性别～ </Sex><Birthday >出生日期～ </Birthday><Address >家庭住址～ </Address>
                //<Tel >联系电话～ </Tel> <ZJType >收费类型～ </ZJType><RPType >费用分类～ </RPType>
                Neusoft.HISFC.Models.Account.AccountCard patient = new Neusoft.HISFC.Models.Account.AccountCard();
                // The patient's ID-card type is always set to the fixed code "01", whatever
                // CardType says. CardType affects only the card's mark type.
                patient.Patient.IDCard = IDCardNO;
                patient.Patient.IDCardType.ID = "01";
                // The name is stored as received, and may be empty.
                patient.Patient.Name = Functions.GetParamValue(hsParam, "Name");

                //性别字典对照
                string Sex = Functions.GetParamValue(hsParam, "Sex");
                // A sex value with no mapping leaves the default Sex on the new record, and no
                // error is raised.
                if (!string.IsNullOrEmpty(Sex))
                {
                    Neusoft.HISFC.Models.Base.Const sexConst = Manage.GetConstByInputCode(ConstantRenneRo.RenneRo_Sex.ToString(), Sex);
                    if (sexConst != null)
                    {
                        patient.Patient.Sex.ID = sexConst.ID;
                        patient.Patient.Sex.Name = sexConst.Name;
                    }
                }

                // The birthday text is converted by NConvert.ToDateTime. No check is made here
                // that it was present.
                patient.Patient.Birthday = Neusoft.FrameWork.Function.NConvert.ToDateTime(Functions.GetParamValue(hsParam, "Birthday"));
                // Address and telephone are copied as received.
                patient.Patient.AddressHome = Functions.GetParamValue(hsParam, "Address");
                patient.Patient.PhoneHome = Functions.GetParamValue(hsParam, "Tel");

                // The card number becomes the card's mark number.
                patient.MarkNO = CardNo;
                // CardType was already required above, so this branch always runs.
                if (!string.IsNullOrEmpty(CardType))
                {
                    Neusoft.HISFC.Models.Base.Const cardTypeConst = Manage.GetConstByInputCode(ConstantRenneRo.RenneRo_CardType.ToString(), CardType);
                    if (cardTypeConst != null)
                    {
                        patient.MarkType.ID = cardTypeConst.ID;
                        patient.MarkType.Name = cardTypeConst.Name;
                        // The new card is marked with the Created operation type.
                        patient.MarkStatus = Neusoft.HISFC.Models.Account.MarkOperateTypes.Created;//发卡状态：0初始 1发卡  2补卡 3退卡 4换卡 5换卡删除
                    }
                    else
                    {
                        // An unmapped card type fails the creation with ResCode still "-99",
                        // before anything is written.
                        ErrMsg = "星河科技-卡类型对照 没有维护！";
                        return "";
                    }
                }

                // The card and patient are created in one static call. patient is passed by ref,
                // so the callee may change it, and UserId is recorded as the operator. A false
                // result keeps ResCode "-99".
                bool isCreated = OutpatientBussiness.CreateCardPatInfo(ref patient, null, UserId);
                if (!isCreated)
                {
                    ErrMsg = "患者开卡失败！";
                    return "";
                }

                // Success returns "2" and an empty string. No card or patient identifier is sent
                // back.
                ResCode = "2";
                ErrMsg = "";
                return "";

            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }

        }

        /// <summary>
        /// 查询挂号级别
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string GetRegLevel(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // Each registration level becomes one Item element. The items are separated by CRLF
            // and have no enclosing root element.
            string template = "<Item><TypeID>{0}</TypeID><TypeName>{1}</TypeName></Item>";

            // This list query starts from success ("2") and only downgrades to "-2" when nothing
            // is found, so an empty list is reported as a failure and not as an empty success.
            ResCode = "2";
            ErrMsg = "";
            string xmlStr = "";
            try
            {
                // "ALL" asks for every level. hsParam is not read in this method.
                List<Neusoft.HISFC.Models.Registration.RegLevel> list = outPatientManage.QueryRegLevel("ALL");//查询挂号级别

                if (list != null && list.Count > 0)
                {
                    xmlStr = "";
                    foreach (Neusoft.HISFC.Models.Registration.RegLevel item in list)
                    {
                        // Strings are joined by repeated concatenation, one formatted item and
                        // then a CRLF per level, so the result ends with a CRLF.
                        xmlStr += string.Format(template, item.ID, item.Name);
                        xmlStr += "\r\n";
                    }
                }
                else
                {
                    // A null or empty list gives "-2" with an empty string.
                    ResCode = "-2";
                    ErrMsg = "查询挂号级别失败！";
                }
                return xmlStr;

            }
            catch (Exception ex)
            {
                // An exception replaces the optimistic "2" with "-99".
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// 查询挂号科室
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string GetDeptList(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // Each department becomes one Item. RegisterArea is always empty and ParDepID is
            // always "0", as set below.
            string template = "<Item><RegisterArea>{0}</RegisterArea><ParDepID>{1}</ParDepID><DepID>{2}</DepID><DepName>{3}</DepName><HasDoc>{4}</HasDoc></Item>";

            // As in GetRegLevel, the call starts as success and is marked "-2" only on a null or
            // empty list.
            ResCode = "2";
            ErrMsg = "";
            string xmlStr = "";
         
            try
            {
                string typeID = Functions.GetParamValue(hsParam, "TypeID");//类型
                // TypeID is passed on as received, even when empty, unlike in GetDoctList, which
                // substitutes "ALL". The first argument is the fixed "0".
                List<Neusoft.FrameWork.Models.NeuObject> list = outPatientManage.GetDeptList("0", typeID);//查询挂号科室
                
                if (list != null && list.Count > 0)
                {
                    xmlStr = "";
                    foreach (Neusoft.FrameWork.Models.NeuObject item in list)
                    {
                        // HasDoc is filled from each department's Memo, and RegisterArea and
                        // ParDepID are fixed values.
                        xmlStr += string.Format(template,  "", "0", item.ID, item.Name, item.Memo);
                        xmlStr += "\r\n";
                    }
                }
                else
                {
                    // No matching departments counts as a failure with "-2".
                    ResCode = "-2";
                    ErrMsg = "查询挂号科室信息失败！";
                }
                return xmlStr;
            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            } 
        }
    

        /// <summary>
        /// 查询挂号医生
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string GetDoctList(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // Each doctor becomes one Item that also carries the doctor's department. RegisterArea
            // is always empty.
            string template = "<Item><RegisterArea>{0}</RegisterArea><DepID>{1}</DepID><DepName>{2}</DepName><DoctID>{3}</DoctID><DoctName>{4}</DoctName></Item>";

            ResCode = "2";
            ErrMsg = "";
            string xmlStr = "";

            try
            {
                string typeID = Functions.GetParamValue(hsParam, "TypeID");//处方类型
                // A missing TypeID is sent as "ALL", so omitting it widens the search instead of
                // failing.
                if (string.IsNullOrEmpty(typeID))
                {
                    typeID = "ALL";
                }

                string depID = Functions.GetParamValue(hsParam, "DepID");//科室编码
                // A missing DepID is likewise widened to "ALL". For example, sending only TypeID
                // lists that type's doctors in every department.
                if (string.IsNullOrEmpty(depID))
                {
                    depID = "ALL";
                }

                // The first argument is the same fixed "0" that GetDeptList uses.
                List<Neusoft.HISFC.Models.Base.Employee> list = outPatientManage.GetDoctList("0", typeID, depID);//查询挂号医生

                if (list != null && list.Count > 0)
                {
                    xmlStr = "";
                    foreach (Neusoft.HISFC.Models.Base.Employee item in list)
                    {
                        // The department ID and name come from each employee's own Dept, not from
                        // the DepID filter.
                        xmlStr += string.Format(template, "", item.Dept.ID, item.Dept.Name, item.ID, item.Name);
                        xmlStr += "\r\n";
                    }
                }
                else
                {
                    // No matching doctors gives "-2" with an empty string.
                    ResCode = "-2";
                    ErrMsg = "查询挂号医生信息失败！";
                }
                return xmlStr;

            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }


        /// <summary>
        /// 查询排班列表
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string GetArrmntList(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // The template is one indented, multi-line Item with 21 placeholders, and it already
            // ends in CRLF, so the loop adds no separator.
            string template = "  <Item>\r\n    <RegID>{0}</RegID>\r\n    <RegName>{1}</RegName >\r\n    <RegisterArea>{2}</RegisterArea>\r\n    <TypeID>{3}</TypeID>\r\n    <TypeName>{4}</TypeName>\r\n    <RankID>{5}</RankID>\r\n    <RankName>{6}</RankName>\r\n    <DepID>{7}</DepID>\r\n    <DepName>{8}</DepName>\r\n    <DoctID>{9}</DoctID>\r\n    <DoctName>{10}</DoctName>\r\n    <Date>{11}</Date>\r\n    <StartTime>{12}</StartTime>\r\n    <EndTime>{13}</EndTime>\r\n    <OrderCount>{14}</OrderCount>\r\n    <RestCount>{15}</RestCount>\r\n    <Fee>{16}</Fee>\r\n    <IsStop>{17}</IsStop>\r\n    <CutOffDate>{18}</CutOffDate>\r\n    <RowValid>{19}</RowValid>\r\n    <DepLocation>{20}</DepLocation>\r\n  </Item>\r\n";

            // The call starts as success. Only an empty or null schedule list turns it into "-2".
            ResCode = "2";
            ErrMsg = "";

            try
            {
                // TypeID is passed on unchanged, even when empty. Only RankName, DepID and DoctID
                // get "ALL" defaults.
                string typeID = Functions.GetParamValue(hsParam, "TypeID");//处方类型
                string rankName = Functions.GetParamValue(hsParam, "RankName");//级别
                if (string.IsNullOrEmpty(rankName))
                {
                    // A missing RankName becomes "ALL".
                    rankName = "ALL";
                }

                string depID = Functions.GetParamValue(hsParam, "DepID");//科室编码
                if (string.IsNullOrEmpty(depID))
                {
                    // A missing DepID becomes "ALL".
                    depID = "ALL";
                }

                // The schedule kind is chosen from DoctID. With a doctor given, the doctor
                // schedule type "1" is used. Without one, it switches to the department type "0"
                // and every doctor.
                string schemaType = "1";//排班类型，0科室/1医生
                string doctID = Functions.GetParamValue(hsParam, "DoctID");//医生编码
                if (string.IsNullOrEmpty(doctID))
                {
                    // Omitting DoctID changes both the schedule type and the doctor filter at
                    // once.
                    schemaType = "0";
                    doctID = "ALL";
                }

                string xmlAdd = "";
                // All five filters are passed in the order type, department, doctor, rank, schema
                // type.
                List<Neusoft.HISFC.Models.Registration.Schema> list = outPatientManage.GetArrmntList(typeID, depID, doctID, rankName, schemaType);//查询排班

                if (list != null && list.Count > 0)
                {
                    xmlAdd = "";
                    foreach (Neusoft.HISFC.Models.Registration.Schema item in list)
                    {
                        // RestCount is the template's quota minus the count already registered.
                        // For example, RegQuota 30 and RegedQTY 12 give 18. IsStop is the negation
                        // of IsValid, written through bool.ToString as True or False. Fee is
                        // always 0, RowValid always "1", and DepLocation a single space. Date
                        // includes the time, while StartTime and EndTime are time only.
                        xmlAdd += string.Format(template,
                                                item.Templet.ID,//RegID
                                                "",//RegName
                                                "",//RegisterArea
                                                item.Templet.RegLevel.ID,//TypeID
                                                item.Templet.RegLevel.Name,//TypeName
                                                item.Templet.Noon.ID,//RankID
                                                "",//RankName
                                                item.Templet.Dept.ID,
                                                item.Templet.Dept.Name,
                                                item.Templet.Doct.ID,//DoctID
                                                item.Templet.Doct.Name,//DoctName
                                                item.SeeDate.ToString("yyyy-MM-dd HH:mm:ss"),//Date
                                                item.Templet.Begin.ToString("HH:mm:ss"),//StartTime
                                                item.Templet.End.ToString("HH:mm:ss"),//EndTime
                                                item.RegedQTY,//OrderCount
                                                item.Templet.RegQuota - item.RegedQTY,//RestCount
                                                0,//Fee
                                                !item.Templet.IsValid,//IsStop
                                                "",//CutOffDate
                                                "1",//RowValid
                                                " "//DepLocation 
                                                );
                    }

                }
                else
                {
                    // No schedules found gives "-2" with an empty string.
                    ResCode = "-2";
                    ErrMsg = "查询获取排班列表失败！";
                }
                return xmlAdd;

            }
            catch (Exception ex)
            {
                // An exception while formatting any row drops the rows already built and returns
                // "".
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        
        }


        /// <summary>
        /// 计算挂号费
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string CompRegFee(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {

            // The four values are the total, the registration part, the consultation part (check
            // fee plus own diagnosis fee) and the extra part for the record booklet.
            string template = "  <TotalFee>{0}</TotalFee>\r\n<RegFee>{1}</RegFee>\r\n<LookFee>{2}</LookFee>\r\n<RestFee>{3}</RestFee>\r\n";

            // These defaults stay on every early return below that sends back "".
            ResCode = "-99";
            ErrMsg = "参数不正确！";

            try
            {
                // The contract unit is read from the key "pactCode", which, unlike most keys,
                // starts in lower case. Nothing is calculated without it.
                string pactCode = Functions.GetParamValue(hsParam, "pactCode");//合同单位
                string typeID = Functions.GetParamValue(hsParam, "TypeID");//挂号级别，自助机不用传入挂号级别
                string regID = Functions.GetParamValue(hsParam, "RegID");//绑定的排班身份ID
                string isBuyBL = Functions.GetParamValue(hsParam, "IsBuyBL");//购买病历本
                // When isFeeReg is false the call still succeeds, but all four amounts are 0.
                bool isFeeReg = Neusoft.FrameWork.Function.NConvert.ToBoolean(Functions.GetParamValue(hsParam, "isFeeReg"));//是否预约诊断费

                if (string.IsNullOrEmpty(pactCode))
                {
                    return "";
                }

                // Without TypeID, the level is taken from the schedule named by RegID. When
                // neither is given, the call fails with "-99".
                if (string.IsNullOrEmpty(typeID))
                {
                    if (string.IsNullOrEmpty(regID))
                    {
                        return "";
                    }
                    Neusoft.HISFC.Models.Registration.Schema schema = new Neusoft.HISFC.Models.Registration.Schema();
                    // A failed schedule lookup leaves typeID empty, and the check that follows
                    // then ends the call with "-99".
                    bool ret = outPatientManage.GetSchema(regID, ref schema);//根据排班身份ID查询出挂号级别
                    if (ret)
                    {
                        typeID = schema.Templet.RegLevel.ID;
                    }   
                }
                if (string.IsNullOrEmpty(typeID))
                {
                    return "";
                }
                // The fee row depends on both the contract unit and the level. No row means "-2".
                Neusoft.HISFC.Models.Registration.RegLvlFee regLvlFee = outPatientManage.GetRegLvFee(pactCode, typeID);//根据挂号级别获取挂号费用

                if (regLvlFee == null)
                {
                    ResCode = "-2";
                    ErrMsg = "查询挂号费失败！";
                    return "";
                }

                // Success here is "1", unlike the "2" used by the card and list calls.
                ResCode = "1";
                ErrMsg = "";

                // The zero-fee answer is sent only after the fee row has been found, so a missing
                // row still fails even when no fee is wanted.
                if (!isFeeReg)
                {
                    return string.Format(template, 0, 0, 0, 0);
                }

                // For example, RegFee 1, ChkFee 10 and OwnDigFee 0 give a total of 11. With
                // IsBuyBL "1" and OthFee 1, the total becomes 12 and RestFee 1, and the result
                // reads 12, 1, 10, 1.
                decimal totalFee = regLvlFee.RegFee + regLvlFee.ChkFee + regLvlFee.OwnDigFee;
                decimal restFee = 0;
                // IsBuyBL is compared with the exact string "1" here, while LockRegist and
                // PayRegTrade convert it with NConvert.ToBoolean.
                if (isBuyBL == "1")
                {
                    totalFee += regLvlFee.OthFee;
                    restFee += regLvlFee.OthFee;
                }

                return string.Format(template, totalFee, regLvlFee.RegFee, regLvlFee.ChkFee + regLvlFee.OwnDigFee, restFee);


            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }


        /// <summary>
        /// 锁定号源
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string LockRegist(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // On success the lock returns the total fee, the transaction number to send to
            // PayRegTrade, and the visit number, which is sent twice as WaitNum and TreaID.
            string template = "<TotalFee>{0}</TotalFee><TransNum>{1}</TransNum><WaitNum>{2}</WaitNum><TreaID>{3}</TreaID>";

            ResCode = "-99";
            ErrMsg = "参数不正确！";

            try
            {
                string cardNo = Functions.GetParamValue(hsParam, "CardNo");//卡号
                string cardType = Functions.GetParamValue(hsParam, "CardType");//卡类型
                string Date = Functions.GetParamValue(hsParam, "Date");//就诊日期
                string TypeID = Functions.GetParamValue(hsParam, "TypeID");//就诊类型
                string TypeName = Functions.GetParamValue(hsParam, "TypeName");//类型名称
                string DepID = Functions.GetParamValue(hsParam, "DepID");//科室ID
                string DoctID = Functions.GetParamValue(hsParam, "DoctID");//医生ID
                string RegID = Functions.GetParamValue(hsParam, "RegID");//排班ID
                string UserId = Functions.GetParamValue(hsParam, "UserId");//操作员
                string pactCode = Functions.GetParamValue(hsParam, "pactCode");//合同单位
                // Both flags are converted with NConvert.ToBoolean and passed to the lock, which
                // applies them when working out the fee.
                bool IsFeeReg = Neusoft.FrameWork.Function.NConvert.ToBoolean(Functions.GetParamValue(hsParam, "IsFeeReg"));//是否预约诊断费          
                bool IsBuyBL = Neusoft.FrameWork.Function.NConvert.ToBoolean(Functions.GetParamValue(hsParam, "IsBuyBL"));//是否IsBuyBL

                // Card number, card type and date are required. Type, department, doctor and
                // schedule are optional at this point.
                if (string.IsNullOrEmpty(cardNo) || string.IsNullOrEmpty(cardType) || string.IsNullOrEmpty(Date))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！";
                    return "";
                }

                // pactCode is not checked for emptiness beforehand. The lookup decides, and a
                // missing or empty result stops the call with "-99".
                Neusoft.HISFC.Models.Base.PactInfo pactInfo = outPatientManage.GetPactUnitInfoByPactCode(pactCode);//合同单位
                if (pactInfo == null || string.IsNullOrEmpty(pactInfo.ID))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！获取合同单位信息失败！";
                    return "";
                } 

                
                //卡类型字典对照
                Neusoft.HISFC.Models.Base.Const cardTypeConst = null;
                // cardType is already known to be non-empty, so this branch always runs, and
                // cardTypeConst is set before it is used at the card lookup.
                if (!string.IsNullOrEmpty(cardType))
                {
                    cardTypeConst = Manage.GetConstByInputCode(ConstantRenneRo.RenneRo_CardType.ToString(), cardType);
                    if (cardTypeConst == null)
                    {
                        ErrMsg = "星河科技-卡类型对照 没有维护！";
                        return "";
                    }
                }

                /*先查找病人卡信息*/
                Neusoft.HISFC.Models.Account.AccountCard patientInfo = null;
                // The patient must already hold a card of the mapped type. A code of zero or less
                // is returned as ResCode, with ErrMsg taken from the lookup.
                int iRe = outPatientManage.GetPatientCardInfo(cardNo, cardTypeConst.ID, out patientInfo, out ErrMsg);
                if (iRe <= 0)
                {
                    ResCode = iRe.ToString();
                    return "";
                }


                /*锁定号源*/
                Neusoft.HISFC.Models.Registration.Register register = new Neusoft.HISFC.Models.Registration.Register();
                // The registration record is filled from the card's patient, so the name, ID, sex,
                // phone, address and birthday on the booking come from the stored patient and not
                // from the request.
                register.PID.CardNO = patientInfo.Patient.PID.CardNO;
                register.Name = patientInfo.Patient.Name;
                register.IDCard = patientInfo.Patient.IDCard;
                register.IDCardType = patientInfo.Patient.IDCardType;

                register.Sex = patientInfo.Patient.Sex;

                register.Pact = pactInfo;
                register.PhoneHome = patientInfo.Patient.PhoneHome;
                register.AddressHome = patientInfo.Patient.AddressHome;
                register.Birthday = patientInfo.Patient.Birthday;
               

                // Convert.ToDateTime throws FormatException on an unparsable Date, which the catch
                // turns into "-99" with that message.
                register.DoctorInfo.SeeDate = Convert.ToDateTime(Date);

                Neusoft.HISFC.Models.Registration.Schema regSchema = null;
                // RegID is optional. The result of GetSchema is not checked here, so a failed
                // lookup still passes the empty schedule object to the lock.
                if (!string.IsNullOrEmpty(RegID))
                {
                    regSchema = new Neusoft.HISFC.Models.Registration.Schema();

                    outPatientManage.GetSchema(RegID, ref regSchema);
                }

                string typeID = TypeID;
                // A level found on the schedule overrides the TypeID sent by the caller. For
                // example, TypeID "A" with a schedule whose level is "B" locks at level "B".
                if (regSchema != null && !string.IsNullOrEmpty(regSchema.Templet.RegLevel.ID))
                {
                    typeID = regSchema.Templet.RegLevel.ID;
                }

                if (!string.IsNullOrEmpty(typeID))
                {
                    // The chosen level is queried, and its first entry is set on both the fee part
                    // and the doctor template of the registration. With no level found, both keep
                    // their defaults.
                    List<Neusoft.HISFC.Models.Registration.RegLevel> list = outPatientManage.QueryRegLevel(typeID);//查询挂号级别单位
                    if (list != null && list.Count > 0)
                    {
                        register.RegLvlFee.RegLevel = register.DoctorInfo.Templet.RegLevel = list[0];
                    }
                }

                // The lock fills register by ref. Its fee fields, User01 and SeeNO are read
                // afterwards to build the reply.
                iRe = outPatientManage.LockRegist(ref register, regSchema, UserId, IsBuyBL, IsFeeReg);//调用自助机挂号接口
                if (iRe <= 0)
                {
                    // Any result of zero or less is reported as "-99" with a fixed message, and
                    // the lock's own code is not passed on.
                    ResCode = "-99";
                    ErrMsg = "参数不正确！ 锁定号源失败！";
                    return "";
                }

                // This total also adds PubDigFee, which CompRegFee leaves out. The booklet fee
                // (OthFee) is added only when IsBuyBL converts to true.
                decimal totalFee = register.RegLvlFee.OwnDigFee + register.RegLvlFee.PubDigFee + register.RegLvlFee.RegFee + register.RegLvlFee.ChkFee;
                if (IsBuyBL)
                {
                    totalFee += register.RegLvlFee.OthFee;
                }

                ResCode = "1";
                ErrMsg = "";
                // TransNum comes from User01 as set by the lock, and SeeNO fills both WaitNum and
                // TreaID.
                return string.Format(template,
                                     totalFee.ToString(), //TotalFee
                                     register.User01, //TransNum
                                     register.DoctorInfo.SeeNO, //WaitNum
                                     register.DoctorInfo.SeeNO  //TreaID
                                     );

            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }


        /// <summary>
        /// 锁定号源成功，付款
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string PayRegTrade(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // The payment reply echoes the transaction number and adds the visit number, date,
            // slot times and invoice number from the confirmed registration.
            string template = "<TransNum>{0}</TransNum><WaitNum>{1}</WaitNum><TreaID>{2}</TreaID><Date>{3}</Date><StartTime>{4}</StartTime><EndTime>{5}</EndTime><InvoNO>{6}</InvoNO>";
           
            ResCode = "-99";
            ErrMsg = "参数不正确！";

            try
            {
                string cardNo = Functions.GetParamValue(hsParam, "CardNo");//卡号
                string cardType = Functions.GetParamValue(hsParam, "CardType");//卡类型
                string Date = Functions.GetParamValue(hsParam, "Date");//就诊日期
                string RegID = Functions.GetParamValue(hsParam, "RegID");//排班ID
                // TransNum is read from the same tag name that LockRegist returns, and it is
                // passed to OpReg at confirmation.
                string TransNum = Functions.GetParamValue(hsParam, "TransNum");//交易流水号

                string BankTranNO = Functions.GetParamValue(hsParam, "BankTranNO");//银行交易流水号
                string BankPNO = Functions.GetParamValue(hsParam, "BankPNO");//清算ID
                string BankTranDate = Functions.GetParamValue(hsParam, "BankTranDate");//银行交易日期
                string BankTranTime = Functions.GetParamValue(hsParam, "BankTranTime");//银行交易时间
                string BankTranAmt = Functions.GetParamValue(hsParam, "BankTranAmt");//银行交易金额
                string BankCardNO = Functions.GetParamValue(hsParam, "BankCardNO");//银行卡号
                
                string MachineName = Functions.GetParamValue(hsParam, "MachineName");//机器名
                string Mac = Functions.GetParamValue(hsParam, "Mac");//Mac
                string UserId = Functions.GetParamValue(hsParam, "UserId");//操作员
                
                string pactCode = Functions.GetParamValue(hsParam, "pactCode");//合同单位
                bool IsFeeReg = Neusoft.FrameWork.Function.NConvert.ToBoolean(Functions.GetParamValue(hsParam, "IsFeeReg"));//是否预约诊断费  
                bool IsBuyBL = Neusoft.FrameWork.Function.NConvert.ToBoolean(Functions.GetParamValue(hsParam, "IsBuyBL"));//是否IsBuyBL

                // RegID and TransNum are required here, beyond what LockRegist needed, because
                // payment works from a known schedule and transaction.
                if (string.IsNullOrEmpty(cardNo) || string.IsNullOrEmpty(cardType) || string.IsNullOrEmpty(Date) || string.IsNullOrEmpty(RegID) || string.IsNullOrEmpty(TransNum))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！";
                    return "";
                }

                // The contract unit is resolved the same way as in LockRegist.
                Neusoft.HISFC.Models.Base.PactInfo pactInfo = outPatientManage.GetPactUnitInfoByPactCode(pactCode);//合同单位
                if (pactInfo == null || string.IsNullOrEmpty(pactInfo.ID))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！获取合同单位信息失败！";
                    return "";
                } 
                
                Neusoft.HISFC.Models.Registration.Schema schemaTmp = new Neusoft.HISFC.Models.Registration.Schema();
                bool success = outPatientManage.GetSchema(RegID, ref schemaTmp);
                // The schedule must both load and carry a template ID. Its level, slot times,
                // department and doctor are all copied from it below.
                if (!success || string.IsNullOrEmpty(schemaTmp.Templet.ID))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！获取医生排班信息失败！";
                    return "";
                }

                //卡类型字典对照
                Neusoft.HISFC.Models.Base.Const cardTypeConst = null;
                // cardType is non-empty after the check above, so the mapping always runs before
                // cardTypeConst.ID is used.
                if (!string.IsNullOrEmpty(cardType))
                {
                    cardTypeConst = Manage.GetConstByInputCode(ConstantRenneRo.RenneRo_CardType.ToString(), cardType);
                    if (cardTypeConst == null)
                    {
                        ErrMsg = "星河科技-卡类型对照 没有维护！";
                        return "";
                    }
                }

                /*先查找病人卡信息*/
                Neusoft.HISFC.Models.Account.AccountCard patientInfo = null;
                // The patient is looked up again by card, and the registration is rebuilt from
                // scratch, not read back from the lock.
                int iRe = outPatientManage.GetPatientCardInfo(cardNo, cardTypeConst.ID, out patientInfo, out ErrMsg);
                if (iRe <= 0)
                {
                    ResCode = iRe.ToString();
                    return "";
                }


                /*锁定号源*/
                Neusoft.HISFC.Models.Registration.Register register = new Neusoft.HISFC.Models.Registration.Register();
                // The same patient fields as in LockRegist are copied onto the new registration
                // record.
                register.PID.CardNO = patientInfo.Patient.PID.CardNO;
                register.Name = patientInfo.Patient.Name;
                register.IDCard = patientInfo.Patient.IDCard;
                register.IDCardType = patientInfo.Patient.IDCardType;

                register.Sex = patientInfo.Patient.Sex;

                register.Pact = pactInfo;
                register.PhoneHome = patientInfo.Patient.PhoneHome;
                register.AddressHome = patientInfo.Patient.AddressHome;
                register.Birthday = patientInfo.Patient.Birthday;


                // An unparsable Date throws here and ends in the catch with "-99".
                register.DoctorInfo.SeeDate = Convert.ToDateTime(Date);

                // The level comes only from the loaded schedule. Any TypeID in the request is not
                // read in this method.
                string typeID = schemaTmp.Templet.RegLevel.ID;
                if (!string.IsNullOrEmpty(typeID))
                {
                    List<Neusoft.HISFC.Models.Registration.RegLevel> list = outPatientManage.QueryRegLevel(typeID);//查询挂号级别单位
                    if (list != null && list.Count > 0)
                    {
                        // The first level found is shared by the fee part and the template, as in
                        // LockRegist.
                        register.RegLvlFee.RegLevel = register.DoctorInfo.Templet.RegLevel = list[0];
                    }
                }


                // The template's ID, shift, start and end times, department and doctor are copied
                // from the schedule so that the fee query and confirmation see the booked slot.
                register.DoctorInfo.Templet.ID = schemaTmp.Templet.ID;//模板ID
                register.DoctorInfo.Templet.Noon = schemaTmp.Templet.Noon;//班次
                register.DoctorInfo.Templet.Begin = schemaTmp.Templet.Begin;//开始时间
                register.DoctorInfo.Templet.End = schemaTmp.Templet.End;//结束时间
                register.DoctorInfo.Templet.Dept = schemaTmp.Templet.Dept;//科室
                register.DoctorInfo.Templet.Doct = schemaTmp.Templet.Doct;//doctor

                // The fee is worked out again from the two flags and written into register by ref.
                // Failure gives "-99".
                success = outPatientManage.QueryRegFee(IsFeeReg, IsBuyBL, ref register);//获取挂号费用
                if (!success)
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！获挂号费信息失败！";
                    return "";

                }
                // The confirmation time is the server time from GetServiceTimeInner, converted
                // with NConvert, not the caller's clock.
                DateTime sysTime = Neusoft.FrameWork.Function.NConvert.ToDateTime(GetServiceTimeInner());
                // OpReg confirms the registration under UserId with the server time and the
                // caller's TransNum. A result of zero or less gives "-99" with a fixed message.
                iRe = outPatientManage.OpReg(ref register, UserId, sysTime, TransNum);//调用自助机挂号接口
                if (iRe <= 0)
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！ 确认挂号失败！";
                    return "";
                }


                ResCode = "1";
                ErrMsg = "";
                // Date uses DateTime's default ToString, so its format follows the current
                // culture. StartTime and EndTime use MM-dd HH:mm, for example "03-05 08:00".
                return string.Format(template,
                                     TransNum,//TransNum
                                     register.DoctorInfo.SeeNO,//WaitNum
                                     register.DoctorInfo.SeeNO,//TreaID
                                     register.DoctorInfo.SeeDate, //Date
                                     register.DoctorInfo.Templet.Begin.ToString("MM-dd HH:mm"), //StartTime
                                     register.DoctorInfo.Templet.End.ToString("MM-dd HH:mm"), //EndTime
                                     register.InvoiceNO); //InvoNO
            }
            catch (Exception ex)
            {
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }


        /// <summary>
        /// 取消号源锁定
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string CancelLockRegist(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            ResCode = "-99";
            ErrMsg = "参数不正确！";

            try
            {
                // HosTranNO names the locked transaction. UserId is also required, while RegID is
                // read but not passed to the unlock.
                string HosTranNO = Functions.GetParamValue(hsParam, "HosTranNO");
                string UserId = Functions.GetParamValue(hsParam, "UserId");
                string RegID = Functions.GetParamValue(hsParam, "RegID");

                if (string.IsNullOrEmpty(HosTranNO) || string.IsNullOrEmpty(UserId))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！";
                    return "";
                }

                // The unlock result decides the reply. A value of -3 or less means it failed, -2
                // means the transaction was not found, -1 means the order was already confirmed, 0
                // means it was already cancelled, and any positive value means success.
                int intRes = outPatientManage.UnLockRegist(HosTranNO, UserId);//unlock
                if (intRes <= -3)
                {
                    // Each non-positive result is sent back as ResCode itself, with a message for
                    // that case.
                    ResCode = intRes.ToString();
                    ErrMsg = "取消失败";
                    return "";
                }
                else if (intRes == -2)
                {
                    ResCode = intRes.ToString();
                    ErrMsg = "未找到指定交易流水号交易信息";
                    return "";
                }
                else if (intRes == -1)
                {
                    ResCode = intRes.ToString();
                    ErrMsg = "定单信息已确认";
                    return "";
                }
                else if (intRes == 0)
                {
                    ResCode = intRes.ToString();
                    ErrMsg = "定单信息已取消";
                    return "";
                }

                // Only a positive result reaches this point and is reported as "1".
                ResCode = "1";
                ErrMsg = "取消锁号成功";
                return "";
            }
            catch (Exception ex)
            {
                // An exception from the unlock is reported as "-99" with its message, like the
                // other calls.
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }


        /// <summary>
        /// 恢复超时未交易的号源
        /// </summary>
        /// <param name="hsParam"></param>
        /// <param name="ResCode"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public string CancelLockRegistOverTime(Hashtable hsParam, out string ResCode, out string ErrMsg)
        {
            // This call cancels locks in bulk instead of by transaction number.
            ResCode = "-99";
            ErrMsg = "参数不正确！";

            try
            {
                // overTime is in minutes, going by the 15-minute default below.
                int overTime = 0;//超时时间
                // An overTime that is missing or not a number leaves 0 and takes the default
                // below. A negative number is passed on unchanged.
                int.TryParse(Functions.GetParamValue(hsParam, "overTime"), out overTime);
                string UserId = Functions.GetParamValue(hsParam, "UserId");//操作员

                // UserId is the only required value.
                if (string.IsNullOrEmpty(UserId))
                {
                    ResCode = "-99";
                    ErrMsg = "参数不正确！";
                    return "";
                }
                // A zero timeout, whether sent or produced by a failed parse, becomes 15.
                if (overTime == 0)
                {
                    overTime = 15;//15分钟内
                }

                // The unlock's return value is passed back as ResCode without being interpreted.
                // The message is the same fixed completion text whatever that value is.
                int intRes = outPatientManage.UnLockRegistOverTime(overTime, UserId);//unlock
                ResCode = intRes.ToString();
                ErrMsg = "系统自动取消超时锁号操作完成！";
                return "";
            }
            catch (Exception ex)
            {
                // An exception gives "-99" with its message.
                ResCode = "-99";
                ErrMsg = ex.Message;
                return "";
            }
        }

    }
}
