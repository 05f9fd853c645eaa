/*
 * xUnit tests of the card and patient entry points: Service.IDCardCheck, GetPatInfo and
 * CreateCardPatInfo, Function.CreateCardPatInfoForBreak, the kiosk PelleVoService (aliased Kiosk
 * because a second PelleVoService namespace is also imported), OutpatientBussiness lookups and
 * Manage's dictionary mapping. Identity numbers come from NewIdenNo, and card numbers from
 * Db.NewId with a distinct prefix per case. Each test checks the return code, the XML left in
 * ReturnMessage or the kiosk's out code, and then the rows written, queried with plain SQL.
 */
using System;
using System.Collections;
using HISPre.Bussiness.HISBussiness;
using HISPre.Bussiness.PelleVoService;
using Neusoft.HISFC.Models.Account;
using Neusoft.HISFC.Models.RADT;
using Xunit;
using Kiosk = HISPre.Bussiness.ServiceForRenneRo.PelleVoService;

namespace HISPre.Tests
{
    public class CardTests
    {
        /// <summary>An 18-digit ID number no other test uses; the digit at index 16 gives the sex.</summary>
        private static string NewIdenNo(bool male)
        {
            // The serial is padded to at least 13 characters and its last 13 are kept. For
            // example, serial "12345" gives "0000000012345", and a male ID becomes "1" + those 13
            // + "12" + "1" + "X": 18 characters with the sex digit at index 16.
            string serial = Db.NewId("").PadLeft(13, '0');
            return "1" + serial.Substring(serial.Length - 13) + "12" + (male ? "1" : "2") + "X";
        }

        private static Hashtable CardHs(string idenNo, string markNo, string markType)
        {
            // Sex is always 男 here, whatever the ID's sex digit, and Tel and Mobile are fixed
            // unless a test overwrites a key.
            return Db.Hs("IdenNO", idenNo, "Sex", "男", "PatientName", "新患者", "Birthday", "1991-02-03", "Address", "杭州",
                "Mobile", "13600000000", "Tel", "0571", "markno", markNo, "marktype", markType, "UserId", "U1");
        }

        [Fact]
        public void IDCardCheckFindsALocalPatientAndSavesTheMissingMobile()
        {
            string idenNo = NewIdenNo(true);
            string cardNo = Db.Patient(idenNo, "M", null, Db.NewId("H"), "Health_CARD");
            Service service = new Service();

            // Sex is sent empty, yet the reply must carry 男, and ResultMark 1 with the stored card
            // number means the local patient was found. The given mobile must end up both in the
            // reply and in home_tel.
            Assert.Equal("0", service.IDCardCheck(Db.Hs("IdenNO", idenNo, "Sex", "", "PatientName", "x", "Mobile", "13911112222")));

            Assert.Contains("<ResultMark>1</ResultMark><PatientId>" + cardNo + "</PatientId>", service.ReturnMessage);
            Assert.Contains("<Sex>男</Sex>", service.ReturnMessage);
            Assert.Contains("<Mobile>13911112222</Mobile><CardNo>H", service.ReturnMessage);
            Assert.Equal("13911112222", Db.Scalar("select home_tel from com_patientinfo where card_no = $1", cardNo));
        }

        [Fact]
        public void IDCardCheckTakesAPatientFromThePlatformAndCreatesTheLocalCard()
        {
            string idenNo = NewIdenNo(false);
            Db.PlatformCard(Db.NewId("PF"), idenNo, "平台患者", "2", "010-1234");
            Service service = new Service();

            // The platform holds the ID while the local tables do not. After the call exactly one
            // local patient with sex_code F exists, so the platform's sex code "2" is stored as F
            // and answered as 女.
            Assert.Equal("0", service.IDCardCheck(Db.Hs("IdenNO", idenNo, "Sex", "", "PatientName", "平台患者", "Mobile", "1")));

            Assert.Contains("<ResultMark>1</ResultMark>", service.ReturnMessage);
            Assert.Contains("<PatientName>平台患者</PatientName><Sex>女</Sex><Birthday>1975-07-08</Birthday>", service.ReturnMessage);
            Assert.Equal("1", Db.Scalar("select count(*) from com_patientinfo where idenno = $1 and sex_code = 'F'", idenNo));
        }

