using System.Windows.Forms;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>A label showing a main line and an optional second line.</summary>
    public class LabelBox : Label
    {
        public void SetText(string main, string detail)
        {
            Text = string.IsNullOrEmpty(detail) ? main : main + "\n" + detail;
            Visible = true;
        }
    }
}
