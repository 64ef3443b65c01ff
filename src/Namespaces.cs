// Namespaces that the gameplay, menu and options files name in their using directives but whose
// classes all live in the global namespace here. Declaring them empty keeps those directives valid.

namespace Configuration { }
namespace OsuP2P { }
namespace osudata { }
namespace osu.Database { }
namespace osu.GameModes.Edit { }
namespace osu.GameModes.Play.Rulesets.Mania { }
namespace osu.GameModes.Play.Rulesets.Osu { }
namespace osu.Graphics.Drawables { }
namespace osu.Graphics.Notifications { }
namespace osu.Graphics.Primitives { }
namespace osu.Graphics.Renderers { }
namespace osu.Graphics.Rendering { }
namespace osu.Graphics.Skinning { }
namespace osu.Graphics.UserInterface { }
namespace osu.Helpers { }
namespace osu.Input.Handlers { }
namespace osu.Online.Drawable { }
namespace osu.Ruleset.Components.Graph { }
namespace osu.Ruleset.Objects { }
namespace osu.Ruleset.Replay { }
