namespace RenraZo.Mobile.TalveTro.Services.User
{
    /// <summary>
    /// The claims of the identity server's user-info endpoint that the app reads.
    /// </summary>
    public class UserInfo
    {
        public string Sub { get; set; }
    }
}
