using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace osu_common.Helpers
{
    /// <summary>
    /// Reads an object graph written by BinaryFormatter in an older build (legacy score files).
    /// Type names are resolved in this assembly whatever assembly name or version they carry.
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
                return Type.GetType(typeName + ", " + assemblyName, Resolve, Find, false) ?? local.GetType(typeName, false);
            }

            private static Assembly Resolve(AssemblyName name)
            {
                return name.Name == "mscorlib" ? typeof(object).Assembly : local;
            }

            private static Type Find(Assembly assembly, string name, bool ignoreCase)
            {
                return (assembly ?? local).GetType(name, false, ignoreCase);
            }
        }
    }
}
