namespace MathWorld
{
    /// <summary>
    /// Kind of land dress, the server's "dress_type" number; the dress table's type text is the name.
    /// </summary>
    public enum LandDressType
    {
        Roof = 1,
        House = 2,
        Decorate = 3,
    }
}
