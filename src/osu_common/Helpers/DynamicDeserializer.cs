using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace osu_common.Helpers
{
    /// <summary>
    /// Reads an object graph written by BinaryFormatter in an older build (legacy score files).
    /// Type names are resolved in this assembly whatever assembly name or version they carry.
    /// Only this assembly's types, primitives, strings, dates, enums, arrays and List&lt;T&gt; of
    /// those are accepted; any other type stops the read, so a file cannot make the formatter
    /// build arbitrary framework objects.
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
                Type type = Type.GetType(typeName + ", " + assemblyName, Resolve, Find, false) ?? local.GetType(typeName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not accepted: " + typeName);
                return type;
            }

            private static Assembly Resolve(AssemblyName name)
            {
                return name.Name == "mscorlib" ? typeof(object).Assembly : local;
            }

            private static Type Find(Assembly assembly, string name, bool ignoreCase)
            {
                return (assembly ?? local).GetType(name, false, ignoreCase);
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    return IsAllowed(type.GetGenericArguments()[0]);
                return type.Assembly == local || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal);
            }
        }
    }
}
