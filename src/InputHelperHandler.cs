/// <summary>
/// The input helper: registered while the setting is on, it leaves the handler list once the
/// setting is turned off.
/// </summary>
internal class InputHelperHandler : InputHandler
{
    internal override void Update()
    {
        if (!ConfigManager.InputHelper)
            InputState.Handlers.Remove(this);
    }
}
