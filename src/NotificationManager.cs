/*
 * Static helpers for on-screen text, most of which run their sprite work through
 * GameHost.Scheduler. ShowMessage draws a centred message over a dark bar, and QueueClearMessage
 * slides and fades that message away. Notifications pass through DisplayNotification. It drops a
 * repeat of the last text while that one is still within its duration, and it holds notifications
 * in a queue while IsFirstFrame is set outside a multiplayer room. Otherwise it pushes the panels
 * already shown upward to make room. ProcessNotificationQueue, run each tick, releases queued
 * notifications at most once per 500.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using Microsoft.Xna.Framework.Graphics;
using osu.Helpers;
using osu.Graphics.Sprites;
using osu.Graphics.UserInterface;
using osu.GameModes;
using osu.GameplayElements.Beatmaps;
using osu.Configuration;
using osu.Audio;
using osu.GameplayElements;
using System.Runtime.CompilerServices;
using System.Windows.Forms;


internal static class NotificationManager
{
	private static int lastDequeueTime;
	private static TextSprite messageText;
	private static AnimatedSprite2 messageBackground;
	private static Notification lastNotification;

	/// <summary>
	/// Show a centred message over a dark bar for the given time.
	/// </summary>
	internal static void ShowMessage(string name, int delay)
	{
		if (name == null) return;

		GameHost.Scheduler.Add(() =>
		{
			int startTime = GameHost.Time;

			// A message that is still visible is cleared first, and the new one starts 150 later.
			// For example, with time 5000 and delay 2000, the text fades in over 5250 to 5350 and
			// out over 7150 to 7300.
			if (messageText != null && messageText.Opacity > 0)
			{
				startTime += 150;
				QueueClearMessage();
			}

			messageText = new TextSprite(name, 18, new Vector2(GameHost.WindowWidth / 2, 240), new Vector2(GameHost.ScreenWidth / GameHost.WindowRatio, 0), 1, false, Color.White, false);
			messageText.Anchor = Anchor.TopCentre;
			messageText.TextAlignment = HorizontalAnchor.Centre;
			messageText.transformations.Add(new Transformation(TransformationType.Fade, 0, 1, startTime + 100,
				startTime + 100 + 100));


			messageText.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, startTime + delay, startTime + delay + 150));

			if (GameHost.OverlaySpriteManager != null)
				GameHost.OverlaySpriteManager.AddSprite(messageText);

			// Shifting the text up by half its height and placing the bar's top at 240 minus the
			// same half centres both on y 240.
			float offsetY = messageText.GetInitialOffset().Y;

			messageText.Position.Y -= offsetY / 2;

			messageBackground =
				new AnimatedSprite2(GameHost.WhitePixel, new Vector2(0, 240 - offsetY / 2), 0.999f, false, new Color(0, 0, 0, 180));
			messageBackground.scaleValue = 1.6f;
			messageBackground.isCulledOnScreen = true;
			messageBackground.Anchor = Anchor.TopLeft;
			messageBackground.Scale = new Vector2(GameHost.WindowWidth,
				offsetY);
			// The bar grows from zero height while moving down from y 240 to its top, so it opens
			// outward from the centre line over 200.
			messageBackground.transformations.Add(new Transformation(TransformationType.VectorScale,
				new Vector2(GameHost.WindowWidth, 0), messageBackground.Scale,
				startTime, startTime + 200, FadeDirection.In));
			messageBackground.transformations.Add(new Transformation(new Vector2(0, 240), messageBackground.InitialPosition,
				startTime, startTime + 200, FadeDirection.In));
			messageBackground.transformations.Add(new Transformation(TransformationType.Fade, 1, 0, startTime + delay, startTime + delay + 150));

			if (GameHost.OverlaySpriteManager != null)
				GameHost.OverlaySpriteManager.AddSprite(messageBackground);
		}
		, true);
	}

	internal static void OnLayoutChanged(object sender, EventArgs e)
	{
		NotificationManager.QueueClearMessage();
	}

	internal static void QueueClearMessage()
	{
		GameHost.Scheduler.Add(() =>
		{
			// The field is nulled after each clear, so repeated clears do nothing until a new
			// message is shown.
			if (messageText == null) return;

			messageText.FadeOut(500);
			messageText.MoveByWithEasing(new Vector2(0, 15), 600, FadeDirection.Out);
			messageText.hasAnimations = false;
			messageBackground.FadeOut(500);
			messageBackground.MoveByWithEasing(new Vector2(0, 15), 600, FadeDirection.Out);
			messageText = null;
		});
	}

	/// <summary>
	/// Post a notification to the user indicating an error.
	/// </summary>
	internal static void ShowErrorNotification(string name) => GameHost.Scheduler.Add(() =>
		{
			// Display time is 100 per character, so a 30-character error stays for 3000.
			NotificationManager.DisplayNotification(new Notification(name, name.Length * 100, Color.DarkRed));
		}
		, true);

	/// <summary>
	/// Add a notification with a custom colour/time
	/// </summary>
	/// <param name="name">The message to display in the notification</param>
	/// <param name="col">Notification colour</param>
	/// <param name="durationShort">Duration before the notification disappears (in milliseconds)</param>
	internal static void ShowNotification(string name, Color col, int durationShort)
	{
		GameHost.Scheduler.Add(() => { NotificationManager.DisplayNotification(new Notification(name, durationShort, col)); }, true);
	}

	/// <summary>
	/// Display a notification.
	/// </summary>
	internal static void DisplayNotification(Notification fn)
	{
            // Duplicate text is dropped only while the earlier notification's start time plus
            // duration is still ahead of the current time.
            if (lastNotification != null && fn.Text == lastNotification.Text && lastNotification.StartTime + lastNotification.Duration > GameHost.Time)
            {
                return;
            }
            // The last notification is recorded before the queue check, so queued notifications
            // also count for duplicate suppression.
            lastNotification = fn;

		if (!ChatComponent.InMultiplayerRoom && GameplayComponent.IsFirstFrame)
		{
			//we want to queue for display at a later date.
			notificationQueue.Enqueue(fn);
			return;
		}

		GameHost.Scheduler.Add(delegate ()
		{
			List<AnimatedSprite2> tasks = GameHost.OverlaySpriteManager.FindSpritesByOwner(Module1.ry<string>(-486037227));
			foreach (AnimatedSprite2 t in tasks)
			{
				// Any movement still in progress is finished at once by jumping to its end, so the
				// new upward move starts from the panel's final place.
				Transformation movement = t.transformations.Find(m => m.Type == TransformationType.Movement);
				if (movement != null)
				{
					t.Position = movement.EndVector;
					t.transformations.Remove(movement);
				}
			}

			// Existing panels rise by the new notification's returned height plus 20. A height of
			// 60 moves them up by 80 over 800.
			float moveDist = fn.PrepareSprites();

			tasks.ForEach(panel =>
			{
				panel.MoveByWithEasing(new Vector2(0, -moveDist - 20), 800,
					FadeDirection.In);
			});

			GameHost.OverlaySpriteManager.AddSpriteList(fn.Sprites);
		}, true);
	}

	private static Queue<Notification> notificationQueue = new Queue<Notification>();

	internal static void OnSpriteFadedOut(object sender, EventArgs e)
	{
		// The sender is expected to be an AnimatedSprite2.
		AnimatedSprite2 panel = sender as AnimatedSprite2;
		panel.FadeOut(50);
		panel.isFlipped = false;
	}

	/// <summary>
	/// Call this on the main game thread once per game tick.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ProcessNotificationQueue()
	{
		if (!GameplayComponent.IsFirstFrame)
		{
			// With the last dequeue at 1000, nothing is released at 1400 and one notification is
			// released at 1501.
			if (GameHost.Time > lastDequeueTime + 500 && notificationQueue.Count > 0)
			{
				lastDequeueTime = GameHost.Time;
				Notification n = notificationQueue.Dequeue();
				NotificationManager.DisplayNotification(n);
			}
		}
		else if (!ChatComponent.InMultiplayerRoom && lastDequeueTime > 0)
		{
			lastDequeueTime = 0;
			foreach (AnimatedSprite2 panel in GameHost.OverlaySpriteManager.FindSpritesByOwner(Module1.rz<string>(2052196010)))
			{
				panel.isFlipped = false;
				panel.FadeOut(100);
			}
		}
	}




	/// <summary>
	/// Thread-safe way to display a dialog to a user.
	/// </summary>
	/// <param name="text">The text to display</param>
	/// <param name="buttons">The buttons to show</param>
	/// <param name="icon">The icon to show</param>
	/// <returns>The button the user chose</returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static DialogResult ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
	{
		//make sure the user can see what's going on.
		GameHost.ModalOpen = true;

		// MessageBox.Show blocks until the user picks a button, and ModalOpen stays set the whole
		// time.
		var result = MessageBox.Show(text, Module1.sa<string>(-163542319), buttons, icon);

		GameHost.ModalOpen = false;

		return result;
	}

	/// <summary>
	/// Notifications start at the bottom edge.
	/// </summary>
	private static ScreenEdge screenEdge = ScreenEdge.Bottom;

	/// <summary>
	/// Sets where the notification popup will occur.
	/// </summary>
	/// <param name="pos">The screen edge to use</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void SetScreenEdge(ScreenEdge pos)
	{
		screenEdge = pos;
            // Panels are mirrored vertically with y' = 480 - y. Moving to Top sends a panel at 400
            // to 80, and moving to Bottom sends 80 to 400. Other edge values are only stored.
            switch (pos)
            {
                case ScreenEdge.Top:
                    foreach (AnimatedSprite2 panel in GameHost.OverlaySpriteManager.FindSpritesByOwner(Module1.ry<string>(-486037227)))
                    {
                        if (panel.Position.Y > 320)
                        {
                            panel.MoveToWithEasing(new Vector2(panel.Position.X, 480 - panel.Position.Y), 300,
                                FadeDirection.In);
                        }
                    }
                    break;
                case ScreenEdge.Bottom:
                    foreach (AnimatedSprite2 panel in GameHost.OverlaySpriteManager.FindSpritesByOwner(Module1.ry<string>(-486037227)))
                    {
                        if (panel.Position.Y < 320)
                        {
                            panel.MoveToWithEasing(new Vector2(panel.Position.X, 480 - panel.Position.Y), 300,
                                FadeDirection.In);
                        }
                    }
                    break;
            }
	}
}
