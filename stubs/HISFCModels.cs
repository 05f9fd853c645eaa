// Stand-in for the hospital framework's entity models (patients, cards, pacts, schedules, registrations),
// which can't be had here. Plain data with only the members this project calls; nested objects the
// callers dereference are created with their owner.
using System;
using Neusoft.FrameWork.Models;

namespace Neusoft.HISFC.Models.Base
{
    /// <summary>Who did something, and when.</summary>
    public class OperEnvironment : NeuObject
    {
        public NeuObject Oper { get; set; } = new NeuObject();
        public DateTime OperTime { get; set; }
    }

    /// <summary>A dictionary (com_dictionary) entry.</summary>
    public class Const : NeuObject
    {
        public string SpellCode { get; set; } = "";
        public string WBCode { get; set; } = "";
        public string UserCode { get; set; } = "";
        public int SortID { get; set; }
        public bool IsValid { get; set; }
        public OperEnvironment OperEnvironment { get; set; } = new OperEnvironment();
    }

    public class Employee : NeuObject
    {
        public NeuObject Dept { get; set; } = new NeuObject();
    }

    public class PactRate
    {
        public decimal PubRate { get; set; }
        public decimal PayRate { get; set; }
        public decimal OwnRate { get; set; }
        public decimal RebateRate { get; set; }
        public decimal ArrearageRate { get; set; }
        public bool IsBabyShared { get; set; }
    }

    /// <summary>A pact (contract unit) that decides how a patient pays.</summary>
    public class PactInfo : NeuObject
    {
        public NeuObject PayKind { get; set; } = new NeuObject();
        public PactRate Rate { get; set; } = new PactRate();
        public bool IsNeedMCard { get; set; }
        public bool IsInControl { get; set; }
        public string ItemType { get; set; } = "";
        public decimal DayQuota { get; set; }
        public decimal MonthQuota { get; set; }
        public decimal YearQuota { get; set; }
        public decimal OnceQuota { get; set; }
        public string PriceForm { get; set; } = "";
        public decimal BedQuota { get; set; }
        public decimal AirConditionQuota { get; set; }
        public int SortID { get; set; }
        public string ShortName { get; set; } = "";
        public string PactDllName { get; set; } = "";
        public string PactDllDescription { get; set; } = "";
        public string PactSystemType { get; set; } = "";
    }

    /// <summary>Direction of a money transaction.</summary>
    public enum TransTypes
    {
        Positive = 1
    }
}

namespace Neusoft.HISFC.Models.RADT
{
    using Neusoft.HISFC.Models.Base;

    public class PID
    {
        public string CardNO { get; set; } = "";
        public string CaseNO { get; set; } = "";
    }

    public class Kin : NeuObject
    {
        public string RelationPhone { get; set; } = "";
        public string RelationAddress { get; set; } = "";
        public string RelationDoorNo { get; set; } = "";
        public NeuObject Relation { get; set; } = new NeuObject();
    }

    public class PatientFee
    {
        public decimal TotCost { get; set; }
    }

    public class PatientCard
    {
        public NeuObject ICCard { get; set; } = new NeuObject();
        public string NewPassword { get; set; } = "";
        public decimal NewAmount { get; set; }
        public decimal OldAmount { get; set; }
    }

    public class Disease
    {
        public bool IsAlleray { get; set; }
        public bool IsMainDisease { get; set; }
    }

