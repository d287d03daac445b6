// Stand-in for TextMeshPro: only the members this project uses, with no rendering.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// Unlike TextMeshPro, assigning this skips clamping and onValueChanged.
        /// </summary>
        public int value;

        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }
        }
    }
}
