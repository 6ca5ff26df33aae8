// Stand-in for DeltaDNA.GameEvent and GameEvent<T> (DeltaDNA analytics SDK; the real SDK is not available here).
using System.Collections.Generic;

namespace DeltaDNA
{
    /// <summary>
    /// A named event and its parameters; AddParam returns the event so calls can be chained.
    /// </summary>
    public class GameEvent<T> where T : GameEvent<T>
    {
        private readonly Params parameters = new Params();

        public string Name { get; private set; }

        public GameEvent(string name)
        {
            Name = name;
        }

        public T AddParam(string key, object value)
        {
            parameters.AddParam(key, value);
            return (T)this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object>
            {
                { "eventName", Name },
                { "eventParams", parameters.AsDictionary() }
            };
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name)
        {
        }
    }
}
