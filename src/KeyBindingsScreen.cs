/*
 * Builds a scrollable list of key-binding rows from KeyBindings.bfs: section headers, and
 * clickable rows that each show their current key. Clicking a row opens a KeyPromptScreen whose
 * handler binds the pressed key. When that prompt is dismissed, the whole list is built again so
 * the key labels show the new binding.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;
using osu.Input;

internal class KeyBindingsScreen
{
	internal KeyBindingsScreen()
	{
		this.BuildItems();
	}

	internal void FadeOut()
	{
		this.scrollBar.Track.Alpha = 0f;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void BuildItems()
	{
		this.scrollBar.Rebuild();
		int i;
		// Entry 0 is skipped, so entry i sits at y = (i - 1) * 17. Because i is declared outside
		// the loop, its final value is still available to size the content.
		for (i = 1; i < KeyBindings.bfs.Length; i++)
		{
			string name = KeyBindings.bfs[i];
			// A leading underscore marks a header, which is stripped, drawn larger and centred,
			// and gets no handlers or key label.
			bool isHeader = name[0] == '_';
			if (isHeader)
			{
				name = name.Substring(1);
			}
			TextSprite row = new TextSprite(name, isHeader ? 16f : 14f, new Vector2(5f, (float)((i - 1) * 17)), new Vector2(402f, 17f), isHeader ? 0.97f : 0.98f, true, Color.White, false);
			this.scrollBar.Track.AddSprite(row);
			row.BackgroundColour = Color.Black;
			if (isHeader)
			{
				row.TextColour = Color.YellowGreen;
				row.TextAlignment = HorizontalAnchor.Centre;
			}
			else
			{
				string bindingName = name;
				// The handlers capture these per-row copies because the single shared i would hold
				// its final value by the time a row is clicked.
				int bindingIndex = i;
				row.BorderWidth = 2;
				row.BorderColour = Color.LightGray;
				row.hasAnimations = true;
				row.Reset += delegate(object sender, EventArgs e)
				{
					row.BackgroundColour = Color.Gray;
					row.TextColour = Color.Black;
					row.RefreshTexture();
				};
				row.Updated += delegate(object sender, EventArgs e)
				{
					row.BackgroundColour = Color.Black;
					row.TextColour = Color.White;
					row.RefreshTexture();
				};
				EventHandler keyHandler = delegate(object sender, EventArgs e)
				{
					// KeyPromptScreen passes the pressed key as sender, so it is cast back to Keys
					// here.
					KeyBindings.Bind((Bindings)bindingIndex, (Keys)sender);
				};
				row.Completed += delegate(object sender, EventArgs e)
				{
					ScoreListComponent prompt = new KeyPromptScreen(keyHandler, Module1.rz<string>(198725174) + bindingName);
					prompt.Dismissed += new EventHandler(this.OnPromptClosed);
					GameHost.ShowDialog(prompt);
				};
				row.TextAlignment = HorizontalAnchor.LeftFixed;
				TextSprite keyLabel = new TextSprite(KeyBindings.GetBindingKeyName((Bindings)i), 12f, new Vector2(305f, (float)((i - 1) * 17 + 2)), new Vector2(100f, 15f), 1f, true, Color.Gold, false);
				keyLabel.BackgroundColour = new Color(0, 0, 0, 160);
				keyLabel.BorderWidth = 2;
				keyLabel.BorderColour = Color.LightGray;
				keyLabel.TextAlignment = HorizontalAnchor.Centre;
				this.scrollBar.Track.AddSprite(keyLabel);
			}
		}
		// For example, ten bfs entries give nine rows and a content height of 9 * 17 = 153.
		this.scrollBar.SetContentSize(new Vector2(510f, (float)((i - 1) * 17)));
	}

	internal void FadeIn()
	{
		this.scrollBar.Track.Alpha = 1f;
		this.scrollBar.RefreshTrack();
	}

	internal void UpdatePanel()
	{
		this.scrollBar.Update();
	}

	internal void DisposePanel()
	{
		this.scrollBar.Dispose();
	}

	private void OnPromptClosed(object sender, EventArgs e)
	{
		this.BuildItems();
	}

	/// <summary>
	/// Field initialisers run before the constructor body, so the scroll bar exists when the
	/// constructor calls BuildItems.
	/// </summary>
	private ScrollBar scrollBar = new ScrollBar(new Rectangle(115, 240, 420, 200), Vector2.Zero, false);
}
