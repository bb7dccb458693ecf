/*
 * Adds an IApplicationBuilder extension that creates a QuartzService, calls its Exec inline during
 * startup, and returns the same builder so calls can chain.
 */
using Licencas.Cliente.Api.Service;
using Microsoft.AspNetCore.Builder;

namespace Licencas.Cliente.Api.Middleware
{
    public static class QuartzExecMiddleware
    {
        public static IApplicationBuilder QuartzStart(this IApplicationBuilder builder)
        {
            QuartzService quartzService = new QuartzService();
            quartzService.Exec();
            return builder;
        }
    }
}
