// Stand-in for the product's back end (content, transfers, heatmaps, sign-in): an ASP.NET Core
// minimal API that keeps its state in memory and its files in a temporary folder.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ContentServer
{
    public static class ContentServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        const string DefaultKey = "brirador-content-server-stand-in-signing-key";

        public static void Main(string[] args)
        {
            var app = Build(args);
            if (!args.Any(a => a.StartsWith("--urls")))
            {
                app.Urls.Add(DefaultUrl);
            }

            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("ContentServer listening on " + Address(app)));
            app.Run();
        }

        /// <summary>
        /// The server with every route, not yet started (args as for the program: --urls URL,
        /// Jwt:Key=... for the signing key). Its files go to a new temporary folder, removed on stop.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            var app = builder.Build();

            var root = Path.Combine(Path.GetTempPath(), "brirador-content-" + Guid.NewGuid().ToString("N"));
            var store = new Store(root);
            var jwt = new Jwt(app.Configuration["Jwt:Key"] ?? DefaultKey);
            app.Lifetime.ApplicationStopped.Register(() =>
            {
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, true);
                }
            });

            AuthRoutes.Map(app.MapGroup("/auth"), store, jwt);
            ContentRoutes.Map(Signed(app.MapGroup("/content"), jwt), store);
            TransferRoutes.Map(app.MapGroup("/transfer"), Signed(app.MapGroup("/transfer"), jwt), store, jwt);
            HeatmapRoutes.Map(Signed(app.MapGroup("/heatmap"), jwt), store);
            return app;
        }

        /// <summary>
        /// Builds and starts the server at the URL (port 0: a free port); see Address.
        /// Stop it with StopAsync and DisposeAsync.
        /// </summary>
        public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0")
        {
            var app = Build(new[] { "--urls", url });
            await app.StartAsync();
            return app;
        }

        /// <summary>
        /// The address a started server listens on, e.g. "http://127.0.0.1:41234".
        /// </summary>
        public static string Address(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        /// <summary>
        /// Routes of the group need a valid access token; its session is in HttpContext.Items.
        /// </summary>
        static RouteGroupBuilder Signed(RouteGroupBuilder group, Jwt jwt)
        {
            group.AddEndpointFilter(async (context, next) =>
            {
                var session = jwt.Read(context.HttpContext.Request);
                if (session == null)
                {
                    return Fail(401, "Not signed in, or the session has expired");
                }

                context.HttpContext.Items[nameof(Session)] = session;
                return await next(context);
            });
            return group;
        }

        internal static Session SessionOf(HttpContext context) => (Session)context.Items[nameof(Session)];

        internal static IResult Fail(int status, string message) => Results.Json(new { message }, statusCode: status);
    }
}
