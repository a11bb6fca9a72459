/*
 * Message reported by a player: a message code, a text value and a channel, serialized in that
 * order. Command carries no DataMember attribute, so it is not part of the contract and does not
 * survive serialization.
 */
using System.Runtime.Serialization;
using Torrino.Shared.Server;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "PlayerMessage")]
    public class PlayerMessage
    {
        /// <summary>
        /// Defaults to a general message on channel 0 with empty text and no related command.
        /// </summary>
        public PlayerMessage()
        {
            Code = PlayerMessages.General;
            Value = string.Empty;
            ChNo = 0;
            Command = PlayerCommands.None;
        }

        public PlayerMessage(PlayerMessages messageCode, string messageValue, int channelNo)
        {
            Code = messageCode;
            Value = messageValue;
            ChNo = channelNo;
            Command = PlayerCommands.None;
        }

        public PlayerMessage(PlayerMessages messageCode, string messageValue, int channelNo, PlayerCommands command)
        {
            Code = messageCode;
            Value = messageValue;
            ChNo = channelNo;
            Command = command;
        }


        [DataMember(Name = "Code",
                    Order = 1)]
        public PlayerMessages Code { get; set; }

        [DataMember(Name = "Value",
                    Order = 2)]
        public string Value { get; set; }

        [DataMember(Name = "ChNo",
                    Order = 3)]
        public int ChNo { get; set; }

        public PlayerCommands Command { get; set; }

        /// <summary>
        /// For example, General with value "x" gives "MGeneral x".
        /// </summary>
        public override string ToString()
        {
            return "M" + Code + " " + Value;
        }
    }
}
