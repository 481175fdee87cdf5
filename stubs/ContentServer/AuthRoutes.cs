// Stand-in for the product's back end: sign-in against the shipped users, account switching.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static ContentServer.ContentServerApp;

namespace ContentServer
{
    internal record LoginRequest(string Email, string Password);

    internal record AccountRequest(string RefreshToken, int OrganizationID);

    internal static class AuthRoutes
    {
        public static void Map(RouteGroupBuilder auth, Store store, Jwt jwt)
        {
            object Tokens(User user) => new { token = jwt.Access(user, user.LastOrganizationID), refreshToken = jwt.Refresh(user) };

            auth.MapPost("/login", (LoginRequest request) =>
            {
                var user = store.Users.FirstOrDefault(u => string.Equals(u.Email, request.Email?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (user == null || user.Password != request.Password)
                {
                    return Fail(401, "Invalid Login or Password");
                }

                return Results.Ok(Tokens(user));
            });

            auth.MapGet("/accounts", (HttpRequest request) =>
            {
                var session = jwt.Read(request);
                var user = store.Users.FirstOrDefault(u => u.Id == session?.UserId);
                return user == null ? Fail(401, "Not signed in, or the session has expired") : Results.Ok(user.Accounts);
            });

            // Switches the user to another of their organisations: new tokens for it.
            auth.MapPost("/account", (AccountRequest request) =>
            {
                var id = jwt.RefreshUser(request.RefreshToken);
                var user = store.Users.FirstOrDefault(u => u.Id == id);
                if (user == null)
                {
                    return Fail(401, "Refresh token is not valid");
                }

                if (user.Accounts.All(a => a.OrganizationID != request.OrganizationID))
                {
                    return Fail(403, "No account in organization " + request.OrganizationID);
                }

                lock (store)
                {
                    user.LastOrganizationID = request.OrganizationID;
                }

                return Results.Ok(Tokens(user));
            });
        }
    }
}
