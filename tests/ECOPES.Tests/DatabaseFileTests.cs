/*
 * Copies the shipped database file and checks that acquiring public keys returns M0 while
 * Session.allPublicKeys stays null, and that the file holds user version 1 and a deleted user with
 * id 1000.
 */
using ECOPES.Entity;
using ECOPES.Model.Users;
using ECOPES.Record;
using Xunit;

namespace ECOPES.Tests
{
    public class DatabaseFileTests
    {
        [Fact]
        public void ShippedFile_OpensWithTheProgramsPasswordAndLeadsToFirstTimeSetup()
        {
            TestDatabase.CopyShipped();
            Session.allPublicKeys = null;

            var status = SupervisorModel.AcquirePublicKeys();

            Assert.Equal("M0", status.status);
            Assert.Null(Session.allPublicKeys);
            using var database = TestDatabase.Open();
            Assert.Equal(1, database.UserVersion);
            Assert.Equal(Role.DELETED, database.GetCollection<User>().FindById(1000).role);
        }
    }
}
