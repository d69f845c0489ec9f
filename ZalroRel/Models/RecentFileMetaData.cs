/*
 * Holds a recent file's name, full path and timestamp.
 */
using System;

namespace ZalroRel.Models
{
    public class RecentFileMetaData
    {
        public string FileName { get; set; }
        public string FullPath { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
