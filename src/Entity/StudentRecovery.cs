using LiteDB;

namespace ECOPES.Entity
{
    [Structure(propertyNames: new[] { "studentKey_aes" })]
    public class StudentRecovery
    {
        /// <summary>
        /// private key
        /// </summary>
        public ObjectId id { get; set; }

        /// <summary>
        /// studentId(key pair of studentKey_rsa)
        /// </summary>
        public int studentId { get; set; }

        /// <summary>
        /// Recovery Sequence
        /// </summary>
        public int sequence { get; set; }

        /// <summary>
        /// userId(answer retrieval of studentKey_rsa)
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// RSA(StudentKey) under student public key
        /// </summary>
        public byte[] studentKey_rsa { get; set; }

        /// <summary>
        /// AES(StudentKey) under Student and User Password
        /// </summary>
        public byte[] studentKey_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
    }
}
