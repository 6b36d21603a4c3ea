using System.Collections.Generic;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// The application's settings by key. A key that is not there gives null.
    /// </summary>
    public class AppSettings
    {
        private readonly Dictionary<string, string> _values;

        public AppSettings(Dictionary<string, string> values)
        {
            _values = values;
        }

        public string this[string key]
        {
            get
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
