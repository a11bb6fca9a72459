/*
 * Event data that carries one PlayerState, set when the event args are built.
 */
using System;

namespace Torrino.Shared.Player
{
  public class PlayStateEventArgs : EventArgs
  {
    public PlayStateEventArgs(PlayerState state)
    {
      PlayStatus = state;
    }

    public PlayerState PlayStatus { get; set; }
  }
}
