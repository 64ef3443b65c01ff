// Namespaces that the song selection, library and music control files name in their using
// directives but whose classes all live in the global namespace here (as in Namespaces.cs).

namespace osu.GameModes.Download { }
namespace osu.GameModes.Edit.Modding { }
namespace osu.GameModes.Menus.Online { }
namespace osu.GameModes.Options.Main { }
namespace osu.GameModes.Select.Options { }
namespace osu.GameplayElements.Scoring { }
namespace osu.Input.Commands { }
namespace osu.Screens.Play { }
namespace osu.Screens.Select { }
namespace OsuP2P.net.osu.LocalPlayer.Screens.Lobby { }
