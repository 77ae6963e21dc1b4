// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// The engine: the catalog (databases, tables, views, procedures, functions) over one in-memory
// SQLite database, sessions, the global lock, and the interpreter that runs T-SQL control flow
// and hands each query to SQLite through the Emitter.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub;

sealed class Column
{
    public string Name; public SqlType Type; public bool Identity; public bool NotNull; public string DefaultSql;
}

sealed class Table
{
    public string Db, Name, Sqlite; public bool IsView; public long Seed = 1;
    public List<Column> Cols = new();
    public List<string> Pk; public List<List<string>> Uniques = new(); public List<string> Indexes = new();
    public Column Identity => Cols.FirstOrDefault(c => c.Identity);
    public Column Col(string n) => Cols.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
}

sealed class ProcParam { public string Name; public SqlType Type; public ScalarExpression Default; public bool Output; }

sealed class Routine
{
    public string Db, Name; public ProcedureStatementBodyBase Body; public bool IsFunction; public SqlType Returns;
    public List<ProcParam> Params = new();
    public string Key => Db + "." + Name;
}

sealed class Var { public SqlType Type; public object Value; public Table Table; }

/// <summary>An argument of a procedure call (RPC or EXEC).</summary>
sealed class Arg
{
    public string Name; public object Value; public SqlType Type; public bool Output; public bool IsDefault;
    public ScalarExpression Expr; public ProcParam Param; public object OutValue; public SqlType OutType;
}

sealed class Session
{
    public int Spid; public string LoginDb, CurrentDb; public bool NoCount; public int TranCount; public long TranId;
    public object LastIdentity; public long RowCount; public int LastError; public int TryDepth, Depth;
    public TokenWriter Out = new();
    public Func<bool> Cancelled;   // polls for ATTENTION from the client
    public readonly Dictionary<string, Table> Temps = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<TsqlError> Errors = new();
}

sealed class Frame
{
    public Session S; public string Db; public bool InProc; public Routine Routine;
    public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public object ScopeIdentity; public TsqlError Caught; public object Return;
    public List<ResultSet> Capture; public readonly List<Table> Owned = new();
    public Var Var(string name) => Vars.TryGetValue(name, out var v) ? v : throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".");
    public Table TableVar(string name) => Vars.TryGetValue(name, out var v) && v.Table != null ? v.Table : throw new TsqlError(1087, $"Must declare the table variable \"{name}\".");
}

enum Flow { Next, Break, Continue, Return }

sealed class Engine
{
    public static int LockTimeoutSeconds = 60;
    readonly SqliteConnection db;
    readonly Dictionary<string, string> databases = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Table> tables = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Routine> routines = new(StringComparer.OrdinalIgnoreCase);
    readonly SemaphoreSlim gate = new(1, 1);
    volatile Session owner;
    Session current;
    int tempCounter;

    public Engine()
    {
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        Functions.Register(db, this);
        NonQuery("PRAGMA trusted_schema = ON", null);
        foreach (var d in new[] { "master", "tempdb", "model", "msdb" }) databases[d] = d;
    }

    // ------------------------------------------------------------------ sessions and locking

    public Session NewSession(int spid, string loginDb)
    {
        lock (databases) { string d = CanonDb(loginDb); return new Session { Spid = spid, LoginDb = d, CurrentDb = d }; }
    }

    /// <summary>Takes the global lock for one request; a session with an open transaction keeps it.</summary>
    public void Enter(Session s)
    {
        if (owner == s) { current = s; return; }
        var until = DateTime.UtcNow.AddSeconds(LockTimeoutSeconds);
        while (!gate.Wait(200))
        {
            if (s.Cancelled?.Invoke() == true) throw new OperationCanceledException();
            if (DateTime.UtcNow > until) throw new TsqlError(1222, "Lock request time out period exceeded.");
        }
        owner = s; current = s;
    }

    public void Leave(Session s)
    {
        if (owner != s || s.TranCount > 0) return;
        owner = null; current = null;
        gate.Release();
    }

    public void Close(Session s)
    {
        s.Cancelled = null;
        try { Enter(s); } catch (TsqlError) { return; }
        try { Reset(s, keepTransaction: false); }
        finally { s.TranCount = 0; Leave(s); }
    }

    public void Reset(Session s, bool keepTransaction)
    {
        if (!keepTransaction && s.TranCount > 0) { try { NonQuery("ROLLBACK", null); } catch (TsqlError) { } s.TranCount = 0; }
        foreach (var t in s.Temps.Values.ToList()) DropSqlite(t);
        s.Temps.Clear();
        s.CurrentDb = s.LoginDb; s.NoCount = false; s.LastIdentity = null; s.RowCount = 0; s.LastError = 0;
    }

    // ------------------------------------------------------------------ entry points

    static readonly TSql160Parser parser = new(true);

    static IList<TSqlBatch> Parse(string sql)
    {
        TSqlFragment frag;
        IList<ParseError> errors;
        lock (parser) frag = parser.Parse(new StringReader(sql), out errors);
        if (errors.Count > 0)
            throw new TsqlError(102, errors[0].Message + (errors[0].Line > 1 ? $" (line {errors[0].Line})" : ""), 15);
        return ((TSqlScript)frag).Batches;
    }

