/*
 * Checks startup against a rebuilt test database. It covers how SupervisorModel.AcquirePublicKeys
 * fills the static Session.allPublicKeys from stored supervisors, and which status RepositoryAgent
 * reports for a missing folder, a missing file or a wrong version.
 */
using System.IO;
using ECOPES.Entity;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Repository;
using Xunit;

namespace ECOPES.Tests
{
    public class StartupTests
    {
        [Fact]
        public void AcquirePublicKeys_WithoutSupervisors_LeadsToFirstTimeSetup()
        {
            TestDatabase.CreateEmpty();
            // Session is static and shared between tests, so it is reset here for the null check
            // below to mean anything.
            Session.allPublicKeys = null;

            var status = SupervisorModel.AcquirePublicKeys();

            Assert.Equal("M0", status.status);
            Assert.Null(Session.allPublicKeys);
        }

        [Fact]
        public void AcquirePublicKeys_WithBothSupervisors_LoadsTheirKeysInOrder()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open())
            {
                database.GetCollection<User>().Insert(new[] {
                    new User { id = 200, username = "b", role = Role.SUPERVISOR, rsaPublicKey = new byte[] { 2 } },
                    new User { id = 100, username = "a", role = Role.SUPERVISOR, rsaPublicKey = new byte[] { 1 } },
                });
            }

            // The users go in as id 200 and then id 100, yet the keys come back as an empty array
            // at index 0, then {1}, then {2}, so they follow user id and not insertion order.
            var status = SupervisorModel.AcquirePublicKeys();

            Assert.Equal("M0", status.status);
            Assert.Equal(new[] { new byte[0], new byte[] { 1 }, new byte[] { 2 } }, Session.allPublicKeys);
        }

        [Fact]
        public void Execute_MapsAMissingFolderFileOrVersionToItsStatus()
        {
            var command = SupervisorModel.SelectCommand();

            if (Directory.Exists(TestDatabase.Folder)) Directory.Delete(TestDatabase.Folder, true);
            Assert.Equal("F002", RepositoryAgent.Run(command).status);

            Directory.CreateDirectory(TestDatabase.Folder);
            // The folder exists but holds no database file, and a read-only run of the agent
            // reports F003.
            Assert.Equal("F003", new RepositoryAgent(new[] { command }).Execute(readOnly: true).status);

            // A file whose user version is 0 gives the same F003 as a missing file.
            TestDatabase.CreateEmpty(userVersion: 0);
            Assert.Equal("F003", RepositoryAgent.Run(command).status);
        }
    }
}
