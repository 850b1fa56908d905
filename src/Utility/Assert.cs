/*
 * Checks that log an error to the Unity console instead of throwing, so execution continues past a
 * failed assertion.
 */
using UnityEngine;

namespace Utility
{
    public static class Assert
    {
        public static void Bool(bool b)
        {
            if (!b)
            {
                Debug.LogError("Assert : bool is false \n");
            }
        }

        /// <summary>
        /// Same check as Bool(b), with the given message in place of the generic text.
        /// </summary>
        public static void Bool(bool b, string s)
        {
            if (!b)
            {
                Debug.LogError("Assert : " + s);
            }
        }

        public static void Now()
        {
            Debug.LogError("Assert!");
        }

        public static void Now(string s)
        {
            Debug.LogError("Assert : " + s);
        }
    }
}
