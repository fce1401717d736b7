// Stand-in for the BestHTTP library: the states of a request; a finished call ends in Finished
// (an answer came, whatever its status code), Error, Aborted, ConnectionTimedOut or TimedOut.
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }
}
