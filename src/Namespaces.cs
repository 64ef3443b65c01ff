// Namespaces that first-commit files name in their using directives but whose classes all live
// in the global namespace here. Declaring them empty keeps those directives valid.

namespace Configuration { }
namespace osu.Database { }
namespace osu.GameModes.Download { }
namespace osu.GameModes.Edit { }
namespace osu.GameModes.Edit.Modding { }
namespace osu.GameModes.Menus.Online { }
namespace osu.GameModes.Options.Main { }
namespace osu.GameModes.Play.Rulesets.Mania { }
namespace osu.GameModes.Play.Rulesets.Osu { }
namespace osu.GameModes.Play.Rulesets.Taiko { }
namespace osu.GameModes.Select.Options { }
namespace osu.GameModes.Tournament.Components { }
namespace osu.GameplayElements.Scoring { }
namespace osu.GameplayElements.Tags { }
namespace osu.Graphics.Drawables { }
namespace osu.Graphics.Notifications { }
namespace osu.Graphics.Primitives { }
namespace osu.Graphics.Renderers { }
namespace osu.Graphics.Rendering { }
namespace osu.Graphics.Skinning { }
namespace osu.Graphics.UserInterface { }
namespace osu.Helpers { }
namespace osu.Input.Commands { }
namespace osu.Input.Handlers { }
namespace osu.Online.Drawable { }
namespace osu.Ruleset.Components.Graph { }
namespace osu.Ruleset.Objects { }
namespace osu.Ruleset.Replay { }
namespace osu.Screens.Play { }
namespace osu.Screens.Select { }
namespace osudata { }
namespace OsuP2P { }
namespace OsuP2P.net.osu.LocalPlayer.Screens.Lobby { }
