namespace MiniGame
{
    /// <summary>
    /// What pops out of a mini-game hole: a friendly gnome (hitting it costs time), a hamster (the
    /// score target), an armoured hamster (its first hit knocks the helmet off) or a timer barrel
    /// (adds time).
    /// </summary>
    public enum GnomeType
    {
        Gnome,
        Hamster,
        ArmoredHamster,
        Timer
    }
}
