/*
 * String extension helpers that strip or replace a prefix, suffix or extension, change the case of
 * the first character, swap delimiters and repeat text. The prefix and suffix helpers return `src`
 * unchanged when it does not start or end with the given text.
 */
using System.Linq;

public static class StringUtil {
    public static string StripPrefix(this string src, string prefix) {
        if (!src.StartsWith(prefix)) {
            return src;
        }
        return src[prefix.Length..];
    }

    public static string StripSuffix(this string src, string suffix) {
        if (!src.EndsWith(suffix)) {
            return src;
        }
        // Keeps everything before the suffix, e.g. "Intro.unity" with ".unity" gives "Intro".
        return src[..(src.Length - suffix.Length)];
    }

    public static string ReplacePrefix(this string src, string prefix, string replacement) {
        if (!src.StartsWith(prefix)) {
            return src;
        }
        return replacement + src[prefix.Length..];
    }

    public static string ReplaceSuffix(this string src, string suffix, string replacement) {
        if (!src.EndsWith(suffix)) {
            return src;
        }
        return src[..(src.Length - suffix.Length)] + replacement;
    }

    public static string Capitalize(this string src) {
        if (string.IsNullOrEmpty(src)) {
            return src;
        }
        if (src.Length == 1) {
            return src.ToUpper();
        }
        // Only the first character changes case, e.g. "fooBar" becomes "FooBar".
        return src[..1].ToUpper() + src[1..];
    }

    public static string Decapitalize(this string src) {
        if (string.IsNullOrEmpty(src)) {
            return src;
        }
        if (src.Length == 1) {
            return src.ToLower();
        }
        return src[..1].ToLower() + src[1..];
    }

    /// <summary>
    /// Only the text after the last dot is removed: "a.b.png" gives "a.b", "name" is returned as
    /// is, and ".meta" gives an empty string.
    /// </summary>
    public static string StripExtension(this string src) {
        string[] parts = src.Split(".");
        if (parts.Length >= 2) {
            return string.Join(".", parts[..^1]);
        } else {
            return src;
        }
    }

    /// <summary>
    /// Every occurrence is replaced, e.g. "a-b-c" with "-" to "_" gives "a_b_c".
    /// </summary>
    public static string ReplaceDelimiter(this string src, string from, string to) {
        return string.Join(to, src.Split(from));
    }

    /// <summary>
    /// Appends `src` n - 1 times to a copy of itself; n of 0 gives an empty string.
    /// </summary>
    public static string Repeat(this string src, int n) {
        if (n == 0) {
            return "";
        }
        string s = src;
        for (int i = 1; i < n; i++) {
            s += src;
        }
        return s;
    }
}
