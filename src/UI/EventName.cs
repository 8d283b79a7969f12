namespace UI
{
    /// <summary>
    /// Settings buttons; each name is sent to analytics as the button name.
    /// </summary>
    public enum EventName
    {
        Sound_button,
        Music_button,
        Vibration_button,
        Restore_purchase_button,
        Mail_to_support,
        Rate_us,
        Facebook,
        Instagram,
        Twitter
    }
}
