/*
 * Reads the two fixed supervisor accounts and manages the one-time supervisor setup state.
 * AcquirePublicKeys runs SelectCommand and fills Session.allPublicKeys in SUPERVISOR_ID order.
 * InitializeSupervisorCreationOnce allocates the pending bundles and key buffers held in
 * GetStartedContext and Session. FinalizeSupervisorCreation drops them, and only after that can
 * setup start again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Users;
using ECOPES.Repository;

namespace ECOPES.Model.Users
{
    public static class SupervisorModel
    {
        public static ReadOnlyCollection<int> SUPERVISOR_ID { get; } = new ReadOnlyCollection<int>(new int[] { 100, 200 });

        public const int SUPERVISOR_COUNT = 2;

        private const int AES_LENGTH = 32;

        private const int HMAC_LENGTH = 128;

        public static Command SelectCommand()
        {
            return new Command(
                Manipulations.Find<User>,
                $" $._id IN [{string.Join(", ", SUPERVISOR_ID)}] AND $.role = '{Role.SUPERVISOR}' "
                );
        }

        public static (string status, string message) AcquirePublicKeys()
        {
            // When the read fails, supervisors is null and the read's own status is passed back
            // unchanged.
            User[] supervisors = RepositoryAgent.Read<User>(SelectCommand(), out (string status, string message) result);

            if (supervisors is null) return result;

            if (supervisors.Length == 0) return ("M0", "Create supervisor accounts on program installation.");

            // ToDictionary throws on duplicate ids, and the lookup below throws
            // KeyNotFoundException if only one supervisor exists.
            var supervisorsMap = supervisors.ToDictionary(s => s.id);

            // Slot 0 holds an empty array, so the keys for ids 100 and 200 land at indexes 1 and
            // 2.
            Session.allPublicKeys = SUPERVISOR_ID
                .Select(id => supervisorsMap[id].rsaPublicKey)
                .Prepend(new byte[] { })
                .ToArray();

            return result;
        }


        public static bool InitializeSupervisorCreationOnce()
        {
            if (GetStartedContext.Instance.pendingSupervisors is not null) return false;

            GetStartedContext.Instance.pendingSupervisors = new UserBundle[SUPERVISOR_COUNT];

            // Each supervisor gets one row of three zeroed buffers, with one HMAC_LENGTH buffer
            // between two AES_LENGTH buffers.
            Session.pendingSupervisorCreationKeys = new byte[,][] 
            { 
                { new byte[AES_LENGTH], new byte[HMAC_LENGTH], new byte[AES_LENGTH] }, 
                { new byte[AES_LENGTH], new byte[HMAC_LENGTH], new byte[AES_LENGTH] } 
            };

            return true;
        }


        public static void FinalizeSupervisorCreation()
        {
            GetStartedContext.Instance.pendingSupervisors = null;

            Session.Clear();
        }

        
        public static UserBundle WithSupervisorId(this UserBundle userBundle, int supervisorId)
        {
            userBundle.user.id = supervisorId;

            userBundle.userDetail.id = supervisorId;

            // Records are changed in turn, so a later record with a nonzero id throws after the
            // user, the detail and the earlier records were already changed.
            foreach (var record in userBundle.userRecoverys)
            {
                if (record.userId != 0 || record.supervisorId != 0) 
                    throw new ArgumentException("Property `userId` and `supervisorId` must be zero in order to set supervisorId.");

                record.userId = record.supervisorId = supervisorId;
            }

            return userBundle;
        }


        /// <summary>
        /// Shifts the enum value down by one, so a value of 1 gives index 0 and 2 gives index 1.
        /// </summary>
        public static int ToSupervisorIndex(this CreationType creationType)
            => (int)creationType - 1;


        /// <summary>
        /// Any id outside SUPERVISOR_ID, including 0, counts as a coach.
        /// </summary>
        public static bool IsCoach(int id) => !SUPERVISOR_ID.Contains(id);
    }
}
