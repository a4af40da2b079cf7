/*
 * Implements the v2 Driver by turning each operation into an hs command line, running it through
 * HSToolCaller.RunHSTK and deserializing its JSON output into the requested type. Command text
 * comes from the extension methods on properties and types. executeCommand puts -j first and the
 * quoted path last. A failing hs run surfaces as an exception from RunHSTK, and output that does
 * not parse surfaces as an exception holding the raw output.
 */
using MelbeRa.v2;
using AlsaRo.v2.Extensions;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlsaRo.v2
{
    public class HstkDriver : Driver
    {
        public static readonly Driver INSTANCE = new HstkDriver();

        public void CreateProperty<T>(string path, T property) where T : BaseProperty
        {
            // The output is deserialized as string only so that unparsable output raises an error;
            // the result itself is discarded.
            executeCommand<string>(path, property.GetCreateCommand());
        }

        public void DeleteProperty<T>(string path, T property) where T : BaseProperty
        {
            executeCommand<string>(path, property.GetDeleteCommand());
        }

        public List<T> GetAll<T>(string path, PropertyType type) where T : BaseProperty
        {
            // Deserializing to dynamic gives a JToken, and ToObject maps it onto List<T>. Output
            // that is not a JSON array fails at this point.
            dynamic res = executeCommand<dynamic>(path, type.GetListCommand());
            return res.ToObject<List<T>>();
        }

        public List<T> GetAvailable<T>(string path, PropertyType type) where T : BaseProperty
        {
            throw new NotImplementedException();
        }

        public V GetValue<T, V>(string path, T property) where T : ValueProperty<V>
        {
            return executeCommand<V>(path, property.GetValueCommand<T, V>());
        }

        public bool IsExists<T>(string path, T property) where T : BaseProperty
        {
            // The output must deserialize to a bool, otherwise executeCommand throws.
            return executeCommand<bool>(path, property.GetIsExistsCommand());
        }

        public void UpdateProperty<T>(string path, T property) where T : BaseProperty
        {
            executeCommand<string>(path, property.GetUpdateCommand());
        }

        public dynamic evalExpression(string path, string expression)
        {

            // The expression is quoted as one argument, so it may contain spaces and double
            // quotes.
            return executeCommand<dynamic>(path, "eval -e " + QuoteArgument(expression) + " --raw");
        }

        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private T executeCommand<T>(string path, string command)
        {
            // Example: the path C:\a b with the command tag list runs hs with -j tag list "C:\a
            // b".
            string output = HSToolCaller.RunHSTK("-j " + command + " " + QuoteArgument(path));

            try
            {
                return JsonConvert.DeserializeObject<T>(output);
            }
            catch (Exception e)
            {
                // The wrapping exception keeps the raw output in its message and the parse error
                // as InnerException.
                throw new Exception("Output: " + output + " Error: " + e.Message, e);
            }
        }
    }
}
