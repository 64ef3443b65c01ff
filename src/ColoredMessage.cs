/// <summary>
/// Holds one chat message's text, sender name and display colour, optionally tied to a UserPanel;
/// the three-argument constructor leaves Channel null.
/// </summary>
internal class ColoredMessage {
    internal Microsoft.Xna.Framework.Graphics.Color Tint;
    internal string Body;
    internal string Author;
    internal UserPanel Channel;

    internal ColoredMessage(UserPanel channel, string author, string body, Microsoft.Xna.Framework.Graphics.Color tint) {
        Channel = channel;
        this.Author = author;
        this.Body = body;
        this.Tint = tint;
    }

    internal ColoredMessage(string author, string body, Microsoft.Xna.Framework.Graphics.Color tint) {
        this.Author = author;
        this.Body = body;
        this.Tint = tint;
    }
}
