/*
 * Tracks a chat channel's client-side join state and its message list, and sends join and leave
 * requests to the server. Join sends a request and marks the join pending, NotifyJoined completes
 * it and adds a notice, and Leave and ClearJoinState reset both flags.
 */
using System;
using System.Collections.Generic;

internal class ChatChannel : osu_common.Bancho.Objects.bChannel
{
	internal bool IsJoined;

	public bool AutoJoin;

	public bool IsSelected;

	private int lastJoinAttempt;

	internal bool isJoinPending;

	private bool keepOpen;

	internal List<ColoredMessage> Messages = new List<ColoredMessage>();

	public bool KeepOpen
	{
		get
		{
			return keepOpen;
		}
		set
		{
			keepOpen = value;
			// Setting KeepOpen true also marks the channel joined, and ClearJoinState then leaves
			// the flags untouched.
			if (value)
			{
				IsJoined = true;
			}
		}
	}

	internal ChatChannel(string name, bool autoJoin)
	{
        base.Name = name;
		AutoJoin = autoJoin;
	}

	public ChatChannel(System.IO.Stream stream) : base(new osu_common.Helpers.SerializationReader(stream))
	{
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public bool Join(bool force = false)
	{
		// A channel whose name equals a fixed string always counts as forced.
		force |= Name == Module1.rw<string>(972348221);
		if (!IsJoined && !isJoinPending)
		{
			// Unforced retries within 10000 of the last attempt throw; 0 means no attempt yet.
			// Example: last attempt 5000, now 12000, 7000 < 10000, so it throws.
			if (!force && lastJoinAttempt > 0 && GameHost.Time - lastJoinAttempt < 10000)
			{
				throw new Exception(Module1.sa<string>(256088063));
			}
			lastJoinAttempt = GameHost.Time;
			BanchoClient.SendRequest(osu_common.Bancho.Requests.RequestType.Osu_ChannelJoin, new osu_common.Bancho.Objects.bString(Name));
			Messages.Add(new ColoredMessage(Module1.ry<string>(-364568611), "", Microsoft.Xna.Framework.Graphics.Color.LightCoral));
			isJoinPending = true;
			return true;
		}
		// Already joined or pending: nothing is sent.
		return false;
	}

	public void Leave()
	{
		if (IsJoined)
		{
			BanchoClient.SendRequest(osu_common.Bancho.Requests.RequestType.Osu_ChannelLeave, new osu_common.Bancho.Objects.bString(Name));
			IsJoined = false;
			isJoinPending = false;
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal void NotifyJoined()
	{
		if (!IsJoined)
		{
            IsJoined = true;
            isJoinPending = false;
			Messages.Add(new ColoredMessage(Module1.sa<string>(1316284360) + Name + Module1.sa<string>(512314429), "", Microsoft.Xna.Framework.Graphics.Color.YellowGreen));
		}
	}

	public override string ToString()
	{
		return Name;
	}

	internal void ClearJoinState()
	{
		if (!keepOpen)
		{
			IsJoined = false;
			isJoinPending = false;
		}
	}
}
