/*
 * Thin wrapper over Xamarin.Essentials SecureStorage. Set and Get report any exception to the
 * error reporter and then rethrow it, so callers still see the failure. Remove and Clear call the
 * platform storage directly, without that reporting.
 */
using System;
using System.Threading.Tasks;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Services.SecureStore
{
    public class SecureStore : ISecureStore
    {
        private readonly IErrorReporter _errorReporter;

        public SecureStore(IErrorReporter errorReporter)
        {
            _errorReporter = errorReporter;
        }

        public virtual async Task Set(string key, string value)
        {
            try
            {
                await SecureStorage.SetAsync(key, value);
            }
            catch (Exception e)
            {
                _errorReporter.TrackError(e);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        public async Task<string> Get(string key)
        {
            try
            {
                return await SecureStorage.GetAsync(key);
            }
            catch (Exception e)
            {
                _errorReporter.TrackError(e);
                throw;
            }
        }

        public void Remove(string key)
        {
            SecureStorage.Remove(key);
        }

        public void Clear()
        {
            SecureStorage.RemoveAll();
        }
    }
}
