/*
 * On start, rewraps the attached TextMesh's text through Format with a limit of 40.
 */
using UnityEngine;

namespace DraviDex{ 
	public class TextMeshFormatter : MonoBehaviour {
        TextMesh txt;

        void Start() {
            txt = GetComponent<TextMesh>();
            txt.text = Format(txt.text, 40);
        }

        /// <summary>
        /// A newline is inserted before every line_limit-th character, ignoring spaces and existing
        /// newlines; with 40, each line holds 39 characters.
        /// </summary>
        public string Format(string s, int line_limit) {
            int previous_limit = 0;

            for (int i= 0; i < s.Length; i++ )
            {
                previous_limit++;
                if (previous_limit >= line_limit)
                {
                    s = s.Insert(i, "\n");
                    previous_limit = 0;
                }

            }
                return s;
        }
	}
}