        [Fact]
        public void IDCardCheckOfAnUnknownPatientAnswersThePactOfTheInsuredList()
        {
            string insured = NewIdenNo(true);
            // An ID listed in fs_local_cbmd that matches no patient gets ResultMark 0 (not found)
            // and pact 2, 居民医保. The second call, with an ID not in the list, must answer pact 1,
            // 普通.
            Db.Exec("insert into fs_local_cbmd values ($1)", insured);
            Service service = new Service();

            service.IDCardCheck(Db.Hs("IdenNO", insured, "Sex", "男", "PatientName", "x", "Mobile", ""));
            Assert.Contains("<ResultMark>0</ResultMark>", service.ReturnMessage);
            Assert.Contains("<PactID>2</PactID><PactName>居民医保</PactName>", service.ReturnMessage);

            service.IDCardCheck(Db.Hs("IdenNO", NewIdenNo(true), "Sex", "男", "PatientName", "x", "Mobile", ""));
            Assert.Contains("<PactID>1</PactID><PactName>普通</PactName>", service.ReturnMessage);
        }

        [Fact]
        public void GetPatInfoAnswersValidInvalidUnusedAndPlatformCards()
        {
            Service service = new Service();
            string cardNo = Db.Patient(NewIdenNo(true), "M", "138", null, null);
            // These steps pin the CardStatus codes: 0 for a valid card, 1 for the invalid card, 9
            // for an unused health-card number, and 0 again for a card held only by the platform.
            service.GetPatInfo(cardNo, "Card_No");
            Assert.Contains("<CardStatus>0</CardStatus>", service.ReturnMessage);
            Assert.Contains("<PatientId>" + cardNo + "</PatientId>", service.ReturnMessage);

            string stopped = Db.NewId("S");
            Db.Card(cardNo, stopped, "Clinic_CARD", 2);
            service.GetPatInfo(stopped, "Clinic_CARD");
            Assert.Contains("<CardStatus>1</CardStatus>", service.ReturnMessage);

            // UnitCode is HEALTHCARD_UNIT_CODE or its default, so this number carries the
            // hospital's own health-card prefix without being issued.
            service.GetPatInfo(new Neusoft.HISFC.BizLogic.HealthCard.HealthCard().UnitCode + Db.NewId("9"), "Health_CARD");
            Assert.Contains("<CardStatus>9</CardStatus>", service.ReturnMessage);

            string platformCard = Db.NewId("OTHER");
            string platformIdenNo = NewIdenNo(true);
            Db.PlatformCard(platformCard, platformIdenNo, "外院患者", "1", "139");
            Assert.Equal("0", service.GetPatInfo(platformCard, "Health_CARD"));
            Assert.Contains("<CardStatus>0</CardStatus>", service.ReturnMessage);
            Assert.Contains("<PatientName>外院患者</PatientName>", service.ReturnMessage);
            // A second lookup of the same platform card must still answer the name. The count of
            // local rows for the ID must stay 1, so the first lookup's local copy is reused rather
            // than made again.
            service.GetPatInfo(platformCard, "Health_CARD");
            Assert.Contains("<PatientName>外院患者</PatientName>", service.ReturnMessage);
            Assert.Equal("1", Db.Scalar("select count(*) from com_patientinfo where idenno = $1", platformIdenNo));
        }
    
