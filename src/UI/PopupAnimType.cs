namespace UI
{
    /// <summary>
    /// How a Popup opens and closes: Center scales up from a tenth with a fade, Slider moves
    /// between ClosePositions and OpenPositions, Alpha only fades.
    /// </summary>
    public enum PopupAnimType
    {
        Center,
        Slider,
        Alpha
    }
}
