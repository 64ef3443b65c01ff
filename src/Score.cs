using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using SevenZip.Compression.LZMA;

/// <summary>
/// A play's score: the count of each judgement, combo, total, accuracy and grade, the mods, the
/// player, the date and the replay. The score store keeps it through ReadFromStream and
/// WriteToStream; the mode's byte comes first and is read by the store to pick the subclass. The
/// store keeps a beatmap's scores in order, the highest total first.
/// </summary>
internal class Score : bSerializable, IComparable<Score>
{
    /// <summary>
    /// The player an online score belongs to.
    /// </summary>
    internal class ScoreUser
    {
        internal int Id;

        internal string Name;
    }

    private const int CurrentVersion = 20121003;

    internal PlayModes PlayMode = PlayModes.Osu;

    internal int Count300;

    internal int Count100;

    internal int Count50;

    internal int CountGeki;

    internal int CountKatu;

    internal int CountMiss;

    internal int TotalScore;

    internal int MaxCombo;

    internal int CurrentCombo;

    internal bool Perfect;

    internal Mods EnabledMods;

    internal string PlayerName = string.Empty;

    internal DateTime Date = DateTime.Now;

    internal string BeatmapHash = string.Empty;

    internal string ReplayChecksum = string.Empty;

    internal long OnlineId;

    internal ScoreUser Meta;

    /// <summary>
    /// The play reached its end without failing.
    /// </summary>
    internal bool Passed = true;

    /// <summary>
    /// The play is over (passed or failed) and the score is final.
    /// </summary>
    internal bool IsComplete;

    /// <summary>
    /// The score may still go online (no mod or state stops it).
    /// </summary>
    internal bool IsEnabled = true;

    internal bool IsSubmittable = true;

    internal bool IsFlagged;

    internal bool IsFromLegacy;

    internal bool IsUploading;

    /// <summary>
    /// The score is being watched (a replay or a spectated play), not played.
    /// </summary>
    internal bool touristicMode;

    /// <summary>
    /// The score's place on the beatmap's leaderboard, 0 when unknown.
    /// </summary>
    internal int Placement;

    /// <summary>
    /// Health at the current time, 0 to 200.
    /// </summary>
    internal double Hp = 200;

    /// <summary>
    /// Health over the play: X is the time, Y the health from 0 to 1.
    /// </summary>
    internal List<Vector2> HpGraph;

    internal List<Vector2> CursorPath;

    internal List<bReplayFrame> ReplayFrames = new List<bReplayFrame>();

    internal byte[] CompressedReplay;

    /// <summary>
    /// The replay text as read back from a replay file.
    /// </summary>
    internal string ReplayCache;

    /// <summary>
    /// Time of the play's start, or the version of the scoring the replay asked for.
    /// </summary>
    internal int Attempt;

    /// <summary>
    /// The replay frame the play is at.
    /// </summary>
    internal int ScoreVersion;

    /// <summary>
    /// Where the intro was skipped to, 0 when not.
    /// </summary>
    internal int SkipTime;

    internal string SubmissionResponse;

    /// <summary>
    /// The bonus score of the key mode.
    /// </summary>
    internal int BonusScore;

    /// <summary>
    /// A problem of the play still to be reported once.
    /// </summary>
    internal bool czr = true;

    /// <summary>
    /// The key-mode play was near perfect (no 50, 100 or miss and few 200s).
    /// </summary>
    internal bool dab;

    /// <summary>
    /// Name of the automatic player when the play was not the user's.
    /// </summary>
    internal string dac;

    internal event ChangedHandler SubmissionComplete;

    internal event ChangedHandler Submitted;

    internal Score()
    {
    }

    /// <summary>
    /// A spectated or multiplayer player's score from their latest score frame.
    /// </summary>
    internal Score(bScoreFrame frame, string beatmapHash)
    {
        BeatmapHash = beatmapHash ?? string.Empty;
        ApplyFrame(frame);
    }

