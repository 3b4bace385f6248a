/*
 * Empty base class that every response type in these files derives from; it holds no state.
 */
namespace QuavoTo
{
    public class ApiResponse
    {
        public ApiResponse()
        {
        }
    }
}
