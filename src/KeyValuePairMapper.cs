using System;
using System.Collections.Generic;

namespace Hydrurga {
    /// <summary>
    /// Writes a dictionary's entry, whose Key and Value cannot be set, as a SimpleKeyValuePair,
    /// and reads it back.
    /// </summary>
    public class KeyValuePairMapper<TKey, TValue> : Xml.IMapper {
        public Type SourceType {
            get { return typeof(KeyValuePair<TKey, TValue>); }
        }
        public Type TargetType {
            get { return typeof(SimpleKeyValuePair<TKey, TValue>); }
        }
        public object ToTarget(object Value) {
            KeyValuePair<TKey, TValue> Pair = (KeyValuePair<TKey, TValue>)Value;
            return new SimpleKeyValuePair<TKey, TValue>() { Key = Pair.Key, Value = Pair.Value };
        }
        public object ToSource(object Value) {
            SimpleKeyValuePair<TKey, TValue> Pair = (SimpleKeyValuePair<TKey, TValue>)Value;
            return new KeyValuePair<TKey, TValue>(Pair.Key, Pair.Value);
        }
    }
}