    public static TsqlError ToError(Exception e)
    {
        switch (e)
        {
            case TsqlError t: return t;
            case SqliteException se:
            {
                var p = Functions.Pending; Functions.Pending = null;
                if (p != null) return p;
                string m = se.Message;
                var mm = Regex.Match(m, @"SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
                if (mm.Success) m = mm.Groups[1].Value;
                if (m.StartsWith("no such table: ")) return new TsqlError(208, $"Invalid object name '{m[15..]}'.");
                if (m.StartsWith("no such column: ")) return new TsqlError(207, $"Invalid column name '{m[16..].Split('.')[^1]}'.");
                if (m.StartsWith("ambiguous column name: ")) return new TsqlError(209, $"Ambiguous column name '{m[23..]}'.");
                if (m.StartsWith("UNIQUE constraint failed: "))
                {
                    string tbl = m[26..].Split('.')[0];
                    return new TsqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint on '{tbl}'. Cannot insert duplicate key in object 'dbo.{tbl.Split('.')[^1]}'.", 14);
                }
                if (m.StartsWith("NOT NULL constraint failed: "))
                {
                    var parts = m[28..].Split('.');
                    return new TsqlError(515, $"Cannot insert the value NULL into column '{parts[^1]}', table '{string.Join(".", parts[..^1])}'; column does not allow nulls. INSERT fails.");
                }
                if (m.StartsWith("no such function: ")) return new TsqlError(195, $"'{m[18..]}' is not a recognized built-in function name.");
                return new TsqlError(50000, m);
            }
            default:
                Console.Error.WriteLine("internal error: " + e);
                return new TsqlError(50000, e.GetType().Name + ": " + e.Message);
        }
    }

    void Report(Session s, Exception e, byte doneToken, ushort more)
    {
        if (e is OperationCanceledException) { s.Out.Done(TokenWriter.DONE, TokenWriter.Attn, 0, 0); return; }
        var err = ToError(e);
        s.LastError = err.Number;
        s.Errors.Add(err);
        s.Out.Message(err, false, null, 1);
        s.Out.Done(doneToken, (ushort)(TokenWriter.Error | more), 0, 0);
    }

    public void RunBatch(Session s, string sql)
    {
        var f = new Frame { S = s, Db = s.CurrentDb };
        try
        {
            foreach (var batch in Parse(sql)) { f.Vars.Clear(); ExecList(batch.Statements, f); }
            s.Out.Finish(TokenWriter.DONE);
        }
        catch (Exception e) { Report(s, e, TokenWriter.DONE, 0); }
        finally { DropOwned(f); }
    }

    public void RunRpc(Session s, string name, List<RpcParam> ps, bool last)
    {
        ushort more = last ? (ushort)0 : TokenWriter.More;
        var args = ps.Select(p => new Arg { Name = string.IsNullOrEmpty(p.Name) ? null : p.Name, Value = p.Value, Type = p.Type, Output = p.Output }).ToList();
        try
        {
            long status = 0;
            var top = new Frame { S = s, Db = s.CurrentDb, InProc = true };
            var parts = SplitName(name);
            if (parts[^1].Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (args.Count == 0) throw new TsqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                string decl = args.Count > 1 && (args[1].Name == null || args[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) ? Conv.ToText(args[1].Value, null) : null;
                SpExecuteSql(Conv.ToText(args[0].Value, null), decl, args.Skip(decl != null ? 2 : 1).ToList(), top);
            }
            else
            {
                var r = FindRoutine(parts, s.CurrentDb);
                if (r == null && name.Any(char.IsWhiteSpace))
                {
                    // A query sent as CommandType.StoredProcedure: run it as a parameterized batch.
                    SpExecuteSql(name, string.Join(", ", args.Select(a => a.Name + " " + a.Type + (a.Output ? " OUTPUT" : ""))), args, top);
                }
                else if (r == null) throw new TsqlError(2812, $"Could not find stored procedure '{name}'.");
                else
                {
                    var result = Invoke(r, args, top);
                    if (!r.IsFunction) status = System.Convert.ToInt64(result ?? 0L);
                }
            }
            s.Out.ReturnStatus((int)status);
            for (int i = 0; i < args.Count; i++)
            {
                var a = args[i];
                if (!a.Output) continue;
                object v = a.Param != null || a.OutType != null ? a.OutValue : a.Value;
                try { v = Conv.To(v, a.Type, -1, a.OutType); } catch (TsqlError) { }
                s.Out.ReturnValue(i, a.Name ?? "", a.Type, v);
            }
            s.Out.Done(TokenWriter.DONEPROC, more, 0, 0);
        }
        catch (Exception e) { Report(s, e, TokenWriter.DONEPROC, more); }
    }

    public void TransactionRequest(Session s, TdsReader r)
    {
        try
        {
            int type = r.U16();
            switch (type)
            {
                case 5: r.U8(); r.BVarChar(); BeginTran(s); break;
                case 7:
                {
                    r.BVarChar(); bool begin = !r.AtEnd && r.U8() == 1;
                    if (s.TranCount > 1) s.TranCount = 1;
                    CommitTran(s);
                    if (begin) BeginTran(s);
                    break;
                }
                case 8:
                {
                    string name = r.BVarChar(); bool begin = !r.AtEnd && r.U8() == 1;
                    if (name.Length > 0 && s.TranCount > 0 && savepoints.Contains(name)) NonQuery("ROLLBACK TO " + Emitter.Q(name), null);
                    else RollbackTran(s);
                    if (begin) BeginTran(s);
                    break;
                }
                case 9: { string name = r.BVarChar(); NonQuery("SAVEPOINT " + Emitter.Q(name), null); savepoints.Add(name); break; }
                default: throw new TsqlError(50000, $"Transaction manager request {type} is not supported.");
            }
            s.Out.Done(TokenWriter.DONE, 0, 0, 0);
        }
        catch (Exception e) { Report(s, e, TokenWriter.DONE, 0); }
    }

    byte[] Descriptor(Session s) => BitConverter.GetBytes(((long)s.Spid << 32) + s.TranId);

    void BeginTran(Session s)
    {
        if (s.TranCount++ > 0) return;
        NonQuery("BEGIN", null); s.TranId++;
        s.Out.EnvChangeBin(8, Descriptor(s), null);
    }

    void CommitTran(Session s)
    {
        if (s.TranCount == 0) throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--s.TranCount > 0) return;
        NonQuery("COMMIT", null);
        savepoints.Clear();
        s.Out.EnvChangeBin(9, null, Descriptor(s));
    }

    void RollbackTran(Session s)
    {
        if (s.TranCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        s.TranCount = 0;
        try { NonQuery("ROLLBACK", null); } catch (TsqlError) { }
        savepoints.Clear();
        s.Out.EnvChangeBin(10, null, Descriptor(s));
    }

    /// <summary>Runs a script file: batches split on lines holding only GO; USE lasts to the end of the file.</summary>
    public int RunScript(string path)
    {
        var s = NewSession(0, "SELDARAWEB");
        int errors = 0, line = 1, start = 1;
        var sb = new System.Text.StringBuilder();
        void Flush()
        {
            string text = sb.ToString(); sb.Clear();
            if (text.Trim().Length == 0) return;
            s.Out = new TokenWriter(); s.Errors.Clear();
            Enter(s);
            try { RunBatch(s, text); } finally { Leave(s); }
            foreach (var e in s.Errors) { errors++; Console.Error.WriteLine($"{path}:{start}: error {e.Number}: {e.Message}"); }
        }
        foreach (var l in File.ReadAllLines(path))
        {
            if (Regex.IsMatch(l, @"^\s*GO\s*(--.*)?$", RegexOptions.IgnoreCase)) { Flush(); start = line + 1; }
            else sb.AppendLine(l);
            line++;
        }
        Flush();
        Close(s);
        return errors;
    }

    // ------------------------------------------------------------------ SQLite access

    SqliteCommand Cmd(string sql, List<object> args)
    {
        var c = db.CreateCommand();
        c.CommandText = sql;
        if (args != null) for (int i = 0; i < args.Count; i++) c.Parameters.AddWithValue("@a" + i, args[i] ?? DBNull.Value);
        return c;
    }

    static T Run<T>(Func<T> f)
    {
        Functions.Pending = null;
        try { return f(); }
        catch (SqliteException e) { throw ToError(e); }
    }

    public long NonQuery(string sql, List<object> args)
    {
        using var c = Cmd(sql, args);
        return Run(() => c.ExecuteNonQuery());
    }

    public object Scalar(string sql, List<object> args)
    {
        using var c = Cmd(sql, args);
        return Run(() => { var v = c.ExecuteScalar(); return v is DBNull ? null : v; });
    }

    ResultSet Query(string sql, List<object> args, List<OutCol> cols)
    {
        using var c = Cmd(sql, args);
        return Run(() =>
        {
            using var r = c.ExecuteReader();
            var rs = new ResultSet();
            int n = r.FieldCount;
            bool match = cols != null && cols.Count == n;
            for (int i = 0; i < n; i++) { rs.Names.Add(match ? cols[i].Name : r.GetName(i)); rs.Types.Add(match ? cols[i].Type : null); }
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rs.Rows.Add(row);
            }
            return rs;
        });
    }

    public object Eval(ScalarExpression e, Frame f, out SqlType type)
    {
        switch (e)
        {
            case VariableReference v: { var x = f.Var(v.Name); type = x.Type; return x.Value; }
            case NullLiteral: type = null; return null;
        }
        var em = new Emitter(this, f);
        var (s, t) = em.Ex(e);
        type = t;
        return Scalar("SELECT " + s, em.Args);
    }

    bool EvalBool(BooleanExpression b, Frame f)
    {
        var em = new Emitter(this, f);
        string s = em.Bool(b);
        return Scalar("SELECT CASE WHEN " + s + " THEN 1 ELSE 0 END", em.Args) is long l && l == 1;
    }

    // ------------------------------------------------------------------ catalog

    public static List<string> SplitName(string name)
    {
        var parts = new List<string>(); var sb = new System.Text.StringBuilder(); char close = '\0';
        foreach (char ch in name.Trim())
        {
            if (close != '\0') { if (ch == close) close = '\0'; else sb.Append(ch); }
            else if (ch == '[') close = ']';
            else if (ch == '"') close = '"';
            else if (ch == '.') { parts.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(ch);
        }
        parts.Add(sb.ToString());
        return parts;
    }

    string DbName(string name, Frame f) => string.IsNullOrEmpty(name) ? f.Db : CanonDb(name);
    string CanonDb(string name) => databases.TryGetValue(name, out var d) ? d : name;

    public Table TryResolveTable(SchemaObjectName n, Frame f)
    {
        string b = n.BaseIdentifier.Value;
        if (b.StartsWith('#')) return f.S.Temps.GetValueOrDefault(b);
        return tables.GetValueOrDefault(DbName(n.DatabaseIdentifier?.Value, f) + "." + b);
    }

    public Table ResolveTable(SchemaObjectName n, Frame f) =>
        TryResolveTable(n, f) ?? throw new TsqlError(208, $"Invalid object name '{string.Join(".", n.Identifiers.Select(i => i.Value))}'.");

    public Routine FindRoutine(string dbName, string name) => routines.GetValueOrDefault(CanonDb(dbName) + "." + name);

    Routine FindRoutine(List<string> parts, string currentDb) =>
        routines.GetValueOrDefault((parts.Count >= 3 && parts[^3].Length > 0 ? (databases.TryGetValue(parts[^3], out var d) ? d : parts[^3]) : currentDb) + "." + parts[^1]);

    public object ObjectId(string name)
    {
        var parts = SplitName(name);
        string b = parts[^1];
        string dbn = parts.Count >= 3 && parts[^3].Length > 0 ? parts[^3] : current?.CurrentDb ?? "SELDARAWEB";
        bool found = b.StartsWith('#') ? current != null && current.Temps.ContainsKey(b)
            : tables.ContainsKey(CanonDb(dbn) + "." + b) || routines.ContainsKey(CanonDb(dbn) + "." + b);
        if (!found) return null;
        uint h = 2166136261;   // FNV-1a: the same id for the same name in every run
        foreach (char ch in (CanonDb(dbn) + "." + b).ToUpperInvariant()) h = (h ^ ch) * 16777619;
        return (long)(h % 1000000000 + 1);
    }

    public object IdentCurrent(string name, Frame f)
    {
        var parts = SplitName(name);
        var t = parts[^1].StartsWith('#') ? f.S.Temps.GetValueOrDefault(parts[^1]) : tables.GetValueOrDefault(DbName(parts.Count >= 3 ? parts[^3] : null, f) + "." + parts[^1]);
        if (t?.Identity == null) return null;
        return Scalar("SELECT seq FROM sqlite_sequence WHERE name = @a0", new List<object> { t.Sqlite }) ?? t.Seed;
    }

    void DropSqlite(Table t)
    {
        try { NonQuery((t.IsView ? "DROP VIEW IF EXISTS " : "DROP TABLE IF EXISTS ") + Emitter.Q(t.Sqlite), null); } catch (TsqlError) { }
    }

    void DropOwned(Frame f)
    {
        foreach (var t in f.Owned)
        {
            DropSqlite(t);
            var key = f.S.Temps.FirstOrDefault(kv => kv.Value == t).Key;
            if (key != null) f.S.Temps.Remove(key);
        }
        f.Owned.Clear();
    }

    static string Ddl(Table t, string sqliteName)
    {
        var parts = new List<string>();
        var pk = t.Pk; var uniques = new List<List<string>>(t.Uniques);
        var id = t.Identity;
        if (id != null && pk != null && !(pk.Count == 1 && pk[0].Equals(id.Name, StringComparison.OrdinalIgnoreCase))) { uniques.Add(pk); pk = null; }
        else if (id != null) pk = null;
        foreach (var c in t.Cols)
            parts.Add(Emitter.Q(c.Name) + " " + (c.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : c.Type.SqliteDecl)
                + (c.NotNull && !c.Identity ? " NOT NULL" : "") + (c.DefaultSql != null ? " DEFAULT (" + c.DefaultSql + ")" : ""));
        if (pk != null) parts.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(Emitter.Q)) + ")");
        foreach (var u in uniques) parts.Add("UNIQUE (" + string.Join(", ", u.Select(Emitter.Q)) + ")");
        return "CREATE TABLE " + Emitter.Q(sqliteName) + " (" + string.Join(", ", parts) + ")";
    }

