/*
 * Command sent to a player: an issue id, a command code, string values and a channel number,
 * serialized in that order. Channel and Command are read-only aliases of ChNo and the numeric
 * code. Data is not a data member, so it does not travel with the contract.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "PlayerCommand")]
    public class PlayerCommand
    {
        public PlayerCommand()
        {
            Id = 0;
            Code = PlayerCommands.Status;
            Value = null;
            ChNo = 0;
        }

        /// <summary>
        /// Value stays null and ChNo stays 0 here.
        /// </summary>
        public PlayerCommand(int commandIssueId, PlayerCommands commandCode)
        {
            Id = commandIssueId;
            Code = commandCode;
        }

        public PlayerCommand(int commandIssueId, PlayerCommands commandCode, List<string> commandValues, int channelNo)
        {
            Id = commandIssueId;
            Code = commandCode;
            Value = commandValues;
            ChNo = channelNo;
        }

        [DataMember(Name = "Id",
                    Order = 1)]
        public int Id { get; set; }

        [DataMember(Name = "Code",
                    Order = 2)]
        public PlayerCommands Code { get; set; }

        [DataMember(Name = "Value",
                    Order = 3)]
        public List<string> Value { get; set; }

        [DataMember(Name = "ChNo",
                    Order = 4)]
        public int ChNo { get; set; }

        public int Channel => ChNo;

        public int Command => (int)Code;

        public string Data { get; set; }

        /// <summary>
        /// Prefixes "M" to the enum name. For example, Status with values "1" and "2" gives
        /// "MStatus=1,2", and with null values gives "MStatus".
        /// </summary>
        public override string ToString()
        {
            if (Value == null) return "M" + Code;

            return "M" + Code + "=" + string.Join(",", Value);
        }

        /// <summary>
        /// Each command is followed by CRLF, and an empty list yields "".
        /// </summary>
        public static string ToStringList(List<PlayerCommand> commands)
        {
            return commands
                .Aggregate("", (current, c) => current + (c + "\r\n"));
        }
    }
}
