// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// The engine: the catalog (databases, tables, procedures, functions) over one in-memory
// SQLite database, sessions, the global lock, and the interpreter that runs T-SQL control flow
// and hands each query to SQLite through the Emitter.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub;

/// <summary>
/// Keeps every database in one in-memory SQLite connection, which differs from SQL Server. Each
/// table becomes a SQLite table named from the upper-cased database name, a dot and the table name.
/// Procedures and functions are kept as parsed ScriptDom bodies and interpreted statement by
/// statement, and the Emitter translates each query for SQLite to run. SQL Server locks at row,
/// page or table level, but here one semaphore serializes all sessions, and a session with an open
/// transaction keeps it between requests.
/// </summary>
sealed class Column
{
    public string Name; public SqlType Type; public bool Identity; public bool NotNull; public string DefaultSql;
}

sealed class Table
{
    public string Db, Name, Sqlite;
    public List<Column> Cols = new();
    public string Pk;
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

sealed class Var { public SqlType Type; public object Value; }

/// <summary>An argument of a procedure call (RPC or EXEC).</summary>
sealed class Arg
{
    public string Name; public object Value; public SqlType Type; public bool Output;
    public ProcParam Param; public object OutValue; public SqlType OutType;
}

sealed class Session
{
    public int Spid; public string LoginDb, CurrentDb; public bool NoCount; public int TranCount; public long TranId;
    public long RowCount; public int Depth;
    public TokenWriter Out = new();
    public Func<bool> Cancelled;   // polls for ATTENTION from the client
    public readonly List<TsqlError> Errors = new();
}

sealed class Frame
{
    public Session S; public string Db; public bool InProc; public Routine Routine;
    public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public object ScopeIdentity; public object Return;
    public Var Var(string name) => Vars.TryGetValue(name, out var v) ? v : throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".");
}

enum Flow { Next, Return }

sealed class Engine
{
    /// <summary>
    /// SQL Server's default LOCK_TIMEOUT of -1 waits without limit, but here a request that waits
    /// this many seconds for the global lock fails with error 1222.
    /// </summary>
    public static int LockTimeoutSeconds = 60;
    readonly SqliteConnection db;
    readonly Dictionary<string, string> databases = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Table> tables = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Routine> routines = new(StringComparer.OrdinalIgnoreCase);
    readonly SemaphoreSlim gate = new(1, 1);
    volatile Session owner;
    Session current;

    public Engine()
    {
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        Functions.Register(db, this);
        NonQuery("PRAGMA trusted_schema = ON", null);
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
        s.CurrentDb = s.LoginDb; s.NoCount = false; s.RowCount = 0;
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
        s.Errors.Add(err);
        s.Out.Message(err, false);
        s.Out.Done(doneToken, (ushort)(TokenWriter.Error | more), 0, 0);
    }

    public void RunBatch(Session s, string sql)
    {
        var f = new Frame { S = s, Db = s.CurrentDb };
        try
        {
            // The ScriptDom parser splits the text on GO, so one request that contains GO runs
            // here as several batches. SQL Server leaves GO to client tools and rejects it as a
            // syntax error.
            foreach (var batch in Parse(sql)) { f.Vars.Clear(); ExecList(batch.Statements, f); }
            s.Out.Finish(TokenWriter.DONE);
        }
        catch (Exception e) { Report(s, e, TokenWriter.DONE, 0); }
    }

