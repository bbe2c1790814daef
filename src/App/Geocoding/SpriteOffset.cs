namespace App.Geocoding
{
    /// <summary>
    /// Position of a packed bitmap within a sprite sheet
    /// </summary>
    struct SpriteOffset
    {
        public string Name;
        public int X;
        public int Y;

        public SpriteOffset(string name, int x, int y)
        {
            Name = name;
            X = x;
            Y = y;
        }
    }
}
