using System.Text.RegularExpressions;

namespace CYVITIX.Integration.Core.Crm;

/// <summary>
/// Validates an extra SOQL WHERE filter: allowed characters only, no comments, no blocked keywords,
/// balanced brackets and quotes.
/// </summary>
public static class SoqlFilterValidator
{
    /// <summary>
    /// Length is measured after trimming, so surrounding whitespace does not count toward the
    /// 500-character cap.
    /// </summary>
    private const int MaxLength = 500;

    /// <summary>
    /// Matched as whole words, case-insensitively, outside quoted literals. OrderId still passes,
    /// but a bare "order" or "for" is rejected.
    /// </summary>
    private static readonly string[] BlockedKeywords =
    {
        "SELECT", "FROM", "LIMIT", "OFFSET", "ORDER", "GROUP", "HAVING", "RETURNING", "FIND", "WITH", "TYPEOF", "FOR"
    };

    /// <summary>
    /// Whitelist of characters. Anything else, including ';', '"', '[' and '/', fails here before
    /// any keyword check runs. An empty string matches.
    /// </summary>
    private static readonly Regex AllowedCharacters = new(@"^[A-Za-z0-9_\s.,'=<>!%()\-:+]*$", RegexOptions.Compiled);

    /// <summary>
    /// Matches a single-quoted literal. It is used only to blank out literal contents before the
    /// keyword and bracket checks.
    /// </summary>
    private static readonly Regex QuotedLiteral = new(@"'(?:[^'\\]|\\.)*'", RegexOptions.Compiled);

    /// <summary>Returns null when the filter is acceptable, otherwise a short reason.</summary>
    public static string? Validate(string? filter)
    {
        // Null, empty or all-whitespace input means no extra filter, which counts as acceptable.
        if (string.IsNullOrWhiteSpace(filter)) return null;

        var trimmed = filter.Trim();
        if (trimmed.Length > MaxLength)
            return $"Filter is too long (max {MaxLength} characters)";

        if (!AllowedCharacters.IsMatch(trimmed))
            return "Filter can only contain field names, values, quotes, brackets and = != < > LIKE AND OR NOT IN";

        if (trimmed.Contains("--", StringComparison.Ordinal) || trimmed.Contains("/*", StringComparison.Ordinal))
            return "Filter cannot contain comments";

        // Blank out quoted string literals so a value like 'Select plan' is not mistaken for the SELECT keyword.
        var withoutLiterals = QuotedLiteral.Replace(trimmed, "''");

        foreach (var keyword in BlockedKeywords)
        {
            // Builds a fresh pattern per keyword per call. Keywords are fixed letters, so nothing
            // in them needs escaping.
            if (Regex.IsMatch(withoutLiterals, $@"\b{keyword}\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                return $"Filter cannot use {keyword}";
        }

        // Counts only, not order. ")a(" passes this check. Brackets inside quoted values are
        // ignored because literals were blanked first.
        if (withoutLiterals.Count(c => c == '(') != withoutLiterals.Count(c => c == ')'))
            return "Filter has unbalanced brackets";

        // Counts quotes in the original text, not the blanked copy. For example, "Name = 'x'" has
        // two quotes and passes, while "Name = 'x" has one and fails.
        if (trimmed.Count(c => c == '\'') % 2 != 0)
            return "Filter has an unclosed quote";

        return null;
    }

    /// <summary>
    /// True also for null or blank input, since Validate returns null for those.
    /// </summary>
    public static bool IsSafe(string? filter) => Validate(filter) is null;
}
