/// <summary>
/// The web addresses the game requests or opens, as string.Format patterns. They all lie under
/// the web server of the configured server address, whose port is the game server's port plus
/// one. The member names do not say what each address is; the summaries do.
/// </summary>
internal static class EndpointUrls
{
    internal static string BaseUrl
    {
        get { return "http://" + ConfigManager.ServerAddress + ":" + (ConfigManager.ServerPort + 1) + "/"; }
    }

    /// <summary>
    /// Beatmap search: {0} user name, {1} password hash, {2} ranking filter, {3} search text.
    /// The reply is a count line (negative, then an error line, on failure) and a line per set.
    /// </summary>
    internal static string AboutUrl
    {
        get { return BaseUrl + "web/search?u={0}&h={1}&m={2}&q={3}"; }
    }

    /// <summary>
    /// The file list of a beatmap package on the server: {0} user name, {1} password hash,
    /// {2} set id.
    /// </summary>
    internal static string StatusUrl
    {
        get { return BaseUrl + "web/package-files?u={0}&h={1}&s={2}"; }
    }

    /// <summary>
    /// One file of a beatmap package: {0} user name, {1} password hash, {2} set id, {3} file name.
    /// </summary>
    internal static string FavoritesUrl
    {
        get { return BaseUrl + "web/package-file?u={0}&h={1}&s={2}&f={3}"; }
    }

    /// <summary>
    /// The header of a beatmap package: {0} user name, {1} password hash, {2} set id.
    /// </summary>
    internal static string CommentsUrl
    {
        get { return BaseUrl + "web/package-header?u={0}&h={1}&s={2}"; }
    }

    /// <summary>
    /// The set ids marked for the user, one a line: {0} user name, {1} password hash.
    /// </summary>
    internal static string ForumUrl
    {
        get { return BaseUrl + "web/marked-sets?u={0}&h={1}"; }
    }

    /// <summary>
    /// Asks for the replay of an online score: {0} user name, {1} password hash, {2} score id.
    /// The reply text, when not empty, is shown to the user.
    /// </summary>
    internal static string WikiUrl
    {
        get { return BaseUrl + "web/replay-request?u={0}&h={1}&s={2}"; }
    }

    /// <summary>
    /// The local user's avatar: {0} the avatar file name.
    /// </summary>
    internal static string ReportUrl
    {
        get { return BaseUrl + "a/{0}"; }
    }

    /// <summary>
    /// Another user's avatar: {0} the avatar file name.
    /// </summary>
    internal static string ReplayDownloadUrl
    {
        get { return BaseUrl + "a/{0}"; }
    }

    /// <summary>
    /// The torrent container of a beatmap: {0} beatmap id, {1} 1 to publish, {2} user name,
    /// {3} password hash.
    /// </summary>
    internal static string ProfileUrl
    {
        get { return BaseUrl + "web/torrent?b={0}&p={1}&u={2}&h={3}"; }
    }

    /// <summary>
    /// The checksum of a beatmap's torrent: {0} beatmap id. The reply is "1|checksum|signature".
    /// </summary>
    internal static string NewsUrl
    {
        get { return BaseUrl + "web/torrent-checksum?b={0}"; }
    }

    /// <summary>
    /// Prefix of a beatmap file fetched by its file name.
    /// </summary>
    internal static string ModsUrl
    {
        get { return BaseUrl + "web/maps/"; }
    }

    /// <summary>
    /// The page of a beatmap: {0} beatmap id.
    /// </summary>
    internal static string FriendsUrl
    {
        get { return BaseUrl + "pages/beatmap/{0}"; }
    }

    /// <summary>
    /// The page of a beatmap set: {0} set id.
    /// </summary>
    internal static string MessagesUrl
    {
        get { return BaseUrl + "pages/set/{0}"; }
    }

    /// <summary>
    /// A forum topic: {0} topic id.
    /// </summary>
    internal static string ReplaysUrl
    {
        get { return BaseUrl + "pages/topic/{0}"; }
    }

    /// <summary>
    /// A forum post: {0} post id.
    /// </summary>
    internal static string RankingUrl
    {
        get { return BaseUrl + "pages/post/{0}"; }
    }

    /// <summary>
    /// The rankings of a beatmap: {0} its id.
    /// </summary>
    internal static string UsersUrl
    {
        get { return BaseUrl + "pages/rankings/{0}"; }
    }

    /// <summary>
    /// Help on the beatmap checker.
    /// </summary>
    internal static string MatchUrl
    {
        get { return BaseUrl + "pages/help/checker"; }
    }

    /// <summary>
    /// Help on the editor.
    /// </summary>
    internal static string SettingsUrl
    {
        get { return BaseUrl + "pages/help/editor"; }
    }

    /// <summary>
    /// The page of a user: {0} user id.
    /// </summary>
    internal static string UserPageUrl
    {
        get { return BaseUrl + "pages/user/{0}"; }
    }
}
