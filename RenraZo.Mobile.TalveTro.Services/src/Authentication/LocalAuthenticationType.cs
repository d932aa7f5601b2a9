/*
 * Kinds of local authentication that GetLocalAuthType can return.
 */
namespace RenraZo.Mobile.TalveTro.Services.Authentication
{
    public enum LocalAuthenticationType
    {
        Pin,
        TouchId,
        FaceId
    }
}
