// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// Translates ScriptDom T-SQL syntax trees into SQLite SQL text, inferring the T-SQL type of every
// expression on the way. Variables become bound parameters (@a0, @a1, ...) holding their current
// values; identifiers are quoted with backticks; string comparisons use the TSQL collation.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub;

/// <summary>A result column: its name, its inferred type and, for SELECT @v = ..., the variable.</summary>
sealed class OutCol
{
    public string Name; public SqlType Type; public string AssignVar;
    public OutCol Copy() => new() { Name = Name, Type = Type };
}

sealed class Emitter
{
    readonly Engine E; readonly Frame F;
    public readonly List<object> Args = new();
    public bool SawStar;
    bool outputMode, dynamicVars;

    sealed class Source { public string Alias; public List<OutCol> Cols; public Table Table; }
    readonly List<List<Source>> scopes = new();
    readonly List<Dictionary<string, Source>> ctes = new();

    public Emitter(Engine e, Frame f) { E = e; F = f; }

    public string Arg(object v) { Args.Add(v); return "@a" + (Args.Count - 1); }
    public static string Q(string id) => "`" + id.Replace("`", "``") + "`";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    static TsqlError NotSupported(string what) => new(40000, $"The SQL Server stand-in does not support {what}.");

    /// <summary>SQL that converts an expression to a T-SQL type as CAST does (skipped when the types match).</summary>
    public static string Convert(string sql, SqlType from, SqlType to, int style = -1, bool tryOnly = false)
    {
        if (style < 0 && !tryOnly && from != null && to != null && from.ToString() == to.ToString() && !from.IsString) return sql;
        return $"tconvert({sql}, '{to}', {style}, '{from}', {(tryOnly ? 1 : 0)})";
    }

    void AddSource(string alias, List<OutCol> cols, Table t = null) =>
        scopes[^1].Add(new Source { Alias = alias, Cols = cols, Table = t });
    static List<OutCol> ColsOf(Table t) => t.Cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList();

    // ------------------------------------------------------------------ queries

    public string Select(SelectStatement st, List<OutCol> cols, bool positional = false) =>
        Query(st.QueryExpression, cols, st.WithCtesAndXmlNamespaces, positional);

    public string Query(QueryExpression q, List<OutCol> cols, WithCtesAndXmlNamespaces with = null, bool positional = false)
    {
        if (with == null || with.CommonTableExpressions.Count == 0) return QueryExpr(q, cols, positional);
        var map = new Dictionary<string, Source>(StringComparer.OrdinalIgnoreCase);
        ctes.Add(map);
        try
        {
            var parts = new List<string>();
            foreach (var cte in with.CommonTableExpressions)
            {
                string name = cte.ExpressionName.Value;
                var src = new Source { Alias = name, Cols = cte.Columns.Select(c => new OutCol { Name = c.Value }).ToList() };
                map[name] = src;
                var cc = new List<OutCol>();
                string body = QueryExpr(cte.QueryExpression, cc, false);
                for (int i = 0; i < cte.Columns.Count && i < cc.Count; i++) cc[i].Name = cte.Columns[i].Value;
                src.Cols = cc;
                parts.Add(Q(name) + (cte.Columns.Count > 0 ? "(" + string.Join(", ", cte.Columns.Select(c => Q(c.Value))) + ")" : "") + " AS (" + body + ")");
            }
            return "WITH RECURSIVE " + string.Join(", ", parts) + " " + QueryExpr(q, cols, positional);
        }
        finally { ctes.RemoveAt(ctes.Count - 1); }
    }

    string QueryExpr(QueryExpression q, List<OutCol> cols, bool positional)
    {
        switch (q)
        {
            case QuerySpecification qs: return Spec(qs, cols, positional);
            case QueryParenthesisExpression p:
            {
                string inner = QueryExpr(p.QueryExpression, cols, positional);
                if (p.OrderByClause == null && p.OffsetClause == null) return inner;
                return "SELECT * FROM (" + inner + ")" + OrderBy(p.OrderByClause, compound: true) + Limit(p.OffsetClause, null);
            }
            case BinaryQueryExpression b:
            {
                string left = Member(b.FirstQueryExpression, cols, positional);
                var rc = new List<OutCol>();
                string right = Member(b.SecondQueryExpression, rc, positional);
                for (int i = 0; i < cols.Count && i < rc.Count; i++) cols[i].Type = SqlType.Higher(cols[i].Type, rc[i].Type);
                string op = b.BinaryQueryExpressionType switch
                {
                    BinaryQueryExpressionType.Union => b.All ? " UNION ALL " : " UNION ",
                    BinaryQueryExpressionType.Except => " EXCEPT ", _ => " INTERSECT "
                };
                return left + op + right + OrderBy(b.OrderByClause, compound: true) + Limit(b.OffsetClause, null);
            }
            default: throw NotSupported(q.GetType().Name);
        }
    }

    string Member(QueryExpression q, List<OutCol> cols, bool positional)
    {
        string s = QueryExpr(q, cols, positional);
        bool wrap = q.OrderByClause != null || q.OffsetClause != null || q is QuerySpecification { TopRowFilter: not null }
            || q is QueryParenthesisExpression { QueryExpression: BinaryQueryExpression or QueryParenthesisExpression or QuerySpecification { TopRowFilter: not null } };
        return wrap ? "SELECT * FROM (" + s + ")" : s;
    }

