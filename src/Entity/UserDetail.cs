/*
 * Holds detail properties for a user. The Structure attribute names name_aes, schoolName_aes and
 * post_aes, and KEY_SEQUENCE is fixed at 11.
 */
namespace ECOPES.Entity
{
    [Structure(new string[] { "name_aes", "schoolName_aes", "post_aes" })]
    public class UserDetail
    {
        public const int KEY_SEQUENCE = 11;

        public int id { get; set; }
        public byte[] aesInitialVector { get; set; }
        public byte[] name_aes { get; set; }
        public byte[] schoolName_aes { get; set; }
        public byte[] post_aes { get; set; }
    }
}