    /// <summary>
    /// A new score of a beatmap (by hash) for a player, as ScoreFactory hands them on.
    /// </summary>
    internal Score(string beatmapHash, string playerName, int onlineId, ushort version)
    {
        BeatmapHash = beatmapHash ?? string.Empty;
        PlayerName = playerName ?? string.Empty;
        OnlineId = onlineId;
        ScoreVersion = version;
    }

    /// <summary>
    /// A score from an online listing line: "id|player|score|maxCombo|50|100|300|miss|katu|geki|
    /// perfect|mods|userId|date|hasReplay" (date as seconds since 1970 UTC). Missing fields keep
    /// their defaults.
    /// </summary>
    internal Score(string scoreData, BeatmapEntry beatmap)
        : this(beatmap != null ? beatmap.Hash : string.Empty, string.Empty, 0, 0)
    {
        if (beatmap != null)
            PlayMode = beatmap.Mode;
        if (!string.IsNullOrEmpty(scoreData))
            ReadLine(scoreData);
    }

    private void ReadLine(string scoreData)
    {
        string[] parts = scoreData.Split('|');
        int value;
        long id;
        if (parts.Length > 0 && long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            OnlineId = id;
        if (parts.Length > 1)
            PlayerName = parts[1];
        int[] numbers = new int[10];
        for (int i = 0; i < numbers.Length; i++)
        {
            if (parts.Length > i + 2 && int.TryParse(parts[i + 2], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                numbers[i] = value;
        }
        TotalScore = numbers[0];
        MaxCombo = numbers[1];
        Count50 = numbers[2];
        Count100 = numbers[3];
        Count300 = numbers[4];
        CountMiss = numbers[5];
        CountKatu = numbers[6];
        CountGeki = numbers[7];
        Perfect = numbers[8] == 1 || (parts.Length > 10 && parts[10] == "True");
        EnabledMods = (Mods)numbers[9];
        if (parts.Length > 12 && int.TryParse(parts[12], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            Meta = new ScoreUser { Id = value, Name = PlayerName };
        if (parts.Length > 13 && long.TryParse(parts[13], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            Date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(id).ToLocalTime();
        if (parts.Length > 14)
            IsEnabled = parts[14] == "1";
        IsComplete = true;
    }

    private void ApplyFrame(bScoreFrame frame)
    {
        if (frame == null)
            return;
        Count300 = frame.count300;
        Count100 = frame.count100;
        Count50 = frame.count50;
        CountGeki = frame.countGeki;
        CountKatu = frame.countKatu;
        CountMiss = frame.countMiss;
        TotalScore = frame.totalScore;
        MaxCombo = frame.maxCombo;
        CurrentCombo = frame.currentCombo;
        Perfect = frame.perfect;
        Hp = frame.currentHp;
        Passed = frame.pass;
    }

    /// <summary>
    /// The mode's scores other than standard have no online ranking of their own.
    /// </summary>
    internal virtual bool IsValid
    {
        get { return true; }
    }

    internal virtual int TotalHits
    {
        get { return Count50 + Count100 + Count300 + CountMiss; }
    }

    internal virtual int TotalNonMissHits
    {
        get { return Count50 + Count100 + Count300; }
    }

    /// <summary>
    /// From 0 to 1: a 300 counts fully, a 100 a third, a 50 a sixth, a miss nothing. With no
    /// hits it is 1.
    /// </summary>
    internal virtual float Accuracy
    {
        get
        {
            if (TotalHits == 0)
                return 1f;
            return (float)(Count50 * 50 + Count100 * 100 + Count300 * 300) / (TotalHits * 300);
        }
    }

    /// <summary>
    /// The grade: X for all 300s; S for over 90% 300s, under 1% 50s and no miss; A for over 80%
    /// 300s and no miss, or over 90%; B for over 70% and no miss, or over 80%; C over 60%; else D.
    /// A failed play is F. Hidden or Flashlight turn X and S into their silver kinds.
    /// </summary>
    internal virtual Rankings Rank
    {
        get
        {
            if (!Passed)
                return Rankings.F;
            int total = TotalHits;
            if (total == 0)
                return Rankings.N;
            float ratio300 = (float)Count300 / total;
            float ratio50 = (float)Count50 / total;
            bool silver = ModFlags.ContainsFlag(EnabledMods, Mods.Hidden) || ModFlags.ContainsFlag(EnabledMods, Mods.Flashlight);
            if (ratio300 == 1f)
                return silver ? Rankings.XH : Rankings.X;
            if (ratio300 > 0.9f && ratio50 <= 0.01f && CountMiss == 0)
                return silver ? Rankings.SH : Rankings.S;
            if ((ratio300 > 0.8f && CountMiss == 0) || ratio300 > 0.9f)
                return Rankings.A;
            if ((ratio300 > 0.7f && CountMiss == 0) || ratio300 > 0.8f)
                return Rankings.B;
            if (ratio300 > 0.6f)
                return Rankings.C;
            return Rankings.D;
        }
    }

    public int CompareTo(Score other)
    {
        return other.TotalScore.CompareTo(TotalScore);
    }

    internal bool HasReplayFile
    {
        get { return File.Exists(ReplayPath); }
    }

    /// <summary>
    /// Where the replay of this score is kept.
    /// </summary>
    internal string ReplayPath
    {
        get
        {
            string name = string.Format(CultureInfo.InvariantCulture, "{0}-{1}.osr", BeatmapHash, Date.ToUniversalTime().Ticks);
            return Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "Data" + Path.DirectorySeparatorChar + "r"), name);
        }
    }

    /// <summary>
    /// The replay as text: "time|x|y|buttons" per frame, joined by commas.
    /// </summary>
    internal string ReplayString
    {
        get
        {
            StringBuilder text = new StringBuilder();
            if (ReplayFrames == null)
                return string.Empty;
            foreach (bReplayFrame frame in ReplayFrames)
            {
                text.Append(frame.time.ToString(CultureInfo.InvariantCulture)).Append('|')
                    .Append(frame.mouseX.ToString(CultureInfo.InvariantCulture)).Append('|')
                    .Append(frame.mouseY.ToString(CultureInfo.InvariantCulture)).Append('|')
                    .Append(((int)frame.buttonState).ToString(CultureInfo.InvariantCulture)).Append(',');
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Clears the counts for a new play, keeping mods and player.
    /// </summary>
    internal void ResetStats()
    {
        Count300 = Count100 = Count50 = CountGeki = CountKatu = CountMiss = 0;
        TotalScore = MaxCombo = CurrentCombo = 0;
        Perfect = false;
        Passed = true;
        IsComplete = false;
        Hp = 200;
        BonusScore = 0;
        if (HpGraph != null)
            HpGraph.Clear();
    }

    /// <summary>
    /// Drops the replay held in memory (it stays in its file).
    /// </summary>
    internal void ClearReplayData()
    {
        if (ReplayFrames != null)
            ReplayFrames.Clear();
        CompressedReplay = null;
        ReplayCache = null;
    }

    internal void ResetCursorPath()
    {
        CursorPath = new List<Vector2>();
    }

    /// <summary>
    /// Reads the replay text into the cursor path and the replay frames.
    /// </summary>
    internal void ParseCursorPath(string replay)
    {
        CursorPath = new List<Vector2>();
        ReplayFrames = new List<bReplayFrame>();
        if (string.IsNullOrEmpty(replay))
            return;
        foreach (string part in replay.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] fields = part.Split('|');
            if (fields.Length < 4)
                continue;
            int time;
            float x, y;
            int buttons;
            if (!int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out time) ||
                !float.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                !float.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y) ||
                !int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out buttons))
                continue;
            ReplayFrames.Add(new bReplayFrame(time, x, y, (pButtonState)buttons));
            CursorPath.Add(new Vector2(x, y));
        }
    }

    /// <summary>
    /// Unpacks CompressedReplay into ReplayCache and the frames.
    /// </summary>
    internal void DecompressReplay()
    {
        if (CompressedReplay == null || CompressedReplay.Length == 0)
            return;
        ReplayCache = Encoding.ASCII.GetString(SevenZipHelper.Decompress(CompressedReplay));
        ParseCursorPath(ReplayCache);
    }

    /// <summary>
    /// Reads the replay file of this score, if there is one.
    /// </summary>
    internal void LoadReplayFromFile()
    {
        if (!HasReplayFile)
            return;
        try
        {
            using (Stream stream = File.OpenRead(ReplayPath))
            {
                SerializationReader reader = new SerializationReader(stream);
                reader.ReadByte();
                ReadFromStream(reader);
            }
            DecompressReplay();
        }
        catch (IOException)
        {
        }
        catch (InvalidDataException)
        {
        }
    }

    /// <summary>
    /// Sends the score to the score server's web address (web/submit, form fields of the
    /// counts, mods and player); Submitted and SubmissionComplete fire when the answer is in
    /// (SubmissionResponse holds it, null on failure).
    /// </summary>
    internal void BeginUpload()
    {
        if (IsUploading || !IsSubmittable)
            return;
        IsUploading = true;
        FormNetRequest request = new FormNetRequest(EndpointUrls.BaseUrl + "web/submit");
        request.AddField("u", PlayerName ?? string.Empty);
        request.AddField("h", ConfigManager.PasswordHash ?? string.Empty);
        request.AddField("b", BeatmapHash ?? string.Empty);
        request.AddField("m", ((int)PlayMode).ToString(CultureInfo.InvariantCulture));
        request.AddField("s", string.Join(":", new[]
        {
            Count300, Count100, Count50, CountGeki, CountKatu, CountMiss, TotalScore, MaxCombo,
            Perfect ? 1 : 0, (int)EnabledMods, Passed ? 1 : 0
        }.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray()));
        request.AddField("r", ReplayString);
        request.onFinish += delegate(string result, Exception error)
        {
            SubmissionResponse = error == null ? result : null;
            IsUploading = false;
            if (Submitted != null)
                Submitted(this);
            if (SubmissionComplete != null)
                SubmissionComplete(this);
        };
        NetManager.AddRequest(request);
    }

    internal void SubmitScore()
    {
        BeginUpload();
    }

    /// <summary>
    /// Reads a score written by WriteToStream, after the mode's byte.
    /// </summary>
    public void ReadFromStream(SerializationReader sr)
    {
        int version = sr.ReadInt32();
        BeatmapHash = sr.ReadString();
        PlayerName = sr.ReadString();
        ReplayChecksum = sr.ReadString();
        Count300 = sr.ReadUInt16();
        Count100 = sr.ReadUInt16();
        Count50 = sr.ReadUInt16();
        CountGeki = sr.ReadUInt16();
        CountKatu = sr.ReadUInt16();
        CountMiss = sr.ReadUInt16();
        TotalScore = sr.ReadInt32();
        MaxCombo = sr.ReadUInt16();
        Perfect = sr.ReadBoolean();
        EnabledMods = (Mods)sr.ReadInt32();
        Passed = sr.ReadBoolean();
        Date = sr.ReadDateTime();
        CompressedReplay = sr.ReadByteArray();
        OnlineId = sr.ReadInt64();
        IsFromLegacy = version < CurrentVersion;
        IsComplete = true;
    }

    /// <summary>
    /// Reads a replay file's score (same layout as ReadFromStream).
    /// </summary>
    internal void ReadLegacyFields(SerializationReader sr)
    {
        ReadFromStream(sr);
        IsFromLegacy = true;
    }

    public void WriteToStream(SerializationWriter sw)
    {
        sw.Write((byte)PlayMode);
        sw.Write(CurrentVersion);
        sw.Write(BeatmapHash ?? string.Empty);
        sw.Write(PlayerName ?? string.Empty);
        sw.Write(ReplayChecksum ?? string.Empty);
        sw.Write((ushort)Count300);
        sw.Write((ushort)Count100);
        sw.Write((ushort)Count50);
        sw.Write((ushort)CountGeki);
        sw.Write((ushort)CountKatu);
        sw.Write((ushort)CountMiss);
        sw.Write(TotalScore);
        sw.Write((ushort)MaxCombo);
        sw.Write(Perfect);
        sw.Write((int)EnabledMods);
        sw.Write(Passed);
        sw.Write(Date);
        sw.Write(CompressedReplay);
        sw.Write(OnlineId);
    }
}
