/*
 * Holds a user record as a plain property bag. The Structure attribute names the rsaPrivateKey_aes
 * property, KEY_SEQUENCE is fixed at 1, and a new instance starts with role COACH.
 */
namespace ECOPES.Entity
{
    [Structure(new string[] { "rsaPrivateKey_aes" })]
    public class User
    {
        public const int KEY_SEQUENCE = 1;

        public int id { get; set; }
        public string username { get; set; }
        public byte[] saltPassword { get; set; }
        public byte[] saltMasterKey { get; set; }
        public int iteration { get; set; }
        public byte[] passwordHash { get; set; }
        public byte[] rsaPublicKey { get; set; }
        public byte[] rsaPrivateKey_aes { get; set; }
        public byte[] aesInitialVector { get; set; }
        public System.DateTime creationTime { get; set; }
        public Role role { get; set; } = Role.COACH;
    }
}
