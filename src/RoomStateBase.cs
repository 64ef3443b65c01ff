/*
 * Defines the default behaviour of a multiplayer room state around the room it is constructed
 * with. RebuildSlots fills the room's PlayingSlots list from the static MultiplayerRoom2.eki slot
 * table and sets ModeWatcher to the local player's entry. ApplyScoreFrame and the per-slot text
 * methods then find entries by slot number, and UpdateStatusText reads ModeWatcher, so
 * RebuildSlots has to run before them. Most other members are empty or fixed-result virtual hooks
 * for subclasses, and Start only forwards to OnStart.
 */
using osu_common;
using osu_common.Bancho.Objects;
using System;
using System.Runtime.CompilerServices;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using VectorTwo = Microsoft.Xna.Framework.Vector2;

internal abstract class RoomStateBase : IDisposable
{
    protected readonly MultiplayerRoom2 Room;

    internal RoomStateBase(MultiplayerRoom2 room)
    {
        this.Room = room;
    }

    internal virtual Score ParentScreen
    {
        get
        {
            // Ignores Room and returns the shared static value from GameplayComponent.
            return GameplayComponent.ActiveMods;
        }
    }

    internal virtual bool IsEnabled
    {
        get
        {
            return true;
        }
    }

    internal virtual bool IsActive
    {
        get
        {
            return true;
        }
    }

    public virtual void Dispose()
    {
    }

    internal virtual void Start()
    {
        this.OnStart();
    }

    internal virtual void OnStart()
    {
    }

    internal virtual void OnPause()
    {
    }

    internal virtual ScoreColumn CreateSlotPanel()
    {
        PlayModes playModes = GameplayComponent.PlayMode2;
        // Taiko gets a fixed count of 6 at y 265, and every other mode sizes the column by
        // slotUsedCount at y 150.
        if (playModes == PlayModes.Taiko)
        {
            return new ScoreColumn(6, null, new VectorTwo(0f, 265f), true);
        }
        return new ScoreColumn(MultiplayerRoom2.eki.slotUsedCount, null, new VectorTwo(0f, 150f), true);
    }

    internal virtual void ApplyScoreFrame(bScoreFrame frame)
    {
        // frame.id is used directly as a list index, which works because RebuildSlots puts slot n
        // at position n; for example, id 3 reaches slot 3's entry. Frames for non-playing slots
        // hit a null entry and are dropped.
        ScoreEntry entry = this.Room.PlayingSlots[(int)frame.id];
        if (entry == null)
        {
            return;
        }
        entry.QueueUpdate(frame);
        // Only set when an entry actually queued the frame.
        MultiplayerRoom2.ekj = true;
    }

    /// <summary>
    /// Adds exactly eight entries to PlayingSlots, with null for every slot that is not Playing. An
    /// entry's position then equals its slot number, which ApplyScoreFrame relies on. This only
    /// holds if PlayingSlots is empty before the call.
    /// </summary>
    internal virtual void RebuildSlots()
    {
        GameplayComponent.GameContext.SlotCount = MultiplayerRoom2.eki.slotUsedCount;
        for (int i = 0; i < 8; i++)
        {
            if (MultiplayerRoom2.eki.slotStatus[i] != SlotStatus.Playing)
            {
                this.Room.PlayingSlots.Add(null);
            }
            else
            {
                PlayerSlot2 slot = new PlayerSlot2(i, MultiplayerRoom2.eki.slots[i], MultiplayerRoom2.eki.matchScoringType, GameplayComponent.PlayMode2, MultiplayerRoom2.eki.slotTeam[i]);
                // Alpha 180 of 255 gives a partly transparent black background.
                slot.Background.Colour = new Color(0, 0, 0, 180);
                this.Room.PlayingSlots.Add(slot);
                GameplayComponent.GameContext.AddItem(slot);
            }
        }
        // ModeWatcher ends up null if the local slot is not Playing, and UpdateStatusText reads
        // its SlotIndex.
        this.Room.ModeWatcher = this.Room.PlayingSlots[this.Room.LocalSlotIndex];
        GameplayComponent.GameContext.SetFocusedItem(this.Room.ModeWatcher);
        GameplayComponent.GameContext.UpdateFocus(false);
    }

    internal virtual void OnEnd()
    {
    }

    internal virtual void SetChatScroll()
    {
        // Fades the status text out over 100.
        this.Room.StatusText.FadeOut(100);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void ClearSlotText(int index)
    {
        // Skips a missing list or an empty slot; an index at or past the list count still throws.
        if (this.Room.PlayingSlots == null || this.Room.PlayingSlots[index] == null)
        {
            return;
        }
        // Same steps as ResetSlotText except for the string looked up.
        this.Room.PlayingSlots[index].RankText.Text = Module1.rw<string>(-122699030);
        this.Room.PlayingSlots[index].Passed = false;
    }

    internal virtual void ResetSlotProgress(int index)
    {
        if (this.Room.PlayingSlots == null || this.Room.PlayingSlots[index] == null)
        {
            return;
        }
        // Clipping is turned off before the label fades in from zero.
        this.Room.PlayingSlots[index].Label.isClipped = false;
        this.Room.PlayingSlots[index].Label.FadeInFromZero(100);
    }

    internal virtual void ShowRankingMode()
    {
        GameHost.ChangeMode(GameMode.RankingVs);
        // Sends the layout-change notice with null arguments after the mode switch.
        NotificationManager.OnLayoutChanged(null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void UpdateStatusText()
    {
        string suffix;
        // Team matches leave the status text unchanged.
        if (MultiplayerRoom2.IsTeamMatch)
        {
            return;
        }
        if (!this.Room.HasFailed)
        {
            // Indices 1, 2 and 3 each select their own suffix, and any other index, 0 included,
            // takes the default; for example, index 2 gives "2" followed by the sa lookup result.
            switch (this.Room.ModeWatcher.SlotIndex)
            {
            case 1:
            {
                suffix = Module1.rx<string>(2061768486);
                break;
            }
            case 2:
            {
                suffix = Module1.sa<string>(-254383157);
                break;
            }
            case 3:
            {
                suffix = Module1.rw<string>(-1908236880);
                break;
            }
            default:
            {
                suffix = Module1.rw<string>(-481472790);
                break;
            }
            }
            this.Room.StatusText.Text = this.Room.ModeWatcher.SlotIndex.ToString() + suffix;
            return;
        }
        // Used instead of the slot number when HasFailed is set.
        this.Room.StatusText.Text = Module1.rz<string>(1603797204);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void ResetSlotText(int index)
    {
        if (this.Room.PlayingSlots == null || this.Room.PlayingSlots[index] == null)
        {
            return;
        }
        this.Room.PlayingSlots[index].RankText.Text = Module1.rw<string>(-957060820);
        this.Room.PlayingSlots[index].Passed = false;
    }

    internal virtual void OnResume()
    {
    }
}
