// Stand-in for Unity's UI (not the real engine): the texts that the puzzle scripts read and write.
namespace UnityEngine.UI;

public class Text : Component
{
    public string text = "New Text";
}

public class InputField : Component
{
    public string text = string.Empty;
}
