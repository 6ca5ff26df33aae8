// Stand-in for UnityEngine.TextAsset (the engine is not available here).
using System.Text;

namespace UnityEngine
{
    /// <summary>The text of a Resources or asset bundle file.</summary>
    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = text ?? "";
        }

        public string text
        {
            get { return content; }
        }

        public byte[] bytes
        {
            get { return Encoding.UTF8.GetBytes(content); }
        }

        public override string ToString()
        {
            return content;
        }
    }
}
