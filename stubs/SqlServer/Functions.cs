// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// T-SQL built-in functions, implemented in C# and registered on the SQLite connection under
// names that start with "t" (tconvert, tdateadd, ...), plus the case-insensitive TSQL collation.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    [ThreadStatic] public static TsqlError Pending;   // error thrown inside a function, rethrown after SQLite fails

    /// <summary>String comparison as SQL Server's default collation does it: case-insensitive, trailing spaces ignored.</summary>
    public static int Collate(string a, string b) =>
        string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);

    public static void Register(SqliteConnection c, Engine engine)
    {
        c.CreateCollation("TSQL", Collate);
        void F(string name, Func<object[], object> f, bool det = true) =>
            c.CreateFunction<object>(name, args =>
            {
                for (int i = 0; i < args.Length; i++) if (args[i] is DBNull) args[i] = null;
                try { return f(args) ?? DBNull.Value; }
                catch (TsqlError e) { Pending = e; throw; }
                catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException or ArgumentException)
                { Pending = new TsqlError(8114, e.Message); throw; }
            }, det);

        F("tgetdate", _ => Conv.DateStr(DateTime.Now), false);
        F("tgetutcdate", _ => Conv.DateStr(DateTime.UtcNow), false);
        F("tnewid", _ => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
        F("trand", _ => Random.Shared.NextDouble(), false);
        F("tconvert", a =>
        {
            var to = SqlType.Parse((string)a[1], castDefaults: true);
            var from = a[3] is string s && s.Length > 0 ? SqlType.Parse(s) : null;
            int style = a[2] == null ? -1 : (int)Conv.ToDouble(a[2]);
            if (a.Length > 4 && a[4] is long l && l == 1)
                try { return Conv.To(a[0], to, style, from); } catch (TsqlError) { return null; }
            return Conv.To(a[0], to, style, from);
        });
        F("tdiv", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            if (a[0] is long x && a[1] is long y)
            {
                if (y == 0) throw DivZero();
                return x / y;
            }
            double d = Conv.ToDouble(a[1]);
            if (d == 0) throw DivZero();
            return Conv.ToDouble(a[0]) / d;
        });
        F("tmod", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            if (a[0] is long x && a[1] is long y) { if (y == 0) throw DivZero(); return x % y; }
            double d = Conv.ToDouble(a[1]); if (d == 0) throw DivZero();
            return Conv.ToDouble(a[0]) % d;
        });
        F("tdateadd", a =>
        {
            if (a[1] == null || a[2] == null) return null;
            var d = Conv.ToDate(a[2]); double n = Math.Truncate(Conv.ToDouble(a[1]));
            return Conv.DateStr(Part((string)a[0]) switch
            {
                "year" => d.AddYears((int)n), "quarter" => d.AddMonths(3 * (int)n), "month" => d.AddMonths((int)n),
                "day" or "dayofyear" or "weekday" => d.AddDays(n), "week" => d.AddDays(7 * n), "hour" => d.AddHours(n),
                "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n), "millisecond" => d.AddMilliseconds(n),
                _ => throw BadPart((string)a[0], "dateadd")
            });
        });
        F("tdatediff", a =>
        {
            if (a[1] == null || a[2] == null) return null;
            DateTime x = Conv.ToDate(a[1]), y = Conv.ToDate(a[2]);
            static long Trunc(DateTime d, long unit) => d.Ticks / unit;
            return Part((string)a[0]) switch
            {
                "year" => (long)(y.Year - x.Year),
                "quarter" => (y.Year * 4 + (y.Month - 1) / 3) - (long)(x.Year * 4 + (x.Month - 1) / 3),
                "month" => (y.Year * 12 + y.Month) - (long)(x.Year * 12 + x.Month),
                "day" or "dayofyear" or "weekday" => (long)(y.Date - x.Date).TotalDays,
                "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
                "hour" => Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour),
                "minute" => Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute),
                "second" => Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond),
                "millisecond" => Trunc(y, TimeSpan.TicksPerMillisecond) - Trunc(x, TimeSpan.TicksPerMillisecond),
                _ => throw BadPart((string)a[0], "datediff")
            };
        });
        F("tdatepart", a => a[1] == null ? null : DatePart((string)a[0], Conv.ToDate(a[1])));
        F("tdatename", a =>
        {
            if (a[1] == null) return null;
            var d = Conv.ToDate(a[1]);
            return Part((string)a[0]) switch
            {
                "month" => d.ToString("MMMM", Inv), "weekday" => d.ToString("dddd", Inv),
                _ => Convert.ToString(DatePart((string)a[0], d), Inv)
            };
        });
        F("teomonth", a =>
        {
            if (a[0] == null) return null;
            var d = Conv.ToDate(a[0]).AddMonths(a.Length > 1 && a[1] != null ? (int)Conv.ToDouble(a[1]) : 0);
            return Conv.DateStr(new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)));
        });
        F("tdatefromparts", a => a.Any(x => x == null) ? null : Conv.DateStr(new DateTime((int)Conv.ToDouble(a[0]), (int)Conv.ToDouble(a[1]), (int)Conv.ToDouble(a[2]))));
        F("tisdate", a => { try { if (a[0] is not string) return 0L; Conv.ToDate(a[0]); return 1L; } catch (TsqlError) { return 0L; } });
        F("tisnumeric", a => a[0] is long or double ? 1L : a[0] is string s && double.TryParse(s.Trim(), NumberStyles.Any, Inv, out _) ? 1L : 0L);

        F("tlen", a => a[0] == null ? null : (long)Str(a[0]).TrimEnd(' ').Length);
        F("tdatalength", a => a[0] switch { null => null, byte[] b => (long)b.Length, string s => (long)(a.Length > 1 && a[1] is long u && u == 1 ? s.Length * 2 : Conv.Ansi.GetByteCount(s)), long => 8L, _ => 8L });
        F("tleft", a => a[0] == null || a[1] == null ? null : Left(Str(a[0]), (int)Conv.ToDouble(a[1])));
        F("tright", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string s = Str(a[0]); int n = (int)Conv.ToDouble(a[1]);
            if (n < 0) throw new TsqlError(536, "Invalid length parameter passed to the right function.");
            return n >= s.Length ? s : s[^n..];
        });
        F("tsubstring", a =>
        {
            if (a[0] == null || a[1] == null || a[2] == null) return null;
            long start = (long)Conv.ToDouble(a[1]), len = (long)Conv.ToDouble(a[2]);
            if (len < 0) throw new TsqlError(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
            long from = Math.Max(start, 1), to = Math.Min(start + len, int.MaxValue);
            if (a[0] is byte[] bytes)
                return to <= from || from > bytes.Length ? Array.Empty<byte>() : bytes[(int)(from - 1)..(int)Math.Min(to - 1, bytes.Length)];
            string s = Str(a[0]);
            if (to <= from || from > s.Length) return "";
            return s.Substring((int)from - 1, (int)(Math.Min(to - 1, s.Length) - from + 1));
        });
        F("treplace", a => a[0] == null || a[1] == null || a[2] == null ? null
            : Str(a[1]).Length == 0 ? Str(a[0]) : Str(a[0]).Replace(Str(a[1]), Str(a[2]), StringComparison.OrdinalIgnoreCase));
        F("tcharindex", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string find = Str(a[0]), s = Str(a[1]);
            int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)Conv.ToDouble(a[2])) : 1;
            if (find.Length == 0 || start > s.Length) return 0L;
            return (long)(s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        });
        F("tpatindex", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string p = Str(a[0]);
            var m = LikeRegex(p.Trim('%'), null, anchored: false).Match(Str(a[1]));
            return m.Success && (p.StartsWith('%') || m.Index == 0) ? (long)(m.Index + 1) : 0L;
        });
        F("tupper", a => a[0] == null ? null : Str(a[0]).ToUpperInvariant());
        F("tlower", a => a[0] == null ? null : Str(a[0]).ToLowerInvariant());
        F("treplicate", a => a[0] == null || a[1] == null ? null : string.Concat(Enumerable.Repeat(Str(a[0]), Math.Max(0, (int)Conv.ToDouble(a[1])))));
        F("tspace", a => a[0] == null ? null : new string(' ', Math.Max(0, (int)Conv.ToDouble(a[0]))));
        F("treverse", a => a[0] == null ? null : new string(Str(a[0]).Reverse().ToArray()));
        F("tstuff", a =>
        {
            if (a[0] == null || a[1] == null || a[2] == null) return null;
            string s = Str(a[0]); int start = (int)Conv.ToDouble(a[1]), len = (int)Conv.ToDouble(a[2]);
            if (start < 1 || start > s.Length || len < 0) return null;
            return s[..(start - 1)] + (a[3] == null ? "" : Str(a[3])) + s[Math.Min(s.Length, start - 1 + len)..];
        });
        F("tconcat", a => string.Concat(a.Select(x => x == null ? "" : Str(x))));
        F("tformat", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string fmt = Str(a[1]);
            if (a[0] is string s) return Conv.ToDate(s).ToString(fmt, Inv);
            return Conv.ToDouble(a[0]).ToString(fmt, Inv);
        });
        F("tstr", a =>
        {
            if (a[0] == null) return null;
            int len = a.Length > 1 && a[1] != null ? (int)Conv.ToDouble(a[1]) : 10, dec = a.Length > 2 && a[2] != null ? (int)Conv.ToDouble(a[2]) : 0;
            string s = Math.Round(Conv.ToDouble(a[0]), dec, MidpointRounding.AwayFromZero).ToString("F" + dec, Inv);
            return s.Length > len ? new string('*', len) : s.PadLeft(len);
        });
        F("tlike", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string v = a[0] is string s ? s : Conv.ToText(a[0], null);
            var re = LikeRegex(Str(a[1]), a.Length > 2 ? (string)a[2] : null, anchored: true);
            return re.IsMatch(v) || re.IsMatch(v.TrimEnd(' ')) ? 1L : 0L;
        });
        F("tceiling", a => a[0] switch { null => null, long l => l, var x => Math.Ceiling(Conv.ToDouble(x)) });
        F("tfloor", a => a[0] switch { null => null, long l => l, var x => Math.Floor(Conv.ToDouble(x)) });
        F("tround", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            int n = (int)Conv.ToDouble(a[1]); bool trunc = a.Length > 2 && a[2] != null && Conv.ToDouble(a[2]) != 0;
            double x = Conv.ToDouble(a[0]), f = Math.Pow(10, n);
            double r = trunc ? Math.Truncate(x * f) / f : n >= 0 ? Math.Round(x, Math.Min(n, 15), MidpointRounding.AwayFromZero) : Math.Round(x * f, MidpointRounding.AwayFromZero) / f;
            return a[0] is long ? (object)(long)r : r;
        });
        F("tpower", a => a[0] == null || a[1] == null ? null : a[0] is long b && a[1] is long e && e >= 0 ? (object)(long)Math.Pow(b, e) : Math.Pow(Conv.ToDouble(a[0]), Conv.ToDouble(a[1])));
        F("tsqrt", a => a[0] == null ? null : Math.Sqrt(Conv.ToDouble(a[0])));
        F("tsquare", a => a[0] == null ? null : Math.Pow(Conv.ToDouble(a[0]), 2));
        F("tlog", a => a[0] == null ? null : a.Length > 1 && a[1] != null ? Math.Log(Conv.ToDouble(a[0]), Conv.ToDouble(a[1])) : Math.Log(Conv.ToDouble(a[0])));
        F("tlog10", a => a[0] == null ? null : Math.Log10(Conv.ToDouble(a[0])));
        F("texp", a => a[0] == null ? null : Math.Exp(Conv.ToDouble(a[0])));
        F("tsign", a => a[0] switch { null => null, long l => (long)Math.Sign(l), var x => (double)Math.Sign(Conv.ToDouble(x)) });
        F("tgetvar", a => engine.GetVar((string)a[0]), false);
        F("tsetvar", a => engine.SetVar((string)a[0], a[1], (string)a[2]), false);
        F("tudf", a => engine.CallFunctionFromSql((string)a[0], a.Skip(1).ToArray()), false);
        F("tobject_id", a => a[0] == null ? null : engine.ObjectId(Str(a[0])), false);
    }

    static string Str(object o) => o as string ?? Conv.ToText(o, null);
    static string Left(string s, int n)
    {
        if (n < 0) throw new TsqlError(536, "Invalid length parameter passed to the left function.");
        return n >= s.Length ? s : s[..n];
    }
    static TsqlError DivZero() => new(8134, "Divide by zero error encountered.");
    static TsqlError BadPart(string p, string fn) => new(155, $"'{p}' is not a recognized {fn} option.");

    public static string Part(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year", "quarter" or "qq" or "q" => "quarter", "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear", "day" or "dd" or "d" => "day", "week" or "wk" or "ww" => "week",
        "weekday" or "dw" or "w" => "weekday", "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second", "millisecond" or "ms" => "millisecond", "iso_week" or "isowk" or "isoww" => "iso_week",
        var x => x
    };

    static object DatePart(string part, DateTime d) => Part(part) switch
    {
        "year" => (long)d.Year, "quarter" => (long)((d.Month - 1) / 3 + 1), "month" => (long)d.Month,
        "dayofyear" => (long)d.DayOfYear, "day" => (long)d.Day, "weekday" => (long)d.DayOfWeek + 1,
        "week" => (long)((d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1),
        "iso_week" => (long)ISOWeek.GetWeekOfYear(d),
        "hour" => (long)d.Hour, "minute" => (long)d.Minute, "second" => (long)d.Second, "millisecond" => (long)d.Millisecond,
        _ => throw BadPart(part, "datepart")
    };

    static readonly Dictionary<string, Regex> likeCache = new();

    /// <summary>Turns a T-SQL LIKE pattern (%, _, [a-z], [^x], ESCAPE) into a case-insensitive regex.</summary>
    public static Regex LikeRegex(string pattern, string escape, bool anchored)
    {
        string key = (anchored ? "a" : "u") + (escape ?? "") + "\0" + pattern;
        lock (likeCache)
        {
            if (likeCache.TryGetValue(key, out var cached)) return cached;
            var sb = new StringBuilder(anchored ? "^" : "");
            char? esc = string.IsNullOrEmpty(escape) ? null : escape[0];
            for (int i = 0; i < pattern.Length; i++)
            {
                char ch = pattern[i];
                if (esc == ch && i + 1 < pattern.Length) { sb.Append(Regex.Escape(pattern[++i].ToString())); continue; }
                switch (ch)
                {
                    case '%': sb.Append(".*"); break;
                    case '_': sb.Append('.'); break;
                    case '[':
                    {
                        int end = pattern.IndexOf(']', i + 1);
                        if (end < 0) { sb.Append(@"\["); break; }
                        string body = pattern[(i + 1)..end];
                        bool neg = body.StartsWith('^'); if (neg) body = body[1..];
                        sb.Append('[').Append(neg ? "^" : "").Append(body.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
                        i = end; break;
                    }
                    default: sb.Append(Regex.Escape(ch.ToString())); break;
                }
            }
            if (anchored) sb.Append('$');
            var re = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            likeCache[key] = re; return re;
        }
    }
}
