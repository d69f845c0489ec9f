namespace ParLib.Drives
{
    /// <summary>
    /// Reports IsIxbeza as true, like HPV1000.
    /// </summary>
    public class M1000 : Drive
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
