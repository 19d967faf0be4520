// Example game: creates the SDK context on the Local backend (start stubs/Backend first), creates
// an account, logs in with email and password, reads the details and profile and prints what comes back.
using System;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;

public static class Program
{
    public static async Task Main()
    {
        // The path is fixed, so every run of the example uses the same DiskIORoot folder.
        var root = Path.Combine(Path.GetTempPath(), "prilalio-example");
        var context = await Context.Create(Platform.Linux, "example-game",
            new Config { Environment = BackendEnvironment.Local, DiskIORoot = root });

        // The first eight hex digits of a fresh Guid in "N" form make the address differ from run
        // to run, so Create is unlikely to meet an account made by an earlier run.
        var credential = new EmailAndPasswordCredential("player-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com", "secret");
        // Create and Login return results whose Success flag decides what is printed: the user id
        // on success, or only the error's category and sub-category on failure.
        var created = await context.Account.Create(credential, Language.en, Country.SE, new DateTime(1990, 1, 2));
        Console.WriteLine("Create: " + (created.Success ? "ok, user " + created.UserId : created.Error.Category + "/" + created.Error.SubCategory));

        var login = await context.Account.Login(credential);
        Console.WriteLine("Login: " + (login.Success ? "ok, user " + login.UserId + ", trust level " + login.TrustLevel : login.Error.Category + "/" + login.Error.SubCategory));

        var details = await context.Account.GetDetails();
        Console.WriteLine("Details: " + details.Email + ", country " + details.Country + ", language " + details.Language);

        // The display name is created before Get, so the profile read back can show it.
        await context.Profile.CreateGameDisplayName("ExamplePlayer");
        var profile = await context.Profile.Get();
        Console.WriteLine("Profile: game display name " + profile.Game.DisplayName);

        // A second credential with the same email and a different password, to show the failure
        // branch of Login.
        var wrong = await context.Account.Login(new EmailAndPasswordCredential(credential.Email, "wrong"));
        Console.WriteLine("Login with a wrong password: " + (wrong.Success ? "ok" : wrong.Error.Category + "/" + wrong.Error.SubCategory));

        // Shutdown comes last, after every other call on the context.
        await context.Shutdown();
    }
}
