/*
 * Holds a timestamped comment with its target, sender and message; instances sort by Time alone.
 */
using System;
using osu.GameModes.Play.Components;

internal class TimedComment : IComparable<TimedComment>
{
  internal int Time;
  internal CommentTargets Target;
  internal string Sender;
  internal string Message;

  internal TimedComment(int a, CommentTargets b, string e, string h)
  {
    this.Time = a;
    this.Target = b;
    this.Sender = e;
    this.Message = h;
  }

  internal int DisplayDuration
  {
    get
    {
      // The duration is 2 s plus 50 ms per character, with the extra part capped at 5 s, so 40
      // characters give 4000 ms.
      return 2000 + Math.Min(5000, this.Message.Length * 50);
    }
  }

  public int CompareTo(TimedComment other)
  {
    return this.Time.CompareTo(other.Time);
  }
}
