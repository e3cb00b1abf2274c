/*
 * Plain serializable record with a decimal Rid, an optional Inst and Reloader, creation, end and
 * release dates, and the strings Src, SrcCols, version and Legal, each behind a trivial property.
 * No member reads another, so every value is only what callers assign.
 */
namespace torsatra.Common.DTO
{
    using System;

    [Serializable]
    public class TechnopediaVersion
    {
        #region Base Field
        /// <summary>
        /// Rid starts at -1 rather than 0, while every nullable field starts as null, so an
        /// unassigned instance carries -1 and nulls.
        /// </summary>
        private decimal _rid = -1;
        private decimal? _inst = null;
        private System.DateTime? _createDate = null;        
        private System.DateTime? _endDate = null;
        /// <summary>
        /// relDate sits with the base fields but is exposed as RelDate among the extended ones.
        /// </summary>
        private System.DateTime? relDate = null;
        #endregion
        #region Base Field
        public decimal Rid
        {
            set { _rid = value; }
            get { return _rid; }
        }
        public decimal? Inst
        {
            set { _inst = value; }
            get { return _inst; }
        }
        public DateTime? CreateDate
        {
            set { _createDate = value; }
            get { return _createDate; }
        }
        public DateTime? EndDate
        {
            set { _endDate = value; }
            get { return _endDate; }
        }

        #endregion Base Field
        #region extended Field
        private string _src;
        public string Src
        {
            set { _src = value; }
            get { return _src; }
        }
        private string _srcCols;
        public string SrcCols
        {
            set { _srcCols = value; }
            get { return _srcCols; }
        }
        private string _version;
        public string version
        {
            set { _version = value; }
            get { return _version; }
        }

        private decimal? reLoader;
        public decimal? Reloader
        {
            get { return reLoader; }
            set { reLoader = value; }
        }
        public DateTime? RelDate
        {
            get { return relDate; }
            set { relDate = value; }
        }
        private string legal;
        public string Legal
        {
            get { return legal; }
            set { legal = value; }
        }
        #endregion extended Field
    }
}