    /// <summary>A patient's record (com_patientinfo).</summary>
    public class PatientInfo : NeuObject
    {
        public PID PID { get; set; } = new PID();
        public string SpellCode { get; set; } = "";
        public string WBCode { get; set; } = "";
        public DateTime Birthday { get; set; }
        public NeuObject Sex { get; set; } = new NeuObject();
        public string IDCard { get; set; } = "";
        public NeuObject IDCardType { get; set; } = new NeuObject();
        public NeuObject BloodType { get; set; } = new NeuObject();
        public NeuObject Profession { get; set; } = new NeuObject();
        public string CompanyName { get; set; } = "";
        public string PhoneBusiness { get; set; } = "";
        public string BusinessZip { get; set; } = "";
        public string AddressHome { get; set; } = "";
        public string PhoneHome { get; set; } = "";
        public string HomeZip { get; set; } = "";
        public string DIST { get; set; } = "";
        public NeuObject Nationality { get; set; } = new NeuObject();
        public Kin Kin { get; set; } = new Kin();
        public NeuObject MaritalStatus { get; set; } = new NeuObject();
        public NeuObject Country { get; set; } = new NeuObject();
        public PactInfo Pact { get; set; } = new PactInfo();
        public string SSN { get; set; } = "";
        public string AreaCode { get; set; } = "";
        public PatientFee FT { get; set; } = new PatientFee();
        public PatientCard Card { get; set; } = new PatientCard();
        public Disease Disease { get; set; } = new Disease();
        public bool IsEncrypt { get; set; }
        public string NormalName { get; set; } = "";
        public bool VipFlag { get; set; }
        public string MatherName { get; set; } = "";
        public bool IsTreatment { get; set; }
        public NeuObject Insurance { get; set; } = new NeuObject();
        public string AddressHomeDoorNo { get; set; } = "";
        public string Email { get; set; } = "";
    }
}

namespace Neusoft.HISFC.Models.Account
{
    using Neusoft.HISFC.Models.Base;
    using Neusoft.HISFC.Models.RADT;

    /// <summary>What was last done with a card.</summary>
    public enum MarkOperateTypes
    {
        Created = 1
    }

    /// <summary>A card (fin_opb_accountcard) and the patient it belongs to.</summary>
    public class AccountCard : NeuObject
    {
        public PatientInfo Patient { get; set; } = new PatientInfo();
        public string MarkNO { get; set; } = "";
        public NeuObject MarkType { get; set; } = new NeuObject();
        public MarkOperateTypes MarkStatus { get; set; }
        public string SecurityCode { get; set; } = "";
    }

    /// <summary>Kinds of fee charged on a card.</summary>
    public enum AccCardFeeType
    {
        REGISTER = 1,
        CHECK = 2,
        DIG = 3,
        APPEND = 4
    }

    /// <summary>A fee charged on a card (fin_opb_accountcardfee).</summary>
    public class AccountCardFee : NeuObject
    {
        public AccCardFeeType FeeType { get; set; }
        public TransTypes TransType { get; set; }
        public int IStatus { get; set; }
        public decimal Own_cost { get; set; }
        public decimal Pub_cost { get; set; }
        public decimal Pay_cost { get; set; }
        public decimal Tot_cost { get; set; }
        public string InvoiceNo { get; set; } = "";
        public string Print_InvoiceNo { get; set; } = "";
        public string ClinicNO { get; set; } = "";
        public PatientInfo Patient { get; set; } = new PatientInfo();
        /// <summary>The card number of the fee's patient: the same value as Patient.PID.CardNO.</summary>
        public string CardNo { get { return Patient.PID.CardNO; } set { Patient.PID.CardNO = value; } }
        public string MarkNO { get; set; } = "";
        public NeuObject MarkType { get; set; } = new NeuObject();
        public OperEnvironment FeeOper { get; set; } = new OperEnvironment();
        public OperEnvironment Oper { get; set; } = new OperEnvironment();
        public bool IsBalance { get; set; }
        public string BalanceNo { get; set; } = "";
        public string Remark { get; set; } = "";
    }
}

namespace Neusoft.HISFC.Models.Registration
{
    using Neusoft.HISFC.Models.Base;
    using Neusoft.HISFC.Models.RADT;

    /// <summary>0 a department's schedule, 1 a doctor's.</summary>
    public enum EnumSchemaType
    {
        Dept = 0,
        Doct = 1
    }

    /// <summary>How a registration was made: 0 at the desk, 1 booked.</summary>
    public enum EnumRegType
    {
        Reg = 0
    }