    Column ColumnFrom(ColumnDefinition cd, Table t, Frame f)
    {
        if (cd.DataType == null) throw new TsqlError(40000, $"The SQL Server stand-in does not support computed column '{cd.ColumnIdentifier.Value}'.");
        var c = new Column { Name = cd.ColumnIdentifier.Value, Type = SqlType.FromRef(cd.DataType), Identity = cd.IdentityOptions != null };
        if (c.Identity && cd.IdentityOptions.IdentitySeed != null) t.Seed = System.Convert.ToInt64(Eval(cd.IdentityOptions.IdentitySeed, f, out _));
        foreach (var con in cd.Constraints)
        {
            if (con is NullableConstraintDefinition n) c.NotNull = !n.Nullable;
            if (con is UniqueConstraintDefinition u) { if (u.IsPrimaryKey) { t.Pk = new List<string> { c.Name }; c.NotNull = true; } else t.Uniques.Add(new List<string> { c.Name }); }
        }
        if (cd.DefaultConstraint != null) c.DefaultSql = DefaultSql(cd.DefaultConstraint.Expression, c.Type, f);
        return c;
    }

    string DefaultSql(ScalarExpression e, SqlType type, Frame f)
    {
        var em = new Emitter(this, f);
        var (s, t) = em.Ex(e);
        if (em.Args.Count > 0) throw new TsqlError(128, "Variables are not allowed in a DEFAULT definition.");
        return Emitter.Convert(s, t, type);
    }

    static List<string> ConstraintColumns(UniqueConstraintDefinition u) =>
        u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();

    void CreateTable(CreateTableStatement st, Frame f)
    {
        var n = st.SchemaObjectName;
        if (st.SelectStatement != null || st.Definition == null) throw new TsqlError(40000, "The SQL Server stand-in does not support CREATE TABLE AS SELECT.");
        var t = MakeTable(n, f);
        foreach (var cd in st.Definition.ColumnDefinitions) t.Cols.Add(ColumnFrom(cd, t, f));
        ApplyConstraints(t, st.Definition.TableConstraints, f);
        Register(t, f, n.BaseIdentifier.Value);
    }

