/*
 * Plain holder for an object's Id, its Name and its ParentId, all strings with no validation.
 */
namespace torsatra.Common.Model
{
    public class SCCMObject
    {
        private string m_ID;

        /// <summary>
        /// 對象主鍵
        /// </summary>
        public string Id
        {
            get
            {
                return this.m_ID;
            }
            set
            {
                this.m_ID = value;
            }
        }

        private string m_Name;

        /// <summary>
        /// 對象名稱
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }

        /// <summary>
        /// Holds another object's Id, per its comment. Nothing checks that such an object exists or
        /// that the value differs from this object's own Id.
        /// </summary>
        private string m_ParentID;

        /// <summary>
        /// 父級對象主鍵
        /// </summary>
        public string ParentId
        {
            get
            {
                return this.m_ParentID;
            }
            set
            {
                this.m_ParentID = value;
            }
        }
    }
}
