using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// The cursor position and held buttons at a time (in milliseconds of the song).
    /// Wire format: buttonState (byte), mouseX, mouseY (Single), time (Int32).
    /// </summary>
    internal class bReplayFrame : bSerializable
    {
        internal int time;
        internal float mouseX;
        internal float mouseY;
        internal pButtonState buttonState;

        internal bReplayFrame(int time, float mouseX, float mouseY, pButtonState buttonState)
        {
            this.time = time;
            this.mouseX = mouseX;
            this.mouseY = mouseY;
            this.buttonState = buttonState;
        }

        private bReplayFrame()
        {
        }

        /// <summary>
        /// True while either left input is held.
        /// </summary>
        internal bool mouseLeft
        {
            get { return (buttonState & (pButtonState.Left1 | pButtonState.Left2)) != 0; }
        }

        internal void SetButtonStates(pButtonState state)
        {
            buttonState = state;
        }

        public void ReadFromStream(SerializationReader sr)
        {
            buttonState = (pButtonState)sr.ReadByte();
            mouseX = sr.ReadSingle();
            mouseY = sr.ReadSingle();
            time = sr.ReadInt32();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write((byte)buttonState);
            sw.Write(mouseX);
            sw.Write(mouseY);
            sw.Write(time);
        }
    }
}
