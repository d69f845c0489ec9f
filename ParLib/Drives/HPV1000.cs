namespace ParLib.Drives
{
    /// <summary>
    /// Reports IsIxbeza as true, which marks it as a drive detected over the MemoBus version read.
    /// </summary>
    public class HPV1000 : Drive
    {
        public override bool IsIxbeza
        {
            get
            {
                return true;
            }
        }
    }
}
