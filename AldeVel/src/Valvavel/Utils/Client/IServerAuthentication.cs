/*
 * Contract with a single Authorize method that returns a bool.
 */
namespace Valvavel.Utils.Client
{
    public interface IServerAuthentication
    {
        bool Authorize();
    }
}
