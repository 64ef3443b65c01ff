// MatchCreateRequest.cs imports osu_common.Bancho.Helpers and uses none of its types; this
// declaration makes the namespace exist.
namespace osu_common.Bancho.Helpers
{
}