    public void RunRpc(Session s, string name, List<RpcParam> ps, bool last)
    {
        ushort more = last ? (ushort)0 : TokenWriter.More;
        var args = ps.Select(p => new Arg { Name = string.IsNullOrEmpty(p.Name) ? null : p.Name, Value = p.Value, Type = p.Type, Output = p.Output }).ToList();
        try
        {
            long status = 0;
            var top = new Frame { S = s, Db = s.CurrentDb, InProc = true };
            var parts = name.Trim().Split('.').ToList();
            if (parts[^1].Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (args.Count == 0) throw new TsqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                string decl = args.Count > 1 && (args[1].Name == null || args[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) ? Conv.ToText(args[1].Value, null) : null;
                SpExecuteSql(Conv.ToText(args[0].Value, null), decl, args.Skip(decl != null ? 2 : 1).ToList(), top);
            }
            else
            {
                var r = FindRoutine(parts, s.CurrentDb) ?? throw new TsqlError(2812, $"Could not find stored procedure '{name}'.");
                var result = Invoke(r, args, top);
                if (!r.IsFunction) status = System.Convert.ToInt64(result ?? 0L);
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
                    CommitTran(s);
                    if (begin) BeginTran(s);
                    break;
                }
                case 8:
                {
                    r.BVarChar(); bool begin = !r.AtEnd && r.U8() == 1;
                    RollbackTran(s);
                    if (begin) BeginTran(s);
                    break;
                }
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
        s.Out.EnvChangeBin(9, null, Descriptor(s));
    }

    void RollbackTran(Session s)
    {
        if (s.TranCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        s.TranCount = 0;
        try { NonQuery("ROLLBACK", null); } catch (TsqlError) { }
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

    string DbName(string name, Frame f) => string.IsNullOrEmpty(name) ? f.Db : CanonDb(name);
    string CanonDb(string name) => databases.TryGetValue(name, out var d) ? d : name;

    /// <summary>
    /// Only the database and base name form the key and the schema part is ignored, so dbo.T and
    /// another schema's T are the same table here. In SQL Server, schemas keep such objects apart.
    /// </summary>
    public Table ResolveTable(SchemaObjectName n, Frame f) =>
        tables.GetValueOrDefault(DbName(n.DatabaseIdentifier?.Value, f) + "." + n.BaseIdentifier.Value)
        ?? throw new TsqlError(208, $"Invalid object name '{string.Join(".", n.Identifiers.Select(i => i.Value))}'.");

    public Routine FindRoutine(string dbName, string name) => routines.GetValueOrDefault(CanonDb(dbName) + "." + name);

    Routine FindRoutine(List<string> parts, string currentDb) =>
        routines.GetValueOrDefault((parts.Count >= 3 && parts[^3].Length > 0 ? (databases.TryGetValue(parts[^3], out var d) ? d : parts[^3]) : currentDb) + "." + parts[^1]);

    static string Ddl(Table t)
    {
        var parts = new List<string>();
        foreach (var c in t.Cols)
            parts.Add(Emitter.Q(c.Name) + " " + (c.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : c.Type.SqliteDecl)
                + (c.NotNull && !c.Identity ? " NOT NULL" : "") + (c.DefaultSql != null ? " DEFAULT (" + c.DefaultSql + ")" : ""));
        if (t.Pk != null && t.Pk != t.Identity?.Name) parts.Add((t.Identity == null ? "PRIMARY KEY (" : "UNIQUE (") + Emitter.Q(t.Pk) + ")");
        return "CREATE TABLE " + Emitter.Q(t.Sqlite) + " (" + string.Join(", ", parts) + ")";
    }

    Column ColumnFrom(ColumnDefinition cd, Table t, Frame f)
    {
        if (cd.DataType == null) throw new TsqlError(40000, $"The SQL Server stand-in does not support computed column '{cd.ColumnIdentifier.Value}'.");
        var c = new Column { Name = cd.ColumnIdentifier.Value, Type = SqlType.FromRef(cd.DataType), Identity = cd.IdentityOptions != null };
        // Only the seed is checked, so any increment is accepted. SQLite's AUTOINCREMENT still
        // picks the next rowid, so IDENTITY(1,2) does not step by 2 as it does in SQL Server.
        if (c.Identity && cd.IdentityOptions.IdentitySeed is not (null or IntegerLiteral { Value: "1" }))
            throw new TsqlError(40000, "The SQL Server stand-in does not support IDENTITY seeds other than 1.");
        foreach (var con in cd.Constraints)
        {
            if (con is NullableConstraintDefinition n) c.NotNull = !n.Nullable;
            if (con is UniqueConstraintDefinition u)
            {
                if (!u.IsPrimaryKey) throw new TsqlError(40000, "The SQL Server stand-in does not support UNIQUE constraints.");
                // A second column marked PRIMARY KEY just replaces Pk and the earlier key is
                // dropped. SQL Server refuses a table with two primary keys.
                t.Pk = c.Name; c.NotNull = true;
            }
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

    void CreateTable(CreateTableStatement st, Frame f)
    {
        var n = st.SchemaObjectName;
        if (st.SelectStatement != null || st.Definition == null) throw new TsqlError(40000, "The SQL Server stand-in does not support CREATE TABLE AS SELECT.");
        if (st.Definition.TableConstraints.Count > 0) throw new TsqlError(40000, "The SQL Server stand-in does not support table constraints.");
        var t = MakeTable(n, f);
        foreach (var cd in st.Definition.ColumnDefinitions) t.Cols.Add(ColumnFrom(cd, t, f));
        NonQuery(Ddl(t), null);
        tables[t.Db + "." + t.Name] = t;
    }

    Table MakeTable(SchemaObjectName n, Frame f)
    {
        string b = n.BaseIdentifier.Value;
        if (b.StartsWith('#')) throw new TsqlError(40000, "The SQL Server stand-in does not support temporary tables.");
        string d = DbName(n.DatabaseIdentifier?.Value, f);
        if (!databases.ContainsKey(d)) throw new TsqlError(911, $"Database '{d}' does not exist. Make sure that the name is entered correctly.");
        if (tables.ContainsKey(d + "." + b) || routines.ContainsKey(d + "." + b)) throw new TsqlError(2714, $"There is already an object named '{b}' in the database.");
        return new Table { Db = d, Name = b, Sqlite = d.ToUpperInvariant() + "." + b };
    }

    void DefineRoutine(ProcedureStatementBodyBase st, Frame f)
    {
        bool isFunc = st is FunctionStatementBody;
        var n = st is ProcedureStatementBody p ? p.ProcedureReference.Name : ((FunctionStatementBody)st).Name;
        string d = DbName(n.DatabaseIdentifier?.Value, f);
        string key = d + "." + n.BaseIdentifier.Value;
        if (routines.ContainsKey(key) || tables.ContainsKey(key))
            throw new TsqlError(2714, $"There is already an object named '{n.BaseIdentifier.Value}' in the database.");
        var r = new Routine { Db = d, Name = n.BaseIdentifier.Value, Body = st, IsFunction = isFunc };
        foreach (var pp in st.Parameters)
            r.Params.Add(new ProcParam { Name = pp.VariableName.Value, Type = SqlType.FromRef(pp.DataType), Default = pp.Value, Output = pp.Modifier == ParameterModifier.Output });
        if (st is FunctionStatementBody fb)
            r.Returns = fb.ReturnType is ScalarFunctionReturnType sr ? SqlType.FromRef(sr.DataType) : null;
        routines[key] = r;
    }

    // ------------------------------------------------------------------ interpreter

    Flow ExecList(IList<TSqlStatement> list, Frame f)
    {
        foreach (var st in list)
        {
            if (f.S.Cancelled?.Invoke() == true) throw new OperationCanceledException();
            var fl = Exec(st, f);
            if (fl != Flow.Next) return fl;
        }
        return Flow.Next;
    }

    void Done(Frame f, ushort cmd, long count)
    {
        ushort st = (ushort)(TokenWriter.More | (f.S.NoCount ? 0 : TokenWriter.Count));
        f.S.Out.Done(f.InProc ? TokenWriter.DONEINPROC : TokenWriter.DONE, st, cmd, count);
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
                string sql = em.Update(s.UpdateSpecification);
                Modified(f, sql, em, TokenWriter.CmdUpdate);
                break;
            }
            case DeleteStatement s:
            {
                var em = new Emitter(this, f);
                string sql = em.Delete(s.DeleteSpecification);
                Modified(f, sql, em, TokenWriter.CmdDelete);
                break;
            }
            case DeclareVariableStatement s:
                foreach (var d in s.Declarations)
                {
                    var type = SqlType.FromRef(d.DataType);
                    // SQL Server rejects a second DECLARE of the same name in one batch with error
                    // 134 before running it, but here it is accepted. Without a value it keeps the
                    // old value, and with one it overwrites it.
                    if (d.Value == null && f.Vars.ContainsKey(d.VariableName.Value)) continue;
                    object v = d.Value == null ? null : Conv.To(Eval(d.Value, f, out var vt), type, -1, vt);
                    f.Vars[d.VariableName.Value] = new Var { Type = type, Value = v };
                }
                break;
            case SetVariableStatement s: SetVariable(s, f); break;
            case IfStatement s:
                if (EvalBool(s.Predicate, f)) return Exec(s.ThenStatement, f);
                return s.ElseStatement != null ? Exec(s.ElseStatement, f) : Flow.Next;
            case WhileStatement s:
                while (EvalBool(s.Predicate, f))
                {
                    if (f.S.Cancelled?.Invoke() == true) throw new OperationCanceledException();
                    if (Exec(s.Statement, f) == Flow.Return) return Flow.Return;
                }
                break;
            case BeginEndBlockStatement s: return ExecList(s.StatementList.Statements, f);
            case ReturnStatement s:
                if (s.Expression != null)
                {
                    var v = Eval(s.Expression, f, out var rt);
                    f.Return = f.Routine?.IsFunction == true ? Conv.To(v, f.Routine.Returns, -1, rt) : Conv.To(v, SqlType.Int, -1, rt);
                }
                return Flow.Return;
            case ExecuteStatement s: Execute(s.ExecuteSpecification, f); break;
            case PredicateSetStatement s:
                // Only SET NOCOUNT is handled. Other predicate SET options that SQL Server
                // accepts, such as XACT_ABORT or ANSI_NULLS, raise error 40000 here.
                if (s.Options != SetOptions.NoCount) throw new TsqlError(40000, $"The SQL Server stand-in does not support SET {s.Options}.");
                f.S.NoCount = s.IsOn;
                break;
            case UseStatement s: Use(s.DatabaseName.Value, f); break;
            case CreateDatabaseStatement s:
                if (databases.ContainsKey(s.DatabaseName.Value)) throw new TsqlError(1801, $"Database '{s.DatabaseName.Value}' already exists. Choose a different database name.");
                // CREATE DATABASE only records the name and creates no storage of its own. Its
                // tables go into the same SQLite connection as every other database's tables.
                lock (databases) databases[s.DatabaseName.Value] = s.DatabaseName.Value;
                break;
            case CreateTableStatement s: CreateTable(s, f); break;
            case CreateProcedureStatement or CreateFunctionStatement: DefineRoutine((ProcedureStatementBodyBase)st, f); break;
            // Any other statement, including DROP, ALTER and TRY...CATCH, fails with error 40000
            // where SQL Server would run it.
            default: throw new TsqlError(40000, $"The SQL Server stand-in does not support {st.GetType().Name.Replace("Statement", "")} statements.");
        }
        return Flow.Next;
    }

    void Use(string name, Frame f)
    {
        if (!databases.TryGetValue(name, out var d)) throw new TsqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        string old = f.Db;
        f.Db = d;
        if (!f.InProc)
        {
            f.S.CurrentDb = d;
            f.S.Out.EnvChange(1, d, old);
            f.S.Out.Message(new TsqlError(5701, $"Changed database context to '{d}'.", 0, 1), true);
        }
    }

    void Select(SelectStatement s, Frame f)
    {
        if (s.Into != null) throw new TsqlError(40000, "The SQL Server stand-in does not support SELECT ... INTO.");
        var em = new Emitter(this, f);
        var cols = new List<OutCol>();
        string sql = em.Select(s, cols);
        var savedFrame = activeFrame;
        activeFrame = f;
        ResultSet rs;
        try { rs = Query(sql, em.Args, cols); }
        finally { activeFrame = savedFrame; }
        f.S.RowCount = rs.Rows.Count;
        if (cols.Any(c => c.AssignVar != null)) { Done(f, TokenWriter.CmdSelect, rs.Rows.Count); return; }
        f.S.Out.Results(rs);
        Done(f, TokenWriter.CmdSelect, rs.Rows.Count);
    }

    void Insert(InsertStatement s, Frame f)
    {
        var em = new Emitter(this, f);
        string sql = em.Insert(s, out var t);
        long n = NonQuery(sql, em.Args);
        if (t.Identity != null && n > 0) f.ScopeIdentity = Scalar("SELECT last_insert_rowid()", null);
        f.S.RowCount = n;
        Done(f, TokenWriter.CmdInsert, n);
    }

    void Modified(Frame f, string sql, Emitter em, ushort cmd)
    {
        long n = NonQuery(sql, em.Args);
        f.S.RowCount = n;
        Done(f, cmd, n);
    }

    void SetVariable(SetVariableStatement s, Frame f)
    {
        if (s.CursorDefinition != null || s.Identifier != null || s.AssignmentKind != AssignmentKind.Equals)
            throw new TsqlError(40000, "The SQL Server stand-in does not support this SET form.");
        var v = f.Var(s.Variable.Name);
        v.Value = Conv.To(Eval(s.Expression, f, out var t), v.Type, -1, t);
        f.S.RowCount = 1;
    }

    // ------------------------------------------------------------------ procedures and functions

    void Execute(ExecuteSpecification spec, Frame f)
    {
        if (spec.ExecutableEntity is not ExecutableProcedureReference { ProcedureReference.ProcedureReference: not null } pr)
            throw new TsqlError(40000, "The SQL Server stand-in does not support this EXECUTE form.");
        var parts = pr.ProcedureReference.ProcedureReference.Name.Identifiers.Select(i => i.Value).ToList();
        var args = new List<Arg>();
        foreach (var p in pr.Parameters)
        {
            // SQL Server copies OUTPUT arguments of EXEC back into the caller's variables, but
            // here such an EXEC is refused. RPC calls still get their output values back through
            // Arg.OutValue.
            if (p.IsOutput) throw new TsqlError(40000, "The SQL Server stand-in does not support OUTPUT arguments in EXECUTE.");
            var a = new Arg { Name = p.Variable?.Name };
            a.Value = Eval(p.ParameterValue, f, out var t); a.Type = t;
            args.Add(a);
        }
        var r = FindRoutine(parts, f.Db) ?? throw new TsqlError(2812, $"Could not find stored procedure '{string.Join(".", parts)}'.");
        object result = Invoke(r, args, f);
        if (spec.Variable != null) { var v = f.Var(spec.Variable.Name); v.Value = Conv.To(result, v.Type, -1, r.IsFunction ? r.Returns : SqlType.Int); }
    }

    /// <summary>Calls a procedure or scalar function; returns the return status or the function's value.</summary>
    object Invoke(Routine r, List<Arg> args, Frame caller)
    {
        if (r.IsFunction && r.Returns == null) throw new TsqlError(40000, $"The SQL Server stand-in does not support table-valued function '{r.Name}'.");
        var s = caller.S;
        if (s.Depth >= 32) throw new TsqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        var f = new Frame { S = s, Db = r.Db, InProc = true, Routine = r };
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
        finally { s.NoCount = savedNoCount; s.Depth--; }
        foreach (var a in args)
            if (a.Param != null && a.Output)
            {
                if (!a.Param.Output) { a.OutValue = a.Value; a.OutType = a.Type; continue; }
                a.OutValue = f.Vars[a.Param.Name].Value; a.OutType = a.Param.Type;
            }
        return r.IsFunction ? Conv.To(f.Return, r.Returns) : f.Return ?? 0L;
    }

    Frame activeFrame;   // the frame whose SELECT @v = ... is running (for tsetvar)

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
        var f = new Frame { S = caller.S, Db = caller.Db, InProc = true };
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
            f.Vars[p.Name] = new Var { Type = p.Type, Value = Conv.To(a.Value, p.Type, -1, a.Type) };
        }
        foreach (var p in ps)
            if (!f.Vars.ContainsKey(p.Name))
                throw new TsqlError(8178, $"The parameterized query '({decl})' expects the parameter '{p.Name}', which was not supplied.");
        foreach (var b in Parse(stmt)) ExecList(b.Statements, f);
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
