// Stand-in for SimpleJSON.JSON (SimpleJSON plugin; the real plugin is not available here).
namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Parses JSON text into a tree of nodes; invalid text throws.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
