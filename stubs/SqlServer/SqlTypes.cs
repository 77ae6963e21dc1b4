// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// T-SQL data types, type inference helpers and value conversions. Values are kept in the form
// SQLite stores them: long (integers, bit, whole decimals), double (decimals with a scale, float),
// string (text, dates as "yyyy-MM-dd HH:mm:ss.fff") or null.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub;

enum TK { Int, BigInt, Bit, Decimal, Float, Char, VarChar, NVarChar, DateTime, Date }

/// <summary>An error that goes back to the client as an ERROR token.</summary>
sealed class TsqlError : Exception
{
    public readonly int Number; public readonly byte Class; public readonly byte State;
    public TsqlError(int number, string message, byte cls = 16, byte state = 1) : base(message)
    { Number = number; Class = cls; State = state; }
}

sealed class SqlType
{
    public readonly TK Kind;
    public readonly int Length;      // characters; -1 = max
    public readonly int Precision, Scale;
    public SqlType(TK kind, int length = 0, int precision = 0, int scale = 0)
    { Kind = kind; Length = length; Precision = precision; Scale = scale; }

    public static readonly SqlType Int = new(TK.Int), BigInt = new(TK.BigInt), Bit = new(TK.Bit), Float = new(TK.Float),
        DateTime = new(TK.DateTime), Date = new(TK.Date), Identity = new(TK.Decimal, 0, 38, 0);
    public static SqlType VarChar(int n) => new(TK.VarChar, n);
    public static SqlType NVarChar(int n) => new(TK.NVarChar, n);
    public static SqlType Dec(int p, int s) => new(TK.Decimal, 0, Math.Clamp(p, 1, 38), Math.Clamp(s, 0, Math.Clamp(p, 1, 38)));

    public bool IsString => Kind is TK.Char or TK.VarChar or TK.NVarChar;
    public bool IsUnicode => Kind is TK.NVarChar;
    public bool IsInteger => Kind is TK.Int or TK.BigInt;
    public bool IsExact => IsInteger || Kind is TK.Bit or TK.Decimal;
    public bool IsNumeric => IsExact || Kind is TK.Float;
    public bool IsDate => Kind is TK.DateTime or TK.Date;
    public bool IsMax => Length < 0;

    /// <summary>Declared type of the SQLite column: sets the affinity only.</summary>
    public string SqliteDecl => IsInteger || Kind == TK.Bit || Kind == TK.Decimal && Scale == 0 ? "INTEGER" : IsNumeric ? "REAL"
        : IsString ? "TEXT COLLATE TSQL" : "TEXT";

    public override string ToString()
    {
        string n = Kind.ToString().ToLowerInvariant();
        if (Kind == TK.Decimal) return $"decimal({Precision},{Scale})";
        if (IsString) return Length < 0 ? n + "(max)" : $"{n}({Length})";
        return n;
    }

    /// <summary>Decimal precision and scale of any exact numeric type.</summary>
    public (int p, int s) DecimalShape => Kind switch
    {
        TK.Decimal => (Precision, Scale), TK.Int => (10, 0), TK.BigInt => (19, 0), TK.Bit => (1, 0), _ => (38, 10)
    };

    /// <summary>SQL Server's data type precedence (higher wins in CASE, comparisons).</summary>
    public int Rank => Kind switch
    {
        TK.DateTime => 29, TK.Date => 27, TK.Float => 25, TK.Decimal => 23, TK.BigInt => 20, TK.Int => 19, TK.Bit => 16,
        TK.NVarChar => 11, TK.VarChar => 9, TK.Char => 8, _ => 0
    };

    public static SqlType Higher(SqlType a, SqlType b)
    {
        if (a == null) return b; if (b == null) return a;
        if (a.IsString && b.IsString)
        {
            var kind = a.IsUnicode || b.IsUnicode ? TK.NVarChar : TK.VarChar;
            int len = a.Length < 0 || b.Length < 0 ? -1 : Math.Max(a.Length, b.Length);
            return new SqlType(kind, len);
        }
        if (a.Kind == TK.Decimal && b.IsExact || b.Kind == TK.Decimal && a.IsExact)
        {
            var (p1, s1) = a.DecimalShape; var (p2, s2) = b.DecimalShape;
            int s = Math.Max(s1, s2); return Dec(Math.Max(p1 - s1, p2 - s2) + s, s);
        }
        return a.Rank >= b.Rank ? a : b;
    }

    /// <summary>Result type of + - * / % on two typed numeric operands (strings are handled by the caller).</summary>
    public static SqlType Arith(BinaryExpressionType op, SqlType a, SqlType b)
    {
        if (a == null || b == null) return a ?? b;
        if (a.Kind is TK.Float || b.Kind is TK.Float) return Float;
        if (a.Kind == TK.Bit && b.Kind == TK.Bit) return Int;
        if (a.Kind != TK.Decimal && b.Kind != TK.Decimal)
        {
            return a.Rank >= b.Rank ? a : b;
        }
        var (p1, s1) = a.DecimalShape; var (p2, s2) = b.DecimalShape;
        int p, s;
        switch (op)
        {
            case BinaryExpressionType.Multiply: p = p1 + p2 + 1; s = s1 + s2; break;
            case BinaryExpressionType.Divide: s = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + s; break;
            default: s = Math.Max(s1, s2); p = Math.Max(p1 - s1, p2 - s2) + s + 1; break;
        }
        if (p > 38) { s = Math.Max(Math.Min(s, 6), s - (p - 38)); p = 38; }
        return Dec(p, s);
    }

