namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    /// <summary>
    /// The two answers of the rate-the-app prompt: first whether the user likes the app, then
    /// whether they rate it (or give feedback). Stored as its name.
    /// </summary>
    public enum RateTheAppResult
    {
        PositivePositive,
        PositiveNegative,
        NegativePositive,
        NegativeNegative
    }
}
