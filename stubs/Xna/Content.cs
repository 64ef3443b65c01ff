// Stand-in for XNA 3.1's content manager (Microsoft.Xna.Framework.Content), not the real engine:
// there is no compiled content, so an effect asked for by name is a blank stand-in effect (one per
// name, as XNA caches loaded assets); other asset types are not supported.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager() { }

        public string RootDirectory { get; set; } = "";

        public T Load<T>(string assetName)
        {
            if (!loaded.TryGetValue(assetName, out object asset))
            {
                if (typeof(T) != typeof(Effect))
                    throw new NotSupportedException("No content can be loaded as " + typeof(T).Name + ": " + assetName);
                loaded[assetName] = asset = new Effect(null);
            }
            return (T)asset;
        }
    }
}
