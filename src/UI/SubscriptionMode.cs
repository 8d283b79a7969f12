namespace UI
{
    /// <summary>
    /// What SubscriptionPopup sells: the premium membership, the 24-hour starter pack or the
    /// limited-time offer.
    /// </summary>
    public enum SubscriptionMode
    {
        Subscription,
        StarterPack,
        LimitedTimeOffer
    }

    /// <summary>
    /// Layouts of SubscriptionPopup: A and B are the A/B-tested versions, Premium the membership
    /// page; FirstTime has no layout of its own.
    /// </summary>
    public enum SubscriptionView
    {
        A,
        B,
        Premium,
        FirstTime
    }
}
