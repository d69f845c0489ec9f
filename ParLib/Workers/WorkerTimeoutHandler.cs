namespace ParLib.Workers
{
    /// <summary>
    /// Worker timeout handler.
    /// </summary>
    /// <param name="sender">The object the event came from.</param>
    /// <param name="e">the event args being passed.</param>
    public delegate void WorkerTimeoutHandler(object sender, WorkerTimeoutEventArgs e);
}
