// Stand-in for XNA 3.1's audio namespace (Microsoft.Xna.Framework.Audio), not the real engine. The
// game plays sound through BASS and only names this namespace in using lines, so it holds one
// small type to exist. XNA's own AudioEngine is left out on purpose: the game has a class of that
// name, and a second one here would make it ambiguous in those files.
namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }
}
