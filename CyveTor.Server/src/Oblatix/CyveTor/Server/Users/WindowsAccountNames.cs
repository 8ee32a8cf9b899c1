/*
 * Converts Windows SID strings to account names in one batch call, pairing each input SID with its
 * translated name or null, keyed by the SID's exact text.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Oblatix.CyveTor.Server.Users;

public static class WindowsAccountNames
{
    /// <summary>
    /// Translates SIDs in one batch, preserving the result order.
    /// Unmapped SIDs map to null so callers can fall back per entry without losing successes.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static IReadOnlyDictionary<string, string?> Translate(
        IReadOnlyList<string> securityIdentifiers)
    {
        var references = new IdentityReferenceCollection();

        foreach (var securityIdentifier in securityIdentifiers)
        {
            // An invalid SID string makes the SecurityIdentifier constructor throw before any
            // translation runs.
            references.Add(new SecurityIdentifier(securityIdentifier));
        }

        // With forceSuccess false, SIDs that cannot be mapped stay as SecurityIdentifier entries
        // rather than failing the whole batch.
        var translated = references.Translate(typeof(NTAccount), forceSuccess: false);

        // Names are paired with inputs by index, so a length mismatch would misalign them.
        if (translated.Count != securityIdentifiers.Count)
        {
            throw new System.InvalidOperationException(
                $"Windows SID translation returned {translated.Count} results for {securityIdentifiers.Count} accounts.");
        }

        var accountNamesBySecurityIdentifier =
            new Dictionary<string, string?>(System.StringComparer.Ordinal);

        for (var index = 0; index < translated.Count; index++)
        {
            // Add throws on a repeated SID string, so the inputs must be distinct.
            accountNamesBySecurityIdentifier.Add(
                securityIdentifiers[index],
                translated[index] is NTAccount account ? account.Value : null);
        }

        return accountNamesBySecurityIdentifier;
    }
}
