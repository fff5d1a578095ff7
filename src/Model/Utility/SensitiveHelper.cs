/*
 * Returns a password from a static dictionary, which a private Initialize method fills when it is
 * found by reflection.
 */
using System.Collections.Generic;

namespace ECOPES.Model.Utility;

public static class SensitiveHelper {

    static readonly Dictionary<string, string> environments = new();

    public static string GetPassword() {
        // The lookup is by name, so if Initialize is renamed or removed, nothing is filled and the
        // fallback is returned.
        var buildFourMethod = typeof(SensitiveHelper).GetMethod("Initialize", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        buildFourMethod?.Invoke(null, null);

        string password = null;
        // The dictionary key is "password", taken from nameof on the local variable.
        if (environments.TryGetValue(nameof(password), out password)) return password;

        return "<PASSWORD>";
    }

    static void Initialize() {
        environments["password"] = "<PASSWORD>";
    }
}