    Table MakeTable(SchemaObjectName n, Frame f)
    {
        string b = n.BaseIdentifier.Value;
        if (b.StartsWith('#'))
        {
            if (f.S.Temps.ContainsKey(b)) throw new TsqlError(2714, $"There is already an object named '{b}' in the database.");
            return new Table { Db = "tempdb", Name = b, Sqlite = $"#{f.S.Spid}.{++tempCounter}.{b.TrimStart('#')}" };
        }
        string d = DbName(n.DatabaseIdentifier?.Value, f);
        if (!databases.ContainsKey(d)) throw new TsqlError(911, $"Database '{d}' does not exist. Make sure that the name is entered correctly.");
        if (tables.ContainsKey(d + "." + b) || routines.ContainsKey(d + "." + b)) throw new TsqlError(2714, $"There is already an object named '{b}' in the database.");
        return new Table { Db = d, Name = b, Sqlite = d.ToUpperInvariant() + "." + b };
    }

    void ApplyConstraints(Table t, IEnumerable<ConstraintDefinition> cons, Frame f)
    {
        foreach (var con in cons)
        {
            if (con is UniqueConstraintDefinition u)
            {
                var cols = ConstraintColumns(u);
                foreach (var cn in cols) if (t.Col(cn) == null) throw new TsqlError(1911, $"Column name '{cn}' does not exist in the target table or view.");
                if (u.IsPrimaryKey) { t.Pk = cols; foreach (var cn in cols) t.Col(cn).NotNull = true; } else t.Uniques.Add(cols);
            }
            else if (con is DefaultConstraintDefinition dc && dc.Column != null)
            {
                var c = t.Col(dc.Column.Value) ?? throw new TsqlError(1911, $"Column name '{dc.Column.Value}' does not exist in the target table or view.");
                c.DefaultSql = DefaultSql(dc.Expression, c.Type, f);
            }
        }
    }

    void Register(Table t, Frame f, string name)
    {
        NonQuery(Ddl(t, t.Sqlite), null);
        if (t.Identity != null && t.Seed != 1)
            NonQuery("INSERT INTO sqlite_sequence (name, seq) VALUES (@a0, @a1)", new List<object> { t.Sqlite, t.Seed - 1 });
        if (t.Db == "tempdb") { f.S.Temps[name] = t; if (f.InProc) f.Owned.Add(t); }
        else tables[t.Db + "." + t.Name] = t;
    }

    /// <summary>Recreates a table after ALTER TABLE, keeping rows, identity counter and indexes.</summary>
    void Rebuild(Table t, List<string> keepColumns)
    {
        string tmp = t.Sqlite + ".rebuild";
        NonQuery(Ddl(t, tmp), null);
        string cols = string.Join(", ", keepColumns.Select(Emitter.Q));
        if (keepColumns.Count > 0) NonQuery($"INSERT INTO {Emitter.Q(tmp)} ({cols}) SELECT {cols} FROM {Emitter.Q(t.Sqlite)}", null);
        var seq = t.Identity != null ? Scalar("SELECT seq FROM sqlite_sequence WHERE name = @a0", new List<object> { t.Sqlite }) : null;
        NonQuery("DROP TABLE " + Emitter.Q(t.Sqlite), null);
        NonQuery($"ALTER TABLE {Emitter.Q(tmp)} RENAME TO {Emitter.Q(t.Sqlite)}", null);
        if (seq != null)
        {
            NonQuery("DELETE FROM sqlite_sequence WHERE name = @a0", new List<object> { t.Sqlite });
            NonQuery("INSERT INTO sqlite_sequence (name, seq) VALUES (@a0, @a1)", new List<object> { t.Sqlite, seq });
        }
        foreach (var ix in t.Indexes) NonQuery(ix, null);
    }

    void AlterTable(AlterTableStatement st, Frame f)
    {
        var t = ResolveTable(st.SchemaObjectName, f);
        var keep = t.Cols.Select(c => c.Name).ToList();
        switch (st)
        {
            case AlterTableAddTableElementStatement add:
                foreach (var cd in add.Definition.ColumnDefinitions)
                {
                    if (t.Col(cd.ColumnIdentifier.Value) != null) throw new TsqlError(2705, $"Column names in each table must be unique. Column name '{cd.ColumnIdentifier.Value}' in table '{t.Name}' is specified more than once.");
                    t.Cols.Add(ColumnFrom(cd, t, f));
                }
                ApplyConstraints(t, add.Definition.TableConstraints, f);
                Rebuild(t, keep);
                // SQL Server fills a new NOT NULL column (or one added WITH VALUES) from its default.
                foreach (var cd in add.Definition.ColumnDefinitions)
                {
                    var c = t.Col(cd.ColumnIdentifier.Value);
                    if (c.DefaultSql != null && (c.NotNull || cd.DefaultConstraint?.WithValues == true))
                        NonQuery($"UPDATE {Emitter.Q(t.Sqlite)} SET {Emitter.Q(c.Name)} = {c.DefaultSql} WHERE {Emitter.Q(c.Name)} IS NULL", null);
                }
                break;
            case AlterTableAlterColumnStatement alt:
            {
                var c = t.Col(alt.ColumnIdentifier.Value) ?? throw new TsqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{alt.ColumnIdentifier.Value}' does not exist in table '{t.Name}'.");
                if (alt.DataType != null) c.Type = SqlType.FromRef(alt.DataType);
                if (alt.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NoOptionDefined) c.NotNull = alt.Collation == null && IsNotNull(alt);
                Rebuild(t, keep);
                break;
            }
            case AlterTableDropTableElementStatement drop:
                foreach (var el in drop.AlterTableDropTableElements)
                    if (el.TableElementType == TableElementType.Column)
                    {
                        var c = t.Col(el.Name.Value) ?? throw new TsqlError(4924, $"ALTER TABLE DROP COLUMN failed because column '{el.Name.Value}' does not exist in table '{t.Name}'.");
                        t.Cols.Remove(c); keep.Remove(c.Name);
                        t.Uniques.RemoveAll(u => u.Contains(c.Name, StringComparer.OrdinalIgnoreCase));
                    }
                Rebuild(t, keep);
                break;
            default: break;   // constraints that need no storage change (CHECK, FOREIGN KEY, NOCHECK) are ignored
        }
    }

    static bool IsNotNull(AlterTableAlterColumnStatement alt)
    {
        // ScriptDom keeps NULL / NOT NULL of ALTER COLUMN in the script text only.
        var toks = alt.ScriptTokenStream.Skip(alt.FirstTokenIndex).Take(alt.LastTokenIndex - alt.FirstTokenIndex + 1).Where(x => x.TokenType != TSqlTokenType.WhiteSpace).Select(x => x.Text.ToUpperInvariant()).ToList();
        for (int i = 1; i < toks.Count; i++) if (toks[i] == "NULL" && toks[i - 1] == "NOT") return true;
        return false;
    }

