// Stand-in for the ArabicSupport plug-in (right-to-left text shaping): the game only imports its
// namespace (Game.cs: using ArabicSupport;) and uses none of its members, so the namespace is empty.
namespace ArabicSupport
{
}
