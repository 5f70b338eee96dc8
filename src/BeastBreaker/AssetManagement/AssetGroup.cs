/*
 * Names the groups that AssetManager files loaded assets under, so a group can be awaited or
 * released at once, and gives string constants for several of those names.
 */
namespace BeastBreaker.AssetManagement
{
    public enum AssetGroup
    {
        /// <summary>
        /// AssetManager throws when asked to load into None.
        /// </summary>
        None,
        Global,
        Battle,
        HomeBase,
        Tracking,
        Scoring,
        Dialogue,
        MainMenu,
    }

    public static class AssetGroups
    {
        public const string Global = "Global";

        public const string Battle = "Battle";

        public const string HomeBase = "HomeBase";

        public const string Tracking = "Tracking";

        public const string Scoring = "Scoring";

        public const string Dialogue = "Dialogue";

        public const string Load = "Load";
    }
}
