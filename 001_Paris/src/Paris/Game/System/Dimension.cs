namespace Paris.Game.System
{
    /// <summary>
    /// The six survival dimensions, by the index of their crystal in a hero's SurvivalCrystals.
    /// Their crystals come in pairs, each pair a range of its own: Sewers and Master, Mutant and
    /// Technodrome, LegendaryBoss and GhostShip; a full pair unlocks a palette.
    /// </summary>
    public enum Dimension
    {
        Sewers = 0,
        Master = 1,
        Mutant = 2,
        Technodrome = 3,
        LegendaryBoss = 4,
        GhostShip = 5,
    }
}
