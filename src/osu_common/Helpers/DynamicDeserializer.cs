using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace osu_common.Helpers
{
    /// <summary>
    /// Reads an object graph written by BinaryFormatter in an older build (legacy score files).
    /// Type names are resolved in this assembly whatever assembly name or version they carry; only
    /// a score's types are bound, and any other type name ends the read.
    /// </summary>
    internal static class DynamicDeserializer
    {
        internal static object Deserialize(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = new LocalBinder() };
            return formatter.Deserialize(stream);
        }

        private sealed class LocalBinder : SerializationBinder
        {
            private static readonly Assembly local = typeof(DynamicDeserializer).Assembly;

            public override Type BindToType(string assemblyName, string typeName)
            {
                // A null answer would let the formatter load the type itself, so a refusal throws.
                Type type = local.GetType(typeName, false);
                if (type == null || !typeof(Score).IsAssignableFrom(type))
                    throw new SerializationException("A score file may not hold " + typeName + ".");
                return type;
            }
        }
    }
}