        [Fact]
        public void CreateCardPatInfoIssuesANewPatientOrANewCardForAnExistingOne()
        {
            Service service = new Service();
            string idenNo = NewIdenNo(true);
            string first = Db.NewId("Y");

            // A new ID creates a patient. The row's name, sex M, home_tel from Mobile, linkman_tel
            // from Tel and pact_code 1 are checked together, joined with '|'.
            Assert.Equal("0", service.CreateCardPatInfo(CardHs(idenNo, first, "Clinic_CARD")));
            Assert.Contains("<ResultMark>0</ResultMark>", service.ReturnMessage);
            string cardNo = Db.Scalar("select card_no from fin_opb_accountcard where markno = $1", first);
            Assert.Equal("新患者|M|13600000000|0571|1",
                Db.Scalar("select name || '|' || sex_code || '|' || home_tel || '|' || linkman_tel || '|' || pact_code from com_patientinfo where card_no = $1", cardNo));

            // The same ID with a new number and another card type must reuse the one patient row.
            // home_tel must be overwritten by the new Mobile, a second card row must be added for
            // the same card_no, and the 3-byte IdenPhoto must be stored in com_patientideninfo.
            Hashtable second = CardHs(idenNo, Db.NewId("Z"), "Other_CARD");
            second["Mobile"] = "13700000000";
            second["IdenPhoto"] = new byte[] { 1, 2, 3 };
            service.CreateCardPatInfo(second);
            Assert.Contains("<ResultMark>0</ResultMark>", service.ReturnMessage);
            Assert.Equal("1", Db.Scalar("select count(*) from com_patientinfo where idenno = $1", idenNo));
            Assert.Equal("13700000000", Db.Scalar("select home_tel from com_patientinfo where card_no = $1", cardNo));
            Assert.Equal("2", Db.Scalar("select count(*) from fin_opb_accountcard where card_no = $1", cardNo));
            Assert.Equal("3", Db.Scalar("select length(photo) from com_patientideninfo where card_no = $1", cardNo));
        }

        [Fact]
        public void CreateCardPatInfoRefusesACardTypeTheIdHasAndAUsedCardNumber()
        {
            Service service = new Service();
            string idenNo = NewIdenNo(false);
            string used = Db.NewId("Y");
            Db.Patient(idenNo, "F", "1", used, "Clinic_CARD");

            // A second card of a type this ID already holds is refused with 该身份证已办卡. A fresh ID
            // reusing a card number already in use is refused with 该诊疗卡已使用; ResultMark 1 marks a
            // refusal.
            service.CreateCardPatInfo(CardHs(idenNo, Db.NewId("Y"), "Clinic_CARD"));
            Assert.Contains("<ResultMark>1</ResultMark><ResultMessage>该身份证已办卡。", service.ReturnMessage);

            service.CreateCardPatInfo(CardHs(NewIdenNo(false), used, "Clinic_CARD"));
            Assert.Contains("<ResultMark>1</ResultMark><ResultMessage>该诊疗卡已使用。", service.ReturnMessage);
        }

        [Fact]
        public void CreateCardPatInfoUploadsAHealthCardWithTheUnitCodeAndFlagsARefusedUpload()
        {
            Service service = new Service();
            string unitCode = new Neusoft.HISFC.BizLogic.HealthCard.HealthCard().UnitCode;
            string uploaded = unitCode + Db.NewId("");
            string idenNo = NewIdenNo(true);

            // With the unit-code prefix the card goes to the platform, so HadCard gives 4 for the
            // ID and upload_flag reads "". The second number is already in the platform file under
            // another ID, so the stub's CreateCard returns 0. The card is still issued (ResultMark
            // 0), but with upload_flag "2".
            service.CreateCardPatInfo(CardHs(idenNo, uploaded, "Health_CARD"));
            Assert.Contains("<ResultMark>0</ResultMark>", service.ReturnMessage);
            Assert.Equal(4, new Neusoft.HISFC.BizLogic.HealthCard.HealthCardManager().HadCard(
                new Neusoft.HISFC.BizLogic.HealthCard.HealthCard { Id = idenNo }));
            Assert.Equal("", Db.Scalar("select upload_flag from fin_opb_accountcard where markno = $1", uploaded));

            string refused = unitCode + Db.NewId("");
            Db.PlatformCard(refused, "someone-else", "x", "1", "");
            service.CreateCardPatInfo(CardHs(NewIdenNo(true), refused, "Health_CARD"));
            Assert.Contains("<ResultMark>0</ResultMark>", service.ReturnMessage);
            Assert.Equal("2", Db.Scalar("select upload_flag from fin_opb_accountcard where markno = $1", refused));
        }

