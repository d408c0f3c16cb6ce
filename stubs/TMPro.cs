// Stand-in for TextMeshPro (TMPro), which can't be had here: a text and an input field, no rendering.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public float alpha = 1f;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
        public bool isFocused { get; private set; }

        public void Select() => isFocused = true;

        public void ActivateInputField() => isFocused = true;
    }
}
