/*
 * Stops the application after it had no request for Hosting:RestartOnIdleMinutes minutes,
 * so that its host (IIS, systemd, ...) starts it afresh with the next request. Without the
 * setting it only passes requests on.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Telbezo.Utils.Web.Middlewares;

public class RestartOnIdleMiddleware
{
    private readonly RequestDelegate _next;
    private readonly TimeSpan _idle;
    private readonly Timer? _timer;
    private DateTime _lastRequest = DateTime.UtcNow;

    public RestartOnIdleMiddleware(RequestDelegate next, IConfiguration configuration, IHostApplicationLifetime lifetime)
    {
        _next = next;
        _idle = TimeSpan.FromMinutes(configuration.GetValue<double>("Hosting:RestartOnIdleMinutes"));
        if (_idle > TimeSpan.Zero)
        {
            _timer = new Timer(_ =>
            {
                if (DateTime.UtcNow - _lastRequest > _idle)
                {
                    lifetime.StopApplication();
                }
            }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }
    }

    public Task InvokeAsync(HttpContext context)
    {
        _lastRequest = DateTime.UtcNow;
        return _next(context);
    }
}
