/*
 * Sets the day length to 3600 seconds once the environment manager wakes, and replaces the intro
 * lore. When TextViewer.ShowText is asked for any text id containing lore_intro, the prefix swaps
 * in the configured lore converted to plain text. ShowText then receives that plain text as its
 * text id.
 */
using HarmonyLib;
using System;
using System.Text.RegularExpressions;


namespace VRPCore.Patches.Client
{
    class VRPFlavor
    {
        private static string ConvertIntroText(string otext)
        {
            ZLog.Log("Intro text hashed");
            if (string.IsNullOrEmpty(otext))
                return string.Empty;

            // First handle <br> tags
            otext = Regex.Replace(otext, @"<br\s*/?>", Environment.NewLine, RegexOptions.IgnoreCase);

            // Then remove remaining HTML tags
            otext = Regex.Replace(otext, @"<[^>]+>", string.Empty);

            return System.Net.WebUtility.HtmlDecode(otext);
        }

        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.Awake))]
        class envmanawakefix
        {
            static void Postfix()
            {
                EnvMan.instance.m_dayLengthSec = 3600;
            }
        }

        /// <summary>
        /// Filters the lore description
        /// </summary>
        [HarmonyPatch(typeof(TextViewer), nameof(TextViewer.ShowText))]
        class textviewerfix
        {
            private static void Prefix(TextViewer.Style style, string topic, ref string textId, bool autoHide)
            {
                if (textId.Contains("lore_intro"))
                {// sets the intro where we want to
                    textId = ConvertIntroText(VRPMod._vrpLore.Value);
                }
            }
        }
    }//class
}//ns
