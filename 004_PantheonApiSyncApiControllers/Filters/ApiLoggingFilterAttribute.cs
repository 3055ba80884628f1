using System.Web.Http.Filters;
using NLog;

namespace PantheonApi.SyncApi.Filters
{
    public class ApiLoggingFilterAttribute : ActionFilterAttribute
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var request = actionExecutedContext.Request;
            var theEvent = new LogEventInfo(actionExecutedContext.Exception == null ? LogLevel.Trace : LogLevel.Error, "",
                $"{request.Method} {request.RequestUri} {(int?)actionExecutedContext.Response?.StatusCode}");
            theEvent.Properties["exception"] = actionExecutedContext.Exception?.ToString() ?? "";
            _logger.Log(theEvent);
        }
    }
}