    string Spec(QuerySpecification qs, List<OutCol> cols, bool positional)
    {
        scopes.Add(new List<Source>());
        try
        {
            string from = qs.FromClause == null ? "" : " FROM " + string.Join(", ", qs.FromClause.TableReferences.Select(TableRef));
            var sel = new List<string>();
            foreach (var el in qs.SelectElements)
            {
                switch (el)
                {
                    case SelectScalarExpression se:
                    {
                        var (s, t) = Ex(se.Expression);
                        string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression { MultiPartIdentifier: not null } c
                            ? c.MultiPartIdentifier.Identifiers[^1].Value : "");
                        sel.Add(s + " AS " + Q(positional || name.Length == 0 ? "c" + cols.Count : name));
                        cols.Add(new OutCol { Name = name, Type = t });
                        break;
                    }
                    case SelectStarExpression star:
                    {
                        var all = scopes[^1];
                        var srcs = star.Qualifier == null ? all : all.Where(x => Eq(x.Alias, star.Qualifier.Identifiers[^1].Value)).ToList();
                        if (srcs.Count == 0)
                            throw new TsqlError(107, $"The column prefix '{string.Join(".", star.Qualifier?.Identifiers.Select(i => i.Value) ?? Array.Empty<string>())}' does not match with a table name or alias name used in the query.");
                        foreach (var src in srcs) cols.AddRange(src.Cols.Select(c => c.Copy()));
                        sel.Add(star.Qualifier == null ? "*" : Q(srcs[0].Alias) + ".*");
                        if (positional) SawStar = true;
                        break;
                    }
                    case SelectSetVariable sv:
                    {
                        // Assigned row by row inside SQLite, so that SELECT @s = @s + x FROM t accumulates.
                        dynamicVars = true;
                        var (s, t) = Ex(sv.Expression);
                        dynamicVars = false;
                        var target = F.Var(sv.Variable.Name);
                        if (sv.AssignmentKind == AssignmentKind.AddEquals)
                        {
                            string cur = $"tgetvar({Lit(sv.Variable.Name)})";
                            s = target.Type.IsString ? $"({cur} || {s})" : $"({cur} + {s})";
                        }
                        else if (sv.AssignmentKind != AssignmentKind.Equals) throw NotSupported("SELECT @v " + sv.AssignmentKind);
                        sel.Add($"tsetvar({Lit(sv.Variable.Name)}, {s}, '{t}') AS " + Q("c" + cols.Count));
                        cols.Add(new OutCol { Name = sv.Variable.Name, Type = t, AssignVar = sv.Variable.Name });
                        break;
                    }
                }
            }
            string where = qs.WhereClause?.SearchCondition != null ? " WHERE " + Bool(qs.WhereClause.SearchCondition) : "";
            string group = qs.GroupByClause == null ? "" : " GROUP BY " + string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g =>
                g is ExpressionGroupingSpecification eg ? Collated(Ex(eg.Expression)) : throw NotSupported("GROUP BY " + g.GetType().Name)));
            string having = qs.HavingClause != null ? " HAVING " + Bool(qs.HavingClause.SearchCondition) : "";
            return "SELECT " + (qs.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", sel)
                + from + where + group + having + OrderBy(qs.OrderByClause) + Limit(qs.OffsetClause, qs.TopRowFilter);
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    static string Collated((string s, SqlType t) e) => e.t == null || e.t.IsString ? e.s + " COLLATE TSQL" : e.s;

    /// <summary>ORDER BY; in a UNION (compound) a term names a result column, so qualifiers are dropped.</summary>
    string OrderBy(OrderByClause o, bool compound = false)
    {
        if (o == null) return "";
        return " ORDER BY " + string.Join(", ", o.OrderByElements.Select(x =>
            (x.Expression is IntegerLiteral il ? il.Value
             : compound && x.Expression is ColumnReferenceExpression { MultiPartIdentifier: not null } c ? Q(c.MultiPartIdentifier.Identifiers[^1].Value) + " COLLATE TSQL"
             : Collated(Ex(x.Expression))) + (x.SortOrder == SortOrder.Descending ? " DESC" : "")));
    }

    string Limit(OffsetClause off, TopRowFilter top)
    {
        if (top != null)
        {
            if (top.Percent) throw NotSupported("TOP ... PERCENT");
            return " LIMIT " + Ex(top.Expression).s;
        }
        if (off != null) return " LIMIT " + (off.FetchExpression != null ? Ex(off.FetchExpression).s : "-1") + " OFFSET " + Ex(off.OffsetExpression).s;
        return "";
    }

    Source FindCte(string name)
    {
        for (int i = ctes.Count - 1; i >= 0; i--) if (ctes[i].TryGetValue(name, out var s)) return s;
        return null;
    }

    string TableRef(TableReference tr)
    {
        switch (tr)
        {
            case NamedTableReference n:
            {
                string baseName = n.SchemaObject.BaseIdentifier.Value;
                string alias = n.Alias?.Value ?? baseName;
                if (n.SchemaObject.Count == 1 && FindCte(baseName) is Source cte)
                {
                    AddSource(alias, cte.Cols.Select(c => c.Copy()).ToList());
                    return Q(cte.Alias) + " AS " + Q(alias);
                }
                var t = E.ResolveTable(n.SchemaObject, F);
                AddSource(alias, ColsOf(t), t);
                return Q(t.Sqlite) + " AS " + Q(alias);
            }
            case VariableTableReference v:
            {
                var t = F.TableVar(v.Variable.Name);
                string alias = v.Alias?.Value ?? v.Variable.Name;
                AddSource(alias, ColsOf(t), t);
                return Q(t.Sqlite) + " AS " + Q(alias);
            }
            case QualifiedJoin j:
            {
                string l = TableRef(j.FirstTableReference);
                string r = TableRef(j.SecondTableReference);
                if (j.SecondTableReference is JoinTableReference) r = "(" + r + ")";
                string kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.Inner => " JOIN ", QualifiedJoinType.LeftOuter => " LEFT JOIN ",
                    QualifiedJoinType.RightOuter => " RIGHT JOIN ", _ => " FULL JOIN "
                };
                return l + kind + r + " ON " + Bool(j.SearchCondition);
            }
            case UnqualifiedJoin u:
            {
                if (u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin) throw NotSupported("CROSS APPLY / OUTER APPLY");
                string l = TableRef(u.FirstTableReference), r = TableRef(u.SecondTableReference);
                return l + " CROSS JOIN " + (u.SecondTableReference is JoinTableReference ? "(" + r + ")" : r);
            }
            case JoinParenthesisTableReference p: return "(" + TableRef(p.Join) + ")";
            case QueryDerivedTable d:
            {
                var dc = new List<OutCol>();
                string alias = d.Alias.Value;
                string inner;
                if (d.Columns.Count > 0)
                {
                    inner = Query(d.QueryExpression, dc, null, positional: true);
                    inner = "SELECT " + string.Join(", ", d.Columns.Select((c, i) => Q("c" + i) + " AS " + Q(c.Value))) + " FROM (" + inner + ")";
                    for (int i = 0; i < dc.Count && i < d.Columns.Count; i++) dc[i].Name = d.Columns[i].Value;
                }
                else inner = Query(d.QueryExpression, dc);
                AddSource(alias, dc);
                return "(" + inner + ") AS " + Q(alias);
            }
            default: throw NotSupported("table source " + tr.GetType().Name);
        }
    }

    // ------------------------------------------------------------------ data modification

    (Table t, string alias) Target(TableReference tr)
    {
        (Table t, string alias) r = tr switch
        {
            NamedTableReference n => (E.ResolveTable(n.SchemaObject, F), n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value),
            VariableTableReference v => (F.TableVar(v.Variable.Name), v.Alias?.Value ?? v.Variable.Name),
            _ => throw NotSupported("modifying " + tr.GetType().Name)
        };
        if (r.t.IsView) throw NotSupported("modifying views");
        return r;
    }

    public List<string> InsertColumns;

    /// <summary>INSERT; returns null for INSERT ... EXEC (exec is set and InsertColumns tells the columns).</summary>
    public string Insert(InsertStatement st, out Table target, out List<OutCol> outCols, out ExecuteSpecification exec)
    {
        var spec = st.InsertSpecification;
        var (t, _) = Target(spec.Target);
        target = t; outCols = null; exec = null;
        var names = spec.Columns.Count > 0 ? spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
            : t.Cols.Where(c => !c.Identity).Select(c => c.Name).ToList();
        var cols = names.Select(n => t.Col(n) ?? throw new TsqlError(207, $"Invalid column name '{n}'.")).ToList();
        InsertColumns = cols.Select(c => c.Name).ToList();
        string head = "INSERT INTO " + Q(t.Sqlite) + " (" + string.Join(", ", cols.Select(c => Q(c.Name))) + ")";
        string body;
        scopes.Add(new List<Source>());
        try
        {
            switch (spec.InsertSource)
            {
                case ValuesInsertSource v when v.IsDefaultValues:
                    head = "INSERT INTO " + Q(t.Sqlite); body = " DEFAULT VALUES"; break;
                case ValuesInsertSource v:
                    body = " VALUES " + string.Join(", ", v.RowValues.Select(row =>
                    {
                        if (row.ColumnValues.Count != cols.Count)
                            throw new TsqlError(row.ColumnValues.Count > cols.Count ? 110 : 109, row.ColumnValues.Count > cols.Count
                                ? "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement."
                                : "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                        return "(" + string.Join(", ", row.ColumnValues.Select((e, i) =>
                        {
                            if (e is DefaultLiteral) return cols[i].DefaultSql ?? "NULL";
                            var (vs, vt) = Ex(e);
                            return Convert(vs, vt, cols[i].Type);
                        })) + ")";
                    }));
                    break;
                case SelectInsertSource s:
                {
                    var qc = new List<OutCol>();
                    string q = Query(s.Select, qc, st.WithCtesAndXmlNamespaces, positional: true);
                    if (qc.Count != cols.Count)
                        throw new TsqlError(120, "The select list for the INSERT statement contains " + (qc.Count < cols.Count ? "fewer" : "more") + " items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                    body = SawStar ? " " + q : " SELECT " + string.Join(", ", qc.Select((c, i) => Convert(Q("c" + i), c.Type, cols[i].Type))) + " FROM (" + q + ")";
                    break;
                }
                case ExecuteInsertSource x: exec = x.Execute; return null;
                default: throw NotSupported("INSERT source " + spec.InsertSource?.GetType().Name);
            }
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
        if (spec.OutputIntoClause != null) throw NotSupported("OUTPUT ... INTO");
        string ret = Output(spec.OutputClause, t, ref outCols);
        return head + body + ret;
    }

    string Output(OutputClause oc, Table t, ref List<OutCol> cols)
    {
        if (oc == null) return "";
        cols = new List<OutCol>();
        scopes.Add(new List<Source> { new() { Alias = "inserted", Cols = ColsOf(t), Table = t }, new() { Alias = "deleted", Cols = ColsOf(t), Table = t } });
        outputMode = true;
        try
        {
            var parts = new List<string>();
            foreach (var el in oc.SelectColumns)
            {
                if (el is SelectStarExpression) { parts.Add("*"); cols.AddRange(ColsOf(t)); continue; }
                if (el is not SelectScalarExpression se) throw NotSupported("OUTPUT element");
                var (s, ty) = Ex(se.Expression);
                string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers[^1].Value : "");
                parts.Add(s + " AS " + Q(name.Length == 0 ? "c" + cols.Count : name));
                cols.Add(new OutCol { Name = name, Type = ty });
            }
            return " RETURNING " + string.Join(", ", parts);
        }
        finally { outputMode = false; scopes.RemoveAt(scopes.Count - 1); }
    }

    /// <summary>FROM clause of UPDATE/DELETE ... FROM: registers sources and returns the target's source.</summary>
    (string from, Source target) FromWithTarget(FromClause fc, TableReference targetRef, Table fallback, string fallbackAlias)
    {
        string from = fc == null ? "" : string.Join(", ", fc.TableReferences.Select(TableRef));
        Source src = null;
        if (targetRef is NamedTableReference n && n.SchemaObject.Count == 1)
            src = scopes[^1].FirstOrDefault(s => Eq(s.Alias, n.SchemaObject.BaseIdentifier.Value) && s.Table != null);
        src ??= scopes[^1].FirstOrDefault(s => s.Table == fallback && fallback != null);
        if (src == null)
        {
            src = new Source { Alias = fallbackAlias, Cols = ColsOf(fallback), Table = fallback };
            scopes[^1].Add(src);
            from = (from.Length > 0 ? from + ", " : "") + Q(fallback.Sqlite) + " AS " + Q(fallbackAlias);
        }
        return (from, src);
    }

    Table TargetOrAlias(TableReference tr, out string alias)
    {
        // The target of UPDATE/DELETE ... FROM may be an alias defined in the FROM clause.
        if (tr is NamedTableReference n && n.SchemaObject.Count == 1 && !n.SchemaObject.BaseIdentifier.Value.StartsWith('#'))
        {
            alias = n.SchemaObject.BaseIdentifier.Value;
            var t = E.TryResolveTable(n.SchemaObject, F);
            if (t != null) return t;
            return null;
        }
        var r = Target(tr); alias = r.alias; return r.t;
    }

    string SetValue(AssignmentSetClause a, Table t, string qualifier)
    {
        if (a.Variable != null || a.Column == null) throw NotSupported("assigning variables in UPDATE");
        string colName = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
        var col = t.Col(colName) ?? throw new TsqlError(207, $"Invalid column name '{colName}'.");
        var (s, ty) = Ex(a.NewValue);
        if (a.AssignmentKind != AssignmentKind.Equals)
        {
            string cur = (qualifier != null ? Q(qualifier) + "." : "") + Q(col.Name);
            string op = a.AssignmentKind switch
            {
                AssignmentKind.AddEquals => col.Type.IsString ? "||" : "+", AssignmentKind.SubtractEquals => "-",
                AssignmentKind.MultiplyEquals => "*", AssignmentKind.BitwiseAndEquals => "&", AssignmentKind.BitwiseOrEquals => "|",
                AssignmentKind.DivideEquals => "/", AssignmentKind.ModEquals => "%", _ => throw NotSupported(a.AssignmentKind.ToString())
            };
            s = op == "/" ? $"tdiv({cur}, {s})" : op == "%" ? $"tmod({cur}, {s})" : $"({cur} {op} {s})";
        }
        return Convert(s, ty, col.Type);
    }

    public string Update(UpdateSpecification u, out Table target, out List<OutCol> outCols)
    {
        outCols = null;
        scopes.Add(new List<Source>());
        try
        {
            if (u.FromClause == null && u.TopRowFilter == null)
            {
                var (t, alias) = Target(u.Target);
                target = t;
                AddSource(alias, ColsOf(t), t);
                string sets = string.Join(", ", u.SetClauses.Select(sc =>
                {
                    if (sc is not AssignmentSetClause a) throw NotSupported("SET clause");
                    string v = SetValue(a, t, alias);
                    return Q(t.Col(a.Column.MultiPartIdentifier.Identifiers[^1].Value).Name) + " = " + v;
                }));
                string where = u.WhereClause?.SearchCondition != null ? " WHERE " + Bool(u.WhereClause.SearchCondition) : "";
                string ret = Output(u.OutputClause, t, ref outCols);
                return "UPDATE " + Q(t.Sqlite) + " AS " + Q(alias) + " SET " + sets + where + ret;
            }
            else
            {
                var tt = TargetOrAlias(u.Target, out string alias);
                var (from, src) = FromWithTarget(u.FromClause, u.Target, tt, alias);
                if (src.Table == null) throw new TsqlError(208, $"Invalid object name '{alias}'.");
                var t = target = src.Table;
                var vals = new List<string>(); var sets = new List<string>();
                foreach (var sc in u.SetClauses)
                {
                    if (sc is not AssignmentSetClause a) throw NotSupported("SET clause");
                    vals.Add(SetValue(a, t, src.Alias) + " AS " + Q("v" + vals.Count));
                    sets.Add(Q(t.Col(a.Column.MultiPartIdentifier.Identifiers[^1].Value).Name) + " = __s." + Q("v" + (vals.Count - 1)));
                }
                string where = u.WhereClause?.SearchCondition != null ? " WHERE " + Bool(u.WhereClause.SearchCondition) : "";
                string inner = "SELECT " + Q(src.Alias) + ".rowid AS __rid, " + string.Join(", ", vals) + " FROM " + from + where + Limit(null, u.TopRowFilter);
                if (u.OutputClause != null) throw NotSupported("OUTPUT in UPDATE ... FROM");
                return "UPDATE " + Q(t.Sqlite) + " SET " + string.Join(", ", sets) + " FROM (" + inner + ") AS __s WHERE " + Q(t.Sqlite) + ".rowid = __s.__rid";
            }
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    public string Delete(DeleteSpecification d, out Table target, out List<OutCol> outCols)
    {
        outCols = null;
        scopes.Add(new List<Source>());
        try
        {
            if (d.FromClause == null && d.TopRowFilter == null)
            {
                var (t, alias) = Target(d.Target);
                target = t;
                AddSource(alias, ColsOf(t), t);
                string where = d.WhereClause?.SearchCondition != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "";
                string ret = Output(d.OutputClause, t, ref outCols);
                return "DELETE FROM " + Q(t.Sqlite) + " AS " + Q(alias) + where + ret;
            }
            var tt = TargetOrAlias(d.Target, out string al);
            var (from, src) = FromWithTarget(d.FromClause, d.Target, tt, al);
            if (src.Table == null) throw new TsqlError(208, $"Invalid object name '{al}'.");
            target = src.Table;
            string w = d.WhereClause?.SearchCondition != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "";
            if (d.OutputClause != null) throw NotSupported("OUTPUT in DELETE ... FROM");
            return "DELETE FROM " + Q(target.Sqlite) + " WHERE rowid IN (SELECT " + Q(src.Alias) + ".rowid FROM " + from + w + Limit(null, d.TopRowFilter) + ")";
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    // ------------------------------------------------------------------ expressions

    SqlType ResolveColumn(string qualifier, string col)
    {
        for (int i = scopes.Count - 1; i >= 0; i--)
            foreach (var s in scopes[i])
                if (qualifier == null || Eq(s.Alias, qualifier))
                    foreach (var c in s.Cols)
                        if (Eq(c.Name, col)) return c.Type;
        return null;
    }

    public (string s, SqlType t) Ex(ScalarExpression e)
    {
        switch (e)
        {
            case IntegerLiteral i:
                if (long.TryParse(i.Value, out var lv)) return (i.Value, lv is >= int.MinValue and <= int.MaxValue ? SqlType.Int : SqlType.BigInt);
                return (i.Value + ".0", SqlType.Dec(i.Value.Length, 0));
            case NumericLiteral n:
            {
                string v = n.Value.StartsWith('.') ? "0" + n.Value : n.Value.EndsWith('.') ? n.Value + "0" : n.Value;
                int dot = n.Value.IndexOf('.');
                int scale = dot < 0 ? 0 : n.Value.Length - dot - 1;
                int digits = n.Value.Count(char.IsDigit);
                return (v, SqlType.Dec(Math.Max(digits, scale), scale));
            }
            case RealLiteral r: return (r.Value, SqlType.Float);
            case MoneyLiteral m: return (m.Value.TrimStart('$'), SqlType.Money);
            case StringLiteral s: return (Lit(s.Value), s.IsNational ? SqlType.NVarChar(Math.Max(1, s.Value.Length)) : SqlType.VarChar(Math.Max(1, s.Value.Length)));
            case NullLiteral: return ("NULL", null);
            case BinaryLiteral b:
            {
                string hex = b.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? b.Value[2..] : b.Value;
                if (hex.Length % 2 == 1) hex = "0" + hex;
                return ("X'" + hex + "'", new SqlType(TK.VarBinary, Math.Max(1, hex.Length / 2)));
            }
            case DefaultLiteral: return ("NULL", null);
            case IdentifierLiteral id: return (Lit(id.Value), SqlType.NVarChar(Math.Max(1, id.Value.Length)));
            case VariableReference v:
            {
                var x = F.Var(v.Name);
                if (x.Table != null) throw new TsqlError(137, $"Must declare the scalar variable \"{v.Name}\".");
                return (dynamicVars ? $"tgetvar({Lit(v.Name)})" : Arg(x.Value), x.Type);
            }
            case GlobalVariableExpression g: return Global(g.Name);
            case ColumnReferenceExpression c: return Column(c);
            case ParenthesisExpression p: { var (s, t) = Ex(p.Expression); return ("(" + s + ")", t); }
            case UnaryExpression u:
            {
                var (s, t) = Ex(u.Expression);
                return u.UnaryExpressionType switch
                {
                    UnaryExpressionType.Negative => ("(-" + s + ")", t), UnaryExpressionType.Positive => (s, t),
                    _ => ("(~" + s + ")", t)
                };
            }
            case BinaryExpression b: return Binary(b);
            case FunctionCall f: return Func(f);
            case LeftFunctionCall lf: { var a = Ex(lf.Parameters[0]); return ($"tleft({a.s}, {Ex(lf.Parameters[1]).s})", StrType(a.t)); }
            case RightFunctionCall rf: { var a = Ex(rf.Parameters[0]); return ($"tright({a.s}, {Ex(rf.Parameters[1]).s})", StrType(a.t)); }
            case CastCall c: return Cast(c.Parameter, c.DataType, null, false);
            case ConvertCall c: return Cast(c.Parameter, c.DataType, c.Style, false);
            case TryCastCall c: return Cast(c.Parameter, c.DataType, null, true);
            case TryConvertCall c: return Cast(c.Parameter, c.DataType, c.Style, true);
            case SearchedCaseExpression sc:
            {
                SqlType t = null; var sb = new System.Text.StringBuilder("CASE");
                foreach (var w in sc.WhenClauses)
                {
                    var th = Ex(w.ThenExpression); t = SqlType.Higher(t, th.t);
                    sb.Append(" WHEN ").Append(Bool(w.WhenExpression)).Append(" THEN ").Append(th.s);
                }
                if (sc.ElseExpression != null) { var el = Ex(sc.ElseExpression); t = SqlType.Higher(t, el.t); sb.Append(" ELSE ").Append(el.s); }
                return (sb.Append(" END").ToString(), t);
            }
            case SimpleCaseExpression sc:
            {
                var input = Ex(sc.InputExpression);
                SqlType t = null; var sb = new System.Text.StringBuilder("CASE");
                foreach (var w in sc.WhenClauses)
                {
                    var wv = Ex(w.WhenExpression); var th = Ex(w.ThenExpression); t = SqlType.Higher(t, th.t);
                    var (l, r) = Coerce(input, wv);
                    sb.Append($" WHEN ({l}) = ({r}) COLLATE TSQL THEN ").Append(th.s);
                }
                if (sc.ElseExpression != null) { var el = Ex(sc.ElseExpression); t = SqlType.Higher(t, el.t); sb.Append(" ELSE ").Append(el.s); }
                return (sb.Append(" END").ToString(), t);
            }
            case CoalesceExpression co:
            {
                var parts = co.Expressions.Select(Ex).ToList();
                var t = parts.Aggregate((SqlType)null, (acc, p) => SqlType.Higher(acc, p.t));
                return ("coalesce(" + string.Join(", ", parts.Select(p => t != null && t.IsDate && p.t != null && p.t.IsString ? Convert(p.s, p.t, t) : p.s)) + ")", t);
            }
            case NullIfExpression ni:
            {
                var a = Ex(ni.FirstExpression); var b = Ex(ni.SecondExpression); var (l, r) = Coerce(a, b);
                return ($"(CASE WHEN ({l}) = ({r}) COLLATE TSQL THEN NULL ELSE {a.s} END)", a.t);
            }
            case IIfCall ii:
            {
                var a = Ex(ii.ThenExpression); var b = Ex(ii.ElseExpression);
                return ($"(CASE WHEN {Bool(ii.Predicate)} THEN {a.s} ELSE {b.s} END)", SqlType.Higher(a.t, b.t));
            }
            case ScalarSubquery sq:
            {
                var cols = new List<OutCol>();
                string q = Query(sq.QueryExpression, cols);
                return ("(" + q + ")", cols.FirstOrDefault()?.Type);
            }
            case ParameterlessCall p:
                return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? ("tgetdate()", SqlType.DateTime) : (Arg("dbo"), SqlType.NVarChar(128));
            default: throw NotSupported("expression " + e.GetType().Name);
        }
    }

    static SqlType StrType(SqlType t) => t != null && t.IsString ? (t.IsUnicode ? SqlType.NVarChar(t.IsMax ? -1 : 4000) : SqlType.VarChar(t.IsMax ? -1 : 8000)) : SqlType.VarChar(8000);

    (string, SqlType) Global(string name)
    {
        var s = F.S;
        switch (name.ToUpperInvariant())
        {
            case "@@ROWCOUNT": return (Arg(s.RowCount), SqlType.Int);
            case "@@IDENTITY": return (Arg(s.LastIdentity), SqlType.Identity);
            case "@@TRANCOUNT": return (Arg((long)s.TranCount), SqlType.Int);
            case "@@ERROR": return (Arg((long)s.LastError), SqlType.Int);
            case "@@SPID": return (Arg((long)s.Spid), SqlType.SmallInt);
            case "@@FETCH_STATUS": return (Arg(-1L), SqlType.Int);
            case "@@VERSION": return (Arg("Microsoft SQL Server 2016 (stand-in for tests)"), SqlType.NVarChar(300));
            case "@@SERVERNAME": case "@@SERVICENAME": return (Arg("SQLSTUB"), SqlType.NVarChar(128));
            case "@@LANGUAGE": return (Arg("us_english"), SqlType.NVarChar(128));
            case "@@DATEFIRST": return (Arg(7L), SqlType.TinyInt);
            case "@@PROCID": return (Arg(0L), SqlType.Int);
            case "@@NESTLEVEL": return (Arg((long)s.Depth), SqlType.Int);
            default: throw NotSupported(name);
        }
    }

    (string, SqlType) Column(ColumnReferenceExpression c)
    {
        if (c.ColumnType == ColumnType.Wildcard) return ("*", null);
        if (c.MultiPartIdentifier == null) throw NotSupported("column " + c.ColumnType);
        var ids = c.MultiPartIdentifier.Identifiers;
        string col = ids[^1].Value;
        string qual = ids.Count >= 2 ? ids[^2].Value : null;
        var t = ResolveColumn(qual, col);
        if (outputMode && qual != null && (Eq(qual, "inserted") || Eq(qual, "deleted"))) return (Q(col), t);
        return ((qual != null ? Q(qual) + "." : "") + Q(col), t);
    }

    static bool StrOrNull(SqlType t) => t == null || t.IsString;

    (string, SqlType) Binary(BinaryExpression b)
    {
        var a = Ex(b.FirstExpression); var c = Ex(b.SecondExpression);
        var op = b.BinaryExpressionType;
        if (op == BinaryExpressionType.Add && StrOrNull(a.t) && StrOrNull(c.t) && (a.t != null || c.t != null) || op == BinaryExpressionType.Concat)
        {
            bool uni = a.t?.IsUnicode == true || c.t?.IsUnicode == true;
            int len = a.t == null || c.t == null || a.t.IsMax || c.t.IsMax ? -1 : a.t.Length + c.t.Length;
            if (len > (uni ? 4000 : 8000)) len = -1;
            return ($"({a.s} || {c.s})", new SqlType(uni ? TK.NVarChar : TK.VarChar, len));
        }
        if (a.t != null && a.t.IsString && c.t != null && !c.t.IsString) a.t = c.t;
        if (c.t != null && c.t.IsString && a.t != null && !a.t.IsString) c.t = a.t;
        if ((op is BinaryExpressionType.Add or BinaryExpressionType.Subtract) && (a.t?.IsDate == true || c.t?.IsDate == true))
        {
            if (a.t?.IsDate == true && c.t?.IsDate != true)
                return ($"tdateadd('day', {(op == BinaryExpressionType.Subtract ? "-" : "")}({c.s}), {a.s})", a.t);
            if (c.t?.IsDate == true && a.t?.IsDate != true && op == BinaryExpressionType.Add)
                return ($"tdateadd('day', {a.s}, {c.s})", c.t);
            return ($"(julianday({a.s}) - julianday({c.s}))", SqlType.Float);
        }
        var t = SqlType.Arith(op, a.t, c.t);
        return op switch
        {
            BinaryExpressionType.Add => ($"({a.s} + {c.s})", t),
            BinaryExpressionType.Subtract => ($"({a.s} - {c.s})", t),
            BinaryExpressionType.Multiply => ($"({a.s} * {c.s})", t),
            BinaryExpressionType.Divide => ($"tdiv({a.s}, {c.s})", t),
            BinaryExpressionType.Modulo => ($"tmod({a.s}, {c.s})", t),
            BinaryExpressionType.BitwiseAnd => ($"({a.s} & {c.s})", t),
            BinaryExpressionType.BitwiseOr => ($"({a.s} | {c.s})", t),
            BinaryExpressionType.BitwiseXor => ($"(({a.s} | {c.s}) - ({a.s} & {c.s}))", t),
            _ => throw NotSupported(op.ToString())
        };
    }

    (string, SqlType) Cast(ScalarExpression p, DataTypeReference dt, ScalarExpression style, bool tryOnly)
    {
        var to = SqlType.FromRef(dt, castDefaults: true);
        var (s, t) = Ex(p);
        int st = -1;
        if (style != null) st = style is IntegerLiteral il ? int.Parse(il.Value) : (int)Conv.ToDouble(E.Eval(style, F, out _) ?? -1L);
        return (Convert(s, t, to, st, tryOnly), to);
    }

    /// <summary>Makes both sides of a comparison comparable as SQL Server's implicit conversions would.</summary>
    public static (string l, string r) Coerce((string s, SqlType t) a, (string s, SqlType t) b)
    {
        if (a.t == null || b.t == null) return (a.s, b.s);
        if (a.t.IsDate && b.t.IsString) return (a.s, Convert(b.s, b.t, a.t.Kind == TK.Time ? a.t : SqlType.DateTime));
        if (b.t.IsDate && a.t.IsString) return (Convert(a.s, a.t, b.t.Kind == TK.Time ? b.t : SqlType.DateTime), b.s);
        if (a.t.IsNumeric && b.t.IsString) return (a.s, Convert(b.s, b.t, NumTarget(a.t)));
        if (b.t.IsNumeric && a.t.IsString) return (Convert(a.s, a.t, NumTarget(b.t)), b.s);
        if (a.t.Kind == TK.Guid && b.t.IsString) return (a.s, Convert(b.s, b.t, a.t));
        if (b.t.Kind == TK.Guid && a.t.IsString) return (Convert(a.s, a.t, b.t), b.s);
        return (a.s, b.s);
    }
    static SqlType NumTarget(SqlType t) => t.IsInteger || t.Kind == TK.Bit ? SqlType.BigInt : SqlType.Float;

    public string Bool(BooleanExpression b)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
            {
                var (l, r) = Coerce(Ex(c.FirstExpression), Ex(c.SecondExpression));
                string op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
                    BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
                    BooleanComparisonType.IsDistinctFrom => "IS NOT", BooleanComparisonType.IsNotDistinctFrom => "IS",
                    _ => throw NotSupported(c.ComparisonType.ToString())
                };
                return $"(({l}) {op} ({r}) COLLATE TSQL)";
            }
            case BooleanBinaryExpression bb:
                return $"({Bool(bb.FirstExpression)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Bool(bb.SecondExpression)})";
            case BooleanNotExpression n: return $"(NOT {Bool(n.Expression)})";
            case BooleanParenthesisExpression p: return $"({Bool(p.Expression)})";
            case BooleanIsNullExpression n: return $"({Ex(n.Expression).s} IS {(n.IsNot ? "NOT " : "")}NULL)";
            case LikePredicate lk:
            {
                string esc = lk.EscapeExpression != null ? ", " + Ex(lk.EscapeExpression).s : "";
                return $"({(lk.NotDefined ? "NOT " : "")}tlike({Ex(lk.FirstExpression).s}, {Ex(lk.SecondExpression).s}{esc}))";
            }
            case InPredicate ip:
            {
                var x = Ex(ip.Expression);
                string not = ip.NotDefined ? "NOT " : "";
                if (ip.Subquery != null)
                {
                    var sc = new List<OutCol>();
                    string q = Query(ip.Subquery.QueryExpression, sc);
                    string left = x.s;
                    if (sc.Count > 0 && sc[0].Type != null && x.t != null && x.t.IsDate != sc[0].Type.IsDate) left = Coerce(x, ("", sc[0].Type)).l;
                    return $"(({left}) COLLATE TSQL {not}IN ({q}))";
                }
                var vals = ip.Values.Select(v => Coerce(x, Ex(v)).r).ToList();
                var xl = ip.Values.Count > 0 ? Coerce(x, Ex(ip.Values[0])).l : x.s;
                return $"(({xl}) COLLATE TSQL {not}IN ({string.Join(", ", vals)}))";
            }
            case ExistsPredicate ep: return $"(EXISTS ({Query(ep.Subquery.QueryExpression, new List<OutCol>())}))";
            case BooleanTernaryExpression t:
            {
                var x = Ex(t.FirstExpression);
                var (l1, lo) = Coerce(x, Ex(t.SecondExpression));
                var (_, hi) = Coerce(x, Ex(t.ThirdExpression));
                string not = t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "";
                return $"(({l1}) COLLATE TSQL {not}BETWEEN ({lo}) AND ({hi}))";
            }
            default: throw NotSupported("condition " + b.GetType().Name);
        }
    }

    // ------------------------------------------------------------------ functions

    string Over(OverClause o)
    {
        if (o == null) return "";
        var parts = new List<string>();
        if (o.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", o.Partitions.Select(p => Collated(Ex(p)))));
        if (o.OrderByClause != null) parts.Add(OrderBy(o.OrderByClause).Trim());
        return " OVER (" + string.Join(" ", parts) + ")";
    }

    static string PartName(ScalarExpression e) => e switch
    {
        ColumnReferenceExpression c => Functions.Part(c.MultiPartIdentifier.Identifiers[^1].Value),
        Literal l => Functions.Part(l.Value),
        _ => throw new TsqlError(155, "Invalid date part.")
    };

    (string, SqlType) Func(FunctionCall f)
    {
        string name = f.FunctionName.Value.ToUpperInvariant();
        var ps = f.Parameters;
        if (f.CallTarget is MultiPartIdentifierCallTarget mt)
        {
            var ids = mt.MultiPartIdentifier.Identifiers;
            string db = ids.Count >= 2 ? ids[^2].Value : F.Db;
            var r = E.FindRoutine(db, f.FunctionName.Value);
            if (r == null || !r.IsFunction) throw new TsqlError(4121, $"Cannot find either column \"{ids[^1].Value}\" or the user-defined function or aggregate \"{string.Join(".", ids.Select(i => i.Value))}.{f.FunctionName.Value}\", or the name is ambiguous.");
            var args = ps.Select(p => Ex(p).s);
            return ($"tudf({Lit(r.Key)}{string.Concat(args.Select(a => ", " + a))})", r.Returns);
        }
        if (f.CallTarget != null) throw NotSupported("function call target " + f.CallTarget.GetType().Name);
        (string s, SqlType t) A(int i) => i < ps.Count ? Ex(ps[i]) : throw new TsqlError(174, $"The {name.ToLowerInvariant()} function requires more arguments.");
        string Call(string fn, int from = 0) => fn + "(" + string.Join(", ", ps.Skip(from).Select(p => Ex(p).s)) + ")";
        string distinct = f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        string over = Over(f.OverClause);
        switch (name)
        {
            case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": case "SYSDATETIMEOFFSET": return ("tgetdate()", SqlType.DateTime);
            case "GETUTCDATE": case "SYSUTCDATETIME": return ("tgetutcdate()", SqlType.DateTime);
            case "ISNULL":
            {
                var a = A(0); var b = A(1);
                string bs = a.t != null && b.t != null && a.t.ToString() != b.t.ToString() ? Convert(b.s, b.t, a.t) : b.s;
                return ($"ifnull({a.s}, {bs})", a.t ?? b.t);
            }
            case "LEN": return ($"tlen({A(0).s})", SqlType.Int);
            case "DATALENGTH": { var a = A(0); return ($"tdatalength({a.s}, {(a.t?.IsUnicode == true ? 1 : 0)})", SqlType.Int); }
            case "LTRIM": case "RTRIM": case "TRIM":
            {
                var a = A(0);
                string fn = name == "LTRIM" ? "ltrim" : name == "RTRIM" ? "rtrim" : "trim";
                return ($"{fn}({a.s}, ' ')", a.t != null && a.t.IsString ? a.t : SqlType.VarChar(8000));
            }
            case "UPPER": case "LOWER": { var a = A(0); return ($"t{name.ToLowerInvariant()}({a.s})", a.t != null && a.t.IsString ? a.t : SqlType.VarChar(8000)); }
            case "SUBSTRING": { var a = A(0); return ($"tsubstring({a.s}, {A(1).s}, {A(2).s})", a.t != null && a.t.IsBinary ? a.t : StrType(a.t)); }
            case "REPLACE": return (Call("treplace"), StrType(A(0).t));
            case "CHARINDEX": return (Call("tcharindex"), SqlType.Int);
            case "PATINDEX": return (Call("tpatindex"), SqlType.Int);
            case "REPLICATE": case "REVERSE": case "STUFF": return (Call("t" + name.ToLowerInvariant()), StrType(A(0).t));
            case "SPACE": return (Call("tspace"), SqlType.VarChar(8000));
            case "CONCAT": return (Call("tconcat"), ps.Any(p => Ex(p).t?.IsUnicode == true) ? SqlType.NVarChar(4000) : SqlType.VarChar(8000));
            case "FORMAT": return (Call("tformat"), SqlType.NVarChar(4000));
            case "STR": return (Call("tstr"), SqlType.VarChar(10));
            case "CHAR": return ($"char({A(0).s})", SqlType.VarChar(1));
            case "NCHAR": return ($"char({A(0).s})", SqlType.NVarChar(1));
            case "ASCII": case "UNICODE": return ($"unicode({A(0).s})", SqlType.Int);
            case "ABS": { var a = A(0); return ($"abs({a.s})", a.t); }
            case "CEILING": case "FLOOR":
            {
                var a = A(0);
                return ($"t{name.ToLowerInvariant()}({a.s})", a.t?.Kind == TK.Decimal ? SqlType.Dec(a.t.Precision, 0) : a.t);
            }
            case "ROUND": { var a = A(0); return (Call("tround"), a.t); }
            case "SIGN": { var a = A(0); return (Call("tsign"), a.t); }
            case "POWER": { var a = A(0); return (Call("tpower"), a.t); }
            case "SQRT": case "SQUARE": case "LOG": case "LOG10": case "EXP": return (Call("t" + name.ToLowerInvariant()), SqlType.Float);
            case "PI": return (Math.PI.ToString("R", Conv.Inv), SqlType.Float);
            case "RAND": return ("trand()", SqlType.Float);
            case "NEWID": return ("tnewid()", SqlType.Guid);
            case "DATEADD": { var d = A(2); return ($"tdateadd('{PartName(ps[0])}', {A(1).s}, {d.s})", d.t != null && d.t.IsDate ? d.t : SqlType.DateTime); }
            case "DATEDIFF": case "DATEDIFF_BIG": return ($"tdatediff('{PartName(ps[0])}', {A(1).s}, {A(2).s})", name == "DATEDIFF" ? SqlType.Int : SqlType.BigInt);
            case "DATEPART": return ($"tdatepart('{PartName(ps[0])}', {A(1).s})", SqlType.Int);
            case "DATENAME": return ($"tdatename('{PartName(ps[0])}', {A(1).s})", SqlType.NVarChar(30));
            case "YEAR": case "MONTH": case "DAY": return ($"tdatepart('{name.ToLowerInvariant()}', {A(0).s})", SqlType.Int);
            case "EOMONTH": return (Call("teomonth"), SqlType.Date);
            case "DATEFROMPARTS": return (Call("tdatefromparts"), SqlType.Date);
            case "ISDATE": return (Call("tisdate"), SqlType.Int);
            case "ISNUMERIC": return (Call("tisnumeric"), SqlType.Int);
            case "COUNT": case "COUNT_BIG":
            {
                string arg = ps.Count == 0 || ps[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard } ? "*" : A(0).s;
                return ($"count({distinct}{arg}){over}", name == "COUNT" ? SqlType.Int : SqlType.BigInt);
            }
            case "SUM":
            {
                var a = A(0);
                var t = a.t == null ? null : a.t.Kind switch
                {
                    TK.TinyInt or TK.SmallInt or TK.Int or TK.Bit => SqlType.Int, TK.Decimal => SqlType.Dec(38, a.t.Scale),
                    TK.Real => SqlType.Float, _ => a.t
                };
                return ($"sum({distinct}{a.s}){over}", t);
            }
            case "AVG":
            {
                var a = A(0);
                string s = $"avg({distinct}{a.s}){over}";
                if (a.t != null && (a.t.IsInteger || a.t.Kind == TK.Bit)) return ($"CAST({s} AS INTEGER)", a.t.Kind == TK.BigInt ? SqlType.BigInt : SqlType.Int);
                return (s, a.t?.Kind == TK.Decimal ? SqlType.Dec(38, Math.Max(6, a.t.Scale)) : a.t?.Kind == TK.Real ? SqlType.Float : a.t);
            }
            case "MIN": case "MAX": { var a = A(0); return ($"{name.ToLowerInvariant()}({distinct}{a.s}){over}", a.t); }
            case "STRING_AGG":
            {
                var a = A(0);
                string order = f.WithinGroupClause?.OrderByClause != null ? OrderBy(f.WithinGroupClause.OrderByClause) : "";
                return ($"group_concat({a.s}, {A(1).s}{order}){over}", a.t?.IsUnicode == true ? SqlType.NVarCharMax : new SqlType(TK.VarChar, -1));
            }
            case "ROW_NUMBER": case "RANK": case "DENSE_RANK": case "NTILE":
                return ($"{name.ToLowerInvariant()}({string.Join(", ", ps.Select(p => Ex(p).s))}){over}", SqlType.BigInt);
            case "LAG": case "LEAD": case "FIRST_VALUE": case "LAST_VALUE":
                return ($"{name.ToLowerInvariant()}({string.Join(", ", ps.Select(p => Ex(p).s))}){over}", A(0).t);
            case "OBJECT_ID": return ($"tobject_id({A(0).s})", SqlType.Int);
            case "DB_NAME": return (Arg(F.Db), SqlType.NVarChar(128));
            case "SCOPE_IDENTITY": return (Arg(F.ScopeIdentity), SqlType.Identity);
            case "IDENT_CURRENT": return (Arg(E.IdentCurrent(Conv.ToText(E.Eval(ps[0], F, out _), null), F)), SqlType.Identity);
            case "ERROR_MESSAGE": return (Arg(F.Caught?.Message), SqlType.NVarChar(4000));
            case "ERROR_NUMBER": return (Arg(F.Caught == null ? null : (object)(long)F.Caught.Number), SqlType.Int);
            case "ERROR_SEVERITY": return (Arg(F.Caught == null ? null : (object)(long)F.Caught.Class), SqlType.Int);
            case "ERROR_STATE": return (Arg(F.Caught == null ? null : (object)(long)F.Caught.State), SqlType.Int);
            case "ERROR_LINE": return (Arg(F.Caught == null ? null : (object)1L), SqlType.Int);
            case "ERROR_PROCEDURE": return (Arg(F.Caught == null ? null : F.Routine?.Name), SqlType.NVarChar(128));
            case "SUSER_SNAME": case "SUSER_NAME": case "SYSTEM_USER": case "ORIGINAL_LOGIN": return (Arg("sa"), SqlType.NVarChar(128));
            case "USER_NAME": case "CURRENT_USER": return (Arg("dbo"), SqlType.NVarChar(128));
            case "HOST_NAME": case "APP_NAME": return (Arg(""), SqlType.NVarChar(128));
            case "CHOOSE":
            {
                var idx = A(0); SqlType t = null; var sb = new System.Text.StringBuilder("(CASE " + idx.s);
                for (int i = 1; i < ps.Count; i++) { var v = Ex(ps[i]); t = SqlType.Higher(t, v.t); sb.Append($" WHEN {i} THEN {v.s}"); }
                return (sb.Append(" END)").ToString(), t);
            }
            default: throw new TsqlError(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name.");
        }
    }
}
