/*
 * Basic player identity and licence fields. Strings default to empty, the key to Guid.Empty and
 * the status to Created.
 */
using Torrino.Shared.Web;

namespace Torrino.Shared.Player
{
    public class PlayerInfoCore
    {
        private System.Guid _licenceKey = default(System.Guid);
        public PlayerInfoCore()
        {
        }

        public System.Guid LicenceKey
        {
            get => _licenceKey;
            set => _licenceKey = value;
        }

        public string Sitename { get; set; } = "";

        public string Address { get; set; } = "";

        public string MacAddress { get; set; } = "";

        public LicenceStatus LicenceKeyStatus { get; set; } = LicenceStatus.Created;

        public string StoreCode { get; set; } = "";
    }
}
