using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// IsInitialized is watched with WhenAnyValue, so an implementation raises PropertyChanged.
    /// </summary>
    public interface IFormsInitializer
    {
        bool IsInitialized { get; }

        Task PostInitialiseSetUp();
    }
}