    static readonly Dictionary<string, SqlType> parsed = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Parses a type spec such as "decimal(10,2)", "varchar(max)" or "int".</summary>
    public static SqlType Parse(string spec, bool castDefaults = false)
    {
        lock (parsed)
        {
            string key = (castDefaults ? "c:" : "d:") + spec;
            if (parsed.TryGetValue(key, out var t)) return t;
            string s = spec.Trim().Replace("[", "").Replace("]", "");
            int paren = s.IndexOf('(');
            string name = (paren < 0 ? s : s[..paren]).Trim();
            var args = new List<string>();
            if (paren >= 0) args.AddRange(s[(paren + 1)..s.LastIndexOf(')')].Split(',').Select(a => a.Trim()));
            t = Make(name, args, castDefaults);
            parsed[key] = t; return t;
        }
    }

    public static SqlType FromRef(DataTypeReference r, bool castDefaults = false)
    {
        if (r is not SqlDataTypeReference sr) throw new TsqlError(2715, "Column, parameter, or variable: cannot find data type " + r);
        return Make(sr.SqlDataTypeOption.ToString(), sr.Parameters.Select(p => p.LiteralType == LiteralType.Max ? "max" : p.Value).ToList(), castDefaults);
    }

    static SqlType Make(string name, List<string> args, bool castDefaults)
    {
        int A(int i, int def) => args.Count > i ? (args[i].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(args[i], CultureInfo.InvariantCulture)) : def;
        int defLen = castDefaults ? 30 : 1;
        switch (name.ToLowerInvariant())
        {
            case "int": return Int;
            case "bigint": return BigInt;
            case "bit": return Bit;
            case "decimal": return Dec(A(0, 18), A(1, 0));
            case "float": return Float;
            case "char": return new SqlType(TK.Char, A(0, defLen));
            case "varchar": return new SqlType(TK.VarChar, A(0, defLen));
            case "nvarchar": return new SqlType(TK.NVarChar, A(0, defLen));
            case "datetime": return DateTime;
            case "date": return Date;
            // Types SQL Server has but this list lacks, such as smallint, tinyint, numeric, money,
            // nchar, datetime2 or time, are refused with this error.
            default: throw new TsqlError(2715, $"Column, parameter, or variable: cannot find data type {name}.");
        }
    }
}

