// Namespaces that the chat and multiplayer files name in their using directives but whose
// classes all live in the global namespace here. Declaring them empty keeps those directives valid.

namespace osu.GameplayElements.Tags { }
namespace osu.GameModes.Play.Rulesets.Taiko { }
namespace osu.GameModes.Tournament.Components { }
