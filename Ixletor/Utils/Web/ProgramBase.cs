/*
 * Start-up shared by the servers: builds the web application with Serilog from the settings, lets
 * the program add its services and pipeline, and runs it under the virtual path named in
 * Hosting:VirtualPath (e.g. "/i"), if any.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Telbezo.Utils.Web;

public abstract class ProgramBase
{
    public void Run(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(builder.Configuration)
            .WriteTo.Console()
            .CreateLogger();
        builder.Services.AddSerilog();

        ConfigureServices(builder.Services, builder.Configuration);

        var app = builder.Build();
        ConfigureApplication(app, app.Configuration, app.Services);
        app.Run();
    }

    public virtual void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
    }

    public virtual void ConfigureApplication(WebApplication app, IConfiguration configuration, IServiceProvider services)
    {
        var virtualPath = configuration.GetValue<string>("Hosting:VirtualPath");
        if (!string.IsNullOrEmpty(virtualPath))
        {
            app.UsePathBase(virtualPath);
        }
    }
}
