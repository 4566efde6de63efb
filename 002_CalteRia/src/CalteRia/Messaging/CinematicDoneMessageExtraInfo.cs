namespace CalteRia.Messaging
{
    /// <summary>
    /// Payload of MessageType.CinematicDone: the content path of the cinematic that has just
    /// finished playing.
    /// </summary>
    public class CinematicDoneMessageExtraInfo : MessageExtraInfo
    {
        public string CinematicPath = "";

        public CinematicDoneMessageExtraInfo(string cinematicPath)
        {
            CinematicPath = cinematicPath ?? "";
        }
    }
}
