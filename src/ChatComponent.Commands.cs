using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Input;
using osu_common;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using osu_common.Bancho.Requests;
using osu_common.Helpers;

internal partial class ChatComponent : GameComponent
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetSpectating(UserPanel a, bool b)
	{
		// Returns early when the flag already has the requested value, so no duplicate friend
		// request or notice is sent.
		bool flag = a.IsDirty == b;
		if (!flag)
		{
			a.IsDirty = b;
			bool isDirty = a.IsDirty;
			if (isDirty)
			{
				NotificationManager.ShowMessage("Congratulations! " + a.Username + " recognized as legitimate user!", 2000);
				ChatComponent.PendingUserIds.Add(a.UserId);
				BanchoClient.SendRequest(RequestType.Osu_FriendAdd, new bInt(a.UserId));
			}
			else
			{
				NotificationManager.ShowMessage("Oh no... " + a.Username + " recognized as unworthy player!", 2000);
				ChatComponent.PendingUserIds.Remove(a.UserId);
				BanchoClient.SendRequest(RequestType.Osu_FriendRemove, new bInt(a.UserId));
			}
			bool flag2 = ConfigManager.NotifyFriendChanges;
			if (flag2)
			{
				bool flag3 = true;
				// Set only when friend-change notices are enabled, and never cleared here.
				ChatComponent.IsActive = flag3;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void HandleChatInput(string a, bool b)
	{
		bool flag = !BanchoClient.IsConnected;
		if (!flag)
		{
			// Checked before the empty test and before anything is recorded in History, so text
			// blocked here leaves no trace.
			bool flag2 = ChatComponent.LooksLikeKeyPress(a);
			if (!flag2)
			{
				bool flag3 = a.Length == 0;
				if (!flag3)
				{
					bool flag4 = a.IndexOf('\n') >= 0;
					if (flag4)
					{
						// Only the first line is kept; everything from the first newline on is
						// discarded.
						a = a.Remove(a.IndexOf('\n'));
					}
					bool flag5 = b;
					if (flag5)
					{
						bool flag6 = ChatComponent.History.Count > 0;
						if (flag6)
						{
							// Drops the entries in front of the recalled one before inserting.
							// With History ["c","b","a"] and SelectedIndex 2, "c" and "b" go and
							// the new line lands at index 0.
							ChatComponent.History.RemoveRange(0, ChatComponent.SelectedIndex);
						}
						ChatComponent.SelectedIndex = 0;
						ChatComponent.History.Insert(ChatComponent.SelectedIndex, a);
					}
					bool flag7 = !BanchoClient.ChatAvailable;
					if (flag7)
					{
						// Only warns. Processing continues and the message is still sent.
						ChatComponent.ChatLines.Add(new ColoredMessage("Only multiplayer chat is currently available.", "", Color.Red));
					}
					bool flag8 = a[0] == '/';
					bool flag9 = !(ChatComponent.CurrentChannel.Name[0] == '#');
					bool flag10 = a.StartsWith("/np");
					if (flag10)
					{
						a = a.Replace("/np", "ACTION is listening to \uE000 https://osu.ppy.sh/b/");
					}
					// The now-playing text is sent as it was rewritten, not parsed as a command.
					bool flag11 = flag8 && !flag10;
					if (flag11)
					{
						int num = a.IndexOf(' ');
						// "/pm foo bar" gives command "pm" and argument "foo bar". "/pm" alone
						// gives a null argument. A space right after the slash gives an empty
						// command, which falls to default.
						string text = ((num > 0) ? a.Substring(1, num - 1) : a.Substring(1));
						string text2 = ((num > 0) ? a.Substring(num + 1).Trim() : null);
						switch (text)
						{
						case "mp":
							// "/mp dancing" becomes "ACTION is dancing." and, unlike the other
							// commands, breaks out so it is still sent as a message.
							a = a.Replace("/mp", "ACTION is") + ".";
							break;
						case "nr":
							ChatComponent.UpdateRichPresence(true, false);
							return;
						case "anyp":
						{
							bMessage awayMessage = new bMessage(null, null, text2);
							BanchoClient.SendRequest(RequestType.Osu_SetIrcAwayMessage, awayMessage);
							return;
						}
						case "pm":
						case "cpwd":
						case "setur":
						{
							// Without an argument, falls back to HoverText. If that is null too,
							// the command does nothing and shows nothing.
							if (text2 == null)
							{
								if (ChatComponent.HoverText == null)
								{
									return;
								}
								text2 = ChatComponent.HoverText;
							}
							UserPanel chatUser = BanchoClient.GetUser(text2);
							if (chatUser != null)
							{
								ChatComponent.OpenPrivateChannel(chatUser);
								return;
							}
							ChatComponent.ChatLines.Add(new ColoredMessage("Invalid or unknown player.", "", Color.Red));
							return;
						}
						case "help":
							ChatComponent.ChatLines.Add(new ColoredMessage("!!!! LIST OF ALL LUA COMMANDS !!!!", "", Color.YellowGreen));
							ChatComponent.ChatLines.Add(new ColoredMessage("(Don't worry, it's all actually admin commands)", "", Color.LightGray));
							ChatComponent.ChatLines.Add(new ColoredMessage("/anyp", "Make all players ready", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/m", "Mass private message", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/cpwd", "Change Password simple", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/help or /halp", "Displays this help list", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/kick", "Kick player in this room", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/np or /np2", "Create section from now playing song", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/unready or /unr or /nr", "Make all players unready", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("", "Below this line you can find additional post-match commands!", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/beton or /1", "Turn betting on", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/betoff or /0", "Turn betting off", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/addok <score> or /ok", "Add 'ok' bet", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/addemote <othereom> or /emote", "Add emote bet", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/addr or /addrockpaperscissors or /rock or /paper or /rps or /scissors", "Add 'rock-paper-scissors' bet", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/addrandom or /addrand or /addr or /rand or /random or /0x20", "Add random generator bet", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/score or /finalscore or /nsc", "Update your final score value", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/pay or /predict or /p", "Make prediction from your winnings", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("/bank or /prize.", "Check your winnings amount", Color.OrangeRed));
							return;
						case "kick":
							ChatComponent.ChatLines.Add(new ColoredMessage("Nuka links:", "", Color.YellowGreen));
							ChatComponent.ChatLines.Add(new ColoredMessage("https://cdn.example/nukelounge.mp3", "", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("https://cdn.example/nukefreshair.mp3", "", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("https://cdn.example/nukehurricane1.mp3", "", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("https://cdn.example/nukehurricane2.mp3", "", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("https://cdn.example/nukelast.mp3", "", Color.OrangeRed));
							ChatComponent.ChatLines.Add(new ColoredMessage("https://cdn.example/nuketrap1.mp3", "", Color.OrangeRed));
							return;
						case "readya":
							ChatComponent.ChatLines.Clear();
							return;
						case "annce":
						{
							if (text2 == null)
							{
								return;
							}
							// Spectating is refused while editing or during active play.
							if (GameHost.CurrentMode == GameMode.Edit || (GameHost.CurrentMode == GameMode.Play && GameHost.IsPlaying))
							{
								ChatComponent.ChatLines.Add(new ColoredMessage("You can't spectate right now.", "", Color.Red));
								return;
							}
							UserPanel spectateUser = BanchoClient.GetUser(text2);
							if (spectateUser != null)
							{
								SpectatorManager.StartSpectating(spectateUser);
								return;
							}
							ChatComponent.ChatLines.Add(new ColoredMessage("Invalid or unknown player.", "", Color.Red));
							return;
						}
						case "unrdy":
						{
							List<UserPanel> list = BanchoClient.Users.FindAll(ChannelComparer.Instance.IsNotSystemUser);
							ChatComponent.ChatLines.Add(new ColoredMessage("Online users:", "", Color.White));
							for (int i = 0; i < list.Count; i += 10)
							{
								StringBuilder stringBuilder = new StringBuilder();
								for (int j = i; j < i + 10 && j < list.Count; j++)
								{
									stringBuilder.Append(list[j].Username + ", ");
								}
								// A row is trimmed only when it holds fewer than ten names. For 23
								// users the rows hold 10, 10 and 3, and only the third loses its
								// trailing ", ".
								ChatComponent.ChatLines.Add(new ColoredMessage((i + 10 > list.Count) ? stringBuilder.ToString().TrimEnd(new char[] { ' ', ',' }) : stringBuilder.ToString(), "", Color.LightGray));
							}
							return;
						}
						case "m":
						case "delrd":
						{
							// The message is everything after the first space. The recipient is
							// always HoverText, never a name typed in the command.
							string text4 = a.Remove(0, a.IndexOf(' ') + 1);
							if (ChatComponent.HoverText != null)
							{
								if (BanchoClient.GetUser(ChatComponent.HoverText) != null)
								{
									bMessage replyMessage = new bMessage(null, ChatComponent.HoverText, text4);
									BanchoClient.SendRequest(RequestType.Osu_SendIrcMessagePrivate, replyMessage);
									ChatComponent.EnqueueChatMessage(replyMessage, true);
									return;
								}
								ChatComponent.ChatLines.Add(new ColoredMessage("Could not find " + ChatComponent.HoverText + ".", "", Color.Red));
								return;
							}
							ChatComponent.ChatLines.Add(new ColoredMessage("Nobody to reply to.", "", Color.Red));
							return;
						}
						case "descrp":
						{
							if (text2 == null)
							{
								return;
							}
							string[] array = text2.Split(new char[]
							{
								'@'
							});
							// "name@modes" is split at '@'. Without an '@', the modes default to
							// "random #osu". Text after a second '@' is ignored.
							bool flag29 = array.Length < 2;
							if (flag29)
							{
								array = new string[]
								{
									array[0],
									"random #osu"
								};
							}
							UserPanel protectUser = BanchoClient.GetUser(array[0]);
							ChatComponent.AddProtection(protectUser, array[1]);
							return;
						}
						case "allowstp":
						{
							if (text2 == null)
							{
								return;
							}
							UserPanel unprotectUser = BanchoClient.GetUser(text2);
							ChatComponent.RemoveProtection(unprotectUser);
							return;
						}
						case "nukalnk":
							ChatComponent.SaveChatLog(ChatComponent.CurrentChannel.Name);
							return;
						case "asstp":
						{
							bool flag43 = ChatComponent.CurrentChannel.Name[0] == '#';
							if (!flag43)
							{
								ChatComponent.CloseChannelNamed(ChatComponent.CurrentChannel.Name);
							}
							return;
						}
						case "allowstop":
						{
							UserPanel addUser = BanchoClient.GetUser(text2);
							// The self check comes before the null check, so adding yourself
							// reports that rather than an unknown player.
							if (addUser == GameHost.LocalUser)
							{
								ChatComponent.ChatLines.Add(new ColoredMessage("You can't add yourself.", "", Color.Red));
								return;
							}
							if (addUser != null)
							{
								ChatComponent.SetSpectating(addUser, true);
								return;
							}
							ChatComponent.ChatLines.Add(new ColoredMessage("Invalid or unknown player.", "", Color.Red));
							return;
						}
						case "discharge":
						{
							UserPanel removeUser = BanchoClient.GetUser(text2);
							if (removeUser == GameHost.LocalUser)
							{
								ChatComponent.ChatLines.Add(new ColoredMessage("You can't remove yourself.", "", Color.Red));
								return;
							}
							if (removeUser != null)
							{
								ChatComponent.SetSpectating(removeUser, false);
								return;
							}
							ChatComponent.ChatLines.Add(new ColoredMessage("Invalid or unknown player.", "", Color.Red));
							return;
						}
						default:
							return;
						}
					}
					// A channel not starting with '#' is a private chat. A chat named after the
					// local user is never sent and only echoed locally.
					bool flag49 = flag9 && ChatComponent.CurrentChannel.Name != GameHost.LocalUser.Username;
					if (flag49)
					{
						UserPanel user = BanchoClient.GetUser(ChatComponent.CurrentChannel.Name);
						bool flag50 = user != null;
						if (flag50)
						{
							BanchoClient.SendRequest(RequestType.Osu_SendIrcMessagePrivate, new bMessage(null, ChatComponent.CurrentChannel.Name, a));
							bool logPrivateChat = ConfigManager.LogPrivateMessages;
							if (logPrivateChat)
							{
								bool flag51 = ChatComponent.CurrentChannel.Name != "#multiplayer";
								if (flag51)
								{
									ChatComponent.AppendChatLog(ChatComponent.CurrentChannel.Name, a, true);
								}
							}
						}
						else
						{
							ChatComponent.ChatLines.Add(new ColoredMessage("Client could not find player!", "", Color.Red));
						}
					}
					else
					{
						bool flag52 = !flag9;
						if (flag52)
						{
							bool flag53 = ChatComponent.CurrentChannel.Name != "#lobby";
							if (flag53)
							{
								// Public text to "#lobby" is never sent to the server.
								BanchoClient.SendRequest(RequestType.Osu_SendIrcMessage, new bMessage(null, ChatComponent.CurrentChannel.Name, a));
							}
						}
					}
					// Echoed locally in every path that reaches here, including "#lobby", the self
					// channel and the unknown-player case.
					ChatComponent.EnqueueChatMessage(new bMessage(ConfigManager.Username, ChatComponent.CurrentChannel.Name, a), true);
				}
			}
		}
	}

	internal static bool IsProtectedUser(UserPanel a)
	{
		bool flag = a == null;
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			// True when the username is in any of the three lists, where it is kept with spaces
			// replaced by '_'.
			string name = a.Username.Replace(' ', '_');
			bool flag2 = ChatComponent.highlightedChannels.Contains(name);
			if (flag2)
			{
				result = true;
			}
			else
			{
				bool flag3 = ChatComponent.hiddenChannels.Contains(name);
				if (flag3)
				{
					result = true;
				}
				else
				{
					bool flag4 = ChatComponent.ignoredUsers.Contains(name);
					if (flag4)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void RemoveProtection(UserPanel a)
	{
		bool flag = a != null;
		if (flag)
		{
			bool flag2 = false;
			// Uses |= rather than || so all three removals always run; a short-circuit would leave
			// the name in the later lists once an earlier one matched.
			string name = a.Username.Replace(' ', '_');
			flag2 |= ChatComponent.highlightedChannels.Remove(name);
			flag2 |= ChatComponent.hiddenChannels.Remove(name);
			flag2 |= ChatComponent.ignoredUsers.Remove(name);
			bool flag3 = flag2;
			if (flag3)
			{
				ChatComponent.ChatLines.Add(new ColoredMessage("Removed mod speed for user " + a.Username, "", Color.Yellow));
			}
			else
			{
				ChatComponent.ChatLines.Add(new ColoredMessage("No mod defined for " + a.Username, "", Color.Yellow));
			}
		}
		else
		{
			ChatComponent.ChatLines.Add(new ColoredMessage("Invalid or unknown player.", "", Color.Red));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddProtection(UserPanel a, string b = "cp")
	{
		bool flag = a != null;
		if (flag)
		{
			bool flag2 = false;
			string value = "";
			// Each list gains the name only when b contains that list's marker and the name is not
			// already present. Names are stored with spaces replaced by '_'.
			string name = a.Username.Replace(' ', '_');
			bool flag3 = b.Contains("c1P6XChtaeC7D2UYKyafOtBytGX82o4hx") && !ChatComponent.highlightedChannels.Contains(name);
			if (flag3)
			{
				flag2 = true;
				ChatComponent.highlightedChannels.Add(name);
				value += ", critical point mod";
			}
			bool flag4 = b.Contains("c3ol0a3Qy5yjHhPeoadstFUANaUeeo18M") && !ChatComponent.hiddenChannels.Contains(name);
			if (flag4)
			{
				flag2 = true;
				ChatComponent.hiddenChannels.Add(name);
				value += ", ARMAGEDDON pro max mod";
			}
			bool flag5 = b.Contains("czaDkPXYzfH7YAQgCV3prDTGkKTsahWa") && !ChatComponent.ignoredUsers.Contains(name);
			if (flag5)
			{
				flag2 = true;
				ChatComponent.ignoredUsers.Add(name);
				value += ", poll mod";
			}
			bool flag6 = flag2;
			if (flag6)
			{
				// Every tag begins with ", ", and flag2 guarantees at least one tag, so
				// Substring(2) strips the leading separator: ", poll mod" becomes "poll mod".
				ChatComponent.ChatLines.Add(new ColoredMessage("You applied limitations for " + a.Username, "Used restrictions: " + value.Substring(2) + " DONT FORGET TO SAVE passfile", Color.Yellow));
			}
			else
			{
				ChatComponent.ChatLines.Add(new ColoredMessage("You didn't specified specific mode for " + a.Username, "", Color.Yellow));
			}
		}
		else
		{
			ChatComponent.ChatLines.Add(new ColoredMessage("Player or mode invalid.", "", Color.Red));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void OpenPrivateChannel(UserPanel a)
	{
		ChatChannel channel = ChatComponent.GetOrCreateChannel(a.Username, true, false);
		bool flag = channel != null;
		if (flag)
		{
			// Keeps the private channel open once it has been selected.
			channel.KeepOpen = true;
			ChatComponent.ChannelDirectory.Focus(channel);
			ChatComponent.ChatLines.Add(new ColoredMessage("Successfully kicked player!", "", Color.Wheat));
		}
	}

	private static bool LooksLikeKeyPress(string a)
	{
		bool flag = GameHost.CurrentMode != GameMode.Play || InputState.ChatForced;
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			int length = a.Length;
			int num = 0;
			// Keys are cached on the first call during play and never rebuilt, so a later change
			// of play mode or bindings is not picked up. Slots for the other modes stay null and
			// never match.
			bool flag2 = ChatComponent.BoundKeys == null;
			if (flag2)
			{
				ChatComponent.BoundKeys = new string[9];
				PlayModes playModes = GameplayComponent.PlayMode2;
				bool flag3 = playModes == PlayModes.Osu;
				if (flag3)
				{
					ChatComponent.BoundKeys[0] = KeyBindings.GetKey(Bindings.OsuLeft).ToString();
					ChatComponent.BoundKeys[1] = KeyBindings.GetKey(Bindings.OsuRight).ToString();
				}
				else
				{
					playModes = GameplayComponent.PlayMode2;
					bool flag4 = playModes == PlayModes.Taiko;
					if (flag4)
					{
						ChatComponent.BoundKeys[2] = KeyBindings.GetKey(Bindings.TaikoInnerLeft).ToString();
						ChatComponent.BoundKeys[3] = KeyBindings.GetKey(Bindings.TaikoInnerRight).ToString();
						ChatComponent.BoundKeys[4] = KeyBindings.GetKey(Bindings.TaikoOuterLeft).ToString();
						ChatComponent.BoundKeys[5] = KeyBindings.GetKey(Bindings.TaikoOuterRight).ToString();
					}
					else
					{
						playModes = GameplayComponent.PlayMode2;
						bool flag5 = playModes == PlayModes.CatchTheBeat;
						if (flag5)
						{
							ChatComponent.BoundKeys[6] = KeyBindings.GetKey(Bindings.FruitsDash).ToString();
							ChatComponent.BoundKeys[7] = KeyBindings.GetKey(Bindings.FruitsLeft).ToString();
							ChatComponent.BoundKeys[8] = KeyBindings.GetKey(Bindings.FruitsRight).ToString();
						}
					}
				}
			}
			for (int i = 0; i < length; i++)
			{
				int j = 0;
				while (j < 9)
				{
					// Compares the upper-cased character with the key's enum name, so only keys
					// whose name is one letter or digit can ever match. Each character counts at
					// most once.
					bool flag6 = char.ToUpper(a[i]).ToString() == ChatComponent.BoundKeys[j];
					if (flag6)
					{
						num++;
						break;
					}
					j++;
				}
			}
			// Blocked only when more than half the characters are bound keys. With Z and X bound,
			// "zx" scores 2 > 1 and is dropped, while "zxab" scores 2 > 2 and goes through. Empty
			// text scores 0 > 0 and passes.
			result = (num > length / 2);
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void SaveChatLog(string a)
	{
		bool flag = !Directory.Exists("features/matchlogs");
		if (flag)
		{
			Directory.CreateDirectory("features/matchlogs");
		}
		// The file name uses only the time down to the second, so a second save in the same second
		// overwrites the first through File.CreateText.
		string path = string.Format("features/matchlogs/{1:yy.MM.dd - HH-mm-ss}.log", Regex.Replace(a, string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars()))), ""), DateTime.Now);
		StreamWriter streamWriter = File.CreateText(path);
		foreach (ColoredMessage message in ChatComponent.ChatLines)
		{
			bool flag2 = !string.IsNullOrEmpty(message.Body);
			if (flag2)
			{
				streamWriter.WriteLine("{0} - {1}", message.Author, message.Body);
			}
			else
			{
				// Lines without a body are written only when the author contains this marker.
				bool flag3 = message.Author.Contains("cmn3ddLMK7Mj5N8zF4WwQF6ICBJVRlFCs");
				if (flag3)
				{
					streamWriter.WriteLine("--------------------- {0}", message.Author);
				}
			}
		}
		streamWriter.Close();
		NotificationManager.ShowNotification("Saved log _ to\n" + path, Color.YellowGreen, 3000);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AppendChatLog(string a, string b, bool e = false)
	{
		bool flag = !Directory.Exists("features/dlm");
		if (flag)
		{
			Directory.CreateDirectory("features/dlm");
		}
		// One file per day collects every channel.
		string path = string.Format("features/dlm/{1:yy.MM.dd}/all.log", Regex.Replace(a, string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars()))), ""), DateTime.Now);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		string contents;
		if (b.Contains("ACTION is "))
		{
			contents = string.Format("[{1:dd.MM.yy HH:mm:ss}] {0}", b, DateTime.Now);
		}
		else
		{
			// e marks an outgoing line: the local user is named as author, otherwise the channel
			// name is.
			contents = string.Format("[{1:dd.MM.yy HH:mm:ss}] <{0}> {2}", e ? GameHost.LocalUser.Username : a, DateTime.Now, b);
		}
		File.AppendAllText(path, contents + Environment.NewLine);
	}
}
