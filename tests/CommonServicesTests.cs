/*
 * Exercises two Service calls against the database: NetTest after an employee row is inserted, and
 * GetServiceTime, whose ReturnMessage must start with the database's own date.
 */
using HISPre.Bussiness.PelleVoService;
using Xunit;

namespace HISPre.Tests
{
    public class CommonServicesTests
    {
        [Fact]
        public void NetTestAnswersZeroWhenTheDatabaseHasAnEmployee()
        {
            Db.Exec("insert into com_employee values ($1)", Db.NewId("E"));
            Assert.Equal("0", new Service().NetTest());
        }

        [Fact]
        public void GetServiceTimeAnswersTheDatabaseTime()
        {
            Service service = new Service();
            // The date comes from the database's now(), not the test machine, so the two clocks
            // need not agree; the space after it ends the date field.
            string now = Db.Scalar("select to_char(now(), 'yyyy-MM-dd')");
            Assert.Equal("0", service.GetServiceTime());
            Assert.StartsWith("<ResultData><ServiceTime>" + now + " ", service.ReturnMessage);
        }
    }
}
