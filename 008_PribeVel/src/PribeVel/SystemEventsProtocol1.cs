/*
 * Pulls the systemState element out of a line of serial input and returns its state and two supply
 * voltages. Every failure is swallowed, so callers get default values instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using GlobalCommunication;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using PribeVel.Connection;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    // NOTE added to be able to parse: "<systemState state=\"0\" supp8V=\"8000\" supp40V=\"40000\"/>"
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal static class SystemEventsProtocol1
    {
        public static void ParseInput(string input, out OpenbusConnectionState state, out uint supply8VmV, out uint supply40VmV)
        {
            // These defaults (OpenbusOK, 0, 0) are what callers receive when parsing fails early.
            // A failure partway through keeps any outputs already assigned.
            state = OpenbusConnectionState.OpenbusOK;
            supply8VmV = 0;
            supply40VmV = 0;

            try
            {
                XmlDocument doc = new XmlDocument();

                // Example: "ab<systemState .../>\r\n" is cut after the first '>' and then before
                // the first '<', leaving only the tag. With no '>', Remove(0) leaves an empty
                // string, and LoadXml throws into the catch.
                int startPos = input.IndexOf('<');
                int endPos = input.IndexOf('>');  //1st >

                string str2 = input;
                if (endPos != (input.Length - 1))
                {
                    str2 = str2.Remove(endPos + 1);
                }

                if (startPos > 0)
                {
                    str2 = str2.Remove(0, startPos);
                }

                doc.LoadXml(str2);

                XmlNodeList nl = doc.GetElementsByTagName("systemState");

                // Input holding no systemState element, or more than one, leaves the defaults
                // untouched.
                if (nl.Count == 1)
                {
                    // The cast does no range check, so any number becomes a state value. A missing
                    // attribute throws, and the outputs set before it are kept.
                    state = (OpenbusConnectionState)Convert.ToUInt32(nl[0].Attributes["state"].Value);
                    supply8VmV = Convert.ToUInt32(nl[0].Attributes["supp8V"].Value);
                    supply40VmV = Convert.ToUInt32(nl[0].Attributes["supp40V"].Value);
                }
            }
            catch { }

            return;
        }
    }
}
