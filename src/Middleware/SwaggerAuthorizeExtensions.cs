/*
 * Adds SwaggerBasicAuthMiddleware to the pipeline. It only sees requests that reach it, so it must
 * be registered before the Swagger endpoints.
 */
using Microsoft.AspNetCore.Builder;

namespace Licencas.Cliente.Api.Middleware
{
    public static class SwaggerAuthorizeExtensions
    {
        public static IApplicationBuilder UseSwaggerAuthorized(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<SwaggerBasicAuthMiddleware>();
        }
    }
}
