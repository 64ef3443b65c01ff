/// <summary>
/// Lists the chat channels whose names start with a given prefix as clickable rows inside a scroll
/// bar, with a text box above them that filters the rows as you type. PopulateChannels builds two
/// TextSprites per channel: a coloured name row with Lifetime 1 and a detail row with Lifetime 2.
/// Both carry the channel name in Tag, and the filter handler relies on that pairing to move each
/// detail row along with its name row. Clicking a name row joins or leaves the channel through
/// ChatComponent and recolours the row.
/// </summary>
internal class LobbyScreen : ScoreListComponent {
    private TextBox2 filterBox;
    private Microsoft.Xna.Framework.Graphics.Color joinedColour = new Microsoft.Xna.Framework.Graphics.Color(154, 205, 50);
    private Microsoft.Xna.Framework.Graphics.Color availableColour = new Microsoft.Xna.Framework.Graphics.Color(255, 165, 0);
    private static int leftMargin = 65;
    private readonly ScrollBar scrollBar = new ScrollBar(new Microsoft.Xna.Framework.Rectangle(0, 60, 550, 321), Microsoft.Xna.Framework.Vector2.Zero, false);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal LobbyScreen() : base(Module1.ry<string>(-673501883), true) {
        this.nextY = 400f;
        this.scrollBar.Track.ApplyClipOffset = true;
        this.AddButtonCore(Module1.ry<string>(-976312421), Microsoft.Xna.Framework.Graphics.Color.Gray, null, true);
    }

