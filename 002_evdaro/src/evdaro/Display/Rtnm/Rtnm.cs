namespace evdaro.Display.Rtnm
{
    /// <summary>
    /// An RTNM text display on a communication port. Each command is one framed line: "B" with the brightness
    /// 0..99, "L" with the display list number, "C" to clear, "T" with a text line.
    /// </summary>
    public class Rtnm
    {
        public Rtnm(Communication.Communication port)
        {
            Port = port;
        }

        public Communication.Communication Port { get; private set; }

        public void ChangeBrightness(int value)
        {
            Port.SendEncapsulated("B" + value.ToString("00"));
        }

        public void ChangeList(int list)
        {
            Port.SendEncapsulated("L" + list);
        }

        public void Clear()
        {
            Port.SendEncapsulated("C");
        }

        public void SendLines(string[] lines)
        {
            foreach (var line in lines ?? new string[0])
            {
                Port.SendEncapsulated("T" + line);
            }
        }
    }
}
