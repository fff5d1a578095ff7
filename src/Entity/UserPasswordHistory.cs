using LiteDB;

namespace ECOPES.Entity
{
    public class UserPasswordHistory
    {
        /// <summary>
        /// private key
        /// </summary>
        public ObjectId id { get; set; }
        public int userId { get; set; }

        /// <summary>
        /// history is equivalent to pasword_datecounter and is more convenient and concise
        /// </summary>
        public int history { get; set; }

        /// <summary>
        /// saltPassword
        /// </summary>
        public byte[] saltPassword { get; set; }

        /// <summary>
        /// iteration
        /// </summary>
        public int iteration { get; set; }

        /// <summary>
        /// passwordHash
        /// </summary>
        public byte[] passwordHash { get; set; }
    }
}
