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

    sealed class Source { public string Alias; public List<OutCol> Cols; }
    readonly List<List<Source>> scopes = new();

    public Emitter(Engine e, Frame f) { E = e; F = f; }

    public string Arg(object v) { Args.Add(v); return "@a" + (Args.Count - 1); }
    public static string Q(string id) => "`" + id.Replace("`", "``") + "`";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    static TsqlError NotSupported(string what) => new(40000, $"The SQL Server stand-in does not support {what}.");

    /// <summary>SQL that converts an expression to a T-SQL type as CAST does (skipped when the types match).</summary>
    public static string Convert(string sql, SqlType from, SqlType to, int style = -1)
    {
        if (style < 0 && from != null && to != null && from.ToString() == to.ToString() && !from.IsString) return sql;
        return $"tconvert({sql}, '{to}', {style}, '{from}')";
    }

    void AddSource(string alias, List<OutCol> cols) =>
        scopes[^1].Add(new Source { Alias = alias, Cols = cols });
    static List<OutCol> ColsOf(Table t) => t.Cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList();

    // ------------------------------------------------------------------ queries

    public string Select(SelectStatement st, List<OutCol> cols)
    {
        if (st.WithCtesAndXmlNamespaces != null) throw NotSupported("WITH (common table expressions)");
        return Query(st.QueryExpression, cols);
    }

    public string Query(QueryExpression q, List<OutCol> cols) =>
        q is QuerySpecification qs ? Spec(qs, cols) : throw NotSupported(q.GetType().Name);

    string Spec(QuerySpecification qs, List<OutCol> cols)
    {
        if (qs.OffsetClause != null || qs.HavingClause != null) throw NotSupported("OFFSET or HAVING");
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
                        sel.Add(s + " AS " + Q(name.Length == 0 ? "c" + cols.Count : name));
                        cols.Add(new OutCol { Name = name, Type = t });
                        break;
                    }
                    case SelectStarExpression star:
                    {
                        if (star.Qualifier != null) throw NotSupported("qualified *");
                        foreach (var src in scopes[^1]) cols.AddRange(src.Cols.Select(c => c.Copy()));
                        sel.Add("*");
                        break;
                    }
                    case SelectSetVariable sv:
                    {
                        // Assigned row by row inside SQLite: the last row's value stays.
                        if (sv.AssignmentKind != AssignmentKind.Equals) throw NotSupported("SELECT @v " + sv.AssignmentKind);
                        var (s, t) = Ex(sv.Expression);
                        F.Var(sv.Variable.Name);
                        sel.Add($"tsetvar({Lit(sv.Variable.Name)}, {s}, '{t}') AS " + Q("c" + cols.Count));
                        cols.Add(new OutCol { Name = sv.Variable.Name, Type = t, AssignVar = sv.Variable.Name });
                        break;
                    }
                }
            }
            string where = qs.WhereClause?.SearchCondition != null ? " WHERE " + Bool(qs.WhereClause.SearchCondition) : "";
            string group = qs.GroupByClause == null ? "" : " GROUP BY " + string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g =>
                g is ExpressionGroupingSpecification eg ? Collated(Ex(eg.Expression)) : throw NotSupported("GROUP BY " + g.GetType().Name)));
            return "SELECT " + (qs.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", sel)
                + from + where + group + OrderBy(qs.OrderByClause) + Limit(qs.TopRowFilter);
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    static string Collated((string s, SqlType t) e) => e.t == null || e.t.IsString ? e.s + " COLLATE TSQL" : e.s;

    string OrderBy(OrderByClause o)
    {
        if (o == null) return "";
        return " ORDER BY " + string.Join(", ", o.OrderByElements.Select(x =>
            Collated(Ex(x.Expression)) + (x.SortOrder == SortOrder.Descending ? " DESC" : "")));
    }

    string Limit(TopRowFilter top)
    {
        if (top == null) return "";
        if (top.Percent) throw NotSupported("TOP ... PERCENT");
        // TOP ... WITH TIES is not checked, so only the given count of rows comes back, where SQL
        // Server adds the rows tied with the last one.
        return " LIMIT " + Ex(top.Expression).s;
    }

    string TableRef(TableReference tr)
    {
        switch (tr)
        {
            case NamedTableReference n:
            {
                string alias = n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value;
                var t = E.ResolveTable(n.SchemaObject, F);
                AddSource(alias, ColsOf(t));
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
                    _ => throw NotSupported(j.QualifiedJoinType + " joins")
                };
                return l + kind + r + " ON " + Bool(j.SearchCondition);
            }
            default: throw NotSupported("table source " + tr.GetType().Name);
        }
    }

    // ------------------------------------------------------------------ data modification

    (Table t, string alias) Target(TableReference tr) => tr switch
    {
        NamedTableReference n => (E.ResolveTable(n.SchemaObject, F), n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value),
        _ => throw NotSupported("modifying " + tr.GetType().Name)
    };

    /// <summary>INSERT ... VALUES.</summary>
    public string Insert(InsertStatement st, out Table target)
    {
        var spec = st.InsertSpecification;
        var (t, _) = Target(spec.Target);
        target = t;
        if (spec.InsertSource is not ValuesInsertSource { IsDefaultValues: false } v) throw NotSupported("INSERT source " + spec.InsertSource?.GetType().Name);
        if (spec.OutputClause != null || spec.OutputIntoClause != null) throw NotSupported("OUTPUT");
        var names = spec.Columns.Count > 0 ? spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
            : t.Cols.Where(c => !c.Identity).Select(c => c.Name).ToList();
        var cols = names.Select(n => t.Col(n) ?? throw new TsqlError(207, $"Invalid column name '{n}'.")).ToList();
        string head = "INSERT INTO " + Q(t.Sqlite) + " (" + string.Join(", ", cols.Select(c => Q(c.Name))) + ")";
        scopes.Add(new List<Source>());
        try
        {
            return head + " VALUES " + string.Join(", ", v.RowValues.Select(row =>
            {
                if (row.ColumnValues.Count != cols.Count)
                    throw new TsqlError(row.ColumnValues.Count > cols.Count ? 110 : 109, row.ColumnValues.Count > cols.Count
                        ? "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement."
                        : "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                return "(" + string.Join(", ", row.ColumnValues.Select((e, i) =>
                {
                    var (vs, vt) = Ex(e);
                    return Convert(vs, vt, cols[i].Type);
                })) + ")";
            }));
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    string SetValue(AssignmentSetClause a, Table t)
    {
        if (a.Variable != null || a.Column == null || a.AssignmentKind != AssignmentKind.Equals) throw NotSupported("this SET clause in UPDATE");
        string colName = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
        var col = t.Col(colName) ?? throw new TsqlError(207, $"Invalid column name '{colName}'.");
        var (s, ty) = Ex(a.NewValue);
        return Convert(s, ty, col.Type);
    }

    public string Update(UpdateSpecification u)
    {
        if (u.FromClause != null || u.TopRowFilter != null || u.OutputClause != null || u.OutputIntoClause != null) throw NotSupported("UPDATE with FROM, TOP or OUTPUT");
        scopes.Add(new List<Source>());
        try
        {
            var (t, alias) = Target(u.Target);
            AddSource(alias, ColsOf(t));
            string sets = string.Join(", ", u.SetClauses.Select(sc =>
            {
                if (sc is not AssignmentSetClause a) throw NotSupported("SET clause");
                string v = SetValue(a, t);
                return Q(t.Col(a.Column.MultiPartIdentifier.Identifiers[^1].Value).Name) + " = " + v;
            }));
            string where = u.WhereClause?.SearchCondition != null ? " WHERE " + Bool(u.WhereClause.SearchCondition) : "";
            return "UPDATE " + Q(t.Sqlite) + " AS " + Q(alias) + " SET " + sets + where;
        }
        finally { scopes.RemoveAt(scopes.Count - 1); }
    }

    public string Delete(DeleteSpecification d)
    {
        if (d.FromClause != null || d.TopRowFilter != null || d.OutputClause != null || d.OutputIntoClause != null) throw NotSupported("DELETE with FROM, TOP or OUTPUT");
        scopes.Add(new List<Source>());
        try
        {
            var (t, alias) = Target(d.Target);
            AddSource(alias, ColsOf(t));
            string where = d.WhereClause?.SearchCondition != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "";
            return "DELETE FROM " + Q(t.Sqlite) + " AS " + Q(alias) + where;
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
            // A literal beyond the int range is typed bigint here, where SQL Server types such a
            // constant as decimal; one beyond the long range makes long.Parse throw.
            case IntegerLiteral i: return (i.Value, long.Parse(i.Value) is >= int.MinValue and <= int.MaxValue ? SqlType.Int : SqlType.BigInt);
            case NumericLiteral n:
            {
                string v = n.Value.StartsWith('.') ? "0" + n.Value : n.Value.EndsWith('.') ? n.Value + "0" : n.Value;
                int dot = n.Value.IndexOf('.');
                int scale = dot < 0 ? 0 : n.Value.Length - dot - 1;
                int digits = n.Value.Count(char.IsDigit);
                return (v, SqlType.Dec(Math.Max(digits, scale), scale));
            }
            case StringLiteral s: return (Lit(s.Value), s.IsNational ? SqlType.NVarChar(Math.Max(1, s.Value.Length)) : SqlType.VarChar(Math.Max(1, s.Value.Length)));
            case NullLiteral: return ("NULL", null);
            case VariableReference v: { var x = F.Var(v.Name); return (Arg(x.Value), x.Type); }
            case GlobalVariableExpression g:
                if (!g.Name.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) throw NotSupported(g.Name);
                return (Arg(F.S.RowCount), SqlType.Int);
            case ColumnReferenceExpression c: return Column(c);
            case ParenthesisExpression p: { var (s, t) = Ex(p.Expression); return ("(" + s + ")", t); }
            case UnaryExpression u:
            {
                var (s, t) = Ex(u.Expression);
                // Unary plus and bitwise NOT (~), which SQL Server accepts, are rejected here.
                return u.UnaryExpressionType == UnaryExpressionType.Negative ? ("(-" + s + ")", t) : throw NotSupported("unary " + u.UnaryExpressionType);
            }
            case BinaryExpression b: return Binary(b);
            case FunctionCall f: return Func(f);
            case LeftFunctionCall lf: { var a = Ex(lf.Parameters[0]); return ($"tleft({a.s}, {Ex(lf.Parameters[1]).s})", StrType(a.t)); }
            case RightFunctionCall rf: { var a = Ex(rf.Parameters[0]); return ($"tright({a.s}, {Ex(rf.Parameters[1]).s})", StrType(a.t)); }
            case CastCall c: return Cast(c.Parameter, c.DataType, null);
            case ConvertCall c: return Cast(c.Parameter, c.DataType, c.Style);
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
            case ScalarSubquery sq:
            {
                var cols = new List<OutCol>();
                string q = Query(sq.QueryExpression, cols);
                return ("(" + q + ")", cols.FirstOrDefault()?.Type);
            }
            default: throw NotSupported("expression " + e.GetType().Name);
        }
    }

    static SqlType StrType(SqlType t) => t != null && t.IsString ? (t.IsUnicode ? SqlType.NVarChar(t.IsMax ? -1 : 4000) : SqlType.VarChar(t.IsMax ? -1 : 8000)) : SqlType.VarChar(8000);

    (string, SqlType) Column(ColumnReferenceExpression c)
    {
        if (c.MultiPartIdentifier == null) throw NotSupported("column " + c.ColumnType);
        var ids = c.MultiPartIdentifier.Identifiers;
        string col = ids[^1].Value;
        string qual = ids.Count >= 2 ? ids[^2].Value : null;
        // A column found in no source gets no type and goes into the SQL as written, where SQL
        // Server raises error 207; a name found in two sources takes the first one met, innermost
        // scope first, where SQL Server raises error 209.
        var t = ResolveColumn(qual, col);
        return ((qual != null ? Q(qual) + "." : "") + Q(col), t);
    }

    static bool StrOrNull(SqlType t) => t == null || t.IsString;

    (string, SqlType) Binary(BinaryExpression b)
    {
        var a = Ex(b.FirstExpression); var c = Ex(b.SecondExpression);
        var op = b.BinaryExpressionType;
        if (op == BinaryExpressionType.Add && StrOrNull(a.t) && StrOrNull(c.t) && (a.t != null || c.t != null))
        {
            bool uni = a.t?.IsUnicode == true || c.t?.IsUnicode == true;
            int len = a.t == null || c.t == null || a.t.IsMax || c.t.IsMax ? -1 : a.t.Length + c.t.Length;
            // Past 8000 characters (4000 for Unicode) the result is typed max and keeps its full
            // length; SQL Server types it varchar(8000) or nvarchar(4000) and truncates the value
            // unless an operand is a max type.
            if (len > (uni ? 4000 : 8000)) len = -1;
            return ($"({a.s} || {c.s})", new SqlType(uni ? TK.NVarChar : TK.VarChar, len));
        }
        if (a.t != null && a.t.IsString && c.t != null && !c.t.IsString) a.t = c.t;
        if (c.t != null && c.t.IsString && a.t != null && !a.t.IsString) c.t = a.t;
        // SQL Server accepts datetime plus or minus a number of days; here any arithmetic with a
        // date operand is rejected.
        if (a.t?.IsDate == true || c.t?.IsDate == true) throw NotSupported("date arithmetic");
        var t = SqlType.Arith(op, a.t, c.t);
        return op switch
        {
            BinaryExpressionType.Add => ($"({a.s} + {c.s})", t),
            BinaryExpressionType.Subtract => ($"({a.s} - {c.s})", t),
            BinaryExpressionType.Multiply => ($"({a.s} * {c.s})", t),
            BinaryExpressionType.Divide => (t?.Kind == TK.Decimal ? $"tdiv({a.s} * 1.0, {c.s})" : $"tdiv({a.s}, {c.s})", t),
            BinaryExpressionType.Modulo => ($"tmod({a.s}, {c.s})", t),
            _ => throw NotSupported(op.ToString())
        };
    }

    (string, SqlType) Cast(ScalarExpression p, DataTypeReference dt, ScalarExpression style)
    {
        var to = SqlType.FromRef(dt, castDefaults: true);
        var (s, t) = Ex(p);
        int st = -1;
        if (style != null) st = style is IntegerLiteral il ? int.Parse(il.Value) : (int)Conv.ToDouble(E.Eval(style, F, out _) ?? -1L);
        return (Convert(s, t, to, st), to);
    }

    /// <summary>Makes both sides of a comparison comparable as SQL Server's implicit conversions would.</summary>
    public static (string l, string r) Coerce((string s, SqlType t) a, (string s, SqlType t) b)
    {
        if (a.t == null || b.t == null) return (a.s, b.s);
        if (a.t.IsDate && b.t.IsString) return (a.s, Convert(b.s, b.t, SqlType.DateTime));
        if (b.t.IsDate && a.t.IsString) return (Convert(a.s, a.t, SqlType.DateTime), b.s);
        // The string side becomes bigint when the other side is integer or bit and float
        // otherwise; SQL Server converts it to the other side's own type, so a decimal compared
        // with a string is compared as float here.
        if (a.t.IsNumeric && b.t.IsString) return (a.s, Convert(b.s, b.t, NumTarget(a.t)));
        if (b.t.IsNumeric && a.t.IsString) return (Convert(a.s, a.t, NumTarget(b.t)), b.s);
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
                // Only <> means not-equal here: !=, !< and !>, which SQL Server also accepts, are
                // rejected.
                string op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=",
                    BooleanComparisonType.NotEqualToBrackets => "<>",
                    _ => throw NotSupported(c.ComparisonType.ToString())
                };
                return $"(({l}) {op} ({r}) COLLATE TSQL)";
            }
            case BooleanBinaryExpression bb:
                return $"({Bool(bb.FirstExpression)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Bool(bb.SecondExpression)})";
            case BooleanNotExpression n: return $"(NOT {Bool(n.Expression)})";
            case BooleanParenthesisExpression p: return $"({Bool(p.Expression)})";
            case BooleanIsNullExpression n: return $"({Ex(n.Expression).s} IS {(n.IsNot ? "NOT " : "")}NULL)";
            case InPredicate ip:
            {
                if (ip.Subquery != null || ip.NotDefined) throw NotSupported("NOT IN or IN (subquery)");
                var x = Ex(ip.Expression);
                var vals = ip.Values.Select(v => Coerce(x, Ex(v)).r).ToList();
                // The left side takes the conversion of its pair with the first value only; SQL
                // Server compares it with each value under that pair's own conversion.
                var xl = ip.Values.Count > 0 ? Coerce(x, Ex(ip.Values[0])).l : x.s;
                return $"(({xl}) COLLATE TSQL IN ({string.Join(", ", vals)}))";
            }
            case ExistsPredicate ep: return $"(EXISTS ({Query(ep.Subquery.QueryExpression, new List<OutCol>())}))";
            default: throw NotSupported("condition " + b.GetType().Name);
        }
    }

    // ------------------------------------------------------------------ functions

    string Over(OverClause o)
    {
        // ROW_NUMBER() OVER (PARTITION BY ...), which SQL Server accepts, is rejected here.
        if (o == null || o.Partitions.Count > 0) throw NotSupported("ROW_NUMBER() other than ROW_NUMBER() OVER (ORDER BY ...)");
        return " OVER (" + OrderBy(o.OrderByClause).Trim() + ")";
    }

    static string PartName(ScalarExpression e) => e is Literal l ? l.Value.ToLowerInvariant() : throw new TsqlError(155, "Invalid date part.");

    (string, SqlType) Func(FunctionCall f)
    {
        string name = f.FunctionName.Value.ToUpperInvariant();
        var ps = f.Parameters;
        if (f.CallTarget is MultiPartIdentifierCallTarget mt)
        {
            var ids = mt.MultiPartIdentifier.Identifiers;
            // The schema part of the call target plays no part in the lookup, so any schema finds
            // the routine of this name in the database.
            string db = ids.Count >= 2 ? ids[^2].Value : F.Db;
            var r = E.FindRoutine(db, f.FunctionName.Value);
            if (r == null || !r.IsFunction) throw new TsqlError(4121, $"Cannot find either column \"{ids[^1].Value}\" or the user-defined function or aggregate \"{string.Join(".", ids.Select(i => i.Value))}.{f.FunctionName.Value}\", or the name is ambiguous.");
            var args = ps.Select(p => Ex(p).s);
            return ($"tudf({Lit(r.Key)}{string.Concat(args.Select(a => ", " + a))})", r.Returns);
        }
        if (f.CallTarget != null) throw NotSupported("function call target " + f.CallTarget.GetType().Name);
        (string s, SqlType t) A(int i) => i < ps.Count ? Ex(ps[i]) : throw new TsqlError(174, $"The {name.ToLowerInvariant()} function requires more arguments.");
        // COUNT(DISTINCT ...) and aggregates with OVER, which SQL Server accepts, are rejected
        // here.
        if (f.UniqueRowFilter == UniqueRowFilter.Distinct || f.OverClause != null && name != "ROW_NUMBER") throw NotSupported(name + " with DISTINCT or OVER");
        switch (name)
        {
            case "GETDATE": return ("tgetdate()", SqlType.DateTime);
            case "ISNULL":
            {
                var a = A(0); var b = A(1);
                string bs = a.t != null && b.t != null && a.t.ToString() != b.t.ToString() ? Convert(b.s, b.t, a.t) : b.s;
                return ($"ifnull({a.s}, {bs})", a.t ?? b.t);
            }
            case "LTRIM": case "RTRIM":
            {
                var a = A(0);
                string fn = name == "LTRIM" ? "ltrim" : "rtrim";
                return ($"{fn}({a.s}, ' ')", a.t != null && a.t.IsString ? a.t : SqlType.VarChar(8000));
            }
            case "UPPER": { var a = A(0); return ($"tupper({a.s})", a.t != null && a.t.IsString ? a.t : SqlType.VarChar(8000)); }
            case "SUBSTRING": { var a = A(0); return ($"tsubstring({a.s}, {A(1).s}, {A(2).s})", StrType(a.t)); }
            case "CHARINDEX": return ("tcharindex(" + string.Join(", ", ps.Select(p => Ex(p).s)) + ")", SqlType.Int);
            case "CEILING": case "FLOOR":
            {
                var a = A(0);
                return ($"t{name.ToLowerInvariant()}({a.s})", a.t?.Kind == TK.Decimal ? SqlType.Dec(a.t.Precision, 0) : a.t);
            }
            // SQL Server returns uniqueidentifier; here the result is typed varchar(36).
            case "NEWID": return ("tnewid()", SqlType.VarChar(36));
            case "DATEADD": { var d = A(2); return ($"tdateadd('{PartName(ps[0])}', {A(1).s}, {d.s})", d.t != null && d.t.IsDate ? d.t : SqlType.DateTime); }
            case "DATEDIFF": return ($"tdatediff('{PartName(ps[0])}', {A(1).s}, {A(2).s})", SqlType.Int);
            case "COUNT":
            {
                string arg = ps.Count == 0 || ps[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard } ? "*" : A(0).s;
                return ($"count({arg})", SqlType.Int);
            }
            case "SUM":
            {
                var a = A(0);
                return ($"sum({a.s})", a.t?.Kind == TK.Decimal ? SqlType.Dec(38, a.t.Scale) : a.t);
            }
            case "MAX": { var a = A(0); return ($"max({a.s})", a.t); }
            case "ROW_NUMBER": return ("row_number()" + Over(f.OverClause), SqlType.BigInt);
            case "SCOPE_IDENTITY": return (Arg(F.ScopeIdentity), SqlType.Identity);
            // MIN, AVG, LEN, REPLACE and other built-ins that SQL Server knows but the cases above
            // do not take also end here with error 195.
            default: throw new TsqlError(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name.");
        }
    }
}
