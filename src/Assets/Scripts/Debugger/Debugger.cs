/*
 * Gathers Unity log messages into one text block, newest first, and draws it in an on-screen text
 * area that Ctrl plus backquote shows or hides.
 */
using UnityEngine;

namespace DebugStuff {
    public class Debugger : MonoBehaviour
    {
        /// <summary>
        /// Static, so every Debugger instance adds to and shows the same text.
        /// </summary>
        private static string myLog = "";
        private string output;
        private string stack;
        private bool display;
     

     
        void OnEnable()
        {
            Application.logMessageReceived += Log;
        }
     
        void OnDisable()
        {
            Application.logMessageReceived -= Log;
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.BackQuote)) {
                if (Input.GetKey(KeyCode.LeftControl)) {
                    display = !display;
                }
            }
        }
     
        public void Log(string logString, string stackTrace, LogType type)
        {
            output = logString;
            stack = stackTrace;
            myLog = output + "\n" + myLog;
            
            // Past 5000 characters the text is cut to its first 4000, which drops the oldest
            // entries because new ones are prepended.
            if (myLog.Length > 5000)
            {
                myLog = myLog.Substring(0, 4000);
            }
        }
     
        void OnGUI()
        {
            if (display) {
                GUI.TextArea(new Rect(10, 10, Screen.width / 2f, Screen.height / 1.5f), myLog);
            }
        }
     
    }

}
