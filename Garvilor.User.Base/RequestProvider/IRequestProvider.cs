/*
 * Contract for a token-carrying GET that returns a typed result.
 */
using System.Threading.Tasks;

namespace Garvilor.User.Base.RequestProvider
{
    public interface IRequestProvider
    {
        Task<T> GetAsync<T>(string url, string token);
    }
}
