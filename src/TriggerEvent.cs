using System.Collections.Generic;

/// <summary>
/// Storyboard commands that run when something happens in play (a hit, a hit sound, passing or
/// failing), inside an optional time window. Commands holds them with times counted from the
/// firing; each firing, at LastTriggerTime, makes them anew at their real times.
/// </summary>
internal class TriggerEvent
{
    internal SoundEffectType TriggerType;

    /// <summary>
    /// The window the trigger can fire in; a TriggerEndTime of 0 means always.
    /// </summary>
    internal int TriggerStartTime;

    internal int TriggerEndTime;

    internal List<Transformation> Commands = new List<Transformation>();

    private int lastTriggerTime;

    private List<Transformation> fired;

    internal TriggerEvent(SoundEffectType triggerType, int triggerStartTime, int triggerEndTime)
    {
        TriggerType = triggerType;
        TriggerStartTime = triggerStartTime;
        TriggerEndTime = triggerEndTime;
    }

    /// <summary>
    /// When the trigger last fired; setting it makes the commands for that firing.
    /// </summary>
    internal int LastTriggerTime
    {
        get { return lastTriggerTime; }
        set
        {
            lastTriggerTime = value;
            fired = new List<Transformation>(Commands.Count);
            foreach (Transformation command in Commands)
            {
                Transformation copy = command.Clone();
                copy.StartTime += value;
                copy.EndTime += value;
                copy.FromTrigger = true;
                fired.Add(copy);
            }
        }
    }

    /// <summary>
    /// The commands of the last firing, the same objects each call; null before the first.
    /// </summary>
    internal List<Transformation> GetTransformations()
    {
        return fired;
    }

    /// <summary>
    /// A copy that has not fired yet, with its own copies of the commands.
    /// </summary>
    internal TriggerEvent Clone()
    {
        TriggerEvent copy = new TriggerEvent(TriggerType, TriggerStartTime, TriggerEndTime);
        foreach (Transformation command in Commands)
        {
            copy.Commands.Add(command.Clone());
        }
        return copy;
    }
}
