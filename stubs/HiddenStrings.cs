// Stand-in for the program's hidden-string tables (Module1, StringPool, StringTable): the real ones
// decode strings and resources that the code hides from a reader. This one decodes nothing: a
// string comes back as its key's number in text ("#828415730"), an array as an empty array.
using System;

internal static class HiddenString
{
    internal static T Of<T>(int key)
    {
        if (typeof(T) == typeof(string))
            return (T)(object)("#" + key);
        if (typeof(T).IsArray)
            return (T)(object)Array.CreateInstance(typeof(T).GetElementType(), 0);
        return default(T);
    }
}

public static class Module1
{
    public static T rw<T>(int key) => HiddenString.Of<T>(key);
    public static T rx<T>(int key) => HiddenString.Of<T>(key);
    public static T ry<T>(int key) => HiddenString.Of<T>(key);
    public static T rz<T>(int key) => HiddenString.Of<T>(key);
    public static T sa<T>(int key) => HiddenString.Of<T>(key);
    public static T TextS<T>(int key) => HiddenString.Of<T>(key);
    public static T TextW<T>(int key) => HiddenString.Of<T>(key);
    public static T TextX<T>(int key) => HiddenString.Of<T>(key);
    public static T TextY<T>(int key) => HiddenString.Of<T>(key);
    public static T TextZ<T>(int key) => HiddenString.Of<T>(key);
    public static T GetStringA<T>(int key) => HiddenString.Of<T>(key);
    public static T GetStringB<T>(int key) => HiddenString.Of<T>(key);
    public static T GetStringC<T>(int key) => HiddenString.Of<T>(key);
    public static T GetStringD<T>(int key) => HiddenString.Of<T>(key);
    public static T GetStringE<T>(int key) => HiddenString.Of<T>(key);
    public static T DecryptStringA<T>(int key) => HiddenString.Of<T>(key);
    public static T DecryptStringB<T>(int key) => HiddenString.Of<T>(key);
    public static T DecryptStringC<T>(int key) => HiddenString.Of<T>(key);
    public static T DecryptStringD<T>(int key) => HiddenString.Of<T>(key);
    public static T DecryptStringE<T>(int key) => HiddenString.Of<T>(key);
    public static T ReadString<T>(int key) => HiddenString.Of<T>(key);
    public static T ReadText<T>(int key) => HiddenString.Of<T>(key);
}

public static class StringPool
{
    public static T DecodeA<T>(int key) => HiddenString.Of<T>(key);
    public static T DecodeB<T>(int key) => HiddenString.Of<T>(key);
    public static T DecodeC<T>(int key) => HiddenString.Of<T>(key);
    public static T DecodeD<T>(int key) => HiddenString.Of<T>(key);
    public static T DecodeE<T>(int key) => HiddenString.Of<T>(key);
}

public static class StringTable
{
    public static T Get<T>(int key) => HiddenString.Of<T>(key);
    public static T Lookup<T>(int key) => HiddenString.Of<T>(key);
    public static T Resolve<T>(int key) => HiddenString.Of<T>(key);
    public static T GetAlternate<T>(int key) => HiddenString.Of<T>(key);
    public static T Fetch<T>(int key) => HiddenString.Of<T>(key);
}
