namespace ParLib.Workers
{   /// <summary>
    /// Enumeration of the Memobus Upload States.
    /// </summary>
    public enum MemoBusUploadState
    {
        /// <summary>
        /// Move to the next item in the initialization Queue.
        /// </summary>
        SENDNEXT    = 0     ,
        /// <summary>
        /// Write the changes accumulated to ROM
        /// </summary>
        WRITEROM            ,
        /// <summary>
        /// Stop the upload process.
        /// </summary>
        STOP                ,
        /// <summary>
        /// Start the upload process.
        /// </summary>
        STARTUPLOAD         ,
        /// <summary>
        /// Upload using the Special Parameter process.
        /// </summary>
        UPLOADSPECIAL       ,        
        /// <summary>
        /// Finished with the upload process.
        /// </summary>
        DONE                ,      
    }
}
