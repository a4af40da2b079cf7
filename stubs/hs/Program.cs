/*
 * Stand-in for Dalvara's `hs` command-line client and the Dalvara file system behind it, which
 * these machines lack. A share is a folder holding .dalvara/share.json (label id -> name,
 * keep-on-site participant id -> site name, attribute name -> type, the build info) and
 * .dalvara/meta.json (each path's own metadata, written by this program). Metadata set on a folder
 * is inherited by every path below it; the 'object' tables are always empty. Every answer is
 * computed from that data; it reads the expression forms that AlsaRo sends and simple conditions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HsStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                var words = new List<string>();
                string expression = null, scope = "";
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-j": case "--raw": break;
                        case "--local": scope = "LOCAL"; break;
                        case "--inherited": scope = "INHERITED"; break;
                        case "-e": expression = args[++i]; break;
                        default: words.Add(args[i]); break;
                    }
                }
                if (words.Count < 2) throw new Exception("usage: hs [-j] COMMAND ... PATH");
                var share = new Share(words[words.Count - 1]);
                JToken answer = words[0] == "eval"
                    ? new Evaluator(share).Evaluate(expression ?? throw new Exception("eval needs -e EXPRESSION"))
                    : share.Run(words[0], words[1], words.Count > 3 ? words[2] : null, expression, scope);
                Console.Write(answer.ToString(Formatting.None));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("hs: " + e.Message);
                return 1;
            }
        }
    }

    public class Share
    {
        static readonly string[] Types = { "label", "keyword", "tag", "keep-on-site", "attribute" };
        readonly string metaFile, key;
        public readonly JObject Definitions;
        readonly JObject meta;

        public Share(string path)
        {
            string full = Path.GetFullPath(path).TrimEnd('/', '\\');
            if (!File.Exists(full) && !Directory.Exists(full)) throw new Exception("no such path: " + path);
            string root = Directory.Exists(full) ? full : Path.GetDirectoryName(full);
            while (root != null && !Directory.Exists(Path.Combine(root, ".dalvara"))) root = Path.GetDirectoryName(root);
            if (root == null) throw new Exception(path + " is not on a Dalvara share");
            key = full.Substring(root.Length).Trim('/', '\\').Replace('\\', '/');
            Definitions = JObject.Parse(File.ReadAllText(Path.Combine(root, ".dalvara", "share.json")));
            metaFile = Path.Combine(root, ".dalvara", "meta.json");
            meta = File.Exists(metaFile) ? JObject.Parse(File.ReadAllText(metaFile)) : new JObject();
        }

        JObject Own(string k) => (JObject)(meta[k] ?? (meta[k] = new JObject()));

        // The path's own key first when asked, then its folders up to the share's root, nearest first.
        IEnumerable<(string Key, bool Inherited)> Sources(string scope)
        {
            if (scope == "OBJECT") yield break;
            if (scope != "INHERITED") yield return (key, false);
            if (scope == "LOCAL" || key == "") yield break;
            var parts = key.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--) yield return (string.Join("/", parts, 0, i), true);
        }

        // The items of one kind in a scope ("" is local then inherited); a nearer one hides a farther one of the same name.
        public List<(string Name, JToken Value, bool Inherited)> Items(string type, string scope)
        {
            var items = new List<(string, JToken, bool)>();
            var seen = new HashSet<string>();
            foreach (var source in Sources(scope))
            {
                var found = meta[source.Key]?[type];
                var pairs = found is JObject map ? map.Properties().Select(p => (p.Name, p.Value))
                    : (found ?? new JArray()).Select(v => (v.ToString(), v));
                foreach (var (name, value) in pairs)
                {
                    if (seen.Add(name)) items.Add((name, value, source.Inherited));
                }
            }
            return items;
        }

        public int Id(string definitions, string name)
        {
            var match = ((JObject)Definitions[definitions]).Properties().FirstOrDefault(p => (string)p.Value == name);
            if (match == null) throw new Exception($"unknown {definitions.TrimEnd('s')}: {name}");
            return int.Parse(match.Name);
        }

        public string DefinedName(string definitions, JToken id) => (string)Definitions[definitions][id.ToString()];

        JToken Key(string type, string name) =>
            type == "label" ? Id("labels", name) : type == "keep-on-site" ? Id("sites", name) : (JToken)name;

        // The table that the v1 list command and the metadata expression give for one kind.
        public JToken Listing(string type, string scope)
        {
            var rows = new JArray(Items(type, scope).Select(i => type == "label" ? new JObject { ["LABEL_"] = i.Value }
                : type == "keyword" ? new JObject { ["KEYWORD"] = i.Value }
                : type == "tag" ? new JObject { ["NAME"] = i.Name, ["VALUE"] = i.Value }
                : new JObject { ["SITE"] = new JObject { ["HAMMERSCRIPT"] = $"SITE('{DefinedName("sites", i.Value)}')" } }));
            string table = type == "keep-on-site" ? "PARTICIPANT_SITES_TABLE" : type.ToUpperInvariant() + "S_TABLE";
            return new JObject { [table] = rows };
        }

        public static string Text(JToken value) =>
            value == null || value.Type == JTokenType.Null ? null
            : value.Type == JTokenType.String ? (string)value
            : value.Type == JTokenType.Boolean ? ((bool)value ? "TRUE" : "FALSE")
            : value is JObject o && o["EXPRESSION"] != null ? $"EXPRESSION({o["EXPRESSION"]})"
            : value.ToString(Formatting.None);

        public JToken Run(string type, string verb, string name, string expression, string scope)
        {
            if (!Types.Contains(type)) throw new Exception("unknown command: " + type);
            bool isMap = type == "tag" || type == "attribute";
            switch (verb)
            {
                case "add":
                case "set":
                    if (name == null || (verb == "set" && (!isMap || expression == null))) break;
                    var own = Own(key);
                    if (isMap)
                    {
                        JToken value = expression == null ? "" : new Evaluator(this).Evaluate(expression);
                        ((JObject)(own[type] ?? (own[type] = new JObject())))[name] = type == "tag" ? Text(value) : value;
                    }
                    else
                    {
                        var set = (JArray)(own[type] ?? (own[type] = new JArray()));
                        var item = Key(type, name);
                        if (!set.Any(v => JToken.DeepEquals(v, item))) set.Add(item);
                    }
                    return Save();
                case "delete":
                    if (name == null) break;
                    var mine = meta[key]?[type];
                    if (mine is JObject ownMap) ownMap.Remove(name);
                    else (mine as JArray)?.Where(v => JToken.DeepEquals(v, Key(type, name))).ToList().ForEach(v => v.Remove());
                    return Save();
                case "get":
                    if (!isMap || name == null) break;
                    return Text(Items(type, "").FirstOrDefault(i => i.Name == name).Value);
                case "has":
                    if (name == null) break;
                    string wanted = Key(type, name).ToString();
                    return Items(type, "").Any(i => i.Name == wanted);
                case "available":
                    if (type != "keep-on-site") break;
                    return new JArray(((JObject)Definitions["sites"]).Properties().Select(p => p.Value));
                case "list":
                    if (scope != "") return Listing(type, scope);
                    return new JArray(Items(type, "").Select(i => new JObject
                    {
                        ["Id"] = type == "label" || type == "keep-on-site" ? i.Value : 0,
                        ["Name"] = type == "label" ? DefinedName("labels", i.Value) : type == "keep-on-site" ? DefinedName("sites", i.Value) : i.Name,
                        ["isInherited"] = i.Inherited,
                        ["Value"] = isMap ? Text(i.Value) : null,
                    }));
            }
            throw new Exception($"unknown command: {type} {verb}");
        }

        JToken Save()
        {
            File.WriteAllText(metaFile, meta.ToString());
            return "";
        }

        // Colour rows [id, value]: local, inherited (nearest folder wins), or effective (local over inherited, masks dropped).
        public JArray Colors(string scope)
        {
            var rows = new Dictionary<long, JToken>();
            foreach (var source in Sources(scope == "EFFECTIVE" ? "" : scope))
            {
                foreach (var row in (meta[source.Key]?["attribute"]?["COLORS"] as JArray ?? new JArray()).OfType<JArray>().Where(r => r.Count > 1))
                {
                    if (!rows.ContainsKey((long)row[0])) rows[(long)row[0]] = row[1];
                }
            }
            return new JArray(rows.Where(r => scope != "EFFECTIVE" || r.Value.Type != JTokenType.Integer || (long)r.Value > 0)
                .Select(r => new JArray(r.Key, r.Value)));
        }
    }

    // Reads tables {a, b; c, d}, 'text' ('' in it stands for '), numbers with + - * /,
    // comparisons of two numbers or two texts, TRUE/FALSE with NOT, AND, OR and parentheses,
    // EXPRESSION(...) left unevaluated, and the names and functions of the metadata expression.
    public class Evaluator
    {
        readonly Share share;
        string text;
        int pos;

        public Evaluator(Share share)
        {
            this.share = share;
        }

        public JToken Evaluate(string expression)
        {
            text = expression;
            pos = 0;
            var value = Or();
            Skip();
            if (pos < text.Length) throw Fail();
            return value;
        }

        Exception Fail() => new Exception($"cannot read the expression at {pos}: {text}");

        void Skip()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        bool Eat(char c)
        {
            Skip();
            if (pos >= text.Length || text[pos] != c) return false;
            pos++;
            return true;
        }

        void Expect(char c)
        {
            if (!Eat(c)) throw Fail();
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#';

        string Word()
        {
            Skip();
            int start = pos;
            while (pos < text.Length && IsWordChar(text[pos])) pos++;
            return text.Substring(start, pos - start);
        }

        bool Keyword(string word)
        {
            int start = pos;
            if (Word().Equals(word, StringComparison.OrdinalIgnoreCase)) return true;
            pos = start;
            return false;
        }

        bool Bool(JToken value)
        {
            if (value.Type != JTokenType.Boolean) throw new Exception($"not a boolean: {value} in {text}");
            return (bool)value;
        }

        JToken Or()
        {
            var value = And();
            while (Keyword("OR")) value = Bool(value) | Bool(And());
            return value;
        }

        JToken And()
        {
            var value = Not();
            while (Keyword("AND")) value = Bool(value) & Bool(Not());
            return value;
        }

        JToken Not() => Keyword("NOT") ? !Bool(Not()) : Compare();

        long Integer(JToken value)
        {
            if (value.Type != JTokenType.Integer) throw new Exception($"not an integer: {value} in {text}");
            return (long)value;
        }

        // One comparison of two integers or two texts: = <> < > <= >=.
        JToken Compare()
        {
            var left = Sum();
            Skip();
            int start = pos;
            while (pos < text.Length && "=<>".IndexOf(text[pos]) >= 0) pos++;
            string op = text.Substring(start, pos - start);
            if (op == "") return left;
            var right = Sum();
            if (left.Type != right.Type || (left.Type != JTokenType.Integer && left.Type != JTokenType.String))
                throw new Exception($"cannot compare {left} with {right} in {text}");
            int order = left.Type == JTokenType.Integer ? ((long)left).CompareTo((long)right) : string.CompareOrdinal((string)left, (string)right);
            switch (op)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                case ">=": return order >= 0;
            }
            pos = start;
            throw Fail();
        }

        JToken Sum()
        {
            var value = Product();
            while (true)
            {
                if (Eat('+')) value = Integer(value) + Integer(Product());
                else if (Eat('-')) value = Integer(value) - Integer(Product());
                else return value;
            }
        }

        JToken Product()
        {
            var value = Unary();
            while (true)
            {
                if (Eat('*')) value = Integer(value) * Integer(Unary());
                else if (Eat('/')) value = Integer(value) / Integer(Unary());
                else return value;
            }
        }

        JToken Unary()
        {
            if (!Eat('-')) return Primary();
            var value = Unary();
            if (value.Type != JTokenType.Integer) throw Fail();
            return -(long)value;
        }

        JToken Primary()
        {
            Skip();
            if (pos >= text.Length) throw Fail();
            if (char.IsDigit(text[pos])) return long.Parse(Word());
            if (text[pos] == '\'')
            {
                int end = LiteralEnd(pos);
                if (end < 0) throw Fail();
                string literal = text.Substring(pos + 1, end - pos - 1).Replace("''", "'");
                pos = end + 1;
                return literal;
            }
            if (Eat('('))
            {
                var inner = Or();
                Expect(')');
                return inner;
            }
            string name = Word().ToUpperInvariant();
            Skip();
            if (pos < text.Length && text[pos] == '{') return Table();
            if (name == "") throw Fail();
            if (!Eat('(')) return Name(name);
            if (name == "EXPRESSION") return new JObject { ["EXPRESSION"] = Raw(')').Trim() };
            var args = new List<JToken>();
            if (!Eat(')'))
            {
                do args.Add(Or()); while (Eat(','));
                Expect(')');
            }
            return Call(name, args);
        }

        // The index of the quote that ends the text opened at start, passing over each '' (one quote in
        // the text); -1 when none does.
        int LiteralEnd(int start)
        {
            for (int i = start + 1; i < text.Length; i++)
            {
                if (text[i] != '\'') continue;
                if (i + 1 < text.Length && text[i + 1] == '\'') i++;
                else return i;
            }
            return -1;
        }

        // The text up to the bracket that closes the one just read, which is passed over.
        string Raw(char close)
        {
            char open = close == ')' ? '(' : close == '}' ? '{' : '[';
            int start = pos, depth = 1;
            for (; pos < text.Length; pos++)
            {
                if (text[pos] == '\'' && (pos = LiteralEnd(pos)) < 0) break;
                if (text[pos] == open) depth++;
                else if (text[pos] == close && --depth == 0) return text.Substring(start, pos++ - start);
            }
            throw Fail();
        }

        JToken Table()
        {
            Expect('{');
            Skip();
            if (string.CompareOrdinal(text, pos, "|::", 0, 3) == 0) return Generator();
            var rows = new JArray();
            var row = new JArray();
            if (!Eat('}'))
            {
                do
                {
                    row.Add(Or());
                    if (Eat(';'))
                    {
                        rows.Add(row);
                        row = new JArray();
                    }
                    else if (!Eat(',')) break;
                } while (true);
                Expect('}');
            }
            rows.Add(row);
            return rows;
        }

        // {|::...}[count] builds a table from another one: the local tags, or the participant ids of a keep-on-site list.
        JToken Generator()
        {
            string body = Raw('}');
            if (Eat('[')) Raw(']');
            var sites = Regex.Match(body, @"LIST_KEEP_ON_SITES_(LOCAL|INHERITED|OBJECT)\[");
            if (sites.Success) return new JArray((object)new JArray(share.Items("keep-on-site", sites.Groups[1].Value).Select(i => i.Value)));
            if (body.Contains("#TAGS[ROW]")) return share.Listing("tag", "LOCAL");
            throw Fail();
        }

        JToken Name(string name)
        {
            var list = Regex.Match(name, @"^LIST_(LABEL|KEYWORD|TAG)S_(LOCAL|INHERITED|OBJECT)$");
            if (list.Success) return share.Listing(list.Groups[1].Value.ToLowerInvariant(), list.Groups[2].Value);
            switch (name)
            {
                case "TRUE": return true;
                case "FALSE": return false;
                case "#ATTRIBUTES_TYPED_TABLE": return share.Definitions["attributes"];
                case "LABEL_DEFINITIONS":
                    return new JObject { ["LABEL_DEFINITIONS_TABLE"] = new JArray(((JObject)share.Definitions["labels"]).Properties()
                        .Select(p => new JObject { ["ID"] = int.Parse(p.Name), ["NAME"] = p.Value })) };
                case "PARTICIPANTS":
                    return new JObject { ["PARTICIPANTS_TABLE"] = new JArray(((JObject)share.Definitions["sites"]).Properties()
                        .Select(p => new JObject { ["ID"] = int.Parse(p.Name), ["SITE_NAME"] = p.Value })) };
            }
            throw new Exception($"unknown name {name} in {text}");
        }

        // An expression object is evaluated; any other value stands as it is.
        JToken Bind(JToken value) =>
            value is JObject o && o["EXPRESSION"] != null ? new Evaluator(share).Evaluate((string)o["EXPRESSION"]) : value ?? JValue.CreateNull();

        JToken Call(string name, List<JToken> args)
        {
            var get = Regex.Match(name, @"^GET_ATTRIBUTE(?:_(LOCAL|INHERITED|OBJECT))?(_UNBOUND)?$");
            if (get.Success && args.Count == 1)
            {
                var value = share.Items("attribute", get.Groups[1].Value).FirstOrDefault(i => i.Name == (string)args[0]).Value;
                return get.Groups[2].Success ? value ?? JValue.CreateNull() : Bind(value);
            }
            var colors = Regex.Match(name, @"^LIST_COLORS_(EFFECTIVE|LOCAL|INHERITED|OBJECT)$");
            if (colors.Success) return share.Colors(colors.Groups[1].Value);
            switch (name)
            {
                case "COLOR_LOOKUP":
                case "IMPORTANCE_LOOKUP":
                case "RATING_LOOKUP":
                case "#NORMALIZE_EXPRESSION":
                    if (args.Count == 1) return args[0];
                    break;
                case "EVAL":
                    if (args.Count == 1) return Bind(args[0]);
                    break;
                case "COLUMN_DEFINITIONS":
                    if (args.Count == 1 && args[0] is JObject schema)
                        return new JArray(schema.Properties().Select((p, i) => new JArray(p.Name, i, p.Value)));
                    break;
            }
            throw new Exception($"unknown function {name} in {text}");
        }
    }
}
