/*
 * Carries a web user's numeric and text identifiers, credentials and login outcome, including
 * access and refresh tokens; Permissions is typed as object, so its shape is not fixed here.
 */
namespace Torrino.Shared.Models.Web
{
    public class User
    {
        public User() { }

        public int WebUserId { get; set; }
        public int LogonTypeId { get; set; }
        public int ClientTypeId { get; set; }
        public string WebUserIdentifier { get; set; }
        public object Permissions { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string LoginResponseMessage { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
