namespace Briteria.Storage.Repositories
{
    // A row of a linked-to query (ActivityQueryLinkedTo): its columns read as C0..C4.
    public class GenericData
    {
        public string C0 { get; set; }
        public string C1 { get; set; }
        public string C2 { get; set; }
        public string C3 { get; set; }
        public string C4 { get; set; }
    }
}