/// <summary>Conversions between client values, stored values and T-SQL types.</summary>
static class Conv
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static readonly Encoding Ansi;
    static Conv()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Ansi = Encoding.GetEncoding(1252);
    }
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    /// <summary>
    /// Full milliseconds are kept, whereas SQL Server's datetime rounds them to steps of .000, .003
    /// and .007 seconds.
    /// </summary>
    public static string DateStr(DateTime d) => d.ToString(DateFormat, Inv);

    static TsqlError Fail(object v, SqlType to, SqlType from) =>
        new(245, $"Conversion failed when converting the {(from ?? (v is string ? SqlType.VarChar(1) : SqlType.Int)).Kind.ToString().ToLowerInvariant()} value '{Convert.ToString(v, Inv)}' to data type {to.Kind.ToString().ToLowerInvariant()}.");

    /// <summary>Converts a stored value to the stored form of type <paramref name="to"/> (CAST semantics).</summary>
    public static object To(object v, SqlType to, int style = -1, SqlType from = null)
    {
        if (v is null or DBNull) return null;
        if (to == null) return v;
        switch (to.Kind)
        {
            case TK.Bit:
                // A string such as 'true' or 'false' fails here with error 245, whereas SQL Server
                // turns those two strings into 1 and 0.
                return ToDouble(v, to, from) != 0 ? 1L : 0L;
            case TK.Int: case TK.BigInt:
            {
                long l;
                if (v is long lv) l = lv;
                else if (v is string s && long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out var ls)) l = ls;
                else if (v is string e && e.Trim().Length == 0) l = 0;
                else if (v is string) throw Fail(v, to, from);
                else
                {
                    double d = ToDouble(v, to, from);
                    if (double.IsNaN(d) || Math.Abs(d) > 9.2e18) throw Overflow(to);
                    l = (long)Math.Truncate(d);
                }
                if (to.Kind == TK.Int && l is < int.MinValue or > int.MaxValue) throw Overflow(to);
                return l;
            }
            case TK.Decimal:
            {
                // Whole decimals (scale 0) stay long: a double holds them exactly only up to 2^53.
                long? whole = to.Scale != 0 ? null : v is long lw ? lw
                    : v is string ws && decimal.TryParse(ws.Trim(), NumberStyles.Float, Inv, out var m) && Math.Abs(m) < long.MaxValue
                        ? (long)Math.Round(m, MidpointRounding.AwayFromZero) : null;
                if (whole != null)
                {
                    if (to.Precision < 19 && Math.Abs((decimal)whole) >= (decimal)Math.Pow(10, to.Precision)) throw Overflow(to);
                    return whole.Value;
                }
                double d = ToDouble(v, to, from);
                // Decimals with a scale are held as doubles, so digits beyond about 15 significant
                // ones are lost, unlike SQL Server's exact decimal arithmetic.
                d = Math.Round(d, Math.Min(to.Scale, 15), MidpointRounding.AwayFromZero);
                if (Math.Abs(d) >= Math.Pow(10, to.Precision - to.Scale)) throw Overflow(to);
                return to.Scale == 0 && Math.Abs(d) < 9e18 ? (long)d : d;
            }
            case TK.Float: return ToDouble(v, to, from);
            case TK.Char: case TK.VarChar: case TK.NVarChar:
            {
                string s = ToText(v, from, style);
                // Too-long text is cut for every source type; SQL Server instead gives '*' when an
                // int does not fit a char or varchar length, and an overflow error for decimals.
                if (to.Length > 0 && s.Length > to.Length) s = s[..to.Length];
                if (to.Kind is TK.Char && to.Length > 0 && s.Length < to.Length) s = s.PadRight(to.Length);
                if (!to.IsUnicode) s = Ansi.GetString(Ansi.GetBytes(s));
                return s;
            }
            case TK.DateTime: case TK.Date:
            {
                DateTime d = ToDate(v);
                if (to.Kind == TK.Date) d = d.Date;
                return DateStr(d);
            }
        }
        return v;
    }

    static TsqlError Overflow(SqlType t) => new(8115, $"Arithmetic overflow error converting expression to data type {t.Kind.ToString().ToLowerInvariant()}.");

    public static double ToDouble(object v, SqlType to = null, SqlType from = null)
    {
        switch (v)
        {
            case long l: return l;
            case double d: return d;
            case string s:
                s = s.Trim();
                if (double.TryParse(s, NumberStyles.Float, Inv, out var r)) return r;
                if (s.Length == 0 && to != null && to.Kind is TK.Float) return 0;
                if (to == null || to.Kind is TK.Float) throw new TsqlError(8114, $"Error converting data type varchar to float.");
                if (to.Kind == TK.Decimal) throw new TsqlError(8114, "Error converting data type varchar to numeric.");
                throw Fail(v, to, from);
            default: return Convert.ToDouble(v, Inv);
        }
    }

    /// <summary>Text form of a stored value, as CAST/CONVERT to varchar writes it.</summary>
    public static string ToText(object v, SqlType from, int style = -1)
    {
        switch (v)
        {
            case string s:
                if (from != null && from.IsDate) return FormatDate(ToDate(s), from, style);
                return s;
            case long l:
                if (from != null && from.Kind is TK.Decimal && from.Scale > 0) return ToText((double)l, from, style);
                return l.ToString(Inv);
            case double d:
                if (from != null && from.Kind == TK.Decimal) return d.ToString("F" + from.Scale, Inv);
                if (from != null && from.IsInteger) return ((long)d).ToString(Inv);
                // Without a source type, the round-trip form is written, for example
                // 0.3333333333333333, where SQL Server's default float conversion keeps six
                // digits, giving 0.333333.
                return d.ToString("R", Inv);
            default: return Convert.ToString(v, Inv);
        }
    }

    static readonly string[] dateFormats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd" };

    public static DateTime ToDate(object v)
    {
        // SQL Server converts numbers to datetime as days from 1900-01-01, but here any non-string
        // value raises this error.
        if (v is not string s) throw new TsqlError(40000, "The SQL Server stand-in does not support converting numbers to datetime.");
        if (s.Trim().Length == 0) return new DateTime(1900, 1, 1);
        // Only these five layouts parse, so forms SQL Server also reads, such as ISO 8601 with a T
        // or 'Jan 1 2020', raise error 241 here.
        if (DateTime.TryParseExact(s, dateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
    }

    public static string FormatDate(DateTime d, SqlType from, int style)
    {
        // Only styles 103 and 120 are honoured; other styles fall through to the default layout,
        // while SQL Server supports many more styles and rejects unknown ones.
        string f = style switch { 103 => "dd/MM/yyyy", 120 => "yyyy-MM-dd HH:mm:ss", _ => null };
        if (f != null) return d.ToString(f, Inv);
        if (from?.Kind == TK.Date) return d.ToString("yyyy-MM-dd", Inv);
        string h = (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(Inv).PadLeft(2);
        return d.ToString("MMM ", Inv) + d.Day.ToString(Inv).PadLeft(2) + d.ToString(" yyyy ", Inv) + h + d.ToString(":mm", Inv) + (d.Hour < 12 ? "AM" : "PM");
    }

    /// <summary>Type of a stored value when nothing else tells it.</summary>
    public static SqlType TypeOfValue(object v) => v switch
    {
        long l => l is >= int.MinValue and <= int.MaxValue ? SqlType.Int : SqlType.BigInt,
        double => SqlType.Float,
        string s => SqlType.NVarChar(Math.Max(1, s.Length)),
        _ => null
    };
}
