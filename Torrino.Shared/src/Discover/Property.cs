/*
 * Describes a property record for data-contract serialization, with nine members written in Order
 * 1 to 9 and none of them required.
 */
using System;
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "Property")]
    public class Property
    {

        /// <summary>
        /// These defaults apply only to objects built in code; DataContractSerializer does not run
        /// constructors, so a deserialized instance missing a member gets null or zero instead.
        /// </summary>
        public Property()
        {
            PropertyId = 0;
            PropertyName = string.Empty;
            Address = string.Empty;
            Description = string.Empty;
            ImageUrl = string.Empty;
            ZoneNames = string.Empty;
            // The default LastAccessed is 1 January 1900 marked as UTC; the full constructor keeps
            // whatever Kind the caller's value has.
            LastAccessed = DateTime.SpecifyKind(Convert.ToDateTime("1900-01-01"), DateTimeKind.Utc);
            ValidationCode = string.Empty;
            BrandId = 0;
        }

        /// <summary>
        /// Assigns each argument as given, including nulls, with no checks.
        /// </summary>
        public Property(int intPropertyId, string strPropertyName, string strAddress, string strDescription, string strImageUrl, string strZoneNames, DateTime dtLastAccessed, string strValidationCode, int intBrandId)
        {
            PropertyId = intPropertyId;
            PropertyName = strPropertyName;
            Address = strAddress;
            Description = strDescription;
            ImageUrl = strImageUrl;
            ZoneNames = strZoneNames;
            LastAccessed = dtLastAccessed;
            ValidationCode = strValidationCode;
            BrandId = intBrandId;
        }

        [DataMember(Name = "PropertyId", IsRequired = false, Order = 1)]
        public int PropertyId { get; set; }

        [DataMember(Name = "PropertyName", IsRequired = false, Order = 2)]
        public string PropertyName { get; set; }

        [DataMember(Name = "Address", IsRequired = false, Order = 3)]
        public string Address { get; set; }

        [DataMember(Name = "Description", IsRequired = false, Order = 4)]
        public string Description { get; set; }

        [DataMember(Name = "ImageUrl", IsRequired = false, Order = 5)]
        public string ImageUrl { get; set; }

        [DataMember(Name = "ZoneNames", IsRequired = false, Order = 6)]
        public string ZoneNames { get; set; }

        [DataMember(Name = "LastAccessed", IsRequired = false, Order = 7)]
        public DateTime LastAccessed { get; set; }

        [DataMember(Name = "ValidationCode", IsRequired = false, Order = 8)]
        public string ValidationCode { get; set; }

        [DataMember(Name = "BrandId", IsRequired = false, Order = 9)]
        public int BrandId { get; set; }
    }
}
