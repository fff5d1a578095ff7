/*
 * Plain data shapes for users: a brief of id and name, a detail record, and a bundle that groups a
 * user entity with its detail, verification and recovery lists.
 */
namespace ECOPES.Record.Users {

    public class UserBrief {
        public int id { get; set; }

        /// <summary>
        /// null! only silences the nullable check; the value stays null until it is assigned.
        /// </summary>
        public string name { get; set; } = null!;
    }

    public class UserDetailRecord {
        public int id { get; set; }

        public string username { get; set; } = null!;

        public ECOPES.Entity.Role role { get; set; }

        public System.DateTime creationTime { get; set; }

        public string name { get; set; } = null!;

        public string? schoolName { get; set; }

        public string? post { get; set; }
    }

    /// <summary>
    /// The user, detail, verification and recovery lists are fixed by the constructor, each
    /// defaulting to null when omitted; only studentRecoverys and newUsername can be set after
    /// construction.
    /// </summary>
    public class UserBundle {
        public ECOPES.Entity.User? user { get; }

        public ECOPES.Entity.UserDetail? userDetail { get; }

        public System.Collections.Generic.IList<ECOPES.Entity.UserVerification>? userVerifications { get; }

        public System.Collections.Generic.IList<ECOPES.Entity.UserRecovery>? userRecoverys { get; }

        public System.Collections.Generic.IList<ECOPES.Entity.StudentRecovery>? studentRecoverys { get; set; }

        public string? newUsername { get; set; }

        public UserBundle(
            ECOPES.Entity.User? user = null,
            ECOPES.Entity.UserDetail? userDetail = null,
            System.Collections.Generic.IList<ECOPES.Entity.UserVerification>? userVerifications = null,
            System.Collections.Generic.IList<ECOPES.Entity.UserRecovery>? userRecoverys = null
        ) {
            this.user = user;
            this.userDetail = userDetail;
            this.userVerifications = userVerifications;
            this.userRecoverys = userRecoverys;
        }
    }
}
