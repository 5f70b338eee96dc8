namespace Galnefen {
    /// <summary>
    /// Holds the player's settings for the running game.
    /// </summary>
    public class SettingsController : SingletonManager<SettingsController> {
        public object state { get; private set; } = new BeastBreaker.BBSettings();
    }
}
