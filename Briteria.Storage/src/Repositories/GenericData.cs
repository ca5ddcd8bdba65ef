namespace Briteria.Storage.Repositories
{
    // A row of a linked-to query (ActivityQueryLinkedTo): its columns read as C0..C4.
    public class GenericData : Java.Lang.Object
    {
        public string C0 { get; set; }
        public string C1 { get; set; }
        public string C2 { get; set; }
        public string C3 { get; set; }
        public string C4 { get; set; }
        /// <summary>
        /// Builds a new array on every read, in column order C0 to C4.
        /// </summary>
        public object[] Values => new object[] { C0, C1, C2, C3, C4 };
    }
}
