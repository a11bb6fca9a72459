/*
 * Event data naming a playlist and a count; the parameterless constructor leaves Name null and
 * Count zero.
 */
using System;

namespace Torrino.Shared.Player
{
  public class PlaylistEventArgs : EventArgs
  {
      public PlaylistEventArgs()
      {

      }

    public PlaylistEventArgs(string name, int count)
    {
      Name = name;
      Count = count;
    }

    public string Name { get; set; }
    public int Count { get; set; }
  }
}
