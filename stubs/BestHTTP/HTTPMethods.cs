// Stand-in for the BestHTTP library: the HTTP methods a request can use.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }
}
