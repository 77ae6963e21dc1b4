// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// T-SQL built-in functions, implemented in C# and registered on the SQLite connection under
// names that start with "t" (tconvert, tdateadd, ...), plus the case-insensitive TSQL collation.
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

static class Functions
{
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
        F("tnewid", _ => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
        F("tconvert", a =>
        {
            var to = SqlType.Parse((string)a[1], castDefaults: true);
            var from = a[3] is string s && s.Length > 0 ? SqlType.Parse(s) : null;
            int style = a[2] == null ? -1 : (int)Conv.ToDouble(a[2]);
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
            // Only year, day, minute and second are accepted, spelled out in full; SQL Server also
            // takes month, hour, week and the other date parts and their abbreviations, which
            // raise error 155 here.
            return Conv.DateStr((string)a[0] switch
            {
                "year" => d.AddYears((int)n), "day" => d.AddDays(n), "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n),
                _ => throw BadPart((string)a[0], "dateadd")
            });
        });
        F("tdatediff", a =>
        {
            if (a[1] == null || a[2] == null) return null;
            DateTime x = Conv.ToDate(a[1]), y = Conv.ToDate(a[2]);
            static long Trunc(DateTime d, long unit) => d.Ticks / unit;
            // The same four parts as tdateadd; abbreviations such as yy or dd raise error 155
            // here, while SQL Server accepts them.
            return (string)a[0] switch
            {
                "year" => (long)(y.Year - x.Year),
                "day" => (long)(y.Date - x.Date).TotalDays,
                "minute" => Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute),
                "second" => Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond),
                _ => throw BadPart((string)a[0], "datediff")
            };
        });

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
            string s = Str(a[0]);
            if (to <= from || from > s.Length) return "";
            return s.Substring((int)from - 1, (int)(Math.Min(to - 1, s.Length) - from + 1));
        });
        F("tcharindex", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string find = Str(a[0]), s = Str(a[1]);
            int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)Conv.ToDouble(a[2])) : 1;
            if (find.Length == 0 || start > s.Length) return 0L;
            return (long)(s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        });
        F("tupper", a => a[0] == null ? null : Str(a[0]).ToUpperInvariant());
        F("tceiling", a => a[0] switch { null => null, long l => l, var x => Math.Ceiling(Conv.ToDouble(x)) });
        F("tfloor", a => a[0] switch { null => null, long l => l, var x => Math.Floor(Conv.ToDouble(x)) });
        F("tsetvar", a => engine.SetVar((string)a[0], a[1], (string)a[2]), false);
        F("tudf", a => engine.CallFunctionFromSql((string)a[0], a.Skip(1).ToArray()), false);
    }

    static string Str(object o) => o as string ?? Conv.ToText(o, null);
    static string Left(string s, int n)
    {
        if (n < 0) throw new TsqlError(536, "Invalid length parameter passed to the left function.");
        return n >= s.Length ? s : s[..n];
    }
    static TsqlError DivZero() => new(8134, "Divide by zero error encountered.");
    static TsqlError BadPart(string p, string fn) => new(155, $"'{p}' is not a recognized {fn} option.");
}
