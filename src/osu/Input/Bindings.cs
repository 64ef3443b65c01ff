namespace osu.Input
{
    /// <summary>
    /// The actions a key can be bound to. The members ending in Section are the headings of the
    /// key bindings list; KeyBindings.bfs holds a name for every value in this order.
    /// </summary>
    internal enum Bindings
    {
        None,

        InGameSection,
        Pause,
        Skip,
        ToggleScoreboard,
        ToggleChat,
        ToggleExtendedChat,
        IncreaseAudioOffset,
        DecreaseAudioOffset,
        VolumeIncrease,
        VolumeDecrease,

        StandardSection,
        OsuLeft,
        OsuRight,

        TaikoSection,
        TaikoInnerLeft,
        TaikoInnerRight,
        TaikoOuterLeft,
        TaikoOuterRight,

        FruitsSection,
        FruitsLeft,
        FruitsRight,
        FruitsDash,

        KeysSection,
        KeySpecial,
        Key1,
        Key2,
        Key3,
        Key4,
        Key5,
        Key6,
        Key7,
        Key8,
        Key9,

        ModSelectSection,
        Easy,
        NoFail,
        HalfTime,
        HardRock,
        SuddenDeath,
        DoubleTime,
        Hidden,
        Flashlight,
        Relax,
        Autopilot,
        SpunOut,
        Auto,
        NoVideo,

        EditorSection,
        SelectTool,
        NormalTool,
        SliderTool,
        SpinnerTool,
        NewComboToggle,
        WhistleToggle,
        FinishToggle,
        ClapToggle,
        GridSnapToggle,
        DistSnapToggle,
        NoteLockToggle,
        NudgeLeft,
        NudgeRight
    }
}
