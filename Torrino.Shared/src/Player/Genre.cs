/*
 * Genre id and name serialized as a data contract, with GenreId written first and Name second. The
 * parameterless constructor yields id 0 and an empty name.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "Genre")]
    public class Genre

    {
        public Genre()
        {
            GenreId = 0;
            Name = string.Empty;
        }

        public Genre(int genreId, string name)
        {
            GenreId = genreId;
            Name = name;
        }

        [DataMember(Name = "GenreId",
                    Order = 1)]
        public int GenreId { get; set; }

        [DataMember(Name = "Name",
                    Order = 2)]
        public string Name { get; set; }
    }
}
