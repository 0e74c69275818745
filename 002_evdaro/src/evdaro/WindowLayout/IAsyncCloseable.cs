/*
 * Lets an object be closed asynchronously; callers await the returned task.
 */
using System.Threading.Tasks;

namespace evdaro.WindowLayout
{
    public interface IAsyncCloseable
    {
        Task CloseAsync();
    }
}
