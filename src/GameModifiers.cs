namespace TransitionMod
{
    /// <summary>
    /// Modifier sets that the mod hands to the game's riders.
    /// </summary>
    public static class GameModifiers
    {
        public static string gameModifiers2 = "transition";
    }
}