    /// <summary>Whether a registration stands (1) or was returned (0).</summary>
    public enum EnumRegisterStatus
    {
        Valid = 1
    }

    /// <summary>A registration level (fin_opr_reglevel).</summary>
    public class RegLevel : NeuObject
    {
        public string UserCode { get; set; } = "";
        public int SortID { get; set; }
        public bool IsValid { get; set; }
        public bool IsExpert { get; set; }
        public bool IsFaculty { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsDefault { get; set; }
        public bool IsEmergency { get; set; }
        public OperEnvironment Oper { get; set; } = new OperEnvironment();
    }

    /// <summary>The fees of a registration level; RegLevel stays null until a caller sets it.</summary>
    public class RegLvlFee : NeuObject
    {
        public RegLevel RegLevel { get; set; }
        public decimal RegFee { get; set; }
        public decimal ChkFee { get; set; }
        public decimal OwnDigFee { get; set; }
        public decimal PubDigFee { get; set; }
        public decimal OthFee { get; set; }
    }

    /// <summary>The fixed part of a schedule: who, where, when and the quotas.</summary>
    public class SchemaTemplet : NeuObject
    {
        public EnumSchemaType EnumSchemaType { get; set; }
        public DayOfWeek Week { get; set; }
        public NeuObject Noon { get; set; } = new NeuObject();
        public NeuObject Dept { get; set; } = new NeuObject();
        public NeuObject Doct { get; set; } = new NeuObject();
        public NeuObject DoctType { get; set; } = new NeuObject();
        public decimal RegQuota { get; set; }
        public decimal TelQuota { get; set; }
        public decimal SpeQuota { get; set; }
        public bool IsValid { get; set; }
        public NeuObject StopReason { get; set; } = new NeuObject();
        public OperEnvironment Stop { get; set; } = new OperEnvironment();
        public OperEnvironment Oper { get; set; } = new OperEnvironment();
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public bool IsAppend { get; set; }
        public RegLevel RegLevel { get; set; } = new RegLevel();
    }

    /// <summary>A schedule (fin_opr_schema) with its counts.</summary>
    public class Schema : NeuObject
    {
        public SchemaTemplet Templet { get; set; } = new SchemaTemplet();
        public DateTime SeeDate { get; set; }
        public int SeeNO { get; set; }
        public decimal RegedQTY { get; set; }
        public decimal TeledQTY { get; set; }
        public decimal TelingQTY { get; set; }
        public decimal SpedQTY { get; set; }
    }

    public class CheckOperStat
    {
        public bool IsCheck { get; set; }
    }

    /// <summary>A registration (fin_opr_register): the patient, the schedule seen and the fees.</summary>
    public class Register : PatientInfo
    {
        public Schema DoctorInfo { get; set; } = new Schema();
        public RegLvlFee RegLvlFee { get; set; } = new RegLvlFee();
        public string InvoiceNO { get; set; } = "";
        public string RecipeNO { get; set; } = "";
        public string OrderNO { get; set; } = "";
        public string Mark1 { get; set; } = "";
        public bool IsFee { get; set; }
        public bool IsFirst { get; set; }
        public bool IsSee { get; set; }
        public bool CaseState { get; set; }
        public bool IsAccount { get; set; }
        public EnumRegType RegType { get; set; }
        public EnumRegisterStatus Status { get; set; } = EnumRegisterStatus.Valid;
        public TransTypes TranType { get; set; } = TransTypes.Positive;
        public decimal OwnCost { get; set; }
        public decimal PubCost { get; set; }
        public decimal PayCost { get; set; }
        public decimal EcoCost { get; set; }
        public CheckOperStat CheckOperStat { get; set; } = new CheckOperStat();
        public NeuObject CardType { get; set; } = new NeuObject();
        public NeuObject InSource { get; set; } = new NeuObject();
        public OperEnvironment CancelOper { get; set; } = new OperEnvironment();
        public OperEnvironment InputOper { get; set; } = new OperEnvironment();
    }
}
