namespace AlviZo.Code
{
    /// <summary>
    /// jqGrid paging state: the page asked for and its size and sort, and the totals the query sets.
    /// </summary>
    public class Pagination
    {
        /// <summary>rows per page</summary>
        public int rows { get; set; }
        /// <summary>page number, from 1</summary>
        public int page { get; set; }
        /// <summary>sort column</summary>
        public string sidx { get; set; }
        /// <summary>sort order, asc or desc</summary>
        public string sord { get; set; }
        /// <summary>rows in the whole result</summary>
        public int records { get; set; }
        /// <summary>pages in the whole result</summary>
        public int total
        {
            get { return rows > 0 && records > 0 ? (records + rows - 1) / rows : 0; }
        }
    }
}
