// Stand-in for the SimpleJSON library (JSON.Parse, JSONNode, JSONObject) the level parser uses; the
// parsing itself is handed on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument document = JsonDocument.Parse(text, options))
            {
                return JSONNode.From(document.RootElement);
            }
        }
    }

    public class JSONNode
    {
        public virtual string Value { get; protected set; }

        public JSONObject AsObject { get { return this as JSONObject; } }

        public virtual JSONNode this[string key] { get { return null; } }

        /// <summary>
        /// This stub returns a string node's bare text, whereas SimpleJSON's ToString writes the
        /// node as JSON text, with quotes.
        /// </summary>
        public override string ToString() { return Value; }

        internal static JSONNode From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return new JSONObject(element.EnumerateObject().Select(p => new KeyValuePair<string, JSONNode>(p.Name, From(p.Value))));
                case JsonValueKind.String:
                    return new JSONNode { Value = element.GetString() };
                default:
                    return new JSONNode { Value = element.GetRawText() };
            }
        }
    }

    public class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<KeyValuePair<string, JSONNode>> members;

        internal JSONObject(IEnumerable<KeyValuePair<string, JSONNode>> members)
        {
            this.members = members.ToList();
            Value = string.Empty;
        }

        /// <summary>
        /// A missing key gives null in this stub, unlike SimpleJSON, which returns a lazy
        /// placeholder node.
        /// </summary>
        public override JSONNode this[string key] { get { return members.FirstOrDefault(m => m.Key == key).Value; } }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return members.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
