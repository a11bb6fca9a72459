/*
 * Data contract describing one selectable language by ID, name, code and a default flag. The
 * parameterless constructor fills zero and empty-string placeholders, and the other sets all four
 * members in declaration order.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "Language")]
    public class Language 
    {
        public Language()
        {
            this.LanguageId = 0;
            this.LanguageName = string.Empty;
            this.LanguageCode = string.Empty;
            this.DefaultLanguage = false;
        }

        /// <summary>
        /// Stores the arguments as given; nothing here stops several Language objects from each
        /// carrying DefaultLanguage true.
        /// </summary>
        public Language(int intLanguageId, string strLanguageName, string strLanguageCode, bool blnDefaultLanguage)
        {
            this.LanguageId = intLanguageId;
            this.LanguageName = strLanguageName;
            this.LanguageCode = strLanguageCode;
            this.DefaultLanguage = blnDefaultLanguage;
        }

        [DataMember(Name = "LanguageId", Order = 1)]
        public int LanguageId { get; set; }

        [DataMember(Name = "LanguageName", Order = 2)]
        public string LanguageName { get; set; }

        [DataMember(Name = "LanguageCode", Order = 3)]
        public string LanguageCode { get; set; }

        [DataMember(Name = "DefaultLanguage", Order = 4)]
        public bool DefaultLanguage { get; set; }
    }
}
