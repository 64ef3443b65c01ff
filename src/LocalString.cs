/// <summary>
/// The texts that LanguageManager gives in the current language.
/// </summary>
internal enum LocalString
{
    GridSnap,
    GridSnapDistSnap
}