        [Fact]
        public void CreateCardPatInfoForBreakTakesTheSexFromTheLastDigitOfBothIdLengths()
        {
            // shortMan is 10 digits + the serial's last 4 + "3", 15 characters ending odd, and
            // expects M. shortWoman swaps the last digit for "2", even, and expects F. longMan has
            // 1 at index 16 and X last, and expects M. The serial must have at least 4 characters.
            string serial = Db.NewId("");
            string shortMan = "1101054912" + serial.Substring(serial.Length - 4) + "3";
            string shortWoman = shortMan.Substring(0, 14) + "2";
            string longMan = NewIdenNo(true);
            foreach (string idenNo in new[] { shortMan, shortWoman, longMan })
            {
                Assert.True(Function.CreateCardPatInfoForBreak(Db.Hs("ZJHM", idenNo, "HZXM", "预约患者", "HZSR", "1949-12-31", "LXDH", "131"), true));
            }
            Assert.Equal("M", Db.Scalar("select sex_code from com_patientinfo where idenno = $1", shortMan));
            Assert.Equal("F", Db.Scalar("select sex_code from com_patientinfo where idenno = $1", shortWoman));
            Assert.Equal("M", Db.Scalar("select sex_code from com_patientinfo where idenno = $1", longMan));
            // Function.cardNO is read from the class after the calls, so it holds the card of the
            // last call, longMan's, whose type must be Card_No.
            Assert.Equal("Card_No", Db.Scalar("select type from fin_opb_accountcard where card_no = $1", Function.cardNO));

            Service service = new Service();
            service.IDCardCheck(Db.Hs("IdenNO", shortWoman, "Sex", "", "PatientName", "x", "Mobile", ""));
            Assert.Contains("<Sex>女</Sex>", service.ReturnMessage);
        }

        [Fact]
        public void CreateCardPatInfoForBreakLeavesEachCallerItsOwnCardNumber()
        {
            string firstIdenNo = NewIdenNo(true);
            string firstCardNo = null;
            using (System.Threading.ManualResetEventSlim created = new System.Threading.ManualResetEventSlim())
            using (System.Threading.ManualResetEventSlim otherCreated = new System.Threading.ManualResetEventSlim())
            {
                // The events force this order: the first thread creates its card, the main thread
                // creates another, and only then does the first thread read Function.cardNO. The
                // assert passes only if that read still gives the first thread's own card number,
                // not the one from the later call on the main thread.
                System.Threading.Thread first = new System.Threading.Thread(() =>
                {
                    Function.CreateCardPatInfoForBreak(Db.Hs("ZJHM", firstIdenNo, "HZXM", "甲", "HZSR", "1950-01-01", "LXDH", "131"), true);
                    created.Set();
                    otherCreated.Wait();
                    firstCardNo = Function.cardNO;
                });
                first.Start();
                created.Wait();
                Function.CreateCardPatInfoForBreak(Db.Hs("ZJHM", NewIdenNo(false), "HZXM", "乙", "HZSR", "1950-01-01", "LXDH", "131"), true);
                otherCreated.Set();
                first.Join();
            }
            Assert.Equal(Db.Scalar("select card_no from com_patientinfo where idenno = $1", firstIdenNo), firstCardNo);
        }

        [Fact]
        public void KioskGetCardInfoFindsThePatientByCardOrById()
        {
            Kiosk kiosk = new Kiosk();
            string idenNo = NewIdenNo(true);
            string markNo = Db.NewId("K");
            string cardNo = Db.Patient(idenNo, "M", "135", markNo, "Card_No");
            string code, msg;

            // Code "2" means found. CardType 1 looks up by card number, and CardType 3 takes the
            // ID number in CardNo; an IDCardNO key with type 1 must give the same reply. An
            // unknown CardType 99 gives code -99.
            string byCard = kiosk.GetCardInfo(Db.Hs("CardNo", markNo, "CardType", "1"), out code, out msg);
            Assert.Equal("2", code);
            Assert.StartsWith("<PatientID>" + cardNo + "</PatientID><Name>患者" + cardNo + "</Name><Sex>M</Sex><Birthday>1980-05-06</Birthday>", byCard);

            Assert.Equal(byCard, kiosk.GetCardInfo(Db.Hs("CardNo", idenNo, "CardType", "3"), out code, out msg));
            Assert.Equal(byCard, kiosk.GetCardInfo(Db.Hs("IDCardNO", idenNo, "CardType", "1"), out code, out msg));

            kiosk.GetCardInfo(Db.Hs("CardNo", markNo, "CardType", "99"), out code, out msg);
            Assert.Equal("-99", code);
        }

