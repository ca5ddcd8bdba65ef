namespace Briteria.UserInterface.UserControls
{

    public class UIMessages
    {
        /// <summary>
        /// Holds the image as raw bytes. Only the byte[] constructor fills it, and the string
        /// constructor leaves it null.
        /// </summary>
        public byte[] IBytesImg;
        public string Image;
        public string Sender;
        public string Object;
        public int MessageId;
        public string DateTime;
        public string Category;
        public string Ride;
        public bool Show;
        /// <summary>
        /// Both constructors overwrite this with their argument, so the true default never survives
        /// construction.
        /// </summary>
        public bool AreThereAnyMsgNotRead = true;

        /// <summary>
        /// Messsages for forum notifications, Direct Messages
        /// </summary>
        /// <param name="Image">This is the User Image</param>
        /// <param name="Sender">This is the Sender Order number</param>
        /// <param name="Object">This is the Object of the Messages</param>
        /// <param name="MessageId">This is the Messages Id</param>
        /// <param name="DateTime">This is the Date and Time tag</param>
        /// <param name="AreThereAnyMsgNotRead">This is the Flag bool to see if there are any </param>
        /// new Messages
        /// <param name="ForumCategory">Strict to Forum Messages, this is the Category of forum</param>
        /// <param name="ForumRide">Strict to Forum Messages, this is the Ride of forum</param>
        public UIMessages(string Image, string Sender, string Object, int MessageId, string DateTime,
            bool AreThereAnyMsgNotRead, string ForumCategory = null, string ForumRide = null)
        {
            // Exactly one image form is set: here the string, with IBytesImg null.
            this.Image = Image;
            this.IBytesImg = null;
            this.Sender = Sender;
            this.Object = Object;
            this.MessageId = MessageId;
            this.DateTime = DateTime;
            this.AreThereAnyMsgNotRead = AreThereAnyMsgNotRead;
            // For non-forum messages Category and Ride stay null unless passed.
            this.Category = ForumCategory;
            this.Ride = ForumRide;
            // Every new message starts visible.
            Show = true;
        }

        /// <summary>
        /// Messsages for forum notifications, Direct Messages
        /// </summary>
        /// <param name="Image">This is the User Image</param>
        /// <param name="Sender">This is the Sender Order number</param>
        /// <param name="Object">This is the Object of the Messages</param>
        /// <param name="MessageId">This is the Messages Id</param>
        /// <param name="DateTime">This is the Date and Time tag</param>
        /// <param name="AreThereAnyMsgNotRead">This is the Flag bool to see if there are any </param>
        /// new Messages
        /// <param name="ForumCategory">Strict to Forum Messages, this is the Category of forum</param>
        /// <param name="ForumRide">Strict to Forum Messages, this is the Ride of forum</param>
        public UIMessages(byte[] Image, string Sender, string Object, int MessageId, string DateTime,
            bool AreThereAnyMsgNotRead, string ForumCategory = null, string ForumRide = null)
        {
            // Image becomes the empty string, not null, so code reading it gets no
            // NullReferenceException. The bytes carry the picture instead.
            this.Image = string.Empty;
            this.IBytesImg = Image;
            this.Sender = Sender;
            this.Object = Object;
            this.MessageId = MessageId;
            this.DateTime = DateTime;
            this.AreThereAnyMsgNotRead = AreThereAnyMsgNotRead;
            this.Category = ForumCategory;
            this.Ride = ForumRide;
            Show = true;
        }
    }
}
