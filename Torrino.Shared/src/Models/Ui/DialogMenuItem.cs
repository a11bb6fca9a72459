/*
 * Holds one dialog menu entry as a data contract whose five members serialize in the fixed order
 * set by each DataMember. The two value constructors differ only in setting Index, which otherwise
 * stays zero, and both start the entry unchecked.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Models.Ui
{

    [DataContract(Name = "DialogMenuItem")]
    public class DialogMenuItem
    {
        /// <summary>
        /// Leaves Name and Description null, MenuType and Index at their defaults and Checked
        /// false.
        /// </summary>
        public DialogMenuItem()
        {

        }

        public DialogMenuItem(string name, string description, DialogMenuType menutype)
        {
            Name = name;
            Description = description;
            MenuType = menutype;
            Checked = false;

        }

        public DialogMenuItem(int index, string name, string description, DialogMenuType menutype)
        {
            Index = index;
            Name = name;
            Description = description;
            MenuType = menutype;
            Checked = false;
        }

        [DataMember(Name = "Name", Order = 1)]
        public string Name { get; set; }
        [DataMember(Name = "Description", Order = 2)]
        public string Description { get; set; }
        [DataMember(Name = "MenuType", Order = 3)]
        public DialogMenuType MenuType { get; set; }
        [DataMember(Name = "Checked", Order = 4)]
        public bool Checked { get; set; }
        [DataMember(Name = "Index", Order = 5)]
        public int Index { get; set; }

    }
}
