// Stand-in for the Photon server's SQL lobby matchmaking: the filter a JoinRandomRoom call passes for an
// SqlLobby ("C0 >= 5 AND (C1 = 2 OR C2 BETWEEN 1 AND 3)"), parsed and evaluated over a room's lobby
// properties C0..C9. SQL three-valued logic: a comparison with a missing property is unknown, and only
// rooms for which the filter is true match.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;

internal class PhotonSqlFilter
{
    private enum TokenKind
    {
        Identifier,
        Number,
        String,
        Operator,
        OpenParen,
        CloseParen,
        Comma,
        End
    }

    private struct Token
    {
        public TokenKind Kind;
        public string Text;
        public object Value;
    }

    private abstract class Node
    {
        public abstract bool? Evaluate(Hashtable properties);
    }

    private abstract class Operand
    {
        public abstract object Value(Hashtable properties);
    }

    private class Literal : Operand
    {
        public object Constant;

        public override object Value(Hashtable properties)
        {
            return Constant;
        }
    }

    private class Property : Operand
    {
        public string Key;

        public override object Value(Hashtable properties)
        {
            foreach (KeyValuePair<object, object> pair in properties)
            {
                string key = pair.Key as string;
                if (key != null && string.Equals(key, Key, StringComparison.OrdinalIgnoreCase))
                {
                    return Normalize(pair.Value);
                }
            }
            return null;
        }
    }

    private class Logical : Node
    {
        public bool IsAnd;
        public Node Left;
        public Node Right;

