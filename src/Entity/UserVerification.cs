/*
 * Pairs a user id with a supervisor id and a byte digest, stored under a LiteDB ObjectId key.
 */
using LiteDB;

namespace ECOPES.Entity
{
    /// <summary>
    /// Encapsulation version 2
    /// </summary>
    public class UserVerification
    {
        public const int KEY_SEQUENCE_HMAC = 2;
        public ObjectId id { get; set; }
        public int userId { get; set; }
        public int supervisorId { get; set; }
        public byte[] digest { get; set; }
    }
}
