// Stand-in for the maker's RenraZo.Xamarin.Infrastructure analytics interface.
using System.Threading.Tasks;

namespace RenraZo.Xamarin.Infrastructure
{
    public interface IAnalyticsTracker
    {
        Task Start();

        Task Stop();

        void TrackEvent(string eventName);

        void TrackEvent(string eventName, string propertyName, string propertyValue);

        void SendSubjectId();
    }
}
