// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// T-SQL data types, type inference helpers and value conversions. Values are kept in the form
// SQLite stores them: long (integers, bit), double (decimal, money, float), string (text, dates as
// "yyyy-MM-dd HH:mm:ss.fff", GUIDs), byte[] (binary) or null.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub;

enum TK { Int, BigInt, SmallInt, TinyInt, Bit, Decimal, Money, SmallMoney, Float, Real,
          Char, VarChar, Text, NChar, NVarChar, NText, DateTime, SmallDateTime, Date, DateTime2, Time,
          Binary, VarBinary, Image, Guid }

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
    public readonly int Length;      // characters or bytes; -1 = max
    public readonly int Precision, Scale;
    public SqlType(TK kind, int length = 0, int precision = 0, int scale = 0)
    { Kind = kind; Length = length; Precision = precision; Scale = scale; }

    public static readonly SqlType Int = new(TK.Int), BigInt = new(TK.BigInt), SmallInt = new(TK.SmallInt),
        TinyInt = new(TK.TinyInt), Bit = new(TK.Bit), Float = new(TK.Float), Real = new(TK.Real),
        Money = new(TK.Money), DateTime = new(TK.DateTime), Date = new(TK.Date), Guid = new(TK.Guid),
        NVarCharMax = new(TK.NVarChar, -1), VarBinaryMax = new(TK.VarBinary, -1), Identity = new(TK.Decimal, 0, 38, 0);
    public static SqlType VarChar(int n) => new(TK.VarChar, n);
    public static SqlType NVarChar(int n) => new(TK.NVarChar, n);
    public static SqlType Dec(int p, int s) => new(TK.Decimal, 0, Math.Clamp(p, 1, 38), Math.Clamp(s, 0, Math.Clamp(p, 1, 38)));

    public bool IsString => Kind is TK.Char or TK.VarChar or TK.Text or TK.NChar or TK.NVarChar or TK.NText;
    public bool IsUnicode => Kind is TK.NChar or TK.NVarChar or TK.NText;
    public bool IsInteger => Kind is TK.Int or TK.BigInt or TK.SmallInt or TK.TinyInt;
    public bool IsExact => IsInteger || Kind is TK.Bit or TK.Decimal or TK.Money or TK.SmallMoney;
    public bool IsNumeric => IsExact || Kind is TK.Float or TK.Real;
    public bool IsDate => Kind is TK.DateTime or TK.SmallDateTime or TK.Date or TK.DateTime2 or TK.Time;
    public bool IsBinary => Kind is TK.Binary or TK.VarBinary or TK.Image;
    public bool IsMax => Length < 0 || Kind is TK.Text or TK.NText or TK.Image;

    /// <summary>Declared type of the SQLite column: sets the affinity only.</summary>
    public string SqliteDecl => IsInteger || Kind == TK.Bit ? "INTEGER" : IsNumeric ? "REAL"
        : IsBinary ? "BLOB" : IsString ? "TEXT COLLATE TSQL" : "TEXT";

    public override string ToString()
    {
        string n = Kind.ToString().ToLowerInvariant();
        if (Kind == TK.Guid) return "uniqueidentifier";
        if (Kind == TK.Decimal) return $"decimal({Precision},{Scale})";
        if (Kind is TK.Char or TK.VarChar or TK.NChar or TK.NVarChar or TK.Binary or TK.VarBinary)
            return Length < 0 ? n + "(max)" : $"{n}({Length})";
        return n;
    }

    /// <summary>Decimal precision and scale of any exact numeric type.</summary>
    public (int p, int s) DecimalShape => Kind switch
    {
        TK.Decimal => (Precision, Scale), TK.TinyInt => (3, 0), TK.SmallInt => (5, 0), TK.Int => (10, 0),
        TK.BigInt => (19, 0), TK.Bit => (1, 0), TK.Money => (19, 4), TK.SmallMoney => (10, 4), _ => (38, 10)
    };

    /// <summary>SQL Server's data type precedence (higher wins in CASE, COALESCE, UNION, comparisons).</summary>
    public int Rank => Kind switch
    {
        TK.DateTime2 => 30, TK.DateTime => 29, TK.SmallDateTime => 28, TK.Date => 27, TK.Time => 26,
        TK.Float => 25, TK.Real => 24, TK.Decimal => 23, TK.Money => 22, TK.SmallMoney => 21,
        TK.BigInt => 20, TK.Int => 19, TK.SmallInt => 18, TK.TinyInt => 17, TK.Bit => 16,
        TK.NText => 15, TK.Text => 14, TK.Image => 13, TK.Guid => 12, TK.NVarChar => 11, TK.NChar => 10,
        TK.VarChar => 9, TK.Char => 8, TK.VarBinary => 7, TK.Binary => 6, _ => 0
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

    /// <summary>Result type of + - * / % on two typed operands (strings are handled by the caller).</summary>
    public static SqlType Arith(BinaryExpressionType op, SqlType a, SqlType b)
    {
        if (a == null || b == null) return a ?? b;
        if (a.IsDate) return a; if (b.IsDate) return b;
        if (a.Kind is TK.Float or TK.Real || b.Kind is TK.Float or TK.Real) return Float;
        if (a.Kind is TK.Money or TK.SmallMoney || b.Kind is TK.Money or TK.SmallMoney)
            return a.Kind == TK.Decimal || b.Kind == TK.Decimal ? Dec(38, 4) : Money;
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
        switch (r)
        {
            case SqlDataTypeReference sr:
                return Make(sr.SqlDataTypeOption.ToString(), sr.Parameters.Select(p => p.LiteralType == LiteralType.Max ? "max" : p.Value).ToList(), castDefaults);
            case UserDataTypeReference ur:
                return Make(ur.Name.BaseIdentifier.Value, ur.Parameters.Select(p => p.LiteralType == LiteralType.Max ? "max" : p.Value).ToList(), castDefaults);
            case XmlDataTypeReference: return NVarCharMax;
            default: throw new TsqlError(2715, "Column, parameter, or variable: cannot find data type " + r);
        }
    }

    static SqlType Make(string name, List<string> args, bool castDefaults)
    {
        int A(int i, int def) => args.Count > i ? (args[i].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(args[i], CultureInfo.InvariantCulture)) : def;
        int defLen = castDefaults ? 30 : 1;
        switch (name.ToLowerInvariant())
        {
            case "int": case "integer": return Int;
            case "bigint": return BigInt;
            case "smallint": return SmallInt;
            case "tinyint": return TinyInt;
            case "bit": return Bit;
            case "decimal": case "numeric": case "dec": return Dec(A(0, 18), A(1, 0));
            case "money": return Money;
            case "smallmoney": return new SqlType(TK.SmallMoney);
            case "float": return A(0, 53) <= 24 ? Real : Float;
            case "real": return Real;
            case "char": case "character": return new SqlType(TK.Char, A(0, defLen));
            case "varchar": return new SqlType(TK.VarChar, A(0, defLen));
            case "nchar": return new SqlType(TK.NChar, A(0, defLen));
            case "nvarchar": case "sql_variant": return new SqlType(TK.NVarChar, name.Equals("sql_variant", StringComparison.OrdinalIgnoreCase) ? -1 : A(0, defLen));
            case "sysname": return NVarChar(128);
            case "text": return new SqlType(TK.Text, -1);
            case "ntext": case "xml": return new SqlType(TK.NText, -1);
            case "datetime": return DateTime;
            case "smalldatetime": return new SqlType(TK.SmallDateTime);
            case "date": return Date;
            case "datetime2": case "datetimeoffset": return new SqlType(TK.DateTime2);
            case "time": return new SqlType(TK.Time);
            case "binary": return new SqlType(TK.Binary, A(0, defLen));
            case "varbinary": return new SqlType(TK.VarBinary, A(0, defLen));
            case "image": case "timestamp": case "rowversion": return new SqlType(TK.Image, -1);
            case "uniqueidentifier": return Guid;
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
    public static string DateStr(DateTime d) => d.ToString(DateFormat, Inv);

    /// <summary>Any CLR value (from the TDS reader, from C#) to the stored form.</summary>
    public static object Store(object v) => v switch
    {
        null or DBNull => null,
        long or double or string or byte[] => v,
        int i => (long)i, short s => (long)s, byte b => (long)b, bool b => b ? 1L : 0L,
        decimal d => (double)d, float f => (double)f,
        DateTime d => DateStr(d), DateTimeOffset o => DateStr(o.DateTime), TimeSpan t => t.ToString(@"hh\:mm\:ss\.fff", Inv),
        Guid g => g.ToString("D").ToUpperInvariant(),
        _ => v.ToString()
    };

    static TsqlError Fail(object v, SqlType to, SqlType from) =>
        new(245, $"Conversion failed when converting the {(from ?? (v is string ? SqlType.VarChar(1) : SqlType.Int)).Kind.ToString().ToLowerInvariant()} value '{Show(v)}' to data type {to.Kind.ToString().ToLowerInvariant()}.");
    static string Show(object v) => v is byte[] b ? "0x" + Convert.ToHexString(b) : Convert.ToString(v, Inv);

    /// <summary>Converts a stored value to the stored form of type <paramref name="to"/> (CAST semantics).</summary>
    public static object To(object v, SqlType to, int style = -1, SqlType from = null)
    {
        if (v is null or DBNull) return null;
        if (to == null) return v;
        switch (to.Kind)
        {
            case TK.Bit:
                if (v is string bs)
                {
                    bs = bs.Trim();
                    if (bs.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                    if (bs.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                }
                return ToDouble(v, to, from) != 0 ? 1L : 0L;
            case TK.Int: case TK.BigInt: case TK.SmallInt: case TK.TinyInt:
            {
                long l;
                if (v is long lv) l = lv;
                else if (v is string s && long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out var ls)) l = ls;
                else if (v is string e && e.Trim().Length == 0) l = 0;
                else if (v is string) throw Fail(v, to, from);
                else if (v is byte[] by) { l = 0; foreach (var x in by) l = (l << 8) | x; }
                else
                {
                    double d = ToDouble(v, to, from);
                    if (double.IsNaN(d) || Math.Abs(d) > 9.2e18) throw Overflow(to);
                    l = (long)Math.Truncate(d);
                }
                bool ok = to.Kind switch
                {
                    TK.Int => l is >= int.MinValue and <= int.MaxValue, TK.SmallInt => l is >= short.MinValue and <= short.MaxValue,
                    TK.TinyInt => l is >= 0 and <= 255, _ => true
                };
                if (!ok) throw Overflow(to);
                return l;
            }
            case TK.Decimal: case TK.Money: case TK.SmallMoney:
            {
                double d = ToDouble(v, to, from);
                int scale = to.Kind == TK.Decimal ? to.Scale : 4;
                d = Math.Round(d, Math.Min(scale, 15), MidpointRounding.AwayFromZero);
                if (to.Kind == TK.Decimal && Math.Abs(d) >= Math.Pow(10, to.Precision - to.Scale)) throw Overflow(to);
                return d;
            }
            case TK.Float: return ToDouble(v, to, from);
            case TK.Real: return (double)(float)ToDouble(v, to, from);
            case TK.Char: case TK.VarChar: case TK.Text: case TK.NChar: case TK.NVarChar: case TK.NText:
            {
                string s = ToText(v, from, style);
                if (to.Length > 0 && s.Length > to.Length) s = s[..to.Length];
                if (to.Kind is TK.Char or TK.NChar && to.Length > 0 && s.Length < to.Length) s = s.PadRight(to.Length);
                if (!to.IsUnicode) s = Ansi.GetString(Ansi.GetBytes(s));
                return s;
            }
            case TK.DateTime: case TK.DateTime2: case TK.SmallDateTime: case TK.Date:
            {
                DateTime d = ToDate(v, style, from);
                if (to.Kind == TK.Date) d = d.Date;
                if (to.Kind == TK.SmallDateTime) d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0).AddMinutes(d.Second >= 30 ? 1 : 0);
                return DateStr(d);
            }
            case TK.Time: return ToDate(v, style, from).ToString("HH:mm:ss.fff", Inv);
            case TK.Binary: case TK.VarBinary: case TK.Image:
            {
                byte[] b = v switch
                {
                    byte[] x => x,
                    string s => from != null && from.IsUnicode ? Encoding.Unicode.GetBytes(s) : Ansi.GetBytes(s),
                    long l => IntBytes(l, from),
                    _ => BitConverter.GetBytes(ToDouble(v, to, from))
                };
                if (to.Length > 0 && b.Length > to.Length) b = b[..to.Length];
                if (to.Kind == TK.Binary && to.Length > 0 && b.Length < to.Length) Array.Resize(ref b, to.Length);
                return b;
            }
            case TK.Guid:
                if (v is byte[] gb && gb.Length == 16) return new Guid(gb).ToString("D").ToUpperInvariant();
                if (System.Guid.TryParse(Convert.ToString(v, Inv)?.Trim(), out var g)) return g.ToString("D").ToUpperInvariant();
                throw new TsqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
        }
        return v;
    }

    static byte[] IntBytes(long l, SqlType from)
    {
        int n = from?.Kind switch { TK.BigInt => 8, TK.SmallInt => 2, TK.TinyInt or TK.Bit => 1, _ => 4 };
        var b = new byte[n]; for (int i = n - 1; i >= 0; i--) { b[i] = (byte)l; l >>= 8; }
        return b;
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
                if (s.StartsWith('$')) s = s[1..];
                if (double.TryParse(s, NumberStyles.Float, Inv, out var r)) return r;
                if (s.Length == 0 && to != null && to.Kind is TK.Float or TK.Real or TK.Money) return 0;
                if (to == null || to.Kind is TK.Float or TK.Real) throw new TsqlError(8114, $"Error converting data type varchar to float.");
                if (to.Kind == TK.Decimal) throw new TsqlError(8114, "Error converting data type varchar to numeric.");
                throw Fail(v, to, from);
            case byte[] b: { long l = 0; foreach (var x in b) l = (l << 8) | x; return l; }
            default: return Convert.ToDouble(v, Inv);
        }
    }

    /// <summary>Text form of a stored value, as CAST/CONVERT to varchar writes it.</summary>
    public static string ToText(object v, SqlType from, int style = -1)
    {
        switch (v)
        {
            case string s:
                if (from != null && from.IsDate) return FormatDate(ToDate(s, -1, from), from, style);
                return s;
            case long l:
                if (from != null && from.Kind is TK.Decimal or TK.Money or TK.SmallMoney) return ToText((double)l, from, style);
                return l.ToString(Inv);
            case double d:
                if (from != null && from.Kind == TK.Decimal) return d.ToString("F" + from.Scale, Inv);
                if (from != null && from.Kind is TK.Money or TK.SmallMoney) return d.ToString(style == 1 ? "#,0.00" : "F2", Inv);
                if (from != null && from.IsInteger) return ((long)d).ToString(Inv);
                return d.ToString("R", Inv);
            case byte[] b: return from != null && from.IsUnicode ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
            default: return Convert.ToString(v, Inv);
        }
    }

    static readonly string[] dateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss",
        "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd HH:mm:ss.f", "yyyy-MM-dd HH:mm:ss.ff",
        "yyyy-MM-dd HH:mm:ss.ffff", "yyyy-MM-dd HH:mm:ss.fffff", "yyyy-MM-dd HH:mm:ss.ffffff", "yyyy-MM-dd HH:mm:ss.fffffff",
        "yyyy-MM-ddTHH:mm:ss.fffffff", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss.fff",
        "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "MM/dd/yyyy HH:mm",
        "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy.MM.dd", "MM-dd-yyyy", "MMM d yyyy h:mmtt", "MMM d yyyy", "d MMM yyyy",
        "MMM d, yyyy", "HH:mm:ss", "HH:mm:ss.fff", "HH:mm",
    };
    static readonly string[] dmyFormats = { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm:ss", "dd/MM/yy", "dd-MM-yyyy", "dd.MM.yyyy", "dd/MM/yyyy HH:mm" };

    public static DateTime ToDate(object v, int style = -1, SqlType from = null)
    {
        switch (v)
        {
            case string s:
            {
                string t = System.Text.RegularExpressions.Regex.Replace(s.Trim(), @"\s+", " ");
                if (t.Length == 0) return new DateTime(1900, 1, 1);
                if (style is 103 or 3 or 104 or 4 or 105 or 5 or 131 &&
                    DateTime.TryParseExact(t, dmyFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out var dd)) return dd;
                if (DateTime.TryParseExact(t, dateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var d))
                    return d.Year == 1 && d.Month == 1 && d.Day == 1 ? new DateTime(1900, 1, 1) + d.TimeOfDay : d;
                if (DateTime.TryParse(t, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
                throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
            }
            case long l: return new DateTime(1900, 1, 1).AddDays(l);
            case double x: return new DateTime(1900, 1, 1).AddDays(x);
            default: throw new TsqlError(529, $"Explicit conversion from data type {(v is byte[] ? "varbinary" : "unknown")} to datetime is not allowed.");
        }
    }

    public static string FormatDate(DateTime d, SqlType from, int style)
    {
        string f = style switch
        {
            1 => "MM/dd/yy", 101 => "MM/dd/yyyy", 2 => "yy.MM.dd", 102 => "yyyy.MM.dd", 3 => "dd/MM/yy", 103 => "dd/MM/yyyy",
            4 => "dd.MM.yy", 104 => "dd.MM.yyyy", 5 => "dd-MM-yy", 105 => "dd-MM-yyyy", 6 => "dd MMM yy", 106 => "dd MMM yyyy",
            7 => "MMM dd, yy", 107 => "MMM dd, yyyy", 8 or 108 or 24 => "HH:mm:ss", 10 => "MM-dd-yy", 110 => "MM-dd-yyyy",
            11 => "yy/MM/dd", 111 => "yyyy/MM/dd", 12 => "yyMMdd", 112 => "yyyyMMdd", 13 or 113 => "dd MMM yyyy HH:mm:ss:fff",
            14 or 114 => "HH:mm:ss:fff", 20 or 120 => "yyyy-MM-dd HH:mm:ss", 21 or 121 or 25 => "yyyy-MM-dd HH:mm:ss.fff",
            23 => "yyyy-MM-dd", 126 or 127 => "yyyy-MM-ddTHH:mm:ss.fff", _ => null
        };
        if (f != null) return d.ToString(f, Inv);
        if (from?.Kind == TK.Date) return d.ToString("yyyy-MM-dd", Inv);
        if (from?.Kind == TK.Time) return d.ToString("HH:mm:ss.fffffff", Inv);
        if (from?.Kind == TK.DateTime2) return d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv);
        string h = (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(Inv).PadLeft(2);
        if (style is 9 or 109)
            return d.ToString("MMM ", Inv) + d.Day.ToString(Inv).PadLeft(2) + d.ToString(" yyyy ", Inv) + h + d.ToString(":mm:ss:fff", Inv) + (d.Hour < 12 ? "AM" : "PM");
        return d.ToString("MMM ", Inv) + d.Day.ToString(Inv).PadLeft(2) + d.ToString(" yyyy ", Inv) + h + d.ToString(":mm", Inv) + (d.Hour < 12 ? "AM" : "PM");
    }

    /// <summary>Type of a stored value when nothing else tells it.</summary>
    public static SqlType TypeOfValue(object v) => v switch
    {
        long l => l is >= int.MinValue and <= int.MaxValue ? SqlType.Int : SqlType.BigInt,
        double => SqlType.Float,
        byte[] => SqlType.VarBinaryMax,
        string s => SqlType.NVarChar(Math.Max(1, s.Length)),
        _ => null
    };
}
