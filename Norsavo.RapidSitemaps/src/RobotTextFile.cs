/*
 * Reads a robots.txt from a local folder or a web address and keeps the Allow and Disallow rules
 * for the "*" agent or any agent whose name starts with googlebot. The constructor stores each
 * rule as a tagged string. It then sorts the rules with its own Compare so that the rules with the
 * most segments come first. SpiderPath resolves each rule against the base address and answers
 * with the first rule whose address is a prefix of the given path. A path that no rule matches is
 * allowed.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
 
namespace Norsavo.RapidSitemaps
{
    public class RobotTextFile : IComparer
    {
        private System.Uri c_baseuri;
        private ArrayList c_instructions = new ArrayList();
        public RobotTextFile(string path)
        {
            // This is built before the try block, so an invalid path throws out of the
            // constructor. Any failure while opening or reading the file afterwards is swallowed
            // and leaves only the rules parsed so far.
            c_baseuri = new System.Uri(path);
            StreamReader str = null;
            try
            {
                if (Directory.Exists(path))
                {
                    str = new StreamReader(path + (path.EndsWith(@"\") ? "" : @"\") + "robots.txt");
                }
                else
                {
                    WebClient wc = new WebClient();
                    wc.Headers.Add("Cache-Control", "no-cache");
                    wc.Headers.Add("Pragma", "no-cache");
                    wc.Headers.Add("User-Agent", "RapidSitemaps/1.0");
                    str = new StreamReader(wc.OpenRead(path + (path.EndsWith(@"/") ? "" : @"/") + "robots.txt"));
                }
                // This starts as true, so rules that appear before any User-agent line are
                // ignored.
                bool skipagent = true;
                string line = str.ReadLine();
                while (line != null)
                {
                    if (line != "")
                    {
                        if (line.ToLower().StartsWith("user-agent:"))
                        {
                            line = line.Remove(0,11).Trim();
                            skipagent = !(line == "*") && !line.ToLower().StartsWith("googlebot");
                        }
                        else if (!skipagent && line.ToLower().StartsWith("disallow:"))
                        {
                            line = line.Remove(0,9).Trim();
                            if (line.IndexOf("#") > -1)
                                line = line.Substring(0, line.IndexOf("#")).Trim();
                            // The rule keeps its own leading slash, so "/private" is stored as
                            // "disallow//private". Remove(0,9) later strips only the prefix. An
                            // empty Disallow forbids nothing, so it is not kept.
                            if (line != "")
                                c_instructions.Add("disallow/" + line);
                        }
                        else if (!skipagent && line.ToLower().StartsWith("allow:"))
                        {
                            line = line.Remove(0,6).Trim();
                            if (line.IndexOf("#") > -1)
                                line = line.Substring(0, line.IndexOf("#")).Trim();
                            // The rule is stored as "allow/" plus the rule, so "/pub" becomes
                            // "allow//pub", and SpiderPath strips the six-character prefix back to
                            // "/pub".
                            c_instructions.Add("allow/" + line);
                        }
                    }
                    line = str.ReadLine();
                }
            }
            catch {}
            finally
            {
                if (str != null)
                    str.Close();
            }
            // SpiderPath returns on the first rule that matches, so this ordering decides which
            // rule wins: the most specific rule, with more slash-separated segments, comes first.
            c_instructions.Sort(this);
            c_instructions.Reverse();
        }

        public bool SpiderPath(string path)
        {
            System.Uri ruleuri;
            bool allowed;
            foreach(string instruction in c_instructions)
            {
                allowed = false;
                if (instruction.StartsWith("allow/"))
                {
                    allowed = true;
                    ruleuri = new System.Uri(c_baseuri, instruction.Remove(0,6));
                }
                else
                {
                    allowed = false;
                    ruleuri = new System.Uri(c_baseuri, instruction.Remove(0,9));
                }
                // A rule that begins with a slash resolves from the root of the base address. The
                // test is a plain prefix check on the absolute URI, so a rule "/priv" also matches
                // "/private".
                if (path.StartsWith(ruleuri.AbsoluteUri))
                    return allowed;
            }
            return true;
        }

        /// <summary>
        /// Orders by the number of slash-separated parts. On a tie, a last part with a file
        /// extension ranks above one without. Example: "disallow//private" splits into three parts
        /// and "allow//private/a.html" into four. After the reverse, the Allow rule is checked
        /// first, so a.html stays allowed while the rest of /private is refused. Non-string values
        /// compare as equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is string && y is string)
            {
                string sx = (string)x;
                string sy = (string)y;
                string[] array1 = sx.Split("/".ToCharArray());
                string[] array2 = sy.Split("/".ToCharArray());
                if (array1.Length > array2.Length)
                    return 1;
                if (array2.Length > array1.Length)
                    return -1;
                string ext1 = Path.GetExtension(array1[array1.Length - 1]);
                string ext2 = Path.GetExtension(array2[array2.Length - 1]);
                if (ext1 != "" && ext2 == "")
                    return 1;
                if (ext1 == "" && ext2 != "")
                    return -1;
                return 0;
            }
            else
                return 0;
        }
    }
}
