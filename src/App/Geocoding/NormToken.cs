namespace App.Geocoding
{
    /// <summary>
    /// A piece of text handed to a normalization provider.
    /// </summary>
    internal class NormToken
    {
        public readonly string Text;

        public NormToken(string text)
        {
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
