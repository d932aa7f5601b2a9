// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.SecureStore interface.
using System.Threading.Tasks;

namespace RenraZo.Xamarin.Infrastructure.SecureStore
{
    public interface ISecureStore
    {
        Task Set(string key, string value);

        /// <summary>
        /// Null for a key that was never set.
        /// </summary>
        Task<string> Get(string key);

        void Remove(string key);

        void Clear();
    }
}
