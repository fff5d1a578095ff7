/*
 * Process-wide session state held in static properties: database connection text, window size,
 * language, key material, and brief lookups for users and students. Keys are byte arrays indexed
 * by (id, sequence). Clear zeroes every key array it holds before dropping the references, then
 * resets briefs and public keys to null so that a later session starts empty.
 */
namespace ECOPES.Record {

    public static class Session {

        internal static string CONNECTION_STRING { get; } = @"Filename=" + System.AppContext.BaseDirectory + @"database/main.db;Password=" + ECOPES.Model.Utility.SensitiveHelper.GetPassword();

        public static System.DateTime MIN_DATE { get; } = new System.DateTime(2026, 1, 1);

        public static System.Windows.Size restoredWindowSize { get; set; }

        public static ECOPES.Entity.LanguageCode languageCode { get; set; } = ECOPES.Entity.LanguageCode.ZH;

        public static byte[][]? allPublicKeys { get; set; } = null;

        public static System.Collections.Generic.Dictionary<(int id, int sequence), byte[]> userKeys { get; set; } = new System.Collections.Generic.Dictionary<(int, int), byte[]>();

        public static System.Collections.Generic.Dictionary<int, ECOPES.Record.Users.UserBrief>? userBriefs { get; set; }

        public static System.Collections.Generic.Dictionary<(int id, int sequence), byte[]> studentKeys { get; set; } = new System.Collections.Generic.Dictionary<(int, int), byte[]>();

        public static System.Collections.Generic.Dictionary<int, ECOPES.Record.Student.StudentBrief>? studentBriefs { get; set; }

        /// <summary>
        /// Entry 0 of userBriefs is the signed-in user; reading this while userBriefs is null
        /// throws.
        /// </summary>
        public static int currentUserId => userBriefs![0].id;

        public static byte[,][]? pendingSupervisorCreationKeys { get; set; } = null;

        /// <summary>
        /// Both 0 and the current user's own id map to entry 0. For example, if the current user's
        /// id is 7, GetUserBrief(7) returns userBriefs[0], while GetUserBrief(3) looks up key 3 and
        /// throws KeyNotFoundException if that key is absent.
        /// </summary>
        public static ECOPES.Record.Users.UserBrief GetUserBrief(int id = 0) {
            if (id != 0 && id != userBriefs![0].id) {
                return userBriefs![id];
            }

            return userBriefs![0];
        }

        public static void Clear() {
            if (pendingSupervisorCreationKeys != null) {
                foreach (var key in pendingSupervisorCreationKeys) {
                    System.Array.Clear(key, 0, key.Length);
                }
            }

            pendingSupervisorCreationKeys = null;

            foreach (var key in userKeys.Values) {
                System.Array.Clear(key, 0, key.Length);
            }

            userKeys = new System.Collections.Generic.Dictionary<(int, int), byte[]>();
            userBriefs = null;

            foreach (var key in studentKeys.Values) {
                System.Array.Clear(key, 0, key.Length);
            }

            studentKeys = new System.Collections.Generic.Dictionary<(int, int), byte[]>();
            studentBriefs = null;
            allPublicKeys = null;
        }

    }
}
