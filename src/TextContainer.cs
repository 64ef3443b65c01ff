using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;

/// <summary>
/// A panel of wrapped text on a dark background. Its content is the text given, or, when that is
/// a web address, the text found there. Activated is raised on the frame after the content is
/// ready, so a panel made see-through can fade in then.
/// </summary>
internal class TextContainer : TextSprite
{
    internal event VoidDelegate Activated;

    internal TextContainer(string content, Vector2 position, Vector2 size, float depth, Color colour)
        : base("", 12, position, size, depth, true, colour, false)
    {
        BackgroundColour = new Color(0, 0, 0, 180);
        Multiline = true;

        Uri address;
        if (Uri.TryCreate(content, UriKind.Absolute, out address) && (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps))
        {
            StringNetRequest request = new StringNetRequest(content);
            request.onFinish += delegate (string result, Exception error)
            {
                GameHost.Scheduler.Add(delegate { Show(error == null ? result : error.Message); });
            };
            NetManager.AddRequest(request);
        }
        else
        {
            GameHost.Scheduler.Add(delegate { Show(content); }, true);
        }
    }

    private void Show(string text)
    {
        Text = text;
        // Laid out now: a panel whose box is still empty is not drawn, and so never laid out,
        // where that box touches the screen's top or left edge.
        GetInitialOffset();
        if (Activated != null)
        {
            Activated();
        }
    }
}
