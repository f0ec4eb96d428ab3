// Stand-in for Unity Localization: the game names this namespace and calls nothing in it.
namespace UnityEngine.Localization.Settings
{
}
