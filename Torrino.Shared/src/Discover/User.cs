/*
 * Data contract for a user account with twelve members. UserId, DiscoverId and Username are marked
 * required, so DataContractSerializer rejects input that lacks any of them. Three constructors
 * fill the same fields in increasing detail, and ToString joins every member into one
 * comma-separated line.
 */
using System;
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "User")]
    public class User
    {
        /// <summary>
        /// Defaults for a user built in code: Female, Active, empty strings and a local access date
        /// of 1 January 1900 marked UTC. Deserialized users do not run this constructor.
        /// </summary>
        public User()
        {
            UserId = 0;
            DiscoverId = 0;
            Username = string.Empty;
            Forename = string.Empty;
            Surname = string.Empty;
            UserGender = Gender.Female;
            UserStatusId = UserStatus.Active;
            LastUsedLanguageId = 0;
            ResetPassword = false;
            ShareContactDetails = false;
            Password = string.Empty;
            LocalDateAccessed = DateTime.SpecifyKind(Convert.ToDateTime("1900-01-01 00:00:00"), DateTimeKind.Utc);
        }

        /// <summary>
        /// The blnResetPasswordSuccessful argument is stored in ResetPassword. Password starts
        /// empty, and LocalDateAccessed gets the 1900 UTC default.
        /// </summary>
        public User(int intUserId, int intDiscoverId, string strUsername, string strForename, string strSurname, Gender eUserGender, UserStatus eUserStatus, int intLastUsedLanguageId, bool blnResetPasswordSuccessful, bool blnShareContactDetails)
        {
            UserId = intUserId;
            DiscoverId = intDiscoverId;
            Username = strUsername;
            Forename = strForename;
            Surname = strSurname;
            UserGender = eUserGender;
            UserStatusId = eUserStatus;
            LastUsedLanguageId = intLastUsedLanguageId;
            ResetPassword = blnResetPasswordSuccessful;
            ShareContactDetails = blnShareContactDetails;
            Password = string.Empty;
            LocalDateAccessed = DateTime.SpecifyKind(Convert.ToDateTime("1900-01-01 00:00:00"), DateTimeKind.Utc);
        }

        /// <summary>
        /// The only constructor that takes a password and an access time; the DateTime keeps the
        /// caller's Kind.
        /// </summary>
        public User(int intUserId, int intDiscoverId, string strUsername, string strForename, string strSurname, Gender eUserGender, UserStatus eUserStatus, int intLastUsedLanguageId, bool blnResetPasswordSuccessful, bool blnShareContactDetails, string password, DateTime localDateTimeAccessed)
        {
            UserId = intUserId;
            DiscoverId = intDiscoverId;
            Username = strUsername;
            Forename = strForename;
            Surname = strSurname;
            UserGender = eUserGender;
            UserStatusId = eUserStatus;
            LastUsedLanguageId = intLastUsedLanguageId;
            ResetPassword = blnResetPasswordSuccessful;
            ShareContactDetails = blnShareContactDetails;
            Password = password;
            LocalDateAccessed = localDateTimeAccessed;
        }

        [DataMember(Name = "UserId", IsRequired = true, Order = 1)]
        public int UserId { get; set; }

        [DataMember(Name = "DiscoverId", IsRequired = true, Order = 2)]
        public int DiscoverId { get; set; }

        [DataMember(Name = "Username", IsRequired = true, Order = 3)]
        public string Username { get; set; }

        [DataMember(Name = "Forename", IsRequired = false, Order = 4)]
        public string Forename { get; set; }

        [DataMember(Name = "Surname", IsRequired = false, Order = 5)]
        public string Surname { get; set; }

        [DataMember(Name = "UserGender", IsRequired = false, Order = 6)]
        public Gender UserGender { get; set; }

        [DataMember(Name = "UserStatusId", IsRequired = false, Order = 7)]
        public UserStatus UserStatusId { get; set; }

        [DataMember(Name = "LastUsedLanguageId", IsRequired = false, Order = 8)]
        public int LastUsedLanguageId { get; set; }

        [DataMember(Name = "ResetPassword", IsRequired = false, Order = 9)]
        public bool ResetPassword { get; set; }

        [DataMember(Name = "ShareContactDetails", IsRequired = false, Order = 10)]
        public bool ShareContactDetails { get; set; }

        [DataMember(Name = "Password", IsRequired = false, Order = 11)]
        public string Password { get; set; }

        [DataMember(Name = "LocalDateAccessed", IsRequired = false, Order = 12)]
        public DateTime LocalDateAccessed { get; set; }

        /// <summary>
        /// Fields appear in DataMember order, Password included, with null strings printed as
        /// empty. For example, UserId 5, DiscoverId 7 and Username "sam" with other defaults give
        /// "5, 7, sam, , , Female, Active, 0, False, False, , " followed by the date in the current
        /// culture's format.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return UserId + ", " + DiscoverId + ", " + Username + ", " + Forename + ", " + Surname
                       + ", " + UserGender + ", " + UserStatusId +
                       ", " + LastUsedLanguageId + ", " + ResetPassword + ", " + ShareContactDetails + ", " + Password + ", " + LocalDateAccessed;
            }
            catch
            {
                // Falls back to the type's full name if building the string throws.
                return base.ToString();
            }
        }

    }
}
