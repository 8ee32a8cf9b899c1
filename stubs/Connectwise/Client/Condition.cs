/*
 * Stand-in server's evaluator of ConnectWise condition strings. Terms are `field op value`, joined
 * by `and` / `or` (and binds tighter) and grouped with parentheses. Ops: = != < <= > >=,
 * `in (v1, v2)` and `like "a%b"` (% matches any text). Values: [2026-01-01 00:00:00Z] (a time, read
 * as UTC), "text", numbers, true, false, null. A field is a path of JSON property names split by /
 * (member/identifier, _info/lastUpdated), matched in any case; a missing field is null. Text
 * compares ignore case; times compare by their clock value, whatever their kind.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Connectwise.Client;

/// <summary>
/// Compiles a condition string into one predicate over JSON rows by recursive descent. The
/// constructor splits the text into tokens: bracketed times, quoted text, operators and bare words.
/// ParseOr calls ParseAnd, which calls ParseTerm, so "and" binds tighter than "or", and a
/// parenthesis sends ParseTerm back to ParseOr. Each level wraps the closures of the level below,
/// while _position walks the shared token list. Parse rejects any tokens left over, and blank text
/// matches every row. A null compares equal only to null, and any other operator against null gives
/// false.
/// </summary>
internal sealed class Condition
{
    private static readonly Regex TokenRegex = new(@"\[[^\]]*\]|""[^""]*""|>=|<=|!=|[=<>(),]|[^\s=<>!(),""\[]+");
    private readonly List<string> _tokens;
    private int _position;

    private Condition(string text) => _tokens = TokenRegex.Matches(text).Select(m => m.Value).ToList();

    public static Func<JObject, bool> Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return _ => true;
        }

        var condition = new Condition(text);
        var matches = condition.ParseOr();
        if (condition._position != condition._tokens.Count)
        {
            throw new FormatException($"Unexpected '{condition._tokens[condition._position]}' in condition: {text}");
        }

        return matches;
    }

    private Func<JObject, bool> ParseOr()
    {
        var left = ParseAnd();
        while (Accept("or"))
        {
            var first = left;
            var second = ParseAnd();
            left = row => first(row) || second(row);
        }

        return left;
    }

    private Func<JObject, bool> ParseAnd()
    {
        var left = ParseTerm();
        while (Accept("and"))
        {
            var first = left;
            var second = ParseTerm();
            left = row => first(row) && second(row);
        }

        return left;
    }

    private Func<JObject, bool> ParseTerm()
    {
        if (Accept("("))
        {
            var inner = ParseOr();
            Expect(")");
            return inner;
        }

        var path = Next().Split('/');
        var op = Next().ToLowerInvariant();
        if (op == "in")
        {
            Expect("(");
            var values = new List<object>();
            do
            {
                values.Add(ParseValue());
            } while (Accept(","));

            Expect(")");
            return row => values.Any(v => Test(Field(row, path), "=", v));
        }

        if (op == "like")
        {
            var pattern = new Regex("^" + Regex.Escape((string)ParseValue()).Replace("%", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return row => Field(row, path) is JValue { Value: not null } value && pattern.IsMatch(value.ToString(CultureInfo.InvariantCulture));
        }

        var expected = ParseValue();
        return row => Test(Field(row, path), op, expected);
    }

    private object ParseValue()
    {
        var token = Next();
        return token[0] switch
        {
            '[' => DateTime.Parse(token[1..^1], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
            '"' => token[1..^1],
            _ => token.ToLowerInvariant() switch
            {
                "true" => true,
                "false" => false,
                "null" => null,
                _ => decimal.Parse(token, CultureInfo.InvariantCulture)
            }
        };
    }

    private static JToken Field(JObject row, string[] path)
    {
        JToken token = row;
        foreach (var name in path)
        {
            token = (token as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        return token;
    }

    private static bool Test(JToken actual, string op, object expected)
    {
        if (expected is null || actual is null || actual.Type == JTokenType.Null)
        {
            var bothNull = expected is null && (actual is null || actual.Type == JTokenType.Null);
            return op switch
            {
                "=" => bothNull,
                "!=" => !bothNull,
                _ => false
            };
        }

        var comparison = expected switch
        {
            DateTime time => actual.ToObject<DateTime>().CompareTo(time),
            decimal number => actual.ToObject<decimal>().CompareTo(number),
            bool flag => actual.ToObject<bool>().CompareTo(flag),
            _ => string.Compare(actual.ToString(), (string)expected, StringComparison.OrdinalIgnoreCase)
        };
        return op switch
        {
            "=" => comparison == 0,
            "!=" => comparison != 0,
            "<" => comparison < 0,
            "<=" => comparison <= 0,
            ">" => comparison > 0,
            ">=" => comparison >= 0,
            _ => throw new FormatException($"Unknown operator '{op}'")
        };
    }

    private string Next()
        => _position < _tokens.Count ? _tokens[_position++] : throw new FormatException("Condition ends too soon");

    private bool Accept(string token)
    {
        if (_position < _tokens.Count && string.Equals(_tokens[_position], token, StringComparison.OrdinalIgnoreCase))
        {
            _position++;
            return true;
        }

        return false;
    }

    private void Expect(string token)
    {
        if (!Accept(token))
        {
            throw new FormatException($"Expected '{token}' in condition");
        }
    }
}
