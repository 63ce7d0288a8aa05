// Stand-in for the MailOtp API server: issues and checks one-time passwords; the code is logged instead of mailed.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class MailOtpApi
{
    /// <summary>The MailOtp routes, which the client calls without a bearer token.</summary>
    public static readonly string[] Paths = ["/api/CreateOTP", "/api/VerifyOtpAsync"];

    public static void Map(WebApplication app, Store s)
    {
        var otps = s.T("otp");
        app.MapPost(Paths[0], (JsonObject b) => s.Do(() =>
        {
            var userId = J.S(b["userId"]) ?? "";
            var otp = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
            otps.RemoveAll(o => J.S(o["userId"]) == userId);
            otps.Add(J.Node(new { userId, otp, expires = DateTimeOffset.UtcNow.AddMinutes(10).ToUnixTimeSeconds() }));
            app.Logger.LogInformation("One-time password for {UserId}: {Otp}", userId, otp);
            return J.Ok(new { success = true });
        }));
        app.MapPost(Paths[1], (JsonObject b) => s.Do(() =>
        {
            var row = otps.FirstOrDefault(o => J.S(o["userId"]) == J.S(b["userId"]) && J.S(o["otp"]) == J.S(b["otp"]) && long.Parse(J.S(o["expires"])!) > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            if (row != null) otps.Remove(row);
            return J.Ok(new { success = row != null });
        }));
    }
}