    void DefineRoutine(ProcedureStatementBodyBase st, Frame f)
    {
        bool isFunc = st is FunctionStatementBody;
        var n = st is ProcedureStatementBody p ? p.ProcedureReference.Name : ((FunctionStatementBody)st).Name;
        string d = DbName(n.DatabaseIdentifier?.Value, f);
        string key = d + "." + n.BaseIdentifier.Value;
        bool exists = routines.ContainsKey(key);
        if (st is CreateProcedureStatement or CreateFunctionStatement && (exists || tables.ContainsKey(key)))
            throw new TsqlError(2714, $"There is already an object named '{n.BaseIdentifier.Value}' in the database.");
        if (st is AlterProcedureStatement or AlterFunctionStatement && !exists)
            throw new TsqlError(208, $"Invalid object name '{n.BaseIdentifier.Value}'.");
        var r = new Routine { Db = d, Name = n.BaseIdentifier.Value, Body = st, IsFunction = isFunc };
        foreach (var pp in st.Parameters)
            r.Params.Add(new ProcParam { Name = pp.VariableName.Value, Type = SqlType.FromRef(pp.DataType), Default = pp.Value, Output = pp.Modifier == ParameterModifier.Output });
        if (st is FunctionStatementBody fb)
            r.Returns = fb.ReturnType is ScalarFunctionReturnType sr ? SqlType.FromRef(sr.DataType) : null;
        routines[key] = r;
    }

    void DefineView(ViewStatementBody v, Frame f)
    {
        var n = v.SchemaObjectName;
        string d = DbName(n.DatabaseIdentifier?.Value, f), key = d + "." + n.BaseIdentifier.Value;
        if (tables.TryGetValue(key, out var old))
        {
            if (v is CreateViewStatement) throw new TsqlError(2714, $"There is already an object named '{n.BaseIdentifier.Value}' in the database.");
            DropSqlite(old); tables.Remove(key);
        }
        var em = new Emitter(this, new Frame { S = f.S, Db = d });
        var cols = new List<OutCol>();
        string sql = em.Select(v.SelectStatement, cols);
        if (em.Args.Count > 0) throw new TsqlError(40000, "Views cannot use variables.");
        for (int i = 0; i < cols.Count; i++)
        {
            if (i < v.Columns.Count) cols[i].Name = v.Columns[i].Value;
            if (string.IsNullOrEmpty(cols[i].Name)) throw new TsqlError(4511, $"Create View or Function failed because no column name was specified for column {i + 1}.");
        }
        var t = new Table { Db = d, Name = n.BaseIdentifier.Value, Sqlite = d.ToUpperInvariant() + "." + n.BaseIdentifier.Value, IsView = true };
        t.Cols = cols.Select(c => new Column { Name = c.Name, Type = c.Type }).ToList();
        NonQuery($"CREATE VIEW {Emitter.Q(t.Sqlite)} ({string.Join(", ", cols.Select(c => Emitter.Q(c.Name)))}) AS {sql}", null);
        tables[key] = t;
    }

