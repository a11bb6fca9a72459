/*
 * Carries login credentials, an optional new password and an API key.
 */
namespace Torrino.Shared.Models.Web
{
    public class Login
    {
        public Login() { }
        public string Username { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string ApiKey { get; set; }
    }
}