        public override bool? Evaluate(Hashtable properties)
        {
            bool? a = Left.Evaluate(properties);
            bool? b = Right.Evaluate(properties);
            if (IsAnd)
            {
                if (a == false || b == false)
                {
                    return false;
                }
                if (a == null || b == null)
                {
                    return null;
                }
                return true;
            }
            if (a == true || b == true)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return null;
            }
            return false;
        }
    }

    private class Not : Node
    {
        public Node Inner;

        public override bool? Evaluate(Hashtable properties)
        {
            bool? v = Inner.Evaluate(properties);
            return v == null ? (bool?)null : !v.Value;
        }
    }

    private class Comparison : Node
    {
        public Operand Left;
        public string Operator;
        public Operand Right;

        public override bool? Evaluate(Hashtable properties)
        {
            int? c = Compare(Left.Value(properties), Right.Value(properties));
            if (c == null)
            {
                return null;
            }
            switch (Operator)
            {
                case "=":
                case "==":
                    return c.Value == 0;
                case "!=":
                case "<>":
                    return c.Value != 0;
                case "<":
                    return c.Value < 0;
                case "<=":
                    return c.Value <= 0;
                case ">":
                    return c.Value > 0;
                case ">=":
                    return c.Value >= 0;
            }
            return null;
        }
    }

    private class Between : Node
    {
        public Operand Value;
        public Operand Low;
        public Operand High;

        public override bool? Evaluate(Hashtable properties)
        {
            object v = Value.Value(properties);
            int? low = Compare(v, Low.Value(properties));
            int? high = Compare(v, High.Value(properties));
            if (low == null || high == null)
            {
                return null;
            }
            // Either bound being unknown makes the whole result unknown here. SQL reads BETWEEN as
            // value >= low AND value <= high, so a single false side makes it false. For example,
            // C0 = 5 BETWEEN NULL AND 3 is false in SQL but unknown in this stub, and that only
            // changes the outcome once it sits under NOT.
            return low.Value >= 0 && high.Value <= 0;
        }
    }

    private class In : Node
    {
        public Operand Value;
        public List<Operand> Candidates = new List<Operand>();

        public override bool? Evaluate(Hashtable properties)
        {
            object v = Value.Value(properties);
            if (v == null)
            {
                return null;
            }
            bool unknown = false;
            for (int i = 0; i < Candidates.Count; i++)
            {
                int? c = Compare(v, Candidates[i].Value(properties));
                if (c == 0)
                {
                    return true;
                }
                if (c == null)
                {
                    unknown = true;
                }
            }
            return unknown ? (bool?)null : false;
        }
    }

    private class Like : Node
    {
        public Operand Value;
        public Regex Pattern;

        public override bool? Evaluate(Hashtable properties)
        {
            object v = Value.Value(properties);
            if (v == null)
            {
                return null;
            }
            return Pattern.IsMatch(Convert.ToString(v, CultureInfo.InvariantCulture));
        }
    }

    private class IsNull : Node
    {
        public Operand Value;

        public override bool? Evaluate(Hashtable properties)
        {
            return Value.Value(properties) == null;
        }
    }

    private readonly List<Token> m_tokens;
    private int m_position;
    private readonly Node m_root;

    private PhotonSqlFilter(string filter)
    {
        m_tokens = Tokenize(filter);
        m_position = 0;
        m_root = ParseOr();
        if (Peek().Kind != TokenKind.End)
        {
            throw new FormatException("unexpected '" + Peek().Text + "'");
        }
    }

    /// <summary>Parses the filter; returns null and an error message when it isn't valid.</summary>
    public static PhotonSqlFilter Parse(string filter, out string error)
    {
        error = null;
        try
        {
            return new PhotonSqlFilter(filter);
        }
        catch (FormatException e)
        {
            error = "SQL filter '" + filter + "': " + e.Message;
            return null;
        }
    }

    public bool Matches(Hashtable properties)
    {
        return m_root.Evaluate(properties ?? new Hashtable()) == true;
    }

    private static object Normalize(object value)
    {
        double number;
        if (PhotonProperties.TryNumber(value, out number))
        {
            return number;
        }
        if (value is bool)
        {
            return (bool)value ? 1.0 : 0.0;
        }
        return value as string;
    }

    private static int? Compare(object a, object b)
    {
        if (a == null || b == null)
        {
            return null;
        }
        if (a is double && b is double)
        {
            return ((double)a).CompareTo((double)b);
        }
        string sa = a as string;
        string sb = b as string;
        if (sa != null && sb != null)
        {
            return string.CompareOrdinal(sa, sb);
        }
        // A number and a text: compare the text as a number when it reads as one.
        double na, nb;
        if (TryReadNumber(a, out na) && TryReadNumber(b, out nb))
        {
            return na.CompareTo(nb);
        }
        return null;
    }

    private static bool TryReadNumber(object value, out double number)
    {
        if (value is double)
        {
            number = (double)value;
            return true;
        }
        return double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    }

    // ---- parser ----

    private Token Peek()
    {
        return m_tokens[m_position];
    }

    private Token Next()
    {
        Token t = m_tokens[m_position];
        if (t.Kind != TokenKind.End)
        {
            m_position++;
        }
        return t;
    }

    private bool IsKeyword(string keyword)
    {
        Token t = Peek();
        return t.Kind == TokenKind.Identifier && string.Equals(t.Text, keyword, StringComparison.OrdinalIgnoreCase);
    }

    private void Expect(string keyword)
    {
        if (!IsKeyword(keyword))
        {
            throw new FormatException("expected " + keyword + " but found '" + Peek().Text + "'");
        }
        Next();
    }

    private Node ParseOr()
    {
        Node left = ParseAnd();
        while (IsKeyword("OR"))
        {
            Next();
            left = new Logical { IsAnd = false, Left = left, Right = ParseAnd() };
        }
        return left;
    }

    private Node ParseAnd()
    {
        Node left = ParseNot();
        while (IsKeyword("AND"))
        {
            Next();
            left = new Logical { IsAnd = true, Left = left, Right = ParseNot() };
        }
        return left;
    }

    private Node ParseNot()
    {
        if (IsKeyword("NOT"))
        {
            Next();
            return new Not { Inner = ParseNot() };
        }
        return ParsePrimary();
    }

    private Node ParsePrimary()
    {
        if (Peek().Kind == TokenKind.OpenParen)
        {
            // A parenthesis opens either a sub-expression or (rarely) a parenthesized operand.
            int save = m_position;
            Next();
            Node inner = ParseOr();
            if (Peek().Kind != TokenKind.CloseParen)
            {
                throw new FormatException("missing ')'");
            }
            Next();
            return inner;
        }
        return ParseComparison();
    }

    private Node ParseComparison()
    {
        Operand left = ParseOperand();
        bool negate = false;
        if (IsKeyword("NOT"))
        {
            Next();
            negate = true;
        }
        Node node;
        if (IsKeyword("BETWEEN"))
        {
            Next();
            Operand low = ParseOperand();
            Expect("AND");
            Operand high = ParseOperand();
            node = new Between { Value = left, Low = low, High = high };
        }
        else if (IsKeyword("IN"))
        {
            Next();
            if (Next().Kind != TokenKind.OpenParen)
            {
                throw new FormatException("expected '(' after IN");
            }
            In inNode = new In { Value = left };
            while (true)
            {
                inNode.Candidates.Add(ParseOperand());
                Token t = Next();
                if (t.Kind == TokenKind.CloseParen)
                {
                    break;
                }
                if (t.Kind != TokenKind.Comma)
                {
                    throw new FormatException("expected ',' or ')' in IN list");
                }
            }
            node = inNode;
        }
        else if (IsKeyword("LIKE"))
        {
            Next();
            // Only a quoted literal may follow LIKE, and no ESCAPE clause is read, so a trailing
            // ESCAPE '\' fails as unexpected text. SQL allows any string expression as the pattern
            // and an ESCAPE character.
            Token pattern = Next();
            if (pattern.Kind != TokenKind.String)
            {
                throw new FormatException("LIKE needs a quoted pattern");
            }
            node = new Like { Value = left, Pattern = LikeToRegex((string)pattern.Value) };
        }
        else if (IsKeyword("IS") && !negate)
        {
            Next();
            bool isNot = false;
            if (IsKeyword("NOT"))
            {
                Next();
                isNot = true;
            }
            Expect("NULL");
            node = new IsNull { Value = left };
            if (isNot)
            {
                node = new Not { Inner = node };
            }
        }
        else if (!negate && Peek().Kind == TokenKind.Operator)
        {
            string op = Next().Text;
            node = new Comparison { Left = left, Operator = op, Right = ParseOperand() };
        }
        else
        {
            throw new FormatException("expected a comparison after '" + DescribeOperand(left) + "' but found '" + Peek().Text + "'");
        }
        return negate ? new Not { Inner = node } : node;
    }

    private Operand ParseOperand()
    {
        Token t = Next();
        switch (t.Kind)
        {
            case TokenKind.Number:
            case TokenKind.String:
                return new Literal { Constant = t.Value };
            case TokenKind.Identifier:
                if (string.Equals(t.Text, "NULL", StringComparison.OrdinalIgnoreCase))
                {
                    return new Literal { Constant = null };
                }
                return new Property { Key = t.Text };
            case TokenKind.Operator:
                // A sign is accepted only directly before a number literal. SQL also allows one
                // before a property or a parenthesized expression, so -C0 > 2 is valid there but
                // throws a FormatException here.
                if (t.Text == "-" || t.Text == "+")
                {
                    Token n = Next();
                    if (n.Kind != TokenKind.Number)
                    {
                        throw new FormatException("expected a number after '" + t.Text + "'");
                    }
                    double v = (double)n.Value;
                    return new Literal { Constant = t.Text == "-" ? -v : v };
                }
                break;
            case TokenKind.OpenParen:
                Operand inner = ParseOperand();
                if (Next().Kind != TokenKind.CloseParen)
                {
                    throw new FormatException("missing ')'");
                }
                return inner;
        }
        throw new FormatException("expected a value but found '" + t.Text + "'");
    }

    private static string DescribeOperand(Operand operand)
    {
        Property p = operand as Property;
        if (p != null)
        {
            return p.Key;
        }
        Literal l = operand as Literal;
        return l == null || l.Constant == null ? "NULL" : Convert.ToString(l.Constant, CultureInfo.InvariantCulture);
    }

    private static Regex LikeToRegex(string pattern)
    {
        StringBuilder sb = new StringBuilder("^");
        foreach (char c in pattern)
        {
            if (c == '%')
            {
                sb.Append(".*");
            }
            else if (c == '_')
            {
                sb.Append('.');
            }
            else
            {
                sb.Append(Regex.Escape(c.ToString()));
            }
        }
        sb.Append('$');
        return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    private static List<Token> Tokenize(string text)
    {
        List<Token> tokens = new List<Token>();
        text = text ?? string.Empty;
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }
            if (c == '(')
            {
                tokens.Add(new Token { Kind = TokenKind.OpenParen, Text = "(" });
                i++;
            }
            else if (c == ')')
            {
                tokens.Add(new Token { Kind = TokenKind.CloseParen, Text = ")" });
                i++;
            }
            else if (c == ',')
            {
                tokens.Add(new Token { Kind = TokenKind.Comma, Text = "," });
                i++;
            }
            else if (c == '\'' || c == '"')
            {
                char quote = c;
                StringBuilder sb = new StringBuilder();
                i++;
                bool closed = false;
                while (i < text.Length)
                {
                    if (text[i] == quote)
                    {
                        if (i + 1 < text.Length && text[i + 1] == quote)
                        {
                            sb.Append(quote);
                            i += 2;
                            continue;
                        }
                        i++;
                        closed = true;
                        break;
                    }
                    sb.Append(text[i]);
                    i++;
                }
                if (!closed)
                {
                    throw new FormatException("unterminated string");
                }
                tokens.Add(new Token { Kind = TokenKind.String, Text = sb.ToString(), Value = sb.ToString() });
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
            {
                int start = i;
                // Only digits and dots are scanned, so an exponent such as 1e3 splits into the
                // number 1 and an identifier e3, and the filter is then rejected as unexpected
                // text. SQL reads 1e3 as a single numeric literal.
                while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                {
                    i++;
                }
                string number = text.Substring(start, i - start);
                double value;
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    throw new FormatException("bad number '" + number + "'");
                }
                tokens.Add(new Token { Kind = TokenKind.Number, Text = number, Value = value });
            }
            else if (char.IsLetter(c) || c == '_')
            {
                int start = i;
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                {
                    i++;
                }
                string word = text.Substring(start, i - start);
                tokens.Add(new Token { Kind = TokenKind.Identifier, Text = word });
            }
            else
            {
                string op = null;
                if (i + 1 < text.Length)
                {
                    string two = text.Substring(i, 2);
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "==")
                    {
                        op = two;
                    }
                }
                if (op == null && (c == '=' || c == '<' || c == '>' || c == '-' || c == '+'))
                {
                    op = c.ToString();
                }
                if (op == null)
                {
                    throw new FormatException("unexpected character '" + c + "'");
                }
                tokens.Add(new Token { Kind = TokenKind.Operator, Text = op });
                i += op.Length;
            }
        }
        tokens.Add(new Token { Kind = TokenKind.End, Text = "end of filter" });
        return tokens;
    }
}
