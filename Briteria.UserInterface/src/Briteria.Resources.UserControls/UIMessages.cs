using rides.protocol.serializezables;

namespace Briteria.Resources.UserControls
{
    /// <summary>
    /// One message row for the UI; each constructor fills only one image form, either the Image
    /// string or the IBytesImg bytes.
    /// </summary>
    public class UIMessages
    {
        public byte[] IBytesImg;
        public string Image;
        public string Sender;
        public string Object;
        public int MessageId;
        public string DateTime;

        //CATEGORIA Y RUTA A LA QUE PERTENECE EL MENSAJE   
        public string Category;
        public string Ride;


        //MENSAJES SIN LEER
        public bool AreThereAnyMsgNotRead = true;
        public bool Show;


        public UIMessages(string Image, string Sender, string Object, int MessageId, string DateTime,
            bool AreThereAnyMsgNotRead, string ForumCategory = null, string ForumRide = null)
        {
            this.Image = Image;
            // String overload clears the bytes so only Image carries the picture.
            IBytesImg = null;

            this.Sender = Sender;
            this.Object = Object;
            this.MessageId = MessageId;
            this.DateTime = DateTime;

            this.AreThereAnyMsgNotRead = AreThereAnyMsgNotRead;

            Category = ForumCategory;
            Ride = ForumRide;
            // Every new message starts visible.
            Show = true;
        }

        public UIMessages(byte[] Image, string Sender, string Object, int MessageId, string DateTime,
            bool AreThereAnyMsgNotRead,string ForumCategory = null, string ForumRide = null)
        {
            // Byte overload sets Image empty, not null, so string readers safely see no image.
            this.Image = string.Empty;
            IBytesImg = Image;

            this.Sender = Sender;
            this.Object = Object;
            this.MessageId = MessageId;
            this.DateTime = DateTime;

            this.AreThereAnyMsgNotRead = AreThereAnyMsgNotRead;

            Category = ForumCategory;
            Ride = ForumRide;
            Show = true;
        }
    }
}
