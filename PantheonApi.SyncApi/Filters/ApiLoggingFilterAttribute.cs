using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http.Filters;
using NLog;
using PantheonApi.Contracts.DataContracts.Pantheon;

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

            // A write the database refuses is answered as PantheonProcessingResponse reports it.
            if (actionExecutedContext.Exception != null && actionExecutedContext.ActionContext.ActionDescriptor.ReturnType == typeof(PantheonProcessingResponse))
                actionExecutedContext.Response = request.CreateResponse(new PantheonProcessingResponse { HasError = true, Errors = new List<string> { actionExecutedContext.Exception.Message } });
        }
    }
}
