/*
 * Loads one content entry from the content service and caches it for 60 minutes in an Akavache
 * blob cache. GetContent returns the cached copy first, if there is one, and then a freshly
 * fetched copy, so a subscriber can get two values. RefreshContent always fetches, stores and
 * emits. Both go through FetchContent, which toggles IsBusy and turns any non-OK status into a
 * ContentApiException.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Queries.UnsupportedApi
{
    public class AppContentQuery : ReactiveObject, IAppContentQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IContentServiceApiClient _apiClient;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromMinutes(60);

        [Reactive]
        public bool IsBusy { get; private set; }

        public AppContentQuery(IBlobCache blobCache, IContentServiceApiClient apiClient, ISchedulerProvider schedulerProvider)
        {
            _blobCache = blobCache;
            _apiClient = apiClient;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<AppContentDto> GetContent(string cacheKey)
        {
            // The fetch does not depend on cacheKey, so the key only picks where the single entry
            // is stored.
            return _blobCache.GetAndFetchLatest(cacheKey,
                                                FetchContent,
                                                absoluteExpiration: DateTimeOffset.Now + _cacheLifetime);
        }

        public IObservable<AppContentDto> RefreshContent(string cacheKey)
        {
            return Observable
                  .Create<AppContentDto>(async observer =>
                                         {
                                             // The cache is written before OnNext, and any
                                             // exception from the fetch ends the observable with
                                             // an error.
                                             var tariffDetail = await FetchContent();
                                             await _blobCache.InsertObject(cacheKey,
                                                                           tariffDetail,
                                                                           DateTimeOffset.Now +
                                                                           _cacheLifetime);
                                             observer.OnNext(tariffDetail);
                                         })
                  .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<AppContentDto> FetchContent()
        {
            IsBusy = true;
            // The Continue status is never returned, because GetUrl either replaces this response
            // or its exception propagates.
            var response = new HttpResponse<AppContentDto> {HttpStatusCode = HttpStatusCode.Continue};
            try
            {
                response = await _apiClient.GetUrl<AppContentDto>(
                    "mobile_app_eol/entry/blt1608ba6d837e6e0d");

                // Any status other than 200 throws, including other 2xx codes such as 204, so
                // nothing is cached for them.
                if (response.HttpStatusCode != HttpStatusCode.OK)
                    throw new ContentApiException(response.HttpStatusCode, "An error occured getting app content");
            }
            finally
            {
                IsBusy = false;
            }

            // This is reached only after an OK response.
            return response.Result;
        }
    }

    /// <summary>
    /// This is the contract that AppContentQuery implements, with the same cached and
    /// forced-refresh reads.
    /// </summary>
    public interface IAppContentQuery
    {
        IObservable<AppContentDto> GetContent(string cacheKey);
        IObservable<AppContentDto> RefreshContent(string cacheKey);
    }
}