    void Drop(DropObjectsStatement st, Frame f)
    {
        foreach (var n in st.Objects)
        {
            if (st is DropProcedureStatement or DropFunctionStatement)
            {
                string key = DbName(n.DatabaseIdentifier?.Value, f) + "." + n.BaseIdentifier.Value;
                if (!routines.Remove(key) && !st.IsIfExists) throw new TsqlError(3701, $"Cannot drop the procedure '{n.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                continue;
            }
            var t = TryResolveTable(n, f);
            if (t == null || t.IsView != st is DropViewStatement)
            {
                if (st.IsIfExists) continue;
                throw new TsqlError(3701, $"Cannot drop the {(st is DropViewStatement ? "view" : "table")} '{n.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
            }
            DropSqlite(t);
            if (t.Db == "tempdb") f.S.Temps.Remove(n.BaseIdentifier.Value); else tables.Remove(t.Db + "." + t.Name);
        }
    }

    // ------------------------------------------------------------------ interpreter

    Flow ExecList(IList<TSqlStatement> list, Frame f)
    {
        foreach (var st in list)
        {
            if (f.S.Cancelled?.Invoke() == true) throw new OperationCanceledException();
            var fl = Exec(st, f);
            // @@ERROR is 0 after a statement that succeeded (blocks keep what their last statement left).
            if (st is not (RaiseErrorStatement or IfStatement or WhileStatement or BeginEndBlockStatement or TryCatchStatement)) f.S.LastError = 0;
            if (fl != Flow.Next) return fl;
        }
        return Flow.Next;
    }

    void Done(Frame f, ushort cmd, long count)
    {
        if (f.Capture != null) return;
        ushort st = (ushort)(TokenWriter.More | (f.S.NoCount ? 0 : TokenWriter.Count));
        f.S.Out.Done(f.InProc ? TokenWriter.DONEINPROC : TokenWriter.DONE, st, cmd, count);
    }

    void Output(Frame f, ResultSet rs)
    {
        if (f.Capture != null) f.Capture.Add(rs); else f.S.Out.Results(rs);
    }

    Flow Exec(TSqlStatement st, Frame f)
    {
        switch (st)
        {
            case SelectStatement s: Select(s, f); break;
            case InsertStatement s: Insert(s, f); break;
            case UpdateStatement s:
            {
                var em = new Emitter(this, f);
                string sql = em.Update(s.UpdateSpecification, out _, out var oc);
                Modified(f, sql, em, oc, TokenWriter.CmdUpdate);
                break;
            }
            case DeleteStatement s:
            {
                var em = new Emitter(this, f);
                string sql = em.Delete(s.DeleteSpecification, out _, out var oc);
                Modified(f, sql, em, oc, TokenWriter.CmdDelete);
                break;
            }
            case DeclareVariableStatement s:
                foreach (var d in s.Declarations)
                {
                    if (d.DataType is SqlDataTypeReference { SqlDataTypeOption: SqlDataTypeOption.Cursor }) throw new TsqlError(40000, "The SQL Server stand-in does not support cursors.");
                    var type = SqlType.FromRef(d.DataType);
                    if (d.Value == null && f.Vars.ContainsKey(d.VariableName.Value)) continue;
                    object v = d.Value == null ? null : Conv.To(Eval(d.Value, f, out var vt), type, -1, vt);
                    f.Vars[d.VariableName.Value] = new Var { Type = type, Value = v };
                }
                break;
            case DeclareTableVariableStatement s:
            {
                string name = s.Body.VariableName.Value;
                if (f.Vars.TryGetValue(name, out var old) && old.Table != null) break;
                var t = new Table { Db = "tempdb", Name = name, Sqlite = $"@{f.S.Spid}.{++tempCounter}.{name.TrimStart('@')}" };
                foreach (var cd in s.Body.Definition.ColumnDefinitions) t.Cols.Add(ColumnFrom(cd, t, f));
                ApplyConstraints(t, s.Body.Definition.TableConstraints, f);
                NonQuery(Ddl(t, t.Sqlite), null);
                f.Owned.Add(t);
                f.Vars[name] = new Var { Table = t };
                break;
            }
            case SetVariableStatement s: SetVariable(s, f); break;
            case IfStatement s:
                if (EvalBool(s.Predicate, f)) return Exec(s.ThenStatement, f);
                return s.ElseStatement != null ? Exec(s.ElseStatement, f) : Flow.Next;
            case WhileStatement s:
                while (EvalBool(s.Predicate, f))
                {
                    if (f.S.Cancelled?.Invoke() == true) throw new OperationCanceledException();
                    var fl = Exec(s.Statement, f);
                    if (fl == Flow.Break) break;
                    if (fl == Flow.Return) return fl;
                }
                break;
            case BeginEndBlockStatement s: return ExecList(s.StatementList.Statements, f);
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement s:
                if (s.Expression != null)
                {
                    var v = Eval(s.Expression, f, out var rt);
                    f.Return = f.Routine?.IsFunction == true ? Conv.To(v, f.Routine.Returns, -1, rt) : Conv.To(v, SqlType.Int, -1, rt);
                }
                return Flow.Return;
            case ExecuteStatement s: Execute(s.ExecuteSpecification, f); break;
            case PredicateSetStatement s:
                if (s.Options.HasFlag(SetOptions.NoCount)) f.S.NoCount = s.IsOn;
                break;
            case SetOnOffStatement: case SetTransactionIsolationLevelStatement: case SetCommandStatement:
            case SetRowCountStatement: case SetTextSizeStatement: case SetErrorLevelStatement:
                break;
            case UseStatement s: Use(s.DatabaseName.Value, f); break;
            case CreateDatabaseStatement s:
                if (databases.ContainsKey(s.DatabaseName.Value)) throw new TsqlError(1801, $"Database '{s.DatabaseName.Value}' already exists. Choose a different database name.");
                lock (databases) databases[s.DatabaseName.Value] = s.DatabaseName.Value;
                break;
            case DropDatabaseStatement s:
                foreach (var d in s.Databases)
                {
                    bool removed; lock (databases) removed = databases.Remove(d.Value);
                    if (!removed) { if (s.IsIfExists) continue; throw new TsqlError(3701, $"Cannot drop the database '{d.Value}', because it does not exist or you do not have permission."); }
                    foreach (var kv in tables.Where(kv => kv.Value.Db.Equals(d.Value, StringComparison.OrdinalIgnoreCase)).ToList()) { DropSqlite(kv.Value); tables.Remove(kv.Key); }
                    foreach (var k in routines.Where(kv => kv.Value.Db.Equals(d.Value, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Key).ToList()) routines.Remove(k);
                }
                break;
            case CreateTableStatement s: CreateTable(s, f); break;
            case AlterTableStatement s: AlterTable(s, f); break;
            case DropObjectsStatement s: Drop(s, f); break;
            case ProcedureStatementBodyBase s: DefineRoutine(s, f); break;
            case ViewStatementBody s: DefineView(s, f); break;
            case CreateIndexStatement s:
            {
                var t = ResolveTable(s.OnName, f);
                if (t.IsView) break;
                string ddl = $"CREATE {(s.Unique ? "UNIQUE " : "")}INDEX {Emitter.Q(t.Sqlite + "." + s.Name.Value)} ON {Emitter.Q(t.Sqlite)} ({string.Join(", ", s.Columns.Select(c => Emitter.Q(c.Column.MultiPartIdentifier.Identifiers[^1].Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : "")))})";
                NonQuery(ddl, null);
                t.Indexes.Add(ddl);
                break;
            }
            case TruncateTableStatement s:
            {
                var t = ResolveTable(s.TableName, f);
                NonQuery("DELETE FROM " + Emitter.Q(t.Sqlite), null);
                NonQuery("DELETE FROM sqlite_sequence WHERE name = @a0", new List<object> { t.Sqlite });
                if (t.Identity != null && t.Seed != 1) NonQuery("INSERT INTO sqlite_sequence (name, seq) VALUES (@a0, @a1)", new List<object> { t.Sqlite, t.Seed - 1 });
                break;
            }
            case PrintStatement s:
                f.S.Out.Message(new TsqlError(0, Conv.ToText(Eval(s.Expression, f, out var pt), pt) ?? "", 0), true, f.Routine?.Name, 1);
                break;
            case RaiseErrorStatement s: RaiseError(s, f); break;
            case ThrowStatement s:
                if (s.ErrorNumber == null) throw f.Caught ?? new TsqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                throw new TsqlError(System.Convert.ToInt32(Eval(s.ErrorNumber, f, out _)), Conv.ToText(Eval(s.Message, f, out _), null),
                    16, (byte)System.Convert.ToInt32(Eval(s.State, f, out _)));
            case TryCatchStatement s:
            {
                f.S.TryDepth++;
                bool inTry = true;
                try { var fl = ExecList(s.TryStatements.Statements, f); inTry = false; f.S.TryDepth--; return fl; }
                catch (Exception e) when (inTry && e is not OperationCanceledException && (e is not TsqlError te || te.Class > 10))
                {
                    f.S.TryDepth--;
                    var saved = f.Caught;
                    f.Caught = ToError(e);
                    f.S.LastError = f.Caught.Number;
                    try { return ExecList(s.CatchStatements.Statements, f); }
                    finally { f.Caught = saved; }
                }
            }
            case BeginTransactionStatement: BeginTran(f.S); break;
            case CommitTransactionStatement: CommitTran(f.S); break;
            case RollbackTransactionStatement s:
                if (f.S.TranCount > 0 && !string.IsNullOrEmpty(s.Name?.Value) && savepoints.Contains(s.Name.Value))
                    NonQuery("ROLLBACK TO " + Emitter.Q(s.Name.Value), null);
                else RollbackTran(f.S);
                break;
            case SaveTransactionStatement s:
                savepoints.Add(s.Name.Value); NonQuery("SAVEPOINT " + Emitter.Q(s.Name.Value), null);
                break;
            default: throw new TsqlError(40000, $"The SQL Server stand-in does not support {st.GetType().Name.Replace("Statement", "")} statements.");
        }
        return Flow.Next;
    }

    readonly HashSet<string> savepoints = new(StringComparer.OrdinalIgnoreCase);

    void Use(string name, Frame f)
    {
        if (!databases.TryGetValue(name, out var d)) throw new TsqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        string old = f.Db;
        f.Db = d;
        if (!f.InProc)
        {
            f.S.CurrentDb = d;
            f.S.Out.EnvChange(1, d, old);
            f.S.Out.Message(new TsqlError(5701, $"Changed database context to '{d}'.", 0, 1), true, null, 1);
        }
    }

    void Select(SelectStatement s, Frame f)
    {
        var em = new Emitter(this, f);
        var cols = new List<OutCol>();
        if (s.Into != null)
        {
            string q = em.Select(s, cols, positional: true);
            var t = MakeTable(s.Into, f);
            for (int i = 0; i < cols.Count; i++)
                t.Cols.Add(new Column { Name = string.IsNullOrEmpty(cols[i].Name) ? "c" + i : cols[i].Name, Type = cols[i].Type ?? SqlType.NVarChar(4000) });
            Register(t, f, s.Into.BaseIdentifier.Value);
            long n = em.SawStar ? NonQuery($"INSERT INTO {Emitter.Q(t.Sqlite)} {q}", em.Args)
                : NonQuery($"INSERT INTO {Emitter.Q(t.Sqlite)} SELECT * FROM ({q})", em.Args);
            f.S.RowCount = n;
            Done(f, TokenWriter.CmdSelect, n);
            return;
        }
        string sql = em.Select(s, cols);
        var savedFrame = activeFrame;
        activeFrame = f;
        ResultSet rs;
        try { rs = Query(sql, em.Args, cols); }
        finally { activeFrame = savedFrame; }
        f.S.RowCount = rs.Rows.Count;
        if (cols.Any(c => c.AssignVar != null)) { Done(f, TokenWriter.CmdSelect, rs.Rows.Count); return; }
        Output(f, rs);
        Done(f, TokenWriter.CmdSelect, rs.Rows.Count);
    }

    void Insert(InsertStatement s, Frame f)
    {
        var em = new Emitter(this, f);
        string sql = em.Insert(s, out var t, out var oc, out var exec);
        if (exec != null)
        {
            var cap = new List<ResultSet>();
            var saved = f.Capture;
            f.Capture = cap;
            try { Execute(exec, f); } finally { f.Capture = saved; }
            var cols = em.InsertColumns.Select(n => t.Col(n)).ToList();
            string ins = $"INSERT INTO {Emitter.Q(t.Sqlite)} ({string.Join(", ", cols.Select(c => Emitter.Q(c.Name)))}) VALUES ({string.Join(", ", cols.Select((c, i) => Emitter.Convert("@a" + i, null, c.Type)))})";
            long count = 0;
            foreach (var rs in cap)
                foreach (var row in rs.Rows)
                {
                    if (row.Length != cols.Count) throw new TsqlError(213, "Column name or number of supplied values does not match table definition.");
                    count += NonQuery(ins, row.ToList());
                }
            AfterInsert(f, t, count);
            return;
        }
        long n;
        if (oc != null) { var rs = Query(sql, em.Args, oc); n = rs.Rows.Count; AfterInsert(f, t, n, quiet: true); Output(f, rs); Done(f, TokenWriter.CmdInsert, n); return; }
        n = NonQuery(sql, em.Args);
        AfterInsert(f, t, n);
    }

    void AfterInsert(Frame f, Table t, long n, bool quiet = false)
    {
        if (t.Identity != null && n > 0)
        {
            object id = Scalar("SELECT last_insert_rowid()", null);
            f.ScopeIdentity = f.S.LastIdentity = id;
        }
        f.S.RowCount = n;
        if (!quiet) Done(f, TokenWriter.CmdInsert, n);
    }

    void Modified(Frame f, string sql, Emitter em, List<OutCol> oc, ushort cmd)
    {
        long n;
        if (oc != null) { var rs = Query(sql, em.Args, oc); n = rs.Rows.Count; Output(f, rs); }
        else n = NonQuery(sql, em.Args);
        f.S.RowCount = n;
        Done(f, cmd, n);
    }

    void SetVariable(SetVariableStatement s, Frame f)
    {
        if (s.CursorDefinition != null || s.Identifier != null) throw new TsqlError(40000, "The SQL Server stand-in does not support this SET form.");
        var v = f.Var(s.Variable.Name);
        ScalarExpression e = s.Expression;
        if (s.AssignmentKind != AssignmentKind.Equals)
        {
            var op = s.AssignmentKind switch
            {
                AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
                AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
                AssignmentKind.ModEquals => BinaryExpressionType.Modulo, AssignmentKind.BitwiseAndEquals => BinaryExpressionType.BitwiseAnd,
                AssignmentKind.BitwiseOrEquals => BinaryExpressionType.BitwiseOr, _ => BinaryExpressionType.BitwiseXor
            };
            e = new BinaryExpression { FirstExpression = s.Variable, SecondExpression = s.Expression, BinaryExpressionType = op };
        }
        v.Value = Conv.To(Eval(e, f, out var t), v.Type, -1, t);
        f.S.RowCount = 1;
    }

    void RaiseError(RaiseErrorStatement s, Frame f)
    {
        var first = Eval(s.FirstParameter, f, out var ft);
        int number = 50000; string msg;
        if (first is long id) { number = (int)id; msg = $"Error {id} raised."; }
        else msg = Conv.ToText(first, ft) ?? "";
        var args = s.OptionalParameters.Select(p => Eval(p, f, out _)).ToList();
        int ai = 0;
        msg = Regex.Replace(msg, @"%[-+ 0#]*(\d+|\*)?(\.\d+)?(h|l)?([disuoxXc%])", m =>
        {
            if (m.Groups[4].Value == "%") return "%";
            object a = ai < args.Count ? args[ai++] : null;
            if (a == null) return "(null)";
            return m.Groups[4].Value switch
            {
                "x" => System.Convert.ToInt64(a).ToString("x"), "X" => System.Convert.ToInt64(a).ToString("X"),
                "d" or "i" or "u" => System.Convert.ToInt64(Conv.ToDouble(a)).ToString(), _ => Conv.ToText(a, null)
            };
        });
        int severity = System.Convert.ToInt32(Eval(s.SecondParameter, f, out _) ?? 16L);
        int state = System.Convert.ToInt32(Eval(s.ThirdParameter, f, out _) ?? 1L);
        var err = new TsqlError(number, msg, (byte)Math.Clamp(severity, 0, 25), (byte)Math.Clamp(state, 0, 255));
        if (severity <= 10) { f.S.Out.Message(err, true, f.Routine?.Name, 1); return; }
        if (f.S.TryDepth > 0) throw err;
        f.S.LastError = number;
        f.S.Errors.Add(err);
        f.S.Out.Message(err, false, f.Routine?.Name, 1);
    }

    // ------------------------------------------------------------------ procedures and functions

    void Execute(ExecuteSpecification spec, Frame f)
    {
        switch (spec.ExecutableEntity)
        {
            case ExecutableStringList sl:
            {
                string sql = string.Concat(sl.Strings.Select(x => Conv.ToText(Eval(x, f, out var t), t)));
                var child = new Frame { S = f.S, Db = f.Db, InProc = true, Capture = f.Capture, Caught = f.Caught };
                try { foreach (var b in Parse(sql)) ExecList(b.Statements, child); }
                finally { DropOwned(child); }
                break;
            }
            case ExecutableProcedureReference pr:
            {
                List<string> parts;
                if (pr.ProcedureReference.ProcedureReference != null) parts = pr.ProcedureReference.ProcedureReference.Name.Identifiers.Select(i => i.Value).ToList();
                else parts = SplitName(Conv.ToText(f.Var(pr.ProcedureReference.ProcedureVariable.Name).Value, null) ?? "");
                var args = new List<Arg>();
                foreach (var p in pr.Parameters)
                {
                    var a = new Arg { Name = p.Variable?.Name, Output = p.IsOutput, Expr = p.ParameterValue };
                    if (p.ParameterValue is DefaultLiteral) a.IsDefault = true;
                    else if (p.ParameterValue is ColumnReferenceExpression { MultiPartIdentifier.Count: 1 } bare) { a.Value = bare.MultiPartIdentifier.Identifiers[0].Value; a.Type = SqlType.NVarChar(4000); }
                    else { a.Value = Eval(p.ParameterValue, f, out var t); a.Type = t; }
                    args.Add(a);
                }
                object result;
                if (parts[^1].Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    if (args.Count == 0) throw new TsqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                    string decl = args.Count > 1 && (args[1].Name == null || args[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) ? Conv.ToText(args[1].Value, null) : null;
                    var rest = args.Skip(decl != null ? 2 : 1).ToList();
                    SpExecuteSql(Conv.ToText(args[0].Value, null), decl, rest, f);
                    result = 0L;
                    args = rest;
                }
                else
                {
                    var r = FindRoutine(parts, f.Db) ?? throw new TsqlError(2812, $"Could not find stored procedure '{string.Join(".", parts)}'.");
                    result = Invoke(r, args, f);
                    if (r.IsFunction && spec.Variable != null) { var v = f.Var(spec.Variable.Name); v.Value = Conv.To(result, v.Type, -1, r.Returns); return; }
                }
                foreach (var a in args)
                    if (a.Output && a.Expr is VariableReference vr && (a.Param != null || a.OutType != null))
                    {
                        var v = f.Var(vr.Name);
                        v.Value = Conv.To(a.OutValue, v.Type, -1, a.OutType);
                    }
                if (spec.Variable != null) { var v = f.Var(spec.Variable.Name); v.Value = Conv.To(result, v.Type, -1, SqlType.Int); }
                break;
            }
            default: throw new TsqlError(40000, "The SQL Server stand-in does not support this EXECUTE form.");
        }
    }

    /// <summary>Calls a procedure or scalar function; returns the return status or the function's value.</summary>
    object Invoke(Routine r, List<Arg> args, Frame caller)
    {
        if (r.IsFunction && r.Returns == null) throw new TsqlError(40000, $"The SQL Server stand-in does not support table-valued function '{r.Name}'.");
        var s = caller.S;
        if (s.Depth >= 32) throw new TsqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        var f = new Frame { S = s, Db = r.Db, InProc = true, Routine = r, Capture = caller.Capture, Caught = caller.Caught };
        int pos = 0;
        foreach (var a in args)
        {
            ProcParam p;
            if (a.Name == null)
            {
                if (pos >= r.Params.Count) throw new TsqlError(8144, $"Procedure or function {r.Name} has too many arguments specified.");
                p = r.Params[pos++];
            }
            else p = r.Params.FirstOrDefault(x => x.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase))
                ?? throw new TsqlError(8145, $"{a.Name} is not a parameter for procedure {r.Name}.");
            if (f.Vars.ContainsKey(p.Name)) throw new TsqlError(8143, $"Parameter '{p.Name}' was supplied multiple times.");
            a.Param = p;
            if (a.IsDefault) continue;
            f.Vars[p.Name] = new Var { Type = p.Type, Value = Conv.To(a.Value, p.Type, -1, a.Type) };
        }
        foreach (var p in r.Params)
        {
            if (f.Vars.ContainsKey(p.Name)) continue;
            if (p.Default == null)
                throw r.IsFunction ? new TsqlError(313, $"An insufficient number of arguments were supplied for the procedure or function {r.Name}.")
                    : new TsqlError(201, $"Procedure or function '{r.Name}' expects parameter '{p.Name}', which was not supplied.");
            f.Vars[p.Name] = new Var { Type = p.Type, Value = Conv.To(Eval(p.Default, f, out var dt), p.Type, -1, dt) };
        }
        bool savedNoCount = s.NoCount;
        s.Depth++;
        try { ExecList(r.Body.StatementList?.Statements ?? new List<TSqlStatement>(), f); }
        finally { s.NoCount = savedNoCount; s.Depth--; DropOwned(f); }
        foreach (var a in args)
            if (a.Param != null && a.Output)
            {
                if (!a.Param.Output) { a.OutValue = a.Value; a.OutType = a.Type; continue; }
                a.OutValue = f.Vars[a.Param.Name].Value; a.OutType = a.Param.Type;
            }
        return r.IsFunction ? Conv.To(f.Return, r.Returns) : f.Return ?? 0L;
    }

    Frame activeFrame;   // the frame whose SELECT @v = ... is running (for tsetvar / tgetvar)

    public object GetVar(string name) => (activeFrame ?? throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".")).Var(name).Value;

    public object SetVar(string name, object value, string fromType)
    {
        var v = (activeFrame ?? throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".")).Var(name);
        v.Value = Conv.To(value, v.Type, -1, string.IsNullOrEmpty(fromType) ? null : SqlType.Parse(fromType));
        return v.Value;
    }

    /// <summary>Called by SQLite when a query uses a scalar user-defined function.</summary>
    public object CallFunctionFromSql(string key, object[] values)
    {
        var r = routines.GetValueOrDefault(key) ?? throw new TsqlError(4121, $"Cannot find the user-defined function '{key}'.");
        var s = current ?? NewSession(0, r.Db);
        var caller = new Frame { S = s, Db = r.Db, InProc = true };
        var savedOut = s.Out;
        s.Out = new TokenWriter();
        try { return Invoke(r, values.Select(v => new Arg { Value = v }).ToList(), caller); }
        finally { s.Out = savedOut; }
    }

    void SpExecuteSql(string stmt, string decl, List<Arg> args, Frame caller)
    {
        var f = new Frame { S = caller.S, Db = caller.Db, InProc = true, Capture = caller.Capture, Caught = caller.Caught };
        var ps = new List<ProcParam>();
        if (!string.IsNullOrWhiteSpace(decl))
        {
            foreach (var part in SplitTopLevel(decl))
            {
                var m = Regex.Match(part, @"^\s*(@[\w@#$]+)\s+(.+?)(\s+(OUTPUT|OUT))?\s*(=\s*(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!m.Success) throw new TsqlError(102, $"Incorrect syntax near '{part.Trim()}'.", 15);
                ps.Add(new ProcParam { Name = m.Groups[1].Value, Type = SqlType.Parse(m.Groups[2].Value.Trim()), Output = m.Groups[3].Success });
            }
        }
        int pos = 0;
        foreach (var a in args)
        {
            var p = a.Name == null ? (pos < ps.Count ? ps[pos++] : throw new TsqlError(8144, "Procedure or function has too many arguments specified."))
                : ps.FirstOrDefault(x => x.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase))
                  ?? throw new TsqlError(8145, $"{a.Name} is not a parameter for procedure sp_executesql.");
            a.Param = p;
            f.Vars[p.Name] = new Var { Type = p.Type, Value = a.IsDefault ? null : Conv.To(a.Value, p.Type, -1, a.Type) };
        }
        foreach (var p in ps)
            if (!f.Vars.ContainsKey(p.Name))
                throw new TsqlError(8178, $"The parameterized query '({decl})' expects the parameter '{p.Name}', which was not supplied.");
        try { foreach (var b in Parse(stmt)) ExecList(b.Statements, f); }
        finally { DropOwned(f); }
        foreach (var a in args)
            if (a.Output && a.Param != null) { a.OutValue = f.Vars[a.Param.Name].Value; a.OutType = a.Param.Type; }
    }

    static List<string> SplitTopLevel(string s)
    {
        var parts = new List<string>(); int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')') depth--;
            else if (s[i] == ',' && depth == 0) { parts.Add(s[start..i]); start = i + 1; }
        }
        parts.Add(s[start..]);
        return parts.Where(p => p.Trim().Length > 0).ToList();
    }
}
