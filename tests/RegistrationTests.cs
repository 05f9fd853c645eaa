/*
 * Runs the kiosk registration service and Service.OpReg against the database with rows built
 * through Db. Each test makes its own level, schedule and cards, calls the kiosk, then checks the
 * answer text, the out code left in the code field, and rows in the schedule, lock, register and
 * fee tables. The central case is a lock's life: a lock takes one slot of a schedule counter and
 * writes a lockregist row in state 1; payment moves it to 2 and writes the registration;
 * cancelling gives 3 and returns the slot; the overtime release gives 4. Counts reads the three
 * slot counters as one string so each step's effect is one assertion.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using HISPre.DataBaseHelp;
using Npgsql;
using HISPre.Bussiness.PelleVoService;
using Xunit;
using Kiosk = HISPre.Bussiness.ServiceForRenneRo.PelleVoService;

namespace HISPre.Tests
{
    /// <summary>One class, so the tests that lock slots or set parameter 400026 run one at a time.</summary>
    public class RegistrationTests
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so this kiosk and the code and
        /// msg fields below hold state for one test only.
        /// </summary>
        private readonly Kiosk kiosk = new Kiosk();
        /// <summary>
        /// Every kiosk call writes its out values here, so an assertion on code always refers to
        /// the most recent call.
        /// </summary>
        private string code, msg;

        private static string NewCard()
        {
            string markNo = Db.NewId("RK");
            // The card type "Card_No" is stored on the card row; the kiosk is then given the
            // returned markNo with CardType "1".
            Db.Patient(Db.NewId("ID"), "M", "139", markNo, "Card_No");
            return markNo;
        }

        private string Lock(string markNo, string schemaId, string isFeeReg, string isBuyBL)
        {
            // Asks for today's schedule; IsFeeReg and IsBuyBL decide whether the fees and the
            // additional fee are charged.
            return kiosk.LockRegist(Db.Hs("CardNo", markNo, "CardType", "1", "Date", DateTime.Today.ToString("yyyy-MM-dd"), "RegID", schemaId,
                "UserId", "U1", "pactCode", "1", "IsFeeReg", isFeeReg, "IsBuyBL", isBuyBL), out code, out msg);
        }

        private string Pay(string markNo, string schemaId, string transNum, string isFeeReg)
        {
            // Completes the lock named by transNum; IsBuyBL is always "0" here, so the additional
            // fee is never part of a payment.
            return kiosk.PayRegTrade(Db.Hs("CardNo", markNo, "CardType", "1", "Date", DateTime.Today.ToString("yyyy-MM-dd"), "RegID", schemaId,
                "TransNum", transNum, "UserId", "U1", "pactCode", "1", "IsFeeReg", isFeeReg, "IsBuyBL", "0"), out code, out msg);
        }

        private static string Counts(string schemaId)
        {
            // Gives reged/tel_reging/spe_reged, e.g. "1/0/0" after one ordinary lock.
            return Db.Scalar("select reged || '/' || tel_reging || '/' || spe_reged from fin_opr_schema where id = $1", schemaId);
        }

        private static string TransNum(string answer)
        {
            // Expects the answer to contain both TransNum tags and returns the text between them.
            int start = answer.IndexOf("<TransNum>") + "<TransNum>".Length;
            return answer.Substring(start, answer.IndexOf("</TransNum>") - start);
        }

        [Fact]
        public void GetRegLevelListsTheLevels()
        {
            string level = Db.Level(false, 0, 0);
            string answer = kiosk.GetRegLevel(null, out code, out msg);
            Assert.Equal("2", code);
            Assert.Contains("<Item><TypeID>" + level + "</TypeID><TypeName>级别" + level + "</TypeName></Item>", answer);
        }

        [Fact]
        public void GetDeptListFiltersByAnOrdinaryLevelAndWidensForDefaultOrEmergency()
        {
            string ordinary = Db.Level(false, 0, 0);
            string doctorsDept = Db.NewId("DA");
            string deptsDept = Db.NewId("DB");
            Db.Schedule(ordinary, "1", doctorsDept, Db.NewId("DR"), 5, 0);
            // This department has only a department schedule (schema_type 0), and it is under a
            // different level from the one queried.
            Db.Schedule(Db.Level(false, 0, 0), "0", deptsDept, "None", 5, 0);

            string byLevel = kiosk.GetDeptList(Db.Hs("TypeID", ordinary), out code, out msg);
            // The doctor schedule's department appears under its own level with HasDoc 1.
            Assert.Contains("<DepID>" + doctorsDept + "</DepID><DepName>科室" + doctorsDept + "</DepName><HasDoc>1</HasDoc>", byLevel);
            Assert.DoesNotContain(deptsDept, byLevel);

            // An empty TypeID, a default level and an emergency level each switch the filter: the
            // department schedule shows up and the doctor-only department does not.
            foreach (string wide in new[] { "", Db.Level(false, 1, 0), Db.Level(false, 0, 1) })
            {
                string all = kiosk.GetDeptList(Db.Hs("TypeID", wide), out code, out msg);
                Assert.Contains("<DepID>" + deptsDept + "</DepID>", all);
                Assert.DoesNotContain(doctorsDept, all);
            }
        }

        [Fact]
        public void GetDoctListListsTodaysDoctorsOfTheDepartment()
        {
            string dept = Db.NewId("DD");
            string doct = Db.NewId("DR");
            Db.Schedule(Db.Level(false, 0, 0), "1", dept, doct, 5, 0);
            string answer = kiosk.GetDoctList(Db.Hs("DepID", dept), out code, out msg);
            Assert.Equal("2", code);
            // The department id is new, so the answer holds exactly this one item followed by
            // \r\n.
            Assert.Equal("<Item><RegisterArea></RegisterArea><DepID>" + dept + "</DepID><DepName>科室" + dept + "</DepName><DoctID>" + doct
                + "</DoctID><DoctName>医生" + doct + "</DoctName></Item>\r\n", answer);
        }

        [Fact]
        public void GetArrmntListAnswersTakenAndRemainingQuotaAndWidensADefaultLevel()
        {
            string dept = Db.NewId("DE");
            string id = Db.Schedule(Db.Level(false, 0, 0), "0", dept, "None", 8, 0);
            Db.Exec("update fin_opr_schema set reged = 3 where id = $1", id);

            // The schedule belongs to another level; passing a default level still finds it by
            // department.
            string answer = kiosk.GetArrmntList(Db.Hs("TypeID", Db.Level(false, 1, 0), "DepID", dept), out code, out msg);
            Assert.Equal("2", code);
            Assert.Contains("<RegID>" + id + "</RegID>", answer);
            // reg_lmt 8 and reged 3 give 3 taken and 8 - 3 = 5 remaining.
            Assert.Contains("<OrderCount>3</OrderCount>\r\n    <RestCount>5</RestCount>", answer);
            Assert.Contains("<StartTime>08:00:00</StartTime>\r\n    <EndTime>12:00:00</EndTime>", answer);
            Assert.Contains("<IsStop>False</IsStop>", answer);
        }

        [Fact]
        public void CompRegFeeZeroesWithoutFeeRegAndAddsTheAdditionalFeeOnlyWhenBuying()
        {
            string level = Db.Level(false, 0, 0);
            string id = Db.Schedule(level, "1", Db.NewId("DF"), Db.NewId("DR"), 5, 0);

            // With Level's fees: total 1 + 2 + 10 = 13, RegFee 1, LookFee 2 + 10 = 12.
            Assert.Equal("  <TotalFee>13</TotalFee>\r\n<RegFee>1</RegFee>\r\n<LookFee>12</LookFee>\r\n<RestFee>0</RestFee>\r\n",
                kiosk.CompRegFee(Db.Hs("pactCode", "1", "TypeID", level, "IsBuyBL", "0", "isFeeReg", "1"), out code, out msg));
            Assert.Equal("1", code);
            // A RegID in place of TypeID brings the level through the schedule; buying adds the
            // fee of 3 for 16.
            Assert.Contains("<TotalFee>16</TotalFee>", kiosk.CompRegFee(Db.Hs("pactCode", "1", "RegID", id, "IsBuyBL", "1", "isFeeReg", "1"), out code, out msg));
            // With isFeeReg "0" the total is 0 even when buying.
            Assert.Contains("<TotalFee>0</TotalFee>", kiosk.CompRegFee(Db.Hs("pactCode", "1", "TypeID", level, "IsBuyBL", "1", "isFeeReg", "0"), out code, out msg));
            // Pact 2 has no fee row for this level, which the kiosk reports with code -2.
            kiosk.CompRegFee(Db.Hs("pactCode", "2", "TypeID", level, "isFeeReg", "1"), out code, out msg);
            Assert.Equal("-2", code);
        }

        [Fact]
        public void LockPayAndTheRegistrationCarryTheLevelFeesAndSeeNumber()
        {
            string markNo = NewCard();
            string level = Db.Level(false, 0, 0);
            string doct = Db.NewId("DR");
            string id = Db.Schedule(level, "1", Db.NewId("DG"), doct, 5, 0);

            string locked = Lock(markNo, id, "1", "1");
            Assert.Equal("1", code);
            // 16 is the three fees plus the additional 3; WaitNum 1 is the first number on a fresh
            // schedule.
            Assert.StartsWith("<TotalFee>16</TotalFee><TransNum>", locked);
            Assert.EndsWith("<WaitNum>1</WaitNum><TreaID>1</TreaID>", locked);
            Assert.Equal("1/0/0", Counts(id));
            string transNum = TransNum(locked);
            // State 1 marks the lock as held and unpaid.
            Assert.Equal("1", Db.Scalar("select state from fin_opr_lockregist where hostranno = $1", transNum));

            string paid = Pay(markNo, id, transNum, "1");
            Assert.Equal("1", code);
            Assert.Contains("<WaitNum>1</WaitNum>", paid);
            // Payment moves the same lock row to state 2 and starts the doctor's see sequence at
            // 1.
            Assert.Equal("2", Db.Scalar("select state from fin_opr_lockregist where hostranno = $1", transNum));
            Assert.Equal("1", Db.Scalar("select max(current_value) from fin_opr_seesequence where see_subject = $1 and see_type = '1'", doct));
            string cardNo = Db.Scalar("select card_no from fin_opb_accountcard where markno = $1", markNo);
            Assert.Equal(level + "|级别" + level + "|1|" + cardNo,
                Db.Scalar("select reglevl_code || '|' || reglevl_name || '|' || seeno || '|' || card_no from fin_opr_register where schema_no = $1", id));
            // Three account fee rows of 1, 2 and 10 go to the patient's card_no; the additional 3
            // is missing because Pay passes IsBuyBL "0".
            Assert.Equal("1:" + cardNo + ",2:" + cardNo + ",10:" + cardNo,
                Db.Scalar("select string_agg(f.tot_cost || ':' || f.card_no, ',' order by f.tot_cost) from fin_opb_accountcardfee f "
                    + "join fin_opr_register r on r.clinic_code = f.clinic_no where r.schema_no = $1", id));

            // The second lock and payment use two different new cards and still succeed; the see
            // sequence reaches 2 and the schedule has two registrations at this level.
            string secondLock = TransNum(Lock(NewCard(), id, "0", "0"));
            Pay(NewCard(), id, secondLock, "0");
            Assert.Equal("1", code);
            Assert.Equal("2", Db.Scalar("select max(current_value) from fin_opr_seesequence where see_subject = $1 and see_type = '1'", doct));
            Assert.Equal("2", Db.Scalar("select count(*) from fin_opr_register where schema_no = $1 and reglevl_code = $2", id, level));
        }

        [Fact]
        public void LockRegistRefusesAFullScheduleForAnOrdinaryAndASpecialLevel()
        {
            // Quotas are crossed: the ordinary level has reg_lmt 1 and spe_lmt 9, the special one
            // reg_lmt 9 and spe_lmt 1.
            string ordinary = Db.Schedule(Db.Level(false, 0, 0), "1", Db.NewId("DH"), Db.NewId("DR"), 1, 9);
            string special = Db.Schedule(Db.Level(true, 0, 0), "1", Db.NewId("DH"), Db.NewId("DR"), 9, 1);
            Lock(NewCard(), special, "0", "0");
            Assert.Equal("1", code);
            // A special level's lock counts in spe_reged, not reged, so the special schedule is
            // now full.
            Assert.Equal("0/0/1", Counts(special));

            Db.Exec("update fin_opr_schema set reged = reg_lmt where id = $1", ordinary);
            foreach (string id in new[] { ordinary, special })
            {
                Lock(NewCard(), id, "0", "0");
                Assert.Equal("-99", code);
            }
            // Only the first special lock was written; both refused locks left no row.
            Assert.Equal("1", Db.Scalar("select count(*) from fin_opr_lockregist where schemaid in ($1, $2)", ordinary, special));
        }

        [Fact]
        public void LockRegistRefusesTheLastSlotThatAnotherLockTookWhileItRan()
        {
            // reg_lmt 1, so one taken slot fills the schedule.
            string id = Db.Schedule(Db.Level(false, 0, 0), "1", Db.NewId("DM"), Db.NewId("DR"), 1, 0);
            string markNo = NewCard();
            using (NpgsqlConnection other = new NpgsqlConnection(DataExecHelp.ConnectionString))
            {
                other.Open();
                // The uncommitted update takes the last slot and holds the row lock, so the
                // kiosk's own update on this row must wait.
                NpgsqlTransaction transaction = other.BeginTransaction();
                NpgsqlCommand take = new NpgsqlCommand("update fin_opr_schema set reged = reged + 1, order_no = order_no + 1 where id = $1", other, transaction);
                take.Parameters.Add(new NpgsqlParameter { Value = id });
                take.ExecuteNonQuery();
                // Run on another thread because the call blocks until the transaction below ends.
                Task locking = Task.Run(() => Lock(markNo, id, "0", "0"));
                // the kiosk's lock has read the free slot and now waits for this row
                for (int i = 0; i < 500 && Db.Scalar("select count(*) from pg_stat_activity where wait_event_type = 'Lock' and query like '%' || $1 || '%'", id) == "0"; i++)
                {
                    // Polls at most 500 × 20 ms, about ten seconds, for a session waiting on a
                    // lock whose SQL holds the schedule id; if none appears, the commit still goes
                    // ahead.
                    Thread.Sleep(20);
                }
                // Once committed, reged is 1 = reg_lmt, and the waiting lock has to see that
                // rather than the free slot it read before.
                transaction.Commit();
                locking.Wait();
            }
            Assert.Equal("-99", code);
            // Only the other transaction's increment remains, and no lock row was written.
            Assert.Equal("1/0/0", Counts(id));
            Assert.Equal("0", Db.Scalar("select count(*) from fin_opr_lockregist where schemaid = $1", id));
        }

        [Fact]
        public void TheLockSeeNumberAddsPendingPhoneBookingsOnlyWhenParameter400026IsEmptyOrZero()
        {
            string id = Db.Schedule(Db.Level(false, 0, 0), "1", Db.NewId("DI"), Db.NewId("DR"), 20, 0);
            // tel_reging 3 less tel_reged 1 is 2, the number the expected WaitNum adds below.
            Db.Exec("update fin_opr_schema set order_no = 12, tel_reging = 3, tel_reged = 1 where id = $1", id);
            try
            {
                foreach (string value in new[] { "", "0" })
                {
                    Db.Exec("update com_controlargument set control_value = $1 where control_code = '400026'", value);
                    // order_no is read again before each lock, so the expected value holds
                    // whatever earlier locks did to it; with order_no 12 the first expectation is
                    // 12 + 2 + 1 = 15.
                    int orderNo = int.Parse(Db.Scalar("select order_no from fin_opr_schema where id = $1", id));
                    Assert.Contains("<WaitNum>" + (orderNo + 2 + 1) + "</WaitNum>", Lock(NewCard(), id, "0", "0"));
                }
                Db.Exec("update com_controlargument set control_value = '1' where control_code = '400026'");
                // With the parameter "1" the 2 is not added, so the expected number is order_no
                // plus one alone.
                Assert.Contains("<WaitNum>15</WaitNum>", Lock(NewCard(), id, "0", "0"));
            }
            finally
            {
                // Sets the parameter back to "0" even after a failed assertion, so other tests see
                // it at zero.
                Db.Exec("update com_controlargument set control_value = '0' where control_code = '400026'");
            }
        }

        [Fact]
        public void CancelLockRegistGivesBackTheCounterOfItsApplyTypeOnceAndTellsEachOtherCase()
        {
            string markNo = NewCard();
            string id = Db.Schedule(Db.Level(false, 0, 0), "1", Db.NewId("DJ"), Db.NewId("DR"), 5, 5);
            string transNum = TransNum(Lock(markNo, id, "0", "0"));
            Assert.Equal("1/0/0", Counts(id));

            // Cancelling a held ordinary lock gives back its reged slot and leaves the row in
            // state 3.
            kiosk.CancelLockRegist(Db.Hs("HosTranNO", transNum, "UserId", "U1"), out code, out msg);
            Assert.Equal("1", code);
            Assert.Equal("0/0/0", Counts(id));
            Assert.Equal("3", Db.Scalar("select state from fin_opr_lockregist where hostranno = $1", transNum));

            // A second cancel of the same lock answers 0 and returns nothing, so a slot is never
            // given back twice.
            kiosk.CancelLockRegist(Db.Hs("HosTranNO", transNum, "UserId", "U1"), out code, out msg);
            Assert.Equal("0", code);
            Assert.Equal("0/0/0", Counts(id));

            // Fills the phone and special counters by hand so the two hand-written locks below
            // have something to give back.
            Db.Exec("update fin_opr_schema set tel_reging = 1, spe_reged = 1 where id = $1", id);
            foreach (string applyType in new[] { "2", "3" })
            {
                string handMade = Db.NewId("HT");
                // applytype 2 gives back tel_reging and 3 gives back spe_reged; both counters
                // return to 0.
                Db.Exec("insert into fin_opr_lockregist (hostranno, schemaid, applydate, applytype, valid_flag, state) values ($1, $2, now(), $3, '1', '1')",
                    handMade, id, applyType);
                kiosk.CancelLockRegist(Db.Hs("HosTranNO", handMade, "UserId", "U1"), out code, out msg);
            }
            Assert.Equal("0/0/0", Counts(id));

            string paid = TransNum(Lock(markNo, id, "0", "0"));
            Pay(markNo, id, paid, "0");
            kiosk.CancelLockRegist(Db.Hs("HosTranNO", paid, "UserId", "U1"), out code, out msg);
            // A paid lock cannot be cancelled and keeps its slot; an unknown transaction number
            // also answers -1.
            Assert.Equal("-1", code);
            Assert.Equal("1/0/0", Counts(id));
            kiosk.CancelLockRegist(Db.Hs("HosTranNO", Db.NewId("NONE"), "UserId", "U1"), out code, out msg);
            Assert.Equal("-1", code);
        }

        [Fact]
        public void CancelLockRegistOverTimeReleasesOldLocksAndSparesAFreshOne()
        {
            string id = Db.Schedule(Db.Level(false, 0, 0), "1", Db.NewId("DK"), Db.NewId("DR"), 5, 0);
            string oldCard = NewCard();
            string old = TransNum(Lock(oldCard, id, "0", "0"));
            string fresh = TransNum(Lock(NewCard(), id, "0", "0"));
            // Back-dating by 20 minutes makes only this lock old enough for the overtime release.
            Db.Exec("update fin_opr_lockregist set applydate = applydate - interval '20 minutes' where hostranno = $1", old);

            kiosk.CancelLockRegistOverTime(Db.Hs("UserId", "U1"), out code, out msg);
            Assert.Equal("1", code);
            Assert.Equal("4", Db.Scalar("select state from fin_opr_lockregist where hostranno = $1", old));
            Assert.Equal("1", Db.Scalar("select state from fin_opr_lockregist where hostranno = $1", fresh));
            // The released lock is in state 4 and its slot is returned: 2/0/0 becomes 1/0/0 with
            // the fresh lock still held.
            Assert.Equal("1/0/0", Counts(id));

            Pay(oldCard, id, old, "0");
            // A released lock cannot be paid: it stays in state 4 and no registration is written.
            Assert.Equal("-99", code);
            Assert.Equal("4", Db.Scalar("select state from fin_opr_lockregist where hostranno = $1", old));
            Assert.Equal("0", Db.Scalar("select count(*) from fin_opr_register where schema_no = $1", id));
        }

        private class HeldService : Service
        {
            /// <summary>
            /// Adds a transaction number to the base class's static HsRegTranNo through a subclass,
            /// so OpReg then finds it there and treats it as in progress.
            /// </summary>
            public static void Hold(string tranNo) { HsRegTranNo.Add(tranNo, ""); }
        }

        [Fact]
        public void OpRegRegistersOnceAndAnswersRepeatInProgressAndNoQuota()
        {
            // A patient without a card row; OpReg is then given the card_no with marktype
            // "Card_No".
            string cardNo = Db.Patient(Db.NewId("ID"), "M", "139", null, null);
            string id = Db.Schedule(Db.Level(false, 0, 0), "1", Db.NewId("DL"), Db.NewId("DR"), 1, 0);
            string tranNo = Db.NewId("TR");
            Hashtable hs = Db.Hs("TranNo", tranNo, "SchemaId", id, "markno", cardNo, "marktype", "Card_No", "paykind_code", "01",
                "paykind_name", "自费", "pact_code", "1", "pact_name", "普通", "UserId", "U1");
            Service service = new Service();

            // The first call registers: ResultMark 0, one register row tagged with the transaction
            // number in mark1 and the patient's sex.
            Assert.Equal("0", service.OpReg(hs));
            Assert.Contains("<ResultMark>0</ResultMark>", service.ReturnMessage);
            Assert.Contains("<PatientId>" + cardNo + "</PatientId>", service.ReturnMessage);
            Assert.Equal("1", Db.Scalar("select count(*) from fin_opr_register where mark1 = $1 and card_no = $2 and sex_code = 'M'", tranNo, cardNo));

            // The same TranNo again gives ResultMark 2 and no second registration.
            service.OpReg(hs);
            Assert.Contains("<ResultMark>2</ResultMark>", service.ReturnMessage);

            string held = Db.NewId("TR");
            HeldService.Hold(held);
            hs["TranNo"] = held;
            // HsRegTranNo is static, so a number held through HeldService is seen by this instance
            // too, giving ResultMark 3.
            Assert.Equal("0", service.OpReg(hs));
            Assert.Contains("<ResultMark>3</ResultMark>", service.ReturnMessage);

            Db.Exec("update fin_opr_schema set reged = reg_lmt where id = $1", id);
            hs["TranNo"] = Db.NewId("TR");
            Assert.Equal("0", service.OpReg(hs));
            // reged = reg_lmt leaves no quota, giving ResultMark 1; spaces and newlines are
            // removed so layout does not affect the comparison.
            Assert.Contains("<ResultMark>1</ResultMark><ResultMessage>挂号失败,无限额！", service.ReturnMessage.Replace(" ", "").Replace("\n", ""));
        }
    }
}
