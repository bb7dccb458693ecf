/*
 * Entry point of the client API: it registers controllers and Swagger, builds the app, sets up the
 * Swagger and controller pipeline, then starts the Quartz jobs through QuartzStart before Run
 * blocks to serve requests.
 */
using Licencas.Cliente.Api.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Licencas.Cliente.Api
{
    public class Program
    {
        public static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllers();
            builder.Services.AddSwaggerGen();

            WebApplication app = builder.Build();
            app.UseSwaggerAuthorized();
            app.UseSwagger();
            app.UseSwaggerUI();
            app.MapControllers();
            app.QuartzStart();
            app.Run();
        }
    }
}
