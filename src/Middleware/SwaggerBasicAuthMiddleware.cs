/*
 * Guards every path under /swagger with HTTP Basic authentication against one fixed username and
 * password, and passes all other requests straight to the next middleware. A rejected request gets
 * a 401 with a WWW-Authenticate: Basic header, which makes browsers show a login prompt, and the
 * pipeline stops there.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Licencas.Cliente.Api.Middleware
{
    public class SwaggerBasicAuthMiddleware
    {
        private readonly RequestDelegate next;
        public SwaggerBasicAuthMiddleware(RequestDelegate next)
        {
            this.next = next;
        }
        public async Task InvokeAsync(HttpContext context)
        {
            if (context.Request.Path.StartsWithSegments("/swagger"))
            {
                string authHeader = context.Request.Headers["Authorization"];
                if (authHeader != null && authHeader.StartsWith("Basic "))
                {
                    // Ler o valor BASIC do cabeçalho
                    var header = AuthenticationHeaderValue.Parse(authHeader);
                    // The buffer is sized from the whole header length, which is always more than
                    // the decoded size of its Base64 part. TryFromBase64String reports the bytes
                    // written in tamanho, and invalid Base64 leaves it at 0, so the credentials
                    // come out empty.
                    var inBytes = new byte[authHeader.Length];
                    Convert.TryFromBase64String(header.Parameter ?? "", inBytes, out int tamanho);
                    // Decoded text without a colon gives a single element, and the password is
                    // then empty.
                    var credentials = Encoding.UTF8.GetString(inBytes, 0, tamanho).Split(new char[] { ':' });
                    var username = credentials[0];
                    var password = credentials.Length > 1 ? credentials[1] : "";
                    // Verificar se o usuário e senha estão corretos
                    if (username.Equals("smart") && password.Equals("SWAGGER_PASSWORD"))
                    {
                        await next(context).ConfigureAwait(false);
                        return;
                    }
                }
                // Retornar 401 pois é necessário usuário e senha válido
                context.Response.Headers["WWW-Authenticate"] = "Basic";
                // Setting the status without calling next ends the request here.
                context.Response.StatusCode = 401;
            }
            else
            {
                await next(context).ConfigureAwait(false);
            }
        }
    }
}
