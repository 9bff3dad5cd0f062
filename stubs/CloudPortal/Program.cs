// Stand-in for the cloud portal's server, which can't be had here. It accepts the one username and
// password that it is started with (a plain stand-in for the portal's sign-in) and keeps one folder
// per report under the store folder: the last document sent, and the uploaded files under their
// cloud folders. Start: dotnet run --project stubs/CloudPortal -- --urls http://127.0.0.1:5080
//   --store DIR --username USER --password PASS
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Brironix.CloudPortal
{
    public class Credentials
    {
        public int SiteId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    internal class Program
    {
        private static void Main(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            string store = Directory.CreateDirectory(app.Configuration["store"]).FullName;
            var siteOfToken = new ConcurrentDictionary<string, int>();

            // Every call but the sign-in needs a token that the sign-in gave out.
            app.Use(async (context, next) =>
            {
                if (context.Request.Path != "/api/login" && !siteOfToken.ContainsKey(context.Request.Headers.Authorization.ToString()))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });

            app.MapPost("/api/login", (Credentials credentials) =>
            {
                if (credentials.Username != app.Configuration["username"] || credentials.Password != app.Configuration["password"])
                {
                    return Results.Unauthorized();
                }
                string token = Guid.NewGuid().ToString("N");
                siteOfToken["Bearer " + token] = credentials.SiteId;
                return Results.Text(token);
            });

            app.MapPost("/api/reports", (HttpRequest request) =>
            {
                lock (siteOfToken)
                {
                    int siteId = siteOfToken[request.Headers.Authorization.ToString()];
                    int version = Directory.GetDirectories(store, $"{siteId}-*").Length + 1;
                    string id = $"{siteId}-{version}";
                    Directory.CreateDirectory(Path.Combine(store, id));
                    return Results.Json(new { Id = id, Version = version });
                }
            });

            app.MapPost("/api/reports/{id}/files", async (string id, string folder, string name, HttpRequest request) =>
            {
                string storedName = $"{Guid.NewGuid():N}_{Path.GetFileName(name)}";
                string directory = Directory.CreateDirectory(Path.Combine(store, id, folder)).FullName;
                using (FileStream file = File.Create(Path.Combine(directory, storedName)))
                {
                    await request.Body.CopyToAsync(file);
                }
                return Results.Text(storedName);
            });

            app.MapPut("/api/reports/{id}", async (string id, HttpRequest request) =>
            {
                using (var reader = new StreamReader(request.Body))
                {
                    File.WriteAllText(Path.Combine(store, id, "document.json"), await reader.ReadToEndAsync());
                }
                return Results.Ok();
            });

            app.Run();
        }
    }
}
