// Stand-in for the RSecurityBackend library's service result, which no registry here serves:
// a result, or the text of the error that stopped it.
namespace RSecurityBackend.Models.Generic;

public class RServiceResult<T>
{
    public RServiceResult(T result, string exceptionString)
    {
        Result = result;
        ExceptionString = exceptionString;
    }

    public T Result { get; }
    public string ExceptionString { get; }
}
