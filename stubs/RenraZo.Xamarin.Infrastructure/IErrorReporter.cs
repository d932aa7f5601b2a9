// Stand-in for the maker's RenraZo.Xamarin.Infrastructure error reporting interface.
using System;

namespace RenraZo.Xamarin.Infrastructure
{
    public interface IErrorReporter
    {
        void TrackError(Exception exception);
    }
}
