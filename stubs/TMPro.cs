// A plain stand-in for TextMesh Pro's UI text: setting the text prints it to the console, which
// stands for the screen.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        private string shown;

        public float fontSize;

        public string text
        {
            get => shown;
            set
            {
                shown = value;
                System.Console.WriteLine(value);
            }
        }
    }
}
