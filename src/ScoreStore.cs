/*
 * Caches local scores in a dictionary keyed by beatmap hash and keeps them in presentscore.db in
 * the working directory. EnsureLoaded has to run before the dictionary is used. It rescans the
 * library if needed, reads the database in one of two layouts, deletes replays of beatmaps no
 * longer present and may open a migration dialog. InsertScore ranks a score among same-mode scores
 * and marks the store dirty so that SaveScores rewrites the file. Replay files are read through
 * three fallback formats and written with an LZMA-compressed replay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Helpers;
using SevenZip.Compression.LZMA;

internal class ScoreStore
{
    /// <summary>
    /// The cap applies per beatmap and play mode, because InsertScore counts only the mode-filtered
    /// list.
    /// </summary>
    internal const int MaxScoresPerBeatmap = 40;

    /// <summary>
    /// Header value from the last database read; it stays 0 when no file was read, which keeps the
    /// migration check in EnsureLoaded active.
    /// </summary>
    private static int databaseVersion;

    internal static Dictionary<string, List<Score>> scoresByBeatmap;

    private static bool isDirty;

    /// <summary>
    /// Returns null if the store is unloaded or the hash is unknown; otherwise FindAll gives a new
    /// list, so edits to it leave the stored list alone.
    /// </summary>
    internal static List<Score> GetScoresForMode(string beatmapHash, PlayModes playMode)
    {
        if (scoresByBeatmap == null)
            return null;
        List<Score> scores;
        if (!scoresByBeatmap.TryGetValue(beatmapHash, out scores))
            return null;
        return scores.FindAll(k => k.PlayMode == playMode);
    }

    internal static void EnsureLoaded()
    {
        if (scoresByBeatmap != null)
            return;
        // The library must be filled first because both the grouped-format read and the cleanup
        // below look beatmaps up by hash.
        if (BeatmapLibrary.Beatmaps == null)
            BeatmapLibrary.RescanBeatmaps(false);
        scoresByBeatmap = new Dictionary<string, List<Score>>();
        // Checked before loading: the forced save at the end runs only when no backup file existed
        // at this point.
        bool hasBackup = File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db.bak"));
        if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db")))
        {
            try
            {
                using (Stream stream = File.Open(
                    Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db"),
                    FileMode.Open))
                {
                    using (
                        SerializationReader serializationReader =
                            new SerializationReader(stream))
                    {
                        databaseVersion = serializationReader.ReadInt32();
                        var count = serializationReader.ReadInt32();
                        // Below version 738 the file is a flat list of mode-tagged scores, grouped
                        // here by each score's own BeatmapHash; a negative count aborts into the
                        // catch.
                        if (databaseVersion < 738)
                        {
                            if (count < 0)
                                throw new Exception();
                            for (var index = 0; index < count; ++index)
                            {
                                var score =
                                    ScoreFactory.CreateForMode((PlayModes) serializationReader.ReadByte());
                                score.ReadFromStream(serializationReader);
                                List<Score> scores;
                                if (
                                    !scoresByBeatmap.TryGetValue(score.BeatmapHash,
                                        out scores))
                                {
                                    scores = new List<Score>();
                                    scoresByBeatmap.Add(score.BeatmapHash,
                                        scores);
                                }
                                scores.Add(score);
                            }
                        }
                        else
                        {
                            for (var index1 = 0; index1 < count; ++index1)
                            {
                                var key = serializationReader.ReadString();
                                var scoreCount = serializationReader.ReadInt32();
                                var scoreList = new List<Score>(scoreCount);
                                for (var index2 = 0; index2 < scoreCount; ++index2)
                                {
                                    var score =
                                        ScoreFactory.CreateForMode((PlayModes) serializationReader.ReadByte());
                                    score.ReadFromStream(serializationReader);
                                    scoreList.Add(score);
                                }
                                // Groups whose beatmap is not in the library are not kept, and
                                // their replay files are deleted.
                                if (BeatmapLibrary.FindBeatmapByHash(key) != null)
                                {
                                    scoresByBeatmap.Add(key, scoreList);
                                }
                                else
                                {
                                    foreach (var score in scoreList)
                                        File.Delete(score.ReplayPath);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any read failure lands here; scores added before the failure stay in the
                // dictionary, and the backup is copied to .broken only if no .broken file exists
                // yet.
                if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db.bak")) &&
                    !File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db.broken")))
                    File.Copy(Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db.bak"),
                        Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db.broken"));
            }
        }
        // Also runs when there is no database, since the version is then 0; GameHost.ModalOpen is
        // raised around the modal dialog.
        if (databaseVersion < 1024 &&
            Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(),
                @"Data\r")).Length != 0)
        {
            GameHost.ModalOpen = true;
            new MaintenanceForm(MigrationStep.RestoreLocalScoresFromReplays).ShowDialog((IWin32Window) GameHost.MainWindow);
            GameHost.ModalOpen = false;
        }
        // Deletes replay files for groups whose beatmap is gone; for the pre-738 layout this is
        // the only beatmap check.
        foreach (var entry in scoresByBeatmap)
        {
            if (BeatmapLibrary.FindBeatmapByHash(entry.Key) == null)
            {
                foreach (var score in entry.Value)
                    File.Delete(score.ReplayPath);
            }
        }
        if (hasBackup)
            return;
        SaveScores(true);
    }

    /// <summary>
    /// Returns the 1-based rank (same-mode scores with an equal or higher total, plus one), or -1
    /// for a null score or once 40 such scores are counted; checkOnly leaves existing lists
    /// unchanged.
    /// </summary>
    internal static int InsertScore(
        Score score,
        bool checkOnly, bool saveReplay)
    {
        EnsureLoaded();
        if (score == null)
            return -1;
        var betterCount = 0;
        var position = 0;
        Score lowestBetterScore = null;
        Score lowestWorseScore = null;
        var scores = GetScoresForMode(score.BeatmapHash,
            score.PlayMode);
        // An unknown hash gets an empty list registered and marks the store dirty even when
        // checkOnly is set.
        if (scores == null)
        {
            scores =
                new List<Score>();
            scoresByBeatmap.Add(score.BeatmapHash, scores);
            isDirty = true;
        }
        foreach (var existing in scores)
        {
            // position ends as the count of same-mode scores; a matching ReplayChecksum returns
            // that score's 1-based place in this order instead of a rank, unless the cap returned
            // first.
            ++position;
            if (existing.TotalScore >= score.TotalScore)
            {
                ++betterCount;
                if (lowestBetterScore == null || existing.TotalScore <
                    lowestBetterScore.TotalScore)
                    lowestBetterScore = existing;
                if (betterCount >= MaxScoresPerBeatmap)
                    return -1;
            }
            else if (lowestWorseScore == null ||
                     existing.TotalScore < lowestWorseScore.TotalScore)
                lowestWorseScore = existing;
            if (existing.ReplayChecksum ==
                score.ReplayChecksum)
                return position;
        }
        if (!checkOnly)
        {
            // The stored list holds every mode, while scores was a filtered copy, so changes go
            // here.
            var beatmapScores = scoresByBeatmap[score.BeatmapHash];
            isDirty = true;
            // Eviction needs a full same-mode list and a weaker score: with 40 scores of which the
            // new one beats 5, the lowest of those 5 and its replay file are removed and 36 is
            // returned.
            if (lowestWorseScore != null && position >= MaxScoresPerBeatmap)
            {
                File.Delete(lowestWorseScore.ReplayPath);
                beatmapScores.Remove(lowestWorseScore);
            }
            if (saveReplay)
                WriteScoreFile(score,
                    score.ReplayPath);
            // List.BinarySearch uses the default comparer for Score; a negative result is the
            // bitwise complement of the insertion point.
            var index = beatmapScores.BinarySearch(score);
            if (index < 0)
                index = ~index;
            beatmapScores.Insert(index, score);
        }
        return betterCount + 1;
    }

    internal static void SaveScores(bool forceWrite = false)
    {
        if (scoresByBeatmap == null)
            return;
        if (!(forceWrite || isDirty))
            return;
        // The flag is cleared before writing, so a failed write is not retried by a later unforced
        // save.
        isDirty = false;
        using (Stream stream = File.Open(Path.Combine(Directory.GetCurrentDirectory(), "presentscore.db"),
            FileMode.Create))
        {
            var serializationWriter = new SerializationWriter(stream);
            // This header value is above 1024, so a reload takes the grouped layout and skips the
            // migration check.
            serializationWriter.Write(20121003);
            serializationWriter.Write(scoresByBeatmap.Count);
            foreach (var entry in scoresByBeatmap)
            {
                serializationWriter.Write(entry.Key);
                serializationWriter.Write(entry.Value.Count);
                foreach (var score in entry.Value)
                {
                    score.ClearReplayData();
                    score.WriteToStream(serializationWriter);
                }
            }
        }
    }

    public static Score LoadScore(string fileName)
    {
        return LoadScoreFromFile(fileName, true);
    }

    /// <summary>
    /// Tries three readers in turn, repairs or rejects the date, drops scores for unknown beatmaps,
    /// and otherwise inserts the score and writes its replay.
    /// </summary>
    public static Score LoadScoreFromFile(string fileName,
        bool promptIfMissing)
    {
        EnsureLoaded();
        Score score = null;
        var loaded = false;
        try
        {
            using (Stream stream = File.Open(fileName, FileMode.Open))
            {
                var serializationReader = new SerializationReader(stream);
                score = ScoreFactory.CreateForMode((PlayModes) serializationReader.ReadByte());
                score.ReadFromStream(serializationReader);
                // A read that succeeds but dates the score more than 1825 days (five 365-day
                // years) ahead counts as failed, so the legacy reader is tried next.
                if (score.Date <
                    DateTime.UtcNow + new TimeSpan(1825, 0, 0, 0))
                    loaded = true;
            }
        }
        catch
        {
        }
        if (!loaded)
        {
            try
            {
                using (Stream stream = File.Open(fileName, FileMode.Open))
                {
                    var serializationReader = new SerializationReader(stream);
                    score = ScoreFactory.CreateForMode((PlayModes) serializationReader.ReadByte());
                    score.ReadLegacyFields(serializationReader);
                    loaded = true;
                }
            }
            catch
            {
            }
        }
        if (!loaded)
        {
            try
            {
                using (Stream s = File.Open(fileName, FileMode.Open))
                    score =
                        (Score)
                        DynamicDeserializer.Deserialize(s);
            }
            catch
            {
                return null;
            }
        }
        if (score == null)
            return null;
        // A date after 2050 or unset is rebuilt from the second '-'-separated piece of the name as
        // a Windows file time; "x-130000000000000000.osr" gives 130000000000000000 once ".osr" is
        // removed.
        if (score.Date.Year > 2050 ||
            score.Date == DateTime.MinValue)
        {
            var strArray = fileName.Split(new char[1]
            {
                '-'
            });
            if (strArray.Length > 1)
            {
                long result = 0;
                if (long.TryParse(strArray[1].Replace(".osr", ""), out result))
                    score.Date = DateTime.FromFileTimeUtc(result);
            }
        }
        if (score.Date.Year > 2050)
        {
            File.Delete(fileName);
            return null;
        }
        if (BeatmapLibrary.FindBeatmapByHash(score.BeatmapHash) == null)
        {
            if (promptIfMissing)
                NotificationOverlay.OpenLinkOrPrompt(score.BeatmapHash,
                    null, (sender, e) => NotificationManager.ShowErrorNotification("Unable to find beatmap. Discarding score..."));
            return null;
        }
        // saveReplay is true, so insertion also writes the replay to the score's ReplayPath.
        InsertScore(score, false, true);
        return score;
    }

    public static void ExportScore(
        Score score)
    {
        if (!Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "r")))
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "r"));
        // The name joins player, beatmap title, a UTC timestamp and the mode, and is passed
        // through WindowsFilenameStrip before being joined to the r folder.
        var fileName =
            string.Format("{0}_{1}{2:_yyyy-MM-dd_HH-mm-ss}_{3}.osr",
                score.PlayerName, BeatmapLibrary.SelectedBeatmapEntry.LongTitle,
                score.Date.ToUniversalTime(),
                score.PlayMode);
        var str = Path.Combine(Directory.GetCurrentDirectory(), "r") + "\\" +
                  GeneralHelper.WindowsFilenameStrip(fileName);
        // False means the score had neither replay frames nor a stored compressed replay, so no
        // file was written.
        if (WriteScoreFile(score, str))
        {
            NotificationManager.ShowNotification("Saving replay under filename " + str, Color.BlueViolet, 6000);
        }
        else
        {
            NotificationManager.ShowErrorNotification("You don't have any hit results. (No replay could be saved)");
            return;
        }
    }

    public static bool WriteScoreFile(
        Score score, string fileName)
    {
        // The compressed replay is built once from ReplayString's ASCII bytes and kept on the
        // score for later writes.
        if (score.CompressedReplay == null)
        {
            if (score.ReplayFrames == null || score.ReplayFrames.Count == 0)
                return false;
            score.CompressedReplay = SevenZipHelper.Compress(
                new ASCIIEncoding().GetBytes(score.ReplayString));
        }
        using (Stream stream = File.Open(fileName, FileMode.Create))
            score.WriteToStream(new SerializationWriter(stream));
        return true;
    }

    /// <summary>
    /// Drops every mode's scores for the hash without deleting replay files; the dictionary must
    /// already be loaded.
    /// </summary>
    internal static void RemoveBeatmapScores(string beatmapHash)
    {
        scoresByBeatmap.Remove(beatmapHash);
        isDirty = true;
    }
}
