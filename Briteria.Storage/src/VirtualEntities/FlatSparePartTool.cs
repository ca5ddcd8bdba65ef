namespace Briteria.Storage.VirtualEntities
{
    /// <summary>
    /// Strutura per la gestione dei ricambi legati ad attrezzi e ad attività (est da Activity_SparePart e Activity_Tool)
    /// </summary>
    public class FlatSparePartTool
    {
        public int SparePartId { get; set; }
        public string SP_TabRef { get; set; }
        /// <summary>
        /// Second value carried by a barcode SP tag. Together with SparePartId and ToolId it forms
        /// the key of the SparePart_Tool index.
        /// </summary>
        public string SP_NumInTab { get; set; }
        public int ToolId { get; set; }

        //info da spare part
        public string SP_ProductCode { get; set; }
        public string Description { get; set; }

        //info da attach (in priorità il locale, se non c'è Local e Remote a false prendo la variabile Local e Remote
        public string FileName { get; set; }
        public string FullFilePath { get; set; }
        public bool FileLocalAvailable { get; set; }
        public bool FileRemoteAvailable { get; set; }
        //info da FileData
        public int FileDataId { get; set; }
        public string Um { get; set; }

    }
}