        [Fact]
        public void KioskCheckJKCardAnswersKnownOrTheCodeOfWhatIsMissing()
        {
            Kiosk kiosk = new Kiosk();
            string idenNo = NewIdenNo(false);
            string markNo = Db.NewId("K");
            Db.Patient(idenNo, "F", "1", markNo, "Card_No");
            string code, msg;

            // CheckJKCard codes as asserted: 2 for a known card number, 1 for a lookup by ID
            // number (type 3), and -2 for a card number nobody holds.
            kiosk.CheckJKCard(Db.Hs("CardNo", markNo, "CardType", "1"), out code, out msg);
            Assert.Equal("2", code);
            kiosk.CheckJKCard(Db.Hs("CardNo", idenNo, "CardType", "3"), out code, out msg);
            Assert.Equal("1", code);
            kiosk.CheckJKCard(Db.Hs("CardNo", Db.NewId("K"), "CardType", "1"), out code, out msg);
            Assert.Equal("-2", code);
        }

        [Fact]
        public void KioskCreateJKCardOpensACardForANewPatient()
        {
            Kiosk kiosk = new Kiosk();
            string markNo = Db.NewId("J");
            string code, msg;

            // Sex code "2" must come back as F, and name, birthday, address and Tel must appear in
            // that order in GetCardInfo's reply.
            kiosk.CreateJKCard(Db.Hs("IDCardNO", NewIdenNo(false), "CardNo", markNo, "CardType", "1", "UserId", "U2", "Name", "吴三",
                "Sex", "2", "Birthday", "2000-01-01", "Address", "广州", "Tel", "135"), out code, out msg);
            Assert.Equal("2", code);

            string info = kiosk.GetCardInfo(Db.Hs("CardNo", markNo, "CardType", "1"), out code, out msg);
            Assert.Equal("2", code);
            Assert.Contains("<Name>吴三</Name><Sex>F</Sex><Birthday>2000-01-01</Birthday><Address>广州</Address><Tel>135</Tel>", info);
        }

        [Fact]
        public void GetPatientCardInfoTellsNoCardDuplicateAndNoPatientApart()
        {
            OutpatientBussiness manager = new OutpatientBussiness();
            AccountCard card;
            string msg;
            // -2 when no card row has the number, -3 when two rows share it, and -4 when the
            // card's card_no has no patient.
            Assert.Equal(-2, manager.GetPatientCardInfo(Db.NewId("N"), "Card_No", out card, out msg));

            string duplicate = Db.NewId("D");
            string cardNo = Db.Patient(NewIdenNo(true), "M", "1", duplicate, "Card_No");
            Db.Card(cardNo, duplicate, "Card_No", 1);
            Assert.Equal(-3, manager.GetPatientCardInfo(duplicate, "Card_No", out card, out msg));

            string orphan = Db.NewId("O");
            Db.Card(Db.NewId("GONE"), orphan, "Card_No", 1);
            Assert.Equal(-4, manager.GetPatientCardInfo(orphan, "Card_No", out card, out msg));
        }

        [Fact]
        public void GetPatientInfoByIDCardNOTellsNoneAndDuplicateApart()
        {
            OutpatientBussiness manager = new OutpatientBussiness();
            PatientInfo patient;
            string msg;
            string idenNo = NewIdenNo(true);
            // -2 when no patient has the ID and -3 when two patients share it; a single match is
            // not tested here.
            Assert.Equal(-2, manager.GetPatientInfoByIDCardNO(idenNo, out patient, out msg));
            Db.Patient(idenNo, "M", "1", null, null);
            Db.Patient(idenNo, "M", "1", null, null);
            Assert.Equal(-3, manager.GetPatientInfoByIDCardNO(idenNo, out patient, out msg));
        }

        [Fact]
        public void ManageMapsThePartnersCodesThroughTheDictionary()
        {
            // Partner input code "3" of RenneRo_CardType maps to ID_CARD, and an unknown code
            // gives null rather than throwing. RenneRo_Sex F maps to 女, and that list holds at
            // least two entries.
            Assert.Equal("ID_CARD", Manage.GetConstByInputCode("RenneRo_CardType", "3").ID);
            Assert.Null(Manage.GetConstByInputCode("RenneRo_CardType", "99"));
            Assert.Equal("女", Manage.GetConst("RenneRo_Sex", "F").Name);
            Assert.True(Manage.GetConst("RenneRo_Sex").Count >= 2);
        }
    }
}
