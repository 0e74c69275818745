namespace WebSocketLibrary
{
    /// <summary>
    /// One text command in the TimerModuleController send queue: its transaction id, the command
    /// text, the ASCII bytes that go on the wire, and whether a reply is awaited.
    /// </summary>
    public class TMSendMessage
    {
        public int nTrID;
        public string strCommandString;
        public byte[] bySendBuffer;
        public bool bAnswerExpected;
    }
}
