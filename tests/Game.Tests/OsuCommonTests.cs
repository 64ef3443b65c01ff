/*
 * Checks two parts of the common library: that network objects written to bytes read back into
 * objects that write the same bytes again, and that a set exported as a package from a running
 * game reopens with its metadata and files. The package test runs a game in the temporary song
 * folder built by SongSelectionTests and then restores the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Helpers;
using osu_common.Libraries.Osz2;
using Xunit;

public class OsuCommonTests
{
    private static byte[] Write(bSerializable value)
    {
        MemoryStream stream = new MemoryStream();
        value.WriteToStream(new SerializationWriter(stream));
        return stream.ToArray();
    }

    /// <summary>
    /// Writes the value, reads a copy from those bytes with the given reader, and checks that the
    /// copy writes exactly the same bytes, so any field dropped or misread on the way shows up as a
    /// byte difference.
    /// </summary>
    private static T RoundTrip<T>(T value, Func<SerializationReader, T> read) where T : bSerializable
    {
        byte[] written = Write(value);
        T back = read(new SerializationReader(new MemoryStream(written)));
        Assert.Equal(written, Write(back));
        return back;
    }

    [Fact]
    public void TheObjectsThatJobsSendComeBackEqual()
    {
        bMatch match = new bMatch(MatchTypes.Standard, MatchScoringTypes.Score, MatchTeamTypes.TeamVs, PlayModes.Taiko,
            "room", "secret", 8, "artist - title [hard]", "0123456789abcdef", 42, Mods.Hidden | Mods.HardRock, 7) { SendPassword = true };
        // The copy gets the same SendPassword as the original, so its second write is made under
        // the same setting the byte comparison depends on.
        bMatch matchBack = RoundTrip(match, sr => new bMatch(sr.BaseStream) { SendPassword = true });
        Assert.Equal("secret", matchBack.gamePassword);
        Assert.Equal(Mods.Hidden | Mods.HardRock, matchBack.activeMods);
        Assert.Equal(PlayModes.Taiko, matchBack.playMode);

        bUserPresence presence = new bUserPresence { userId = 5, username = "player", city = "here", rank = 12, playMode = PlayModes.OsuMania, permission = Permissions.Supporter };
        Assert.Equal("player", RoundTrip(presence, sr => new bUserPresence(sr)).username);

        bScoreFrame score = new bScoreFrame { time = 1500, id = 2, count300 = 10, countMiss = 1, totalScore = 123456, maxCombo = 9, currentHp = 200, pass = false };
        bScoreFrame scoreBack = RoundTrip(score, sr => new bScoreFrame(sr));
        Assert.Equal(123456, scoreBack.totalScore);
        Assert.False(scoreBack.pass);

        // Two frames 16 ms apart with different button states, so the second frame's time shows
        // that the order and every frame survive.
        List<bReplayFrame> frames = new List<bReplayFrame> { new bReplayFrame(10, 1.5f, 2.5f, pButtonState.Left1), new bReplayFrame(26, 3f, 4f, pButtonState.None) };
        bReplayFrameBundle bundle = RoundTrip(new bReplayFrameBundle(frames, ReplayAction.Pause, score), sr => new bReplayFrameBundle(sr));
        Assert.Equal(2, bundle.ReplayFrames.Count);
        Assert.Equal(ReplayAction.Pause, bundle.Action);
        Assert.Equal(26, bundle.ReplayFrames[1].time);

        bMessage message = RoundTrip(new bMessage("player", "#lobby", "hello"), sr => new bMessage(sr));
        Assert.Equal("hello", message.message);
        Assert.False(message.isprivate);
    }

    [Fact]
    public void ASetExportedAsAPackageOpensAgainWithItsFilesAndMetadata()
    {
        string saved = Environment.CurrentDirectory;
        Environment.CurrentDirectory = SongSelectionTests.MakeFolder();
        string path = Path.Combine(Environment.CurrentDirectory, "alpha.osz2");
        try
        {
            // The export runs inside the game once the menu is shown, when the library has been
            // scanned and Alpha can be found; the game exits after this last step.
            SongSelectionTests.RunSteps(new GameHost(null), 20,
                () => GameHost.CurrentMode == GameMode.Menu,
                () =>
                {
                    BeatmapLibrary.Beatmaps.Find(b => b.Title == "Alpha").ExportMapPackage(path, false).Close();
                    return true;
                });

            MapPackage reopened = new MapPackage(path, null, false, true);
            Assert.Equal("Alpha", reopened.GetMetadata(MapMetaType.Title));
            Assert.Equal("1", reopened.GetMetadata(MapMetaType.BeatmapSetID));
            List<string> names = reopened.GetFileInfo().ConvertAll(file => file.Filename);
            names.Sort();
            // Alpha's folder holds its chart file under the name MakeFolder gives it, plus its
            // track and its storyboard sample.
            Assert.Equal(new[] { "#-1858199922", "audio.wav", "drum.wav" }, names.ToArray());
            using (MemoryStream content = new MemoryStream())
            {
                reopened.GetFile("audio.wav").CopyTo(content);
                // The packed track must match, byte for byte, the 20-second silent sound
                // MakeFolder wrote.
                Assert.Equal(SongSelectionTests.Wav(20), content.ToArray());
            }
            reopened.Close();
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }
}