    public override void Update() {
        this.scrollBar.Update();
        base.Update();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal override void FadeInEntries() {
        TextSprite label = new TextSprite(Module1.rw<string>(2142299356), 15f, new Microsoft.Xna.Framework.Vector2(leftMargin + 30, 35f), 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        entries.Add(label);
        this.filterBox = new TextBox2("", 15, new Microsoft.Xna.Framework.Vector2(leftMargin + 80, 35f), 100f, 0.94f);
        // On each change, if the box is empty, every name row and its detail row are restacked in
        // list order; then, if changed is true, only the rows whose channel name contains the text
        // are restacked.
        this.filterBox.OnChange += (box, changed) => {
            if (this.filterBox.Text.Length == 0) {
                Microsoft.Xna.Framework.Vector2 vector = new Microsoft.Xna.Framework.Vector2((float)(leftMargin + 30), 0f);
                // Only tagged sprites are channel rows; the name row (Lifetime 1) drives placement
                // and its detail row is found by the same Tag with Lifetime 2.
                foreach (AnimatedSprite2 item in this.scrollBar.Track.Sprites) {
                    if (item.Tag != null) {
                        if (item.Lifetime == 1) {
                            item.FadeOut(600);
                            item.MoveToWithEasing(vector, 300, FadeDirection.In);
                            item.FadeIn(600);
                            AnimatedSprite2 detail = this.scrollBar.Track.Sprites.Find((sprite) => {
                                return sprite.Tag.Equals(item.Tag) && sprite.Lifetime == 2;
                            });
                            detail.FadeOut(600);
                            detail.MoveToWithEasing(new Microsoft.Xna.Framework.Vector2(vector.X + 100f, vector.Y), 300, FadeDirection.In);
                            detail.FadeIn(600);
                            // Rows are 17 pixels apart, so the fourth name row lands at y 51, with
                            // its detail row 100 pixels to the right.
                            vector.Y += 17f;
                        }
                    }
                }
            }
            // An empty filter also reaches this block when changed is set, and since every string
            // contains the empty string, all rows are restacked again with 300 ms fades.
            if (changed) {
                Microsoft.Xna.Framework.Vector2 vector2 = new Microsoft.Xna.Framework.Vector2((float)(leftMargin + 30), 0f);
                foreach (AnimatedSprite2 item in this.scrollBar.Track.Sprites) {
                    if (item.Tag != null) {
                        // Contains is ordinal and case-sensitive, so the filter "abc" matches a
                        // name containing "xabc" but not "ABC".
                        if (item.Tag.ToString().Contains(this.filterBox.Text)) {
                            if (item.Lifetime == 1) {
                                // The highlight is cleared first so that a row lit by its Reset
                                // handler is drawn plain while it moves.
                                this.ClearHighlight(item);
                                item.FadeOut(300);
                                item.MoveToWithEasing(vector2, 300, FadeDirection.In);
                                item.FadeIn(300);
                                AnimatedSprite2 detail = this.scrollBar.Track.Sprites.Find((sprite) => {
                                    return sprite.Tag.Equals(item.Tag) && sprite.Lifetime == 2;
                                });
                                detail.FadeOut(300);
                                detail.MoveToWithEasing(new Microsoft.Xna.Framework.Vector2(vector2.X + 100f, vector2.Y), 300, FadeDirection.In);
                                detail.FadeIn(300);
                                vector2.Y += 17f;
                            }
                        }
                        else {
                            // Non-matching sprites of either kind are faded out where they stand;
                            // they are not moved.
                            this.ClearHighlight(item);
                            item.FadeOut(300);
                        }
                        // Runs once per tagged sprite, so the last call sets the height to 17
                        // times the number of matching name rows; for example, 3 matches give 51.
                        this.scrollBar.SetContentSize(new Microsoft.Xna.Framework.Vector2(160f, vector2.Y));
                    }
                }
            }
        }
;
        // Only the label and the text box sprites go into entries; the channel rows live in the
        // scroll bar's track.
        entries.AddRange(this.filterBox.Sprites);
        this.PopulateChannels();
        this.filterBox.SetActive(true);
        base.FadeInEntries();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PopulateChannels() {
        Microsoft.Xna.Framework.Vector2 vector = new Microsoft.Xna.Framework.Vector2((float)(leftMargin + 30), 0f);
        foreach (ChatChannel channel in ChatComponent.Channels) {
            // Channels without this prefix get no row and take no vertical space.
            if (channel.Name.StartsWith(Module1.rw<string>(-352455064))) {
                // The detail text combines the topic, or a fallback when the topic is null or
                // empty, with the user count.
                string text = string.Format(Module1.rw<string>(-1220803789), string.IsNullOrEmpty(channel.Topic) ? Module1.sa<string>(-2052522307) : channel.Topic, channel.UserCount);
                // Joined channels start YellowGreen and the others Orange, the same colours that
                // OnChannelClicked fades to when the join state changes.
                TextSprite titleRow = new TextSprite(channel.Name, 12f, vector, 0.95f, true, channel.IsJoined ? Microsoft.Xna.Framework.Graphics.Color.YellowGreen : Microsoft.Xna.Framework.Graphics.Color.Orange);
                titleRow.hasAnimations = true;
                titleRow.Completed += this.OnChannelClicked;
                titleRow.isActive = true;
                titleRow.TextBounds = new Microsoft.Xna.Framework.Vector2(445f, 15f);
                titleRow.BorderColour = Microsoft.Xna.Framework.Graphics.Color.Black;
                titleRow.BorderWidth = 2;
                titleRow.HighlightColour = Microsoft.Xna.Framework.Graphics.Color.White;
                titleRow.TextAlignment = HorizontalAnchor.LeftFixed;
                titleRow.Tag = channel.Name;
                // Lifetime marks the row kind here: 1 for the name row and 2 for its detail row.
                // The filter handler's Find calls depend on these values and on Tag holding the
                // channel name.
                titleRow.Lifetime = 1;
                TextSprite detailRow = new TextSprite(text, 12f, new Microsoft.Xna.Framework.Vector2(vector.X + 100f, vector.Y), 0.99f, true, Microsoft.Xna.Framework.Graphics.Color.White);
                detailRow.TextBounds = new Microsoft.Xna.Framework.Vector2(345f, 15f);
                detailRow.TextAlignment = HorizontalAnchor.LeftFixed;
                detailRow.Tag = channel.Name;
                detailRow.Lifetime = 2;
                // Reset turns the highlight on and Updated turns it off, but only once the row has
                // finished animating and is fully opaque. Both textures are redrawn so that the
                // pair changes together.
                titleRow.Reset += (sender, args) => {
                    if (titleRow.isFinishedFlag && titleRow.Opacity == 1f) {
                        titleRow.Highlighted = true;
                        titleRow.RefreshTexture();
                        detailRow.RefreshTexture();
                    }
                }
;
                titleRow.Updated += (sender, args) => {
                    if (titleRow.isFinishedFlag && titleRow.Opacity == 1f) {
                        titleRow.Highlighted = false;
                        titleRow.RefreshTexture();
                        detailRow.RefreshTexture();
                    }
                }
;
                vector.Y += 17f;
                this.scrollBar.Track.AddSprite(titleRow);
                this.scrollBar.Track.AddSprite(detailRow);
            }
        }
        // The content height is 17 pixels per listed channel, so 5 channels give 85; the width
        // stays 160.
        this.scrollBar.SetContentSize(new Microsoft.Xna.Framework.Vector2(160f, vector.Y));
    }

    internal override void ResetLayer() {
        base.ResetLayer();
        this.scrollBar.RefreshTrack();
    }

    private void ClearHighlight(AnimatedSprite2 sprite) {
        // Every sprite this class adds to the track is a TextSprite, so the cast matches what
        // PopulateChannels builds.
        TextSprite textSprite = sprite as TextSprite;
        textSprite.Highlighted = false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnChannelClicked(object sender, System.EventArgs args) {
        TextSprite clickedItem = sender as TextSprite;
        // The clicked row's Tag holds the channel name, which is matched by exact equality against
        // ChatComponent.Channels.
        ChatChannel channel = ChatComponent.Channels.Find((candidate) => {
            return candidate.Name == clickedItem.Tag.ToString();
        });
        // A left click joins an unjoined channel or, on a joined one, only shows a message; a
        // right click leaves a joined channel.
        if (InputManager.ClickedButton == System.Windows.Forms.MouseButtons.Left && !channel.IsJoined) {
            ChatChannel newChannel = null;
            try {
                newChannel = ChatComponent.GetOrCreateChannel(clickedItem.Tag.ToString(), false, true);
                // A null result returns early, skipping the directory add, the notification and
                // the final Update.
                if (newChannel == null) {
                    return;
                }
                ChatComponent.ChannelDirectory.Add(newChannel);
                NotificationManager.ShowMessage(string.Format(Module1.rw<string>(2078962369), newChannel.Name), 1500);
                clickedItem.FadeColourTo(Microsoft.Xna.Framework.Graphics.Color.YellowGreen, 300);
            }
            catch {
                // A message is shown only if the failure came after the channel was obtained; an
                // exception from GetOrCreateChannel itself leaves newChannel null and is
                // swallowed.
                if (newChannel != null) {
                    NotificationManager.ShowMessage(string.Format(Module1.rz<string>(-772364787), newChannel.Name), 1500);
                }
            }
        }
        else if (InputManager.ClickedButton == System.Windows.Forms.MouseButtons.Left && channel.IsJoined) {
            NotificationManager.ShowMessage(Module1.rz<string>(868710668), 1500);
        }
        else if (InputManager.ClickedButton == System.Windows.Forms.MouseButtons.Right) {
            if (!channel.IsJoined) {
                return;
            }
            ChatComponent.RemoveChannel(channel, false);
            NotificationManager.ShowMessage(string.Format(Module1.sa<string>(-1007867876), channel.Name), 1500);
            clickedItem.FadeColourTo(Microsoft.Xna.Framework.Graphics.Color.Orange, 300);
        }
        // Paths that reach this line call Update, which updates the scroll bar and then the base
        // screen.
        this.Update();
    }

    protected override void Dispose(bool disposing) {
        this.scrollBar.Dispose();
        base.Dispose(disposing);
    }
}
