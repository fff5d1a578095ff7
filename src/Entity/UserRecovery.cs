/*
 * Holds a recovery record keyed by a LiteDB ObjectId, unlike the int ids of User and UserDetail.
 * The Structure attribute names userKey_aes.
 */
using LiteDB;

namespace ECOPES.Entity
{
    [Structure(new string[] { "userKey_aes" })]
    public class UserRecovery
    {
        public ObjectId id { get; set; }
        public int userId { get; set; }
        public int sequence { get; set; }
        public int supervisorId { get; set; }
        public byte[] userKey_rsa { get; set; }
        public byte[] userKey_aes { get; set; }
        public byte[] aesInitialVector { get; set; }
    }
}
