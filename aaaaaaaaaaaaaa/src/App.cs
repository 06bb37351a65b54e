using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Properties the app keeps by name while it runs (Revisiones shows "Name" in its header).</summary>
    public class App
    {
        public static App Current { get; } = new App();
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }
}
