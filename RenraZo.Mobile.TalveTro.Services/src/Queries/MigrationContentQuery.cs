/*
 * Loads migration messaging content from the content service and caches it for thirty days under a
 * key chosen by the caller. GetContent uses GetAndFetchLatest, which emits the cached copy first
 * when there is one and then the freshly fetched copy, writing it back to the cache.
 * RefreshContent skips the cache read: it fetches, stores and emits once, subscribing on the
 * thread pool scheduler. FetchContent turns any status other than OK into a ContentApiException
 * and marks IsBusy while the request runs.
 */
using System;
using System.Net;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Mobile.TalveTro.Services.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class MigrationContentQuery : ReactiveObject, IMigrationContentQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IContentServiceApiClient _apiClient;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromDays(30);

        [Reactive] public bool IsBusy { get; private set; }

        public MigrationContentQuery(IBlobCache blobCache, IContentServiceApiClient apiClient,
            ISchedulerProvider schedulerProvider)
        {
            _blobCache = blobCache;
            _apiClient = apiClient;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<MigrationContentDto> GetContent(string cacheKey)
        {
            var expiryDate = (DateTimeOffset?) (DateTimeOffset.Now + _cacheLifetime);
            // With a null fetch predicate the fetch runs on every subscription even when the
            // cached copy is still fresh, so a subscriber can receive two values, the cached one
            // and then the new one.
            return _blobCache.GetAndFetchLatest(cacheKey, FetchContent, null, expiryDate);
        }

        public IObservable<MigrationContentDto> RefreshContent(string cacheKey)
        {
            return Observable.Create<MigrationContentDto>(async observer =>
                {
                    var expiryDate = (DateTimeOffset?) (DateTimeOffset.Now + _cacheLifetime);
                    var content = await FetchContent().ConfigureAwait(false);
                    // Storing before OnNext means the next GetContent with this key starts from
                    // the content just emitted.
                    await _blobCache.InsertObject(cacheKey, content, expiryDate).GetAwaiter();
                    observer.OnNext(content);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }
        
        private async Task<MigrationContentDto> FetchContent()
        {
            IsBusy = true;

            var response = new HttpResponse<MigrationContentDto> {HttpStatusCode = HttpStatusCode.Continue};

            try
            {
                response = await _apiClient.GetUrl<MigrationContentDto>("mobile_app_messaging/entry/blt82a59cffbf9f8c2d");

                // Only 200 counts as success; a 204 or 404, for example, throws, so neither
                // GetContent nor RefreshContent writes that response to the cache.
                if (response.HttpStatusCode != HttpStatusCode.OK)
                {
                    throw new ContentApiException(response.HttpStatusCode,
                        "An error occured getting migration content");
                }
            }
            finally
            {
                IsBusy = false;
            }

            return response.Result;
        }
    }
}
