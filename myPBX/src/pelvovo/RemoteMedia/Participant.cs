namespace pelvovo.RemoteMedia
{
    /// <summary>
    /// A sender in a collaboration conference, as the collaboration library lists it.
    /// </summary>
    public class Participant
    {
        public Participant(string senderName, int senderId, int conference)
        {
            SenderName = senderName;
            SenderId = senderId;
            Conference = conference;
        }

        public int SenderId { get; set; }
        public int Conference { get; set; }
        public string SenderName { get; set; }
        public bool Control { get; set; }
        public bool selected { get; set; }
    }
}
