/*
 * Plain data object for transfer progress that FTPClient and SFTPClient fill and pass to an
 * FTPEventHandler; FTPClient sets Offset and Progress to the same running byte count.
 */
using System;

namespace torsatra.Common.Util
{
    public class FTPEvent
    {
        private String name;
        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private long progress;
        public long Progress
        {
            get { return this.progress; }
            set { this.progress = value; }
        }

        private String e;
        /// <summary>
        /// FTPClient sets this to "Up" or "Down"; SFTPClient sets it to the transfer message.
        /// </summary>
        public String Event
        {
            get { return e; }
            set { e = value; }
        }

        private long size;
        public long Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        private long offset;
        public long Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }
    }
}
